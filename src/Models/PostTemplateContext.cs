/*
 * Holds a post controller and the Reddit client as settable properties.
 */
using Reddit.Controllers;
using Reddit;

namespace reddit_for_blind.Models
{
    public class PostTemplateContext
    {
        public Post Post { get; set; }
        public RedditClient Client { get; set; }
    }
}
