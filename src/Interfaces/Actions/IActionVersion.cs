/*
 * Declares an invokable action that reports the application version.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionVersion : IActionInvokable
    {
        bool Version();
    }
}
