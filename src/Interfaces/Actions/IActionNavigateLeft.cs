namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Left is the opposite of NavigateRight and steps back out of nested comment levels.
    /// </summary>
    public interface IActionNavigateLeft : IActionInvokable
    {
        // reddit is arranged in lists of posts and multiple levels of comments
        // this allows you to step backwards through reddit comment levels
        bool NavigateLeft();
    }
}
