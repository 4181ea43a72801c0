/*
 * Acts as the signed-in user's home screen: a vertical menu of destinations plus actions that work
 * from anywhere, such as switching subreddit or user, searching and managing monitors. The menu is
 * built lazily on the first Activate into a StreamedContainer. Each destination item binds both
 * Confirm and Expand to the same GoTo method, which builds the child window with this window as
 * its parent, runs any Init it needs and makes it active in the current tab. ToggleMonitor and
 * GetContextualActions work out whether the Messages item is selected by comparing the current
 * item's Confirm delegate with GoToPrivateMessages.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;

using Reddit;
using Reddit.Controllers;
using Reddit.Exceptions;

using System;
using System.Collections.Generic;
using System.Linq;

namespace reddit_for_blind.Windows
{
    public class HomePageWindow : Window, IActionSwitchSubreddit, IActionInvokable, IActionSwitchToUserProfile, IActionNavigateUp, IActionNavigateDown, IActionSearch, IActionGoToTopBottomOfList, IActionConfirm, IActionNavigateRight, IActionGoToMonitorFeed, IActionToggleMonitoring, IActionViewWhatIsMonitored, IActionCycleMonitoringMode, IContextualActions
    {
        private StreamedContainer<MenuItem> menu = null;

        private List<MenuItem> BuildMenu()
        {
            // The greeting item reads Reddit.Account.Me, so building the menu needs a logged-in
            // account. It is created with neither a Confirm nor an Expand handler, unlike every
            // other item.
            List<MenuItem> newMenu = new List<MenuItem>() { new MenuItem("Hello, " + Reddit.Account.Me.Name),
                new MenuItem("Front page") { Confirm = GoToFrontPage, Expand = GoToFrontPage },
                new MenuItem("Messages") { Confirm = GoToPrivateMessages, Expand = GoToPrivateMessages },
                new MenuItem("My subscriptions") { Confirm = GoToSubscriptions, Expand = GoToSubscriptions },
                new MenuItem("My friends") { Confirm = GoToFriends, Expand = GoToFriends },
                new MenuItem("Monitored feed") { Confirm = GoToMonitorFeed, Expand = GoToMonitorFeed }, 
                new MenuItem("Overview") { Confirm = GoToOverview, Expand = GoToOverview },
                new MenuItem("Post history") { Confirm = GoToPostHistory, Expand = GoToPostHistory }, 
                new MenuItem("Comment history") { Confirm = GoToCommentHistory, Expand = GoToCommentHistory },  
                new MenuItem("Settings") { Confirm = GoToSettings, Expand = GoToSettings }};
            return newMenu;
        }

        bool GoToFrontPage()
        {
            var win = CreateFrontPage();
            WindowManager.SetActiveWindowInCurrentTab(win, true);
            // Moves the new window's cursor down once after it becomes active, so it starts on its
            // first entry. The same steps are repeated for the overview and both history windows.
            win.NavigateDown();
            return true;
        }

        bool GoToOverview()
        {
            var overview = new OverviewWindow(Reddit, Reddit.Account.Me, SettingsManager).SetParentAndInterfaces(this) as OverviewWindow;
            WindowManager.SetActiveWindowInCurrentTab(overview, true);
            overview.NavigateDown();
            return true;
        }

        bool GoToPostHistory()
        {
            var history = new PostHistoryWindow(Reddit.Account.Me, true, SettingsManager).SetParentAndInterfaces(this) as PostHistoryWindow;
            WindowManager.SetActiveWindowInCurrentTab(history, true);
            history.NavigateDown();
            return true;
        }

        bool GoToCommentHistory()
        {
            var history = new CommentHistoryWindow(Reddit.Account.Me, SettingsManager).SetParentAndInterfaces(this) as CommentHistoryWindow;
            WindowManager.SetActiveWindowInCurrentTab(history, true);
            history.NavigateDown();
            return true;
        }

        bool GoToSettings()
        {
            var win = new SettingsWindow(SettingsManager).SetParentAndInterfaces(this) as SettingsWindow;
            WindowManager.SetActiveWindowInCurrentTab(win, true);
            return true;
        }

        bool GoToPrivateMessages()
        {
            var win = new PrivateMessagesWindow().SetParentAndInterfaces(this) as PrivateMessagesWindow;
            // Init runs before activation because these windows read loaded data in Activate.
            // FriendsWindow.Activate, for example, would dereference its still-null friends
            // container.
            win.Init();
            WindowManager.SetActiveWindowInCurrentTab(win, true);
            return true;
        }

        bool GoToSubscriptions()
        {
            var win = new SubredditSubscriptionsWindow().SetParentAndInterfaces(this) as SubredditSubscriptionsWindow;
            win.Init();
            WindowManager.SetActiveWindowInCurrentTab(win, true);
            return true;
        }

        bool GoToFriends()
        {
            var win = new FriendsWindow().SetParentAndInterfaces(this) as FriendsWindow;
            win.Init();
            WindowManager.SetActiveWindowInCurrentTab(win, true);
            return true;
        }

        bool GoToMonitorFeed()
        {
            // An empty feed only produces a spoken hint. The method still returns true and changes
            // no window.
            if(MonitorManager.Feed.Count == 0)
            {
                Output.ClearAndWrite("The feed is empty. Make sure you have some monitors setup to track things like your inbox, subreddits, posts, comments.");
                return true;
            }
            // Returns false without acting when the active window's parent is already a
            // MonitorFeedWindow.
            if(WindowManager.ActiveWindow.Parent != null && WindowManager.ActiveWindow.Parent is MonitorFeedWindow)
            {
                return false;
            }
            // Re use existing feed if possible
            if (WindowManager.RewindTo(w => w is MonitorFeedWindow))
            {
                // With the Newest focus behaviour, the reused feed's cursor is moved to its first
                // entry before the window is re-announced.
                if(SettingsManager.UserSettings.MonitorFocusBehavior == MonitorFocusBehavior.Newest)
                {
                    (WindowManager.ActiveWindow as MonitorFeedWindow).MonitorManager.Feed.First();
                }
                WindowManager.ActiveWindow.Activate();
            }
            else
            {
                // A new feed window is parented to whatever window is active now, which is not
                // always this home page, so navigating back returns there.
                var monitorFeed = new MonitorFeedWindow(MonitorManager).SetParentAndInterfaces(WindowManager.ActiveWindow) as MonitorFeedWindow;
                if(SettingsManager.UserSettings.MonitorFocusBehavior == MonitorFocusBehavior.Newest)
                {
                    monitorFeed.MonitorManager.Feed.First();
                }
                WindowManager.SetActiveWindowInCurrentTab(monitorFeed, true);
            }
            return true;
        }

        public override void Activate()
        {
            // Lazy first activation. NavigateDown calls Next(), and on success it calls Activate
            // again. That second call finds menu set and announces the current item, so the
            // recursion goes only one level deep.
            if (menu == null)
            {
                menu = new StreamedContainer<MenuItem>(BuildMenu());
                NavigateDown();
            }
            else
            {
                Output.ClearAndWrite(menu.Current().Text);
            }
        }

        /// <summary>
        /// Unlike the list navigation in FriendsWindow, these two methods do not check IsActive.
        /// They always return true, and they re-announce only when the cursor actually moved.
        /// </summary>
        public bool NavigateUp()
        {
            MenuItem nextItem;
            if(menu.Previous(out nextItem))
            {
                Activate();
            }
            return true;
        }

        public bool NavigateDown()
        {
            MenuItem nextItem;
            if (menu.Next(out nextItem))
            {
                Activate();
            }
            return true;
        }

        public bool SwitchSubreddit()
        {
            Output.ClearAndWrite("Switch to R/");
            string subreddit;
            // The prompt uses an SRAutoComplete built on the same Reddit client. Cancelling
            // re-announces the active window and still returns true.
            if (!Input.CancellableGetString(out subreddit, new SRAutoComplete(Reddit)))
            {
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            try
            {
                // This call might throw an error. It doesn't retrieve anything about the subreddit, but we need the subreddit object without calling .About() below. Otherwise, we couldn't navigate to a subreddit with sort priviledges or see wiki pages which can only be viewed if logged in.
                var sr = Reddit.Subreddit(name: subreddit);

                // This, however, succeeds even if the subreddit is banned. Ugh. Catch NotFound exceptions and continue on if one is found.
                try
                {
                    sr = sr.About();
                }
                catch(RedditNotFoundException)
                {
                }

                // When the inner NotFound was swallowed, sr is still the object created before
                // About(), and it is used as it is.
                var win = CreateSubredditWindow(sr);
                WindowManager.SetActiveWindowInCurrentTab(win, true);
            }
            catch(Exception e) when (e is RedditForbiddenException || e is RedditNotFoundException || e is RedditBadRequestException)
            {
                Output.ClearAndWrite("That Subreddit doesn't exist. Remember that you can search for Subreddits");
            }
            catch(Exception)
            {
                Output.ClearAndWrite("Unknown error when trying to go to subreddit.");
            }
            
            return true;
        }

        public RedditFrontPageWindow CreateFrontPage(Window parent = null)
        {
            RedditFrontPageWindow win = new RedditFrontPageWindow(Reddit, SettingsManager);
            // A null parent falls back to whichever window is active at the moment of the call.
            return win.SetParentAndInterfaces(parent ?? WindowManager.ActiveWindow) as RedditFrontPageWindow;
        }

        public Window CreateSubredditWindow(Subreddit sr, Window parent = null)
        {
            SubredditPostsWindow win = new SubredditPostsWindow(sr, SettingsManager);
            return win.SetParentAndInterfaces(parent ?? WindowManager.ActiveWindow);
        }

        public bool Search()
        {
            Output.ClearAndWrite("Search posts on Reddit for ");
            string query;
            if(!Input.CancellableGetString(out query))
            {
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            // The results window is built first so that HasResults can be checked. When it has
            // none, it is never activated and the "No search results." message stays.
            var searchResults = new PostSearchResultsWindow(Reddit, null, query, SettingsManager);
            var win = searchResults.SetParentAndInterfaces(WindowManager.ActiveWindow) as PostSearchResultsWindow;
            if (!win.HasResults)
            {
                Output.ClearAndWrite("No search results.");
                return true;
            }
            WindowManager.SetActiveWindowInCurrentTab(win, true);
            win.NavigateDown();
            return true;
        }
        
        public bool GoToTopOfList()
        {
            if(menu.IsFirst())
            {
                return true;
            }
            menu.First();
            Activate();
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (menu.IsLast())
            {
                return true;
            }
            menu.Last();
            Activate();
            return true;
        }

        public bool Confirm()
        {
            // Runs the current item's own Confirm handler and passes its result through. For the
            // destination items that handler is one of the GoTo methods.
            return menu.Current().Confirm();
        }

        public bool NavigateRight()
        {
            return menu.Current().Expand();
        }

        public bool SwitchToUserProfile()
        {
            Output.ClearAndWrite("Switch to U/");
            string username;
            if (!Input.CancellableGetString(out username))
            {
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            try
            {
                // About() fetches the profile before any window change, so an unknown name fails
                // here and is reported by the filters below.
                var user = Reddit.User(username).About();
                var win = CreateUserWindow(user);
                WindowManager.SetActiveWindowInCurrentTab(win, true);
            }
            catch (Exception e) when (e is RedditForbiddenException || e is RedditNotFoundException || e is RedditBadRequestException)
            {
                Output.ClearAndWrite("That user does not exist.");
            }
            catch(Exception)
            {
                Output.ClearAndWrite("Unknown error when trying to go to user.");
            }

            return true;
        }

        public Window CreateUserWindow(User user, Window parent = null)
        {
            var userProfile = new UserWindow(user);
            return userProfile.SetParentAndInterfaces(parent ?? WindowManager.ActiveWindow);
        }

        /// <summary>
        /// The explicit interface implementation forwards to the private GoToMonitorFeed, so the
        /// same logic runs from the interface and from the menu item.
        /// </summary>
        bool IActionGoToMonitorFeed.GoToMonitorFeed()
        {
            return GoToMonitorFeed();
        }

        public bool ToggleMonitor()
        {
            if(!IsActive)
            {
                return false;
            }
            // Delegate equality is true only when the current item's Confirm is bound to this
            // instance's GoToPrivateMessages, that is, the Messages item. For any other item the
            // method returns false.
            if(menu.Current().Confirm == GoToPrivateMessages)
            {
                // A true result from MonitorUnread means the inbox is now tracked. The message
                // then says whether tracking is already live, depending on MonitorsEnabled.
                if(MonitorManager.MonitorUnread())
                {
                    Output.ClearAndWrite(MonitorManager.MonitorsEnabled ? "Tracking your inbox" : "Will track your inbox once monitors are enabled");
                }
                else
                {
                    Output.ClearAndWrite("No longer tracking your inbox");
                }
                return true;
            }
            return false;
        }

        public bool ViewWhatIsMonitored()
        {
            // Refuses with false when the management window is already the active one, so it is
            // never opened on top of itself.
            if(WindowManager.ActiveWindow is MonitorManagementWindow)
            {
                return false;
            }
            var mm = new MonitorManagementWindow(MonitorManager).SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(mm, true);
            return true;
        }

        public bool ToggleMonitorNotificationSound()
        {
            // ToggleSound returns the new state, and that state is what gets announced.
            // EnableOrDisableMonitors does the same with ToggleMonitors.
            if (MonitorManager.ToggleSound())
            {
                Output.ClearAndWrite("Sound on");
            }
            else
            {
                Output.ClearAndWrite("Sound off");
            }
            return true;
        }
       
        public bool EnableOrDisableMonitors()
        {
            if(MonitorManager.ToggleMonitors())
            {
                Output.ClearAndWrite("Monitors on");
            }
            else
            {
                Output.ClearAndWrite("Monitors off");
            }
            return true;
        }

        /// <summary>
        /// Global actions come first, then the monitor actions that apply, then Confirm and
        /// Navigate Right for items that set those handlers. The list movement entries come last
        /// and are hidden at the matching end of the menu. For example, on the first item neither
        /// Navigate Up nor Go to top is offered.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            yield return new MenuItem("Switch Subreddit") { Confirm = SwitchSubreddit, Tag = ActionType.SwitchSubreddit.ToString() };
            yield return new MenuItem("Switch to user profile") { Confirm = SwitchToUserProfile, Tag = ActionType.SwitchToUserProfile.ToString() };
            yield return new MenuItem("Search Reddit for posts") { Confirm = Search, Tag = ActionType.Search.ToString() };
            // IsActive is checked before menu.Current() is read here and below, so the per-item
            // entries are left out when the window is not active.
            if (IsActive && menu.Current().Confirm == GoToPrivateMessages)
            {
                yield return new MenuItem("Monitor / unmonitor inbox") { Confirm = ToggleMonitor, Tag = ActionType.ToggleMonitoring.ToString() };
            }
            if (MonitorManager.Feed.Count > 0)
            {
                yield return new MenuItem("Go to monitor feed") { Confirm = GoToMonitorFeed, Tag = ActionType.GoToMonitorFeed.ToString() };
            }
            if(!(WindowManager.ActiveWindow is MonitorManagementWindow))
            {
                yield return new MenuItem("View what is monitored") { Confirm = ViewWhatIsMonitored, Tag = ActionType.ViewWhatIsMonitored.ToString() };
            }
            yield return new MenuItem("Toggle monitors sound notification") { Confirm = ToggleMonitorNotificationSound, Tag = ActionType.ToggleMonitorNotificationSound.ToString() };
            yield return new MenuItem("Enable or disable monitors") { Confirm = EnableOrDisableMonitors, Tag = ActionType.EnableOrDisableMonitors.ToString() };

            if(IsActive && menu.Current().ConfirmWasSet)
            {
                yield return new MenuItem("Confirm") { Confirm = Confirm, Tag = ActionType.Confirm.ToString() }; 
            }
            if(IsActive && menu.Current().ExpandWasSet)
            {
                yield return new MenuItem("Navigate Right") { Confirm = NavigateRight, Tag = ActionType.NavigateRight.ToString() };
            }
            // Unlike the IsActive branches above, these checks read menu directly, so they assume
            // Activate has already built it.
            if(!menu.IsFirst())
            {
                yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            }
            if(!menu.IsLast())
            {
                yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            }
            if(!menu.IsFirst())
            {
                yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            }
            if(!menu.IsLast())
            {
                yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
            }
        }


    }
}
