/*
 * Contract for the CloseTab action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionCloseTab : IActionInvokable
    {
        bool CloseTab();
    }
}
