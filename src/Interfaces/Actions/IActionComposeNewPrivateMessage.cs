/*
 * Contract for composing a new private message: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionComposeNewPrivateMessage : IActionInvokable
    {
        bool ComposeNewPrivateMessage();
    }
}
