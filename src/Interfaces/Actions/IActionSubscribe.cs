namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Subscribe and UnSubscribe act on the currently selected subreddit.
    /// </summary>
    public interface IActionSubscribe : IActionInvokable
    {
        // reddit subscription model allows for seperate collection of referenced subreddits
        // similar to the saved feed
        // use this command to subscribe to the currently selected
        // reddit subreddit
        bool Subscribe();

        // reddit subscription model allows for seperate collection of referenced subreddits
        // this command will unsubscribe
        bool UnSubscribe();
    }
}
