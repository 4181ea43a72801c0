/*
 * Presents a menu for one Reddit user: their web page, a friend toggle, and entries that open
 * overview, post history and comment history windows. The menu is built lazily on the first
 * Activate and wrapped in a StreamedContainer, and each navigation method speaks the current
 * item's text again after a successful move. Confirm and NavigateRight run the current item's
 * Confirm or Expand delegate; the history and overview entries set both, so either key opens the
 * same child window. GetContextualActions needs the menu to exist, since it reads the current
 * item.
 */
using Reddit.Controllers;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;
using System;
using System.Collections.Generic;

namespace reddit_for_blind.Windows
{
    public class UserWindow : Window, IActionNavigateUp, IActionNavigateDown, IActionGoToTopBottomOfList, IActionConfirm, IActionNavigateLeft, IActionNavigateRight, IActionSendPrivateMessageToThisUser, IContextualActions
    {
        /// <summary>
        /// Null until the first Activate. Navigation and GetContextualActions dereference it, so
        /// Activate must run before them.
        /// </summary>
        StreamedContainer<MenuItem> menu;
        private Reddit.Controllers.User User { get; set; }

        //User mustnt be null on construction, this is an invariant
        public UserWindow(User user)
        {
            User = user;
        }

        private List<MenuItem> BuildMenu()
        {
            var menu = new List<MenuItem>();

            //Item 0 = OpenUserOnline
            menu.Add(new MenuItem("U/" + User.Name + "'s page") { Confirm = OpenUserOnline });

            // The friend toggle is left out on the signed-in account's own page, so that menu has
            // four items rather than five.
            if (Reddit.Account.Me.Name != User.Name)
                menu.Add(new MenuItem(GetFriendItemText) { Confirm = ToggleFriendship});

            //Overview
            menu.Add(new MenuItem("Overview") { Confirm = GoToOverview, Expand = GoToOverview });

            //Posts
            menu.Add(new MenuItem("Post history") { Confirm = GoToPostHistory, Expand = GoToPostHistory });

            //Comments
            menu.Add(new MenuItem("Comment history") { Confirm = GoToCommentHistory, Expand = GoToCommentHistory });

            return menu;
        }

        private bool OpenUserOnline()
        {
            var url = RedditAppConstants.RedditUrl + "/u/" + User.Name;
            // UseShellExecute makes the operating system open the URL with the default browser
            // instead of treating it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });

            return true;
        }

        private bool ToggleFriendship()
        {
            try
            {
                // With name abc, UpdateFriend receives the JSON body {"name":"abc"}; the doubled
                // braces in the interpolated string produce literal braces.
                if (User.IsFriend)
                    Reddit.Account.DeleteFriend(User.Name);
                else
                    Reddit.Account.UpdateFriend(User.Name, $"{{\"name\":\"{User.Name}\"}}");

                //Refresh
                User = User.About();
                // User was just replaced by a fresh About() result, so IsFriend and the friend
                // item's label reflect the change when the current item is spoken again.
                Activate();
            }
            catch(Exception e)
            {
                // Any failure of the request or of the refresh is reported as the single word
                // Error.
                Output.ClearAndWrite("Error");
            }

            return true;
        }

        private string GetFriendItemText()
        {
            if (!User.IsFriend)
                return "Add to friends";

            return "Remove from friends";
        }

        private bool GoToOverview()
        {
            var menu = new OverviewWindow(Reddit, User, SettingsManager).SetParentAndInterfaces(this) as OverviewWindow;
            WindowManager.SetActiveWindowInCurrentTab(menu, setCurrentWindowAsWayPoint: true);
            // The child is made active first and then stepped down once, the same way Activate
            // here starts this menu.
            menu.NavigateDown();
            return true;
        }

        private bool GoToPostHistory()
        {
            // The second argument tells the post history window whether the user is the signed-in
            // account.
            var window = new PostHistoryWindow(User, User.Name == Reddit.Account.Me.Name, SettingsManager).SetParentAndInterfaces(this) as PostHistoryWindow;
            WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: true);
            window.NavigateDown();
            return true;
        }

        private bool GoToCommentHistory()
        {
            var window = new CommentHistoryWindow(User, SettingsManager).SetParentAndInterfaces(this) as CommentHistoryWindow;
            WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: true);
            window.NavigateDown();
            return true;
        }

        public override void Activate()
        {
            if (menu == null)
            {
                menu = new StreamedContainer<MenuItem>(BuildMenu());
                // NavigateDown moves onto the first item and, when that succeeds, calls Activate
                // again. The menu is no longer null by then, so the second call speaks the item's
                // text.
                NavigateDown();
                return;
            }

            Output.ClearAndWrite(menu.Current().Text);
        }

        #region Navigate
        public bool NavigateUp()
        {
            if (menu.Previous(out MenuItem _))
                Activate();

            return true;
        }

        public bool NavigateDown()
        {
            if (menu.Next(out MenuItem _))
                Activate();

            return true;
        }

        public bool GoToTopOfList()
        {
            if (!menu.IsFirst())
            {
                menu.First();
                Activate();
            }

            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!menu.IsLast())
            {
                menu.Last();
                Activate();
            }

            return true;
        }
        #endregion Navigate

        #region Actions
        public bool Confirm()
        {
            if (!IsActive)
                return false;

            menu.Current().Confirm();
            return true;
        }

        public bool NavigateLeft()
        {
            if (!IsActive)
                return false;
            // Left is accepted but does nothing here; GetContextualActions matches it with a blank
            // NavigateLeft entry.
            return true;
        }

        public bool NavigateRight()
        {
            if (!IsActive)
                return false;

            // Runs the current item's Expand delegate; in this menu the overview and history
            // entries set one.
            menu.Current().Expand();
            return true;
        }
        public bool SendPrivateMessageToThisUser()
        {
            if (!IsActive)
                return false;

            string user = User.Name;

            Output.ClearAndWrite("Send a private message to U/" + user + ". Enter subject");
            // Cancelling either prompt speaks the active window again and returns false without
            // sending.
            if(!Input.CancellableGetString(out string subject))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }

            Output.ClearAndWrite("Enter Body");
            if (!Input.CancellableGetStringMultiline(out string body))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }

            try
            {
                Reddit.Account.Messages.Compose(user, subject, body);
                WindowManager.ActiveWindow.Activate();
            }
            catch(Exception e)
            {
                //Failed, probably their setting doesnt allow private messages
                Output.ClearAndWrite("An error occured while trying to send the message. Make sure that their account settings accept private messages.");
                // Only send failures are reported to Telemetry, and the error text stays spoken
                // instead of the window being spoken again.
                Telemetry.TrackException(e);
            }

            return true;
        }
        #endregion Actions

        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive)
                yield return new MenuItem("Send private message to this user") { Confirm = SendPrivateMessageToThisUser, Tag = ActionType.SendPrivateMessageToThisUser.ToString() };

            if (IsActive)
            {
                // When the current item has no Confirm handler, a blank item still carries the
                // Confirm tag, and the NavigateRight slot below works the same way.
                if (menu.Current().ConfirmWasSet)
                    yield return new MenuItem("Confirm") { Confirm = Confirm, Tag = ActionType.Confirm.ToString() };
                else
                    yield return new MenuItem("") { Tag = ActionType.Confirm.ToString() };
            }

            if (IsActive)
            {
                if (menu.Current().ExpandWasSet)
                    yield return new MenuItem("Navigate Right") { Confirm = NavigateRight, Tag = ActionType.NavigateRight.ToString() };
                else
                    yield return new MenuItem("") { Tag = ActionType.NavigateRight.ToString() };
            }

            if (IsActive)
                yield return new MenuItem("") { Tag = ActionType.NavigateLeft.ToString() };

            // The navigation items are yielded even when the window is inactive.
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
        }
    }
}
