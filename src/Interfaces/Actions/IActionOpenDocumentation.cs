/*
 * Declares an invokable action that opens the documentation.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionOpenDocumentation : IActionInvokable
    {
        bool OpenDocumentation();
    }
}
