/*
 * Presents a list of MenuItem entries one at a time and speaks the current item's text through
 * Output.ClearAndWrite whenever the selection moves. Up, down, top and bottom move the Menu
 * enumerator and then call Activate to announce the new item. Confirm first sends the
 * WindowManager back to the last waypoint and then runs the selected item's own Confirm delegate.
 * Every action handler returns false while the window is not active, so an inactive picker
 * declines the key, and several handlers do nothing beyond that check.
 */
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System.Collections.Generic;
using System.Windows;

namespace reddit_for_blind.Windows
{
    public class PickContextualActionWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionGoToTopBottomOfList, IActionConfirm, IActionNavigateLeft, IActionNavigateRight, IActionAvailableActions, IActionGoToMonitorFeed, IActionViewWhatIsMonitored, IActionSwitchSubreddit, IActionSwitchToUserProfile, IActionSearch, IContextualActions
    {
        /// <summary>
        /// Built once in the constructor from the list it is given; every navigation handler and
        /// Activate read the same enumerator.
        /// </summary>
        public CircularEnumerator<MenuItem> Menu { get; private set; }
        public PickContextualActionWindow(List<MenuItem> menu)
        {
            Menu = menu.GetCircularEnumerator();
            // Advances once so that Current() refers to an item before the first Activate reads
            // it.
            Menu.MoveNext();
        }

        public override void Activate()
        {
            Output.ClearAndWrite(Menu.Current().Text);
        }



        public bool NavigateUp()
        {
            if (!IsActive)
                return false;

            Menu.MovePrevious();
            Activate();
            return true;
        }

        public bool NavigateDown()
        {
            if (!IsActive)
                return false;

            Menu.MoveNext();
            Activate();

            return true;
        }

        public bool GoToTopOfList()
        {
            if (!IsActive)
                return false;

            // Re-announces only when MoveToFirst reports true; otherwise nothing is spoken, but
            // the call still returns true.
            if (Menu.MoveToFirst())
                Activate();

            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!IsActive)
                return false;

            if(Menu.MoveToLast())
                Activate();
            
            return true;
        }

        public bool Confirm()
        {
            if (!IsActive)
                return false;

            var currentMenuItem = Menu.Current();
            var wayPointLess = false;
            // Tags are compared as enum name strings, so only items tagged Repeat or ReviewText
            // pass true to GoToLastWayPoint.
            if (currentMenuItem.Tag == Enums.ActionType.Repeat.ToString() || currentMenuItem.Tag == Enums.ActionType.ReviewText.ToString())
                wayPointLess = true;

            // The waypoint jump comes before the item's Confirm, so the chosen action runs after
            // the manager has left this picker.
            WindowManager.GoToLastWayPoint(wayPointLess);
            currentMenuItem.Confirm();

            return true;
        }

        /// <summary>
        /// Like the handlers below, this only reports whether the window is active and changes no
        /// state.
        /// </summary>
        public bool NavigateLeft()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool NavigateRight()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool AvailableActions()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool GoToMonitorFeed()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool ViewWhatIsMonitored()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool SwitchSubreddit()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public bool SwitchToUserProfile()
        {
            if (!IsActive)
                return false;

            return true;
        }

        public IEnumerable<MenuItem> GetContextualActions()
        {
            // A new empty list each call, so this picker offers no contextual actions of its own.
            return new List<MenuItem>();
        }

        public bool Search()
        {
            if (!IsActive)
                return false;

            return true;
        }
    }
}
