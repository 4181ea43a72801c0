/*
 * Contract for the Confirm action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionConfirm : IActionInvokable
    {
        bool Confirm();
    }
}
