namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Switching works only where the user has permission.
    /// </summary>
    public interface IActionSwitchSubreddit : IActionInvokable
    {
        // reddit is divided into forums, these forums are known as subreddits
        // you can switch to a different subreddit if you have permission
        bool SwitchSubreddit();
    }
}
