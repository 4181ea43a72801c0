/*
 * Contract for the BackToPost action: one bool-returning method under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionBackToPost : IActionInvokable
    {
        bool BackToPost();
    }
}
