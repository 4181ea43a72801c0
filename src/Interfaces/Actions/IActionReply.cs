namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// This replies to whatever item is currently selected.
    /// </summary>
    public interface IActionReply : IActionInvokable
    {
        // allows you to quickly reply to the selected item
        bool QuickReply();
    }
}
