namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// The two commands here switch between the monitor modes described below.
    /// </summary>
    public interface IActionCycleMonitoringMode : IActionInvokable
    {
        // monitors can either be [[enabled]] and [[silent]]
        //   [[enabled]] - messages are read when a new item is found
        //   [[silent]] - messages are found but not read, when a new item is found
        //                a notification will be played indicating new messages.
        bool ToggleMonitorNotificationSound();

        // monitors can either be [[disabled]], [[enabled]] and [[silent]]
        //   [[disabled]] - no monitors are currently running, use F5 to activate all monitors
        //   [[enabled]] - messages are read when a new item is found
        //   [[silent]] - messages are found but not read, when a new item is found
        //                a notification will be played indicating new messages.
        bool EnableOrDisableMonitors();
    }
}
