/*
 * Contract for the ChangeSort action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionChangeSort : IActionInvokable
    {
        bool ChangeSort();
    }
}
