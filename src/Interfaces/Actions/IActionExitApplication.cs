/*
 * Declares an invokable action that exits the application.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionExitApplication : IActionInvokable
    {
        bool ExitApplication();
    }
}
