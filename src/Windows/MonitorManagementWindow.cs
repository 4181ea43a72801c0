/*
 * Shows the monitor manager's active monitors as a spoken menu: a header, one entry per active
 * monitor and a "Clear all" entry, or a placeholder message when no monitors are active.
 * Navigation actions move the menu cursor and speak the current entry's text through Output.
 * Confirm and Delete run whichever handler the current entry carries. The menu is a snapshot of
 * MonitorManager, so every change (untracking one monitor or clearing all) rebuilds it from the
 * manager and re-speaks the current entry.
 */
using Reddit.Controllers;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace reddit_for_blind.Windows
{
    /// <summary>
    /// A window to list/remove monitors
    /// </summary>
    public class MonitorManagementWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionGoToTopBottomOfList, IActionConfirm, IActionDelete, IActionNavigateLeft, IActionNavigateRight, IContextualActions
    {
        /// <summary>
        /// The menu being populated
        /// </summary>
        public CircularEnumerator<MenuItem> Menu { get; private set; }

        public MonitorManagementWindow(MonitorManager monitor)
        {
            // MonitorManager must be set before BuildMenu, which reads its ActiveMonitors.
            MonitorManager = monitor;
            Menu = BuildMenu();
            // Moves the cursor once before first use, because Activate reads Menu.Current()
            // directly.
            Menu.MoveNext();
        }

        private CircularEnumerator<MenuItem> BuildMenu()
        {
            List<MenuItem> result = new List<MenuItem>();
            // The header is always the first entry, in both the empty and non-empty layouts.
            result.Add(new MenuItem("Below is what you are tracking. Deleting an item in the list will stopp monitoring it."));

            if (MonitorManager.ActiveMonitors.Count > 0)
            {
                result.AddRange(BuildMonitorsMenu());
                // Only "Clear all" gets a Confirm handler and only monitor entries get a Delete
                // handler, so each key acts on just one kind of entry.
                result.Add(new MenuItem("Clear all") { Confirm = ClearAllMonitors });
            }
            else
            {
                result.Add(new MenuItem("No monitors. Start tracking things like your inbox for new messages, a subreddit for posts, a post for comments or comments for comments."));
            }

            return result.GetCircularEnumerator();
        }

        /// <summary>
        /// Clear all active monitors
        /// </summary>
        private bool ClearAllMonitors()
        {
            // The progress message is spoken only for more than two monitors; with two or fewer
            // the clear happens silently.
            if (MonitorManager.ActiveMonitors.Count > 2)
            {
                Output.ClearAndWrite("Closing all monitors...");
            }
            MonitorManager.CloseAll();

            // When GoToLastWayPoint returns false, this window stays in use: the rebuilt menu now
            // holds the header and the "No monitors" message, and MoveToLast puts the cursor on
            // that message before speaking it.
            if (!WindowManager.GoToLastWayPoint(true))
            {
                Menu = BuildMenu();
                Menu.MoveToLast();
                Activate();
            }

            return true;
        }

        /// <summary>
        /// Build a list of active monitors
        /// </summary>
        private List<MenuItem> BuildMonitorsMenu()
        {
            List<MenuItem> result = new List<MenuItem>();

            foreach (BaseMonitor monitor in MonitorManager.ActiveMonitors)
            {
                // The spoken text is the only link from an entry back to its monitor;
                // UntrackMonitor finds the monitor by matching this text.
                result.Add(new MenuItem(monitor.HumanReadableWhatIsBeingTracked) { Delete = UntrackMonitor });
            }

            return result;
        }

        /// <summary>
        /// Remove the monitor
        /// </summary>
        private bool UntrackMonitor()
        {
            // Single throws if no monitor, or more than one, has the current entry's text.
            KeyValuePair<string, BaseMonitor> monitor = MonitorManager.AllMonitors.Where(a => a.Value.HumanReadableWhatIsBeingTracked == Menu.Current().Text).Single();
            // Toggling runs only while the monitor is running, so this call always switches
            // monitoring off and never on.
            if (monitor.Value.IsMonitoring)
            {
                monitor.Value.ToggleMonitoring(MonitorManager.MonitorRefreshRateInMilliSeconds);
            }

            // The cursor index is saved and restored across the rebuild, so focus stays at the
            // same position instead of returning to the header.
            var pos = Menu.CurrentPos();
            Menu = BuildMenu();
            Menu.SelectPos(pos);
            Activate();
            return true;
        }

        public override void Activate()
        {
            Output.ClearAndWrite(Menu.Current().Text);
        }

        public bool NavigateUp()
        {
            // Returns false only when the window is inactive; otherwise it reports the key as
            // handled.
            if (!IsActive) return false;

            Menu.MovePrevious();
            Activate();
            return true;
        }

        public bool NavigateDown()
        {
            if (!IsActive) return false;

            Menu.MoveNext();
            Activate();
            return true;
        }

        public bool GoToTopOfList()
        {
            if (!IsActive) return false;

            // Speaks only when MoveToFirst reports success, but still returns true either way.
            if (Menu.MoveToFirst())
            {
                Activate();
            }
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!IsActive) return false;

            if (Menu.MoveToLast())
            {
                Activate();
            }
            return true;
        }

        public bool Confirm()
        {
            if (!IsActive) return false;

            // Entries without a Confirm handler (the header, monitor entries, the placeholder) do
            // nothing yet still count as handled.
            if(Menu.Current().Confirm != null)
            {
                Menu.Current().Confirm.Invoke();
            }
            return true;
        }

        public bool Delete()
        {
            if (!IsActive) return false;

            if (Menu.Current().Delete != null)
            {
                Menu.Current().Delete.Invoke();
            }
            return true;
        }

        public bool NavigateLeft()
        {
            //not active becauses ti affects other windows
            return true;
        }

        public bool NavigateRight()
        {
            //not active becauses ti affects other windows
            return true;
        }

        /// <summary>
        /// Confirm and Delete are offered only when the current entry has that handler. The
        /// unlabeled left/right entries appear only while the window is active. The four navigation
        /// entries are always listed, even though they return false when the window is inactive.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive && Menu.Current().ConfirmWasSet)
            {
                yield return new MenuItem("Confirm") { Confirm = Confirm, Tag = Enums.ActionType.Confirm.ToString() };
            }

            if (IsActive && Menu.Current().DeleteWasSet)
            {
                yield return new MenuItem("Delete") { Confirm = Delete, Tag = Enums.ActionType.Delete.ToString() };
            }

            if (IsActive)
            {
                yield return new MenuItem("") { Confirm = NavigateLeft, Tag = Enums.ActionType.NavigateLeft.ToString() };
            }
            if (IsActive)
            {
                yield return new MenuItem("") { Confirm = NavigateRight, Tag = Enums.ActionType.NavigateRight.ToString() };
            }

            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = Enums.ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = Enums.ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = Enums.ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = Enums.ActionType.GoToBottomOfList.ToString() };
        }
    }
}
