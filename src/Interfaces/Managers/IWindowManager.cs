/*
 * Tracks the active window in the current tab, keeps waypoints to return to, can rewind to a
 * window matching a predicate, and opens tabs through a settable factory.
 */
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Windows;

namespace reddit_for_blind.Interfaces.Managers
{
#nullable enable
    public interface IWindowManager : IActionInvokable
    {
        Window? ActiveWindow { get; }

        void SetRedditAPI(Reddit.RedditClient client);

        bool IsWindowActive(Window window);
        /// <summary>
        /// The waypoint and activation flags default to no waypoint and immediate activation.
        /// </summary>
        void SetActiveWindowInCurrentTab(Window window, bool setCurrentWindowAsWayPoint = false, bool activateWindow = true);
        bool GoToLastWayPoint(bool activateWayPoint = true);

        /// <summary>
        /// The factory may yield null, so callers must handle no tab window.
        /// </summary>
        System.Func<Window?> CreateNewTab { get; set; }

        bool RewindTo(System.Predicate<Window> test, bool activate = true);
    }
#nullable restore
}
