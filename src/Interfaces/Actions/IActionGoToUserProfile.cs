/*
 * Declares an invokable action that goes to a user profile.
 */
namespace reddit_for_blind.Interfaces.Actions
{
    public interface IActionGoToUserProfile : IActionInvokable
    {
        bool GoToUserProfile();
    }
}
