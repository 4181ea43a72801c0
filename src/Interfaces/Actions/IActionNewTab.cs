namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// A NewTab adds one of the independently navigable item windows.
    /// </summary>
    public interface IActionNewTab : IActionInvokable
    {
    // Allows you to switch between 10 independently navigable itemwindows
        bool NewTab();

    }
}
