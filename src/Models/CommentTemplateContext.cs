/*
 * Holds a comment controller and the Reddit client as settable properties.
 */
using Reddit;
using Reddit.Controllers;

namespace reddit_for_blind.Models
{
    public class CommentTemplateContext
    {
        public Comment Comment { get; set; }
        public RedditClient Client { get; set; }
    }
}
