namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// The same command works as a toggle, so calling it twice returns the post to its first state.
    /// </summary>
    public interface IActionSaveOrUnsavePost : IActionInvokable
    {
        // reddit allows you to save a post to a list, and then view that list
        // with this command you can save a post
        // if a post has already been save'd, immediately remove it from the saved list (unsave)
        bool SaveOrUnsavePost();
    }
}
