/*
 * Contract for the Cancel action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionCancel : IActionInvokable
    {
        bool Cancel();
    }
}
