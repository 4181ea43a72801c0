namespace reddit_for_blind.Interfaces.Actions
{
    // edit a post or comment that's been created by the current user
    public interface IActionEdit : IActionInvokable
    {
        /// <summary>
        /// Edit is meant only for posts or comments that the current user created.
        /// </summary>
        bool Edit();
    }
}
