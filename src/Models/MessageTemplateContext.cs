using Reddit;
using Reddit.Things;

namespace reddit_for_blind.Models
{
    /// <summary>
    /// Data handed to a message template: the message and the client.
    /// </summary>
    public class MessageTemplateContext
    {
        public Message Message { get; set; }
        public RedditClient Client { get; set; }
    }
}
