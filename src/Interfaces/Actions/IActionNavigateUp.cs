namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Unlike NavigateDown, this can move within a list when the current level is a list.
    /// </summary>
    public interface IActionNavigateUp : IActionInvokable
    {
        // reddit is arranged in lists of posts and multiple levels of comments
        // this allows you to step up one level (ie :: from a post to a comment, or from a textblock to a hyperlink)
        // this does move within a list in a list level context, and move up one level in a state machine
        bool NavigateUp();
    }
}
