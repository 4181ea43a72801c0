namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Down changes the level in the state machine, while Up can also move within a list.
    /// </summary>
    public interface IActionNavigateDown : IActionInvokable
    {
        // reddit is arranged in lists of posts and multiple levels of comments
        // this allows you to step down one level (ie :: from a post to a comment, or from a textblock to a hyperlink)
        // this does not move within a list but does move down one level in a state machine
        bool NavigateDown();
    }
}
