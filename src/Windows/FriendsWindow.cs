/*
 * Lists the signed-in account's friends one at a time and lets the user open a friend's profile,
 * message them or remove them. Init must run before the window is shown: it fetches the first 100
 * friends, wraps them in a StreamedContainer with the two loader callbacks and advances the cursor
 * once, because Activate reads the current entry straight away. The navigation methods move that
 * shared cursor and call Activate to speak the new entry. Confirm, SendPrivateMessageToThisUser
 * and Delete all act on the current entry, and GetContextualActions offers them only while the
 * window is active.
 */
using reddit_for_blind.Models;

using Reddit.Things;

using System;
using System.Collections.Generic;
using System.Linq;

using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Enums;

namespace reddit_for_blind.Windows
{
    public class FriendsWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionNavigateLeft, IActionGoToTopBottomOfList, IActionConfirm, IActionSendPrivateMessageToThisUser, IActionDelete, IContextualActions
    {
        /// <summary>
        /// Stays null until Init runs, so Activate and the navigation methods would throw a
        /// NullReferenceException on a window that was never initialised.
        /// </summary>
        public StreamedContainer<UserPrefs> friends { get; private set; } = null;

        public void Init()
        {
            var friends = Reddit.Account.Friends(100);
            this.friends = new StreamedContainer<UserPrefs>(friends, LoadFriendsBefore, LoadFriendsAfter);
            // Advances the cursor once so that Current() has an entry for the first Activate.
            this.friends.Next();
        }

        public override void Activate()
        {
            // With an empty list Current() gives null, and the null-conditional operator makes the
            // window say "No friends" instead of throwing.
            Output.ClearAndWrite(friends.Current()?.Name ?? "No friends" );
        }

        /// <summary>
        /// Returns false only when the window is inactive. Otherwise it returns true even at the
        /// top of the list, and it re-announces only when Previous() reports that the cursor moved.
        /// </summary>
        public bool NavigateUp()
        {
            if(!IsActive)
            {
                return false;
            }
            if(friends.Previous())
            {
                Activate();
            }
            return true;
        }

        public bool NavigateDown()
        {
            if (!IsActive)
            {
                return false;
            }
            if(friends.Next())
            {
                Activate();
            }
            return true;
        }

        /// <summary>
        /// Backward loader passed to the container. It returns null for a null reference user;
        /// otherwise it requests 25 friends and passes that user's Id as the third argument to
        /// Friends.
        /// </summary>
        public List<UserPrefs> LoadFriendsBefore(UserPrefs user)
        {
            if(user == null)
            {
                return null;
            }
                
            return Reddit.Account.Friends(25, null, user.Id);
        }

        /// <summary>
        /// Forward loader. It returns null in every case, so the container never gets more than the
        /// 100 friends fetched in Init. When exactly 100 are held, which is the size of that first
        /// request, it tells the user that no more can be loaded.
        /// </summary>
        public List<UserPrefs> LoadFriendsAfter(UserPrefs user)
        {
            if(friends.Count == 100)
            {
                Output.ClearAndWrite("Reddit API bug prevents loading more than your top 100 friends. Sorry for the inconvenience.");
            }
            return null;
        }

        public bool GoToTopOfList()
        {
            if(!IsActive)
            {
                return false;
            }
            // Already at the first entry: it returns true without re-announcing anything.
            if(friends.IsFirst())
            {
                return true;
            }
            friends.First();
            Activate();
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!IsActive)
            {
                return false;
            }
            if (friends.IsLast())
            {
                return true;
            }
            friends.Last();
            Activate();
            return true;
        }

        public bool Confirm()
        {
            if(!IsActive || friends == null || !friends.HasItems())
            {
                return false;
            }
            // Fetches the friend's full profile by name with About() before opening it, so a
            // failure in that request happens here, before any window change.
            var user = new UserWindow(Reddit.User(friends.Current().Name).About()).SetParentAndInterfaces(this);
            WindowManager.SetActiveWindowInCurrentTab(user);
            return true;
        }

        public bool NavigateLeft()
        {
            if(!IsActive)
            {
                return false;
            }
            WindowManager.GoToLastWayPoint(true);
            return true;
        }

        public bool SendPrivateMessageToThisUser()
        {
            if(!IsActive || friends == null || !friends.HasItems())
            {
                return false;
            }
            var username = friends.Current().Name;
            Output.ClearAndWrite("Send a private message to U/" + username + ". Enter subject");
            string subject;
            // Cancelling either prompt re-announces the active window and returns false, so
            // nothing is sent.
            if(!Input.CancellableGetString(out subject))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }
            Output.ClearAndWrite("Enter Body");
            string body;
            if(!Input.CancellableGetStringMultiline(out body))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }
            try
            {
                Reddit.Account.Messages.Compose(username, subject, body);
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            catch(Exception e)
            {
                Output.ClearAndWrite("An error occured while trying to send the message. Make sure that their account settings accept private messages.");
                this.Telemetry.TrackException(e);
                return true;
            }
        }

        public bool Delete()
        {
            if(!IsActive || friends == null || !friends.HasItems())
            {
                return false;
            }
            try
            {
                // The remote removal runs first, and RemoveCurrent runs only if it did not throw.
                // This keeps the local list in step with the account.
                Reddit.Account.DeleteFriend(friends.Current().Name);
                friends.RemoveCurrent();
                Activate();
            }
            catch(Exception)
            {
                Output.ClearAndWrite("Failed to remove this user from friends.");
            }
            return true;
        }

        /// <summary>
        /// The actions offered depend on state: messaging and Confirm need an active window with at
        /// least one friend, Delete and Navigate Left need only an active window, and the four
        /// list-movement entries are always offered.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if(IsActive && friends != null && friends.HasItems())
            {
                yield return new MenuItem("Send private message to this user") { Confirm = SendPrivateMessageToThisUser, Tag = ActionType.SendPrivateMessageToThisUser.ToString() };
            }
            if(IsActive && friends != null && friends.HasItems())
            {
                yield return new MenuItem("Confirm") { Confirm = Confirm, Tag = ActionType.Confirm.ToString() };
            }
            if(IsActive)
            {
                yield return new MenuItem("Delete") { Confirm = Delete, Tag = ActionType.Delete.ToString() };
            }
            if(IsActive)
            {
                yield return new MenuItem("Navigate Left") { Confirm = NavigateLeft, Tag = ActionType.NavigateLeft.ToString() };
            }
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
        }
    }
}
