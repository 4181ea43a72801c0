/*
 * Contract for the ChangeMailbox action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionChangeMailbox : IActionInvokable
    {
        bool ChangeMailbox();
    }
}
