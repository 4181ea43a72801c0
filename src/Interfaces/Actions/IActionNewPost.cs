namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// This only starts the posting process, so other steps appear to follow.
    /// </summary>
    public interface IActionNewPost : IActionInvokable
    {
        // reddit is a forum, where you can post text to a location (post a comment to a reddit post, or the subreddit itself)
        // this allos you to start that process
        bool NewPostOnline();
    }
}
