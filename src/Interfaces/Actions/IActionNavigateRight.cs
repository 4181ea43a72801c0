namespace reddit_for_blind.Interfaces.Actions
{
    // reddit is arranged in lists of posts and multiple levels of comments
    // this allows you to step forwards through multiple levels of nested comments
    public interface IActionNavigateRight : IActionInvokable
    {
        // step into the nested comment
        bool NavigateRight();
    }
}
