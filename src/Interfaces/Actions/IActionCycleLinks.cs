namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Every cycling command returns a bool, which appears to report whether the action took place.
    /// </summary>
    public interface IActionCycleLinks : IActionInvokable
    {
        // in reddit, each post can contain multiple links, this allows the user
        // to cycle between links in a single post
        bool CycleToNextLink();

        // in reddit, each post can contain multiple links, this allows the user
        // to cycle backwards between links in a single post
        bool CycleToPreviousLink();
    }
}
