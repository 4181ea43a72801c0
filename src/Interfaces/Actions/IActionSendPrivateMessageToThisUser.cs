namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// The message goes to the user of the current selection.
    /// </summary>
    public interface IActionSendPrivateMessageToThisUser : IActionInvokable
    {
        // private message the selected user
        bool SendPrivateMessageToThisUser();
    }
}
