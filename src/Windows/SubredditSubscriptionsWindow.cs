/*
 * Lists the account's subscribed subreddits one at a time and speaks the current name through
 * Output. Init must run before Activate or any navigation: it fetches the first page of 25, wraps
 * it in a StreamedContainer with LoadSubsBefore and LoadSubsAfter as page loaders, and advances to
 * the first entry. Every action works on Subs.Current(). Subscribe and UnSubscribe also update the
 * subreddit's local UserIsSubscriber flag, Delete unsubscribes and drops the entry, Confirm opens
 * the subreddit's posts, and a private message goes to the subreddit. GetContextualActions builds
 * the menu of these actions from the current entry's state.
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
    public class SubredditSubscriptionsWindow: Window, IActionNavigateUp, IActionNavigateDown, IActionNavigateLeft, IActionGoToTopBottomOfList, IActionConfirm, IActionSubscribe, IActionSendPrivateMessageToThisUser, IActionDelete, IContextualActions
    {
        public StreamedContainer<Subreddit> Subs { get; private set; }

        public SubredditSubscriptionsWindow()
        {
        }

        public void Init()
        {
            var subreddits = Reddit.Account.MySubscribedSubreddits(25, "", "", "all", true, false, 0);

            Subs = new StreamedContainer<Subreddit>(subreddits, LoadSubsBefore, LoadSubsAfter);
            // Moves onto the first loaded entry; Activate falls back to "No subscriptions" when
            // Current() is null.
            Subs.Next();
        }

        public override void Activate()
        {
            Output.ClearAndWrite(Subs.Current()?.Name ?? "No subscriptions");
        }

        #region Navigate
        public bool NavigateUp()
        {
            // Returns true even when Previous reports no move; the name is spoken again only when
            // the position changed.
            if (Subs.Previous())
                Activate();

            return true;
        }

        public bool NavigateDown()
        {
            if (Subs.Next())
                Activate();

            return true;
        }

        public List<Subreddit> LoadSubsBefore(Subreddit sr)
        {
            if (sr == null)
            {
                return null;
            }

            // The boundary entry's Fullname is the paging anchor, placed in the argument slot that
            // LoadSubsAfter leaves empty. A null entry yields null instead of a request.
            return Reddit.Account.MySubscribedSubreddits(25, "", sr.Fullname, "all", true, false, 0);
        }

        public List<Subreddit> LoadSubsAfter(Subreddit sr)
        {
            if (sr == null)
            {
                return null;
            }

            return Reddit.Account.MySubscribedSubreddits(25, sr.Fullname, "", "all", true, false, 0);
        }

        public bool GoToTopOfList()
        {
            if (!Subs.IsFirst())
            {
                // The out value from First is discarded; only whether the list was already at its
                // first entry decides whether the name is spoken again.
                Subs.First(out _);
                Activate();
            }

            return true;
        }
        public bool GoToBottomOfList()
        {
            if (!Subs.IsLast())
            {
                Subs.Last(out _);
                Activate();
            }

            return true;
        }
        #endregion Navigate

        #region Actions

        public bool Subscribe()
        {
            if (!IsActive || Subs.Current() == null)
                return false;

            // UserIsSubscriber is a nullable bool, so only an explicit true counts as subscribed;
            // null falls through to a subscribe request.
            if(Subs.Current().SubredditData.UserIsSubscriber == true)
            {
                Output.ClearAndWrite("You are already subscribed");
                return true;
            }

            try
            {
                Subs.Current().Subscribe();
                // The flag is updated locally after a successful call, so GetContextualActions
                // offers Unsubscribe next without reloading the list.
                Subs.Current().SubredditData.UserIsSubscriber = true;
                Output.ClearAndWrite("Subscribed to R/" + Subs.Current().Name + ".");
            }
            catch(Exception e)
            {
                Output.ClearAndWrite("Failed to subscribe.");
            }

            return true;
        }

        public bool UnSubscribe()
        {
            if (!IsActive || Subs.Current() == null)
                return false;

            // Compares with false, so a null flag still sends an unsubscribe request.
            if (Subs.Current().SubredditData.UserIsSubscriber == !true)
            {
                Output.ClearAndWrite("You are already not subscribed");
                return true;
            }

            try
            {
                Subs.Current().Unsubscribe();
                Subs.Current().SubredditData.UserIsSubscriber = false;
                Output.ClearAndWrite("Unsubscribed from R/" + Subs.Current().Name + ". To undo, resubscribe.");
            }
            catch (Exception e)
            {
                Output.ClearAndWrite("Failed to unsubscribe.");
            }

            return true;
        }

        public bool Confirm()
        {
            if (!IsActive || Subs.Current() == null)
                return false;

            // The posts window takes this window's services and becomes active in the current tab,
            // with this window recorded as a waypoint for GoToLastWayPoint.
            var srWindow = new SubredditPostsWindow(Subs.Current(), SettingsManager).SetParentAndInterfaces(this);
            WindowManager.SetActiveWindowInCurrentTab(srWindow, setCurrentWindowAsWayPoint: true);

            return true;
        }

        public bool NavigateLeft()
        {
            if (!IsActive)
                return false;

            WindowManager.GoToLastWayPoint();
            return true;
        }

        public bool SendPrivateMessageToThisUser()
        {
            if (!IsActive || Subs == null || !Subs.HasItems())
                return false;

            // The recipient is the subreddit name with an "R/" prefix. Cancelling either prompt
            // speaks the active window again and returns false.
            string user = "R/" + Subs.Current().Name;

            Output.ClearAndWrite("Send a private message to " + user + ". Enter subject");
            if (!Input.CancellableGetString(out string subject))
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
                // Only send failures reach Telemetry, and the spoken error stays in place instead
                // of the window being spoken again.
                Telemetry.TrackException(e);
            }

            return true;
        }
        #endregion Actions

        public bool Delete()
        {
            if (!IsActive || Subs == null || !Subs.HasItems())
                return false;

            try
            {
                // Unsubscribe runs first, so the entry is removed from Subs only if the request
                // did not throw. Activate then speaks whatever entry Subs now treats as current.
                Subs.Current().Unsubscribe();
                Subs.RemoveCurrent();
                Activate();
            }
            catch (Exception e)
            {
                Output.ClearAndWrite("Failed to unsubscribe.");
            }

            return true;
        }

        public IEnumerable<MenuItem> GetContextualActions()
        {
            // With UserIsSubscriber null, both Subscribe and Unsubscribe are offered; true or
            // false offers just one of them.
            if (IsActive && Subs != null && Subs.HasItems() && Subs.Current().SubredditData.UserIsSubscriber != true)
                yield return new MenuItem("Subscribe") { Confirm = Subscribe, Tag = ActionType.Subscribe.ToString() };

            if (IsActive && Subs != null && Subs.HasItems() && Subs.Current().SubredditData.UserIsSubscriber != false)
                yield return new MenuItem("Unsubscribe") { Confirm = UnSubscribe, Tag = ActionType.Unsubscribe.ToString() };

            if (IsActive && Subs != null && Subs.HasItems())
                yield return new MenuItem("Send private message to this sub moderators") { Confirm = SendPrivateMessageToThisUser, Tag = ActionType.SendPrivateMessageToThisUser.ToString() };

            if (IsActive && Subs != null && Subs.HasItems())
                yield return new MenuItem("Confirm") { Confirm = Confirm, Tag = ActionType.Confirm.ToString() };

            if (IsActive && Subs != null && Subs.HasItems())
                yield return new MenuItem("Delete") { Confirm = Delete, Tag = ActionType.Delete.ToString() };

            if (IsActive)
                yield return new MenuItem("Navigate Left") { Confirm = NavigateLeft, Tag = ActionType.NavigateLeft.ToString() };

            // The navigation items are yielded whether or not the window is active.
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
        }
    }
}
