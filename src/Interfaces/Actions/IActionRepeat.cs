namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Each refresh uses up limited reddit bandwidth, so call this sparingly.
    /// </summary>
    public interface IActionRepeat : IActionInvokable
    {
        // reddit bandwidth is limited, use sparingly
        // press this key to refresh the currently selected window
        bool Repeat();
    }
}
