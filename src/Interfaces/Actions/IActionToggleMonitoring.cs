namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Each call moves the monitor to its next state among the three.
    /// </summary>
    public interface IActionToggleMonitoring : IActionInvokable
    {
        // toggle the state of the selected monitor between [[enabled]], [[disabled]] and [[silent]]
        bool ToggleMonitor();
    }
}
