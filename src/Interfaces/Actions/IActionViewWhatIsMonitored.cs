namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Shows the monitored feed as text and does not switch to it, unlike GoToMonitorFeed.
    /// </summary>
    public interface IActionViewWhatIsMonitored : IActionInvokable
    {
        // display the contents of the feed being monitored as text
        bool ViewWhatIsMonitored();
    }
}
