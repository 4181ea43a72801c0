namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Delete a post or comment
    /// </summary>
    public interface IActionDelete : IActionInvokable
    {
        // delete a comment or post
        bool Delete();
    }
}
