/*
 * Contract for both cross-post actions, credited and uncredited, under IActionInvokable.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionCrossPost : IActionInvokable
    {
        bool CrossPost();

        bool CrossPostUncredited();
    }
}
