/*
 * Shows the monitor feed one item at a time by opening a child window for the current item: a
 * PostWindow, CommentWindow or PrivateMessagesWindow, chosen by the item's runtime type.
 * Navigation moves the MonitorManager feed cursor and opens a window for the new item only when
 * the move succeeds. Activate reopens a window for whatever item the feed currently holds. This
 * window keeps no list of its own; the feed holds all position state.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using System.Collections.Generic;

namespace reddit_for_blind.Windows
{
    public class MonitorFeedWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown,
	 IActionGoToTopBottomOfList, IActionNavigateLeft, IActionNavigateRight, IContextualActions
    {
        public MonitorFeedWindow(MonitorManager monitor)
        {
            // Every other member reads the feed through this inherited property.
            MonitorManager = monitor;
        }
        public override void Activate()
        {
                // Activate speaks nothing itself; it replaces the tab's active window with a child
                // window for the current feed item.
                HandleItemDisplay(MonitorManager.Feed.Current());
        }
        /// <summary>
        /// Each of these three helpers pairs one feed item with this window's Reddit client in a
        /// template context.
        /// </summary>
        private PostTemplateContext GetPostContext(Reddit.Controllers.Post p)
        {
            return new PostTemplateContext()
            {
                Post = p,
                Client = this.Reddit
            };
        }
        private CommentTemplateContext GetCommentContext(Reddit.Controllers.Comment c)
        {
            return new CommentTemplateContext()
            {
                Comment = c,
                Client = this.Reddit
            };
        }
        private MessageTemplateContext GetMessageContext(Reddit.Things.Message m)
        {
            return new MessageTemplateContext()
            {
                Message = m,
                Client = this.Reddit
            };
        }

        /// <summary>
        /// Types are tested in order post, comment, message; any other object is ignored and the
        /// active window stays as it is.
        /// </summary>
        public void HandleItemDisplay(object item)
        {
            if (item is Reddit.Controllers.Post post)
            {
                // SetParentAndInterfaces links the new window to this one, making this window its
                // parent.
                Window win = new PostWindow(post, SettingsManager).SetParentAndInterfaces(this);
                WindowManager.SetActiveWindowInCurrentTab(win, false, true);
            }
            else if (item is Reddit.Controllers.Comment comment)
            {
                Window win = new CommentWindow(comment, false).SetParentAndInterfaces(this);
                WindowManager.SetActiveWindowInCurrentTab(win, false, true);
            }
            else if (item is Reddit.Things.Message message)
            {
                Window win = new PrivateMessagesWindow(message).SetParentAndInterfaces(this);
                WindowManager.SetActiveWindowInCurrentTab(win, false, true);
            }
        }

        public bool NavigateUp()
        {
            // When the feed cannot move back, nothing is displayed and the call still reports
            // true.
            if (!MonitorManager.Feed.Previous(out object currentItem, false))
            {
                return true;
            }
            HandleItemDisplay(currentItem);
            return true;
        }
        public bool NavigateDown()
        {
            // Same pattern as NavigateUp: a new window opens only after a successful move.
            if (!MonitorManager.Feed.Next(out object currentItem, false))
            {
                return true;
            }
            HandleItemDisplay(currentItem);
            return true;
        }
        public bool GoToTopOfList()
        {
            // First and Last follow the same pattern, showing an item only when the feed reports
            // success.
            if (!MonitorManager.Feed.First(out object currentItem, false))
            {
                return true;
            }
            HandleItemDisplay(currentItem);
            return true;
        }
        public bool GoToBottomOfList()
        {
            if (!MonitorManager.Feed.Last(out object currentItem, false))
            {
                return true;
            }
            HandleItemDisplay(currentItem);
            return true;
        }
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive)
            {
                // These empty-text entries bind left and right to the no-op handlers below and
                // appear only while the window is active.
                yield return new MenuItem("") { Confirm = NavigateLeft, Tag = ActionType.NavigateLeft.ToString() };
                yield return new MenuItem("") { Confirm = NavigateRight, Tag = ActionType.NavigateRight.ToString() };
            }
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
        }

        /// <summary>
        /// Left and right have no effect here and always return true.
        /// </summary>
        public bool NavigateLeft()
        {
            return true;
        }

        public bool NavigateRight()
        {
            return true;
        }
    }
}
