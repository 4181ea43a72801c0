namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// This is only meaningful after monitors have been enabled.
    /// </summary>
    public interface IActionGoToMonitorFeed : IActionInvokable
    {
        // monitors monitor reddit for new items, if you've previously enabled monitors
        // this will switch to the monitor feed
        bool GoToMonitorFeed();
    }
}
