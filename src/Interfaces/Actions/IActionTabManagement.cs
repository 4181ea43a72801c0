namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// This combines tab creation and closing with tab movement.
    /// </summary>
    public interface IActionTabManagement : IActionInvokable, IActionCloseTab, IActionNewTab
    {
        /// <summary>
        /// The tab argument picks one of the tabs, and the range of valid values is not set here.
        /// </summary>
        bool GoToTab(int tab);

        // move between views with wrap-around semantics
        bool NextTabWithCycle();
        /// <summary>
        /// With cycling, moving back from the first tab wraps around to the last.
        /// </summary>
        bool PreviousTabWithCycle();

        // move between views with NO wrap-around semantics
        bool NextTabWithoutCycle();
        /// <summary>
        /// Without cycling, moving at either end stays on the current tab.
        /// </summary>
        bool PreviousTabWithoutCycle();
    }
}
