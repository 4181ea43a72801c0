namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// The switch happens only if that user has given permission.
    /// </summary>
    public interface IActionSwitchToUserProfile : IActionInvokable
    {
        // switch to an arbitrary user, these are known as usernames and arise
        // when you view a comment
        // this command allows you to switch your context to that user, only if
        // that user has given you permission
        bool SwitchToUserProfile();
    }
}
