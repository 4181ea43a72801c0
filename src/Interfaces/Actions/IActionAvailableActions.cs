/*
 * Contract for the AvailableActions action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionAvailableActions : IActionInvokable
    {
        bool AvailableActions();
    }
}
