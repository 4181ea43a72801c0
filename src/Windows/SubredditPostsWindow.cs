/*
 * Shows one subreddit's posts as a paged stream for a screen-reader client, and opens each post in
 * its own window that steps back through this list. The constructor picks the starting sort from
 * user settings, builds a StreamedContainer from a first page (or from one given post), and
 * fetches the rules. LoadPosts is the single loader: the container calls back into LoadPostsBefore
 * and LoadPostsAfter to page, and ApplySort reuses it after a sort change. The navigation methods
 * move the container's cursor and open a PostWindow whose previous, next, first and last delegates
 * point back here. The other actions handle search, subscribing, messaging, monitoring and the
 * contextual menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Reddit.Controllers;
using System.Linq;
using reddit_for_blind.Models;
using Reddit.Things;
using System.Text;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Enums;
using Post = Reddit.Controllers.Post;
using Subreddit = Reddit.Controllers.Subreddit;

namespace reddit_for_blind.Windows
{
    public class SubredditPostsWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionSearch, IActionNewPost,
        IActionOpenOnline, IActionGoToTopBottomOfList, IActionSubscribe, IActionChangeSort, IActionSendPrivateMessageToThisUser, IActionToggleMonitoring,
        IContextualActions
    {
        /// <summary>
        /// Current sort option. It is read by every LoadPosts call, so changing it changes what
        /// later paging fetches.
        /// </summary>
        private Option<SubredditPostsSort> selectedSort;
        /// <summary>
        /// Set to true once NavigateDown or GoToBottomOfList has opened a post. ApplySort reads it
        /// to choose between opening the next post and re-announcing this window.
        /// </summary>
        private bool initialLoad = false;
        /// <summary>
        /// Paged stream of posts. ApplySort replaces it wholesale when a new sort returns posts.
        /// </summary>
        public StreamedContainer<Post> SRPosts { get; private set; }

        public Subreddit SR { get; private set; }
        /// <summary>
        /// Stays null when fetching the rules threw, and Activate then skips the rules section.
        /// </summary>
        public RulesContainer SRRules { get; set; }

        public SubredditPostsWindow(Subreddit sr, ISettingsManager settings, Post initialPost = null)
        {
            SR = sr;
            // First throws if no option in GetSorts carries the configured default sort.
            selectedSort = GetSorts().First(o => o.Value == settings.UserSettings.DefaultSubredditPostsSort);
            // With an initial post, the stream starts from that single post and pages outward
            // through the callbacks. Without one, it starts from the first page of the selected
            // sort.
            SRPosts = new StreamedContainer<Post>(initialPost != null ? new List<Post> { initialPost } : LoadPosts(), LoadPostsBefore, LoadPostsAfter);

            // Places the cursor on the given post, matched by Fullname, so navigation begins from
            // it.
            if (initialPost != null)
                SRPosts.SelectFromLoaded(p => p.Fullname == initialPost.Fullname);

            // A failed rules request is swallowed so the window still opens.
            try
            {
                SRRules = SR.GetRules();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Empty cursors fetch the first page. A before cursor fetches the page above that post and
        /// an after cursor the page below it, so at most one may be set.
        /// </summary>
        public List<Post> LoadPosts(string before = "", string after = "")
        {    
            if (!string.IsNullOrEmpty(before) && !string.IsNullOrEmpty(after))
                throw new InvalidOperationException("After and before cannot both be not empty.");

            switch (selectedSort.Value)
            {
                case SubredditPostsSort.Hot:
                    return SR.Posts.GetHot(after: after, before: before);
                case SubredditPostsSort.New:
                    return SR.Posts.GetNew(after: after, before: before);
                case SubredditPostsSort.Rising:
                    return SR.Posts.GetRising(after: after, before: before);
                case SubredditPostsSort.Controversial:
                    // Controversial is always requested over the "all" time range. The Top sorts
                    // below differ only in the range string they pass.
                    return SR.Posts.GetControversial("all", after: after, before: before);
                case SubredditPostsSort.TopHour:
                    return SR.Posts.GetTop("hour", after: after, before: before);
                case SubredditPostsSort.TopDay:
                    return SR.Posts.GetTop("day", after: after, before: before);
                case SubredditPostsSort.TopWeek:
                    return SR.Posts.GetTop("week", after: after, before: before);
                case SubredditPostsSort.TopMonth:
                    return SR.Posts.GetTop("month", after: after, before: before);
                case SubredditPostsSort.TopYear:
                    return SR.Posts.GetTop("year", after: after, before: before);
                case SubredditPostsSort.TopAll:
                    return SR.Posts.GetTop("all", after: after, before: before);
                default:
                    throw new NotSupportedException("Sort missing.");
            }
        }

        /// <summary>
        /// Announces the subreddit, then appends numbered rules. An entry reads "1. ShortName:
        /// Description" with "Violation reason: ..." on the next line.
        /// </summary>
        public override void Activate()
        {
            Output.ClearAndWrite("Now on R/" + SR.Name);

            if (SRRules != null)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine();
                // With no rules an empty line is written instead of the heading.
                sb.AppendLine(SRRules.Rules.Any() ? "Rules" : "");
                int i = 1;
                foreach (Rule rule in SRRules.Rules)
                    sb.AppendLine($"{i++}. {rule.ShortName}: {rule.Description}\nViolation reason: {rule.ViolationReason}");

                Output.Write(sb.ToString());
            }
        }

        public bool NavigateUp()
        {
            // When there is no earlier post, nothing opens, but the key still counts as handled.
            if (!SRPosts.Previous(out Post p, true))
            {
                return true;
            }

            var window = this.CreatePostWindow(p, this);

            // The post window replaces this one in the tab without becoming a waypoint, so
            // stepping from post to post does not stack waypoints.
            this.WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: false, activateWindow: true);

            return true;
        }

        public bool NavigateDown()
        {
            if (!SRPosts.Next(out Post p, true))
            {
                return true;
            }

            var window = this.CreatePostWindow(p, this);
            this.WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: false, activateWindow: true);
            initialLoad = true;
            return true;
        }

        /// <summary>
        /// Wires the post view's previous, next, first and last commands to this window's methods,
        /// so moving inside a post walks this subreddit's stream. The parent defaults to this
        /// window.
        /// </summary>
        public Window CreatePostWindow(Post post, Window parent = null)
        {
            return new PostWindow(post, SettingsManager)
            {
                PreviousPost = NavigateUp,
                NextPost = NavigateDown,
                FirstPost = GoToTopOfList,
                LastPost = GoToBottomOfList
            }.SetParentAndInterfaces(parent ?? this);
        }

        /// <summary>
        /// Paging callback for the stream. A null anchor means there is nothing above it, and null
        /// is returned to signal the end.
        /// </summary>
        public List<Post> LoadPostsBefore(Post p)
        {
            if(p == null)
            {
                return null; // no more.
            }

            return LoadPosts(before: p.Fullname); // get posts before this one.
        }

        /// <summary>
        /// A null anchor here also announces "No posts." before ending the stream.
        /// </summary>
        public List<Post> LoadPostsAfter(Post p)
        {
            if (p == null)
            {
                Output.ClearAndWrite("No posts.");
                return null; // no more.
            }

            return LoadPosts(after: p.Fullname); // get posts after this one.
        }

        /// <summary>
        /// Returns false only when there is no subreddit. Cancelling the prompt re-activates the
        /// current window so its text is read again.
        /// </summary>
        public bool Search()
        {
            if (SR == null)
                return false;

            Output.ClearAndWrite($"Search on R/{SR.Name} for ");
            if (!Input.CancellableGetString(out string postNameToLookFor))
            {
                WindowManager.ActiveWindow.Activate();
                return true;
            }

            // The results window is parented to whatever window is active, but it only becomes
            // active when it has results.
            PostSearchResultsWindow window = new PostSearchResultsWindow(Reddit, SR, postNameToLookFor, SettingsManager)
                .SetParentAndInterfaces(WindowManager.ActiveWindow) as PostSearchResultsWindow;

            if (!window.HasResults)
            {
                Output.ClearAndWrite("No search results.");
                return true;
            }

            WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: true, activateWindow: true);
            // The results window starts before its first item, so one step down reads the first
            // result.
            window.NavigateDown(); // go down to the first item which actually now shows something.
            return true;
        }

        public bool NewPost()
        {
            return true;
        }

        /// <summary>
        /// Opens the submit page in the default browser. The subreddit URL is joined directly with
        /// "submit", so a URL of /r/example/ gives the site base followed by /r/example/submit.
        /// Nothing happens when the URL is empty.
        /// </summary>
        public bool NewPostOnline()
        {
            if (SR != null)
            {
                if (!string.IsNullOrEmpty(SR.URL))
                {
                    string submitUrl = RedditAppConstants.RedditUrl + SR.URL + "submit";
                    Process.Start(new ProcessStartInfo(submitUrl) { UseShellExecute = true });
                }
            }
            return true;
        }

        /// <summary>
        /// Only acts while this window is active.
        /// </summary>
        public bool OpenOnline()
        {
            if (!IsActive)
                return false;
            
            // ?? binds looser than +, so the fallback is "/r/" + name and is used only when URL is
            // null. An empty URL is kept as is.
            string _out = SR.URL ?? "/r/" + SR.Name;
            string url = RedditAppConstants.RedditUrl + _out;
            
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return true;
        }

        public bool GoToTopOfList()
        {
            if (!SRPosts.First(out Post p, true))
            {
                return true;
            }

            var window = this.CreatePostWindow(p, this);

            this.WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: false, activateWindow: true);

            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!SRPosts.Last(out Post p, true))
            {
                return true;
            }

            var window = this.CreatePostWindow(p, this);
            this.WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: false, activateWindow: true);
            initialLoad = true;
            return true;
        }

        /// <summary>
        /// UserIsSubscriber is nullable: only an explicit true counts as already subscribed, so an
        /// unknown state tries to subscribe. Any exception, from the check or the request, yields
        /// the failure message.
        /// </summary>
        public bool Subscribe()
        {
            try
            {
                if (SR.SubredditData.UserIsSubscriber == true)
                {
                    Output.ClearAndWrite("Already subscribed to R/" + SR.Name);
                    return true;
                }

                SR.Subscribe();
                // The cached flag is updated after success so the contextual menu offers the
                // opposite action without reloading the subreddit.
                SR.SubredditData.UserIsSubscriber = true;
                Output.ClearAndWrite("Subscribed to R/" + SR.Name);
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Failed to subscribe.");
            }

            return true;
        }

        public bool UnSubscribe()
        {
            try
            {
                // Only an explicit false counts as not subscribed, so an unknown state tries to
                // unsubscribe.
                if (SR.SubredditData.UserIsSubscriber == false)
                {
                    Output.ClearAndWrite("You are not subscribed to R/" + SR.Name);
                    return true;
                }

                SR.Unsubscribe();
                SR.SubredditData.UserIsSubscriber = false;
                Output.ClearAndWrite("Unsubscribed from R/" + SR.Name);
            }
            catch (Exception)
            {
                Output.ClearAndWrite("Failed to unsubscribe.");
            }

            return true;
        }

        /// <summary>
        /// To prevent code duplication.
        /// </summary>
        public static List<Option<SubredditPostsSort>> GetSorts()
        {
            return new List<Option<SubredditPostsSort>>
            {
                new Option<SubredditPostsSort>("New", SubredditPostsSort.New),
                new Option<SubredditPostsSort>("Hot", SubredditPostsSort.Hot),
                new Option<SubredditPostsSort>("Rising", SubredditPostsSort.Rising),
                new Option<SubredditPostsSort>("Controversial", SubredditPostsSort.Controversial),
                new Option<SubredditPostsSort>("Top of the hour", SubredditPostsSort.TopHour),
                new Option<SubredditPostsSort>("Top today", SubredditPostsSort.TopDay),
                new Option<SubredditPostsSort>("Top this week", SubredditPostsSort.TopWeek),
                new Option<SubredditPostsSort>("Top this month", SubredditPostsSort.TopMonth),
                new Option<SubredditPostsSort>("Top this year", SubredditPostsSort.TopYear),
                new Option<SubredditPostsSort>("Top of all time", SubredditPostsSort.TopAll),
            };
        }

        /// <summary>
        /// The picker is parented to the active window and set as a waypoint, so ApplySort can
        /// return to it with GoToLastWayPoint.
        /// </summary>
        public bool ChangeSort()
        {
            var window = new PickOptionWindow<SubredditPostsSort>(GetSorts(), selectedSort, ApplySort).SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, setCurrentWindowAsWayPoint: true, activateWindow: true);

            return true;
        }

        /// <summary>
        /// Callback from the sort picker. An option equal to the current one (compared with ==)
        /// just returns to the waypoint.
        /// </summary>
        public void ApplySort(Option<SubredditPostsSort> sort)
        {
            if (selectedSort == sort)
            {
                WindowManager.GoToLastWayPoint(true);
                return; // nothing to do
            }

            // The old sort is kept so it can be restored when the new sort returns no posts. The
            // stream is left unchanged in that case.
            Option<SubredditPostsSort> oldSelectedSort = selectedSort;
            selectedSort = sort;
            var newPosts = LoadPosts();

            if (newPosts.IsNullOrEmpty())
            {
                Output.ClearAndWrite("No posts with that sort.");
                selectedSort = oldSelectedSort;
                return;
            }

            // A new stream is built with the same paging callbacks, which now load with the new
            // sort.
            SRPosts = new StreamedContainer<Post>(newPosts, LoadPostsBefore, LoadPostsAfter);

            WindowManager.GoToLastWayPoint();
            
            // activate now will activate an empty window, since the current one doesn't exist.
            if (initialLoad)
                NavigateDown();
            else
                Activate();
        }

        /// <summary>
        /// Offered only while no post is selected. The message goes to "R/name" as the recipient.
        /// Cancelling either prompt re-activates the current window and returns false. A send error
        /// is reported, tracked through Telemetry, and still returns true.
        /// </summary>
        public bool SendPrivateMessageToThisUser()
        {
            if (SRPosts != null && SRPosts.Current() != null)
                return false;

            var subredditName = $"R/{SR.Name}";
            Output.ClearAndWrite($"Send a private message to {subredditName}. Enter subject");

            if (!Input.CancellableGetString(out var subject))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }

            Output.ClearAndWrite("Enter Body");

            if (!Input.CancellableGetStringMultiline(out var body))
            {
                WindowManager.ActiveWindow.Activate();
                return false;
            }

            try
            {
                Reddit.Account.Messages.Compose(subredditName, subject, body);
                WindowManager.ActiveWindow.Activate();
                return true;
            }
            catch (Exception e)
            {
                Output.ClearAndWrite("An error occured while trying to send the message. Make sure that their account settings accept private messages.");
                Telemetry.TrackException(e);
                return true;
            }
        }

        /// <summary>
        /// A true result from MonitorSubreddit is reported as tracking the current sort, and false
        /// as no longer tracking it. The wording also depends on whether monitors are enabled
        /// globally.
        /// </summary>
        public bool ToggleMonitor()
        {
            if (MonitorManager.MonitorSubreddit(SR, selectedSort.Value))
            {
                Output.ClearAndWrite(MonitorManager.MonitorsEnabled
                    ? $"Tracking {selectedSort.Value} posts on R/{SR.Name}"
                    : $"Will track {selectedSort.Value} posts on R/{SR.Name} once monitors are enabled");
            }
            else
                Output.ClearAndWrite($"No longer tracking {selectedSort.Value} posts on R/{SR.Name}");

            return true;
        }

        /// <summary>
        /// Items are yielded lazily, so each conditional reflects the window's state when the menu
        /// is enumerated. Each Tag carries the matching ActionType name.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (SR != null)
                yield return new MenuItem($"Search R/{SR.Name} for posts")
                {
                    Confirm = Search,
                    Tag = ActionType.Search.ToString()
                };

            // Without a URL, a blank item with the same tag and no Confirm is yielded in place of
            // the action.
            if (SR != null && !string.IsNullOrEmpty(SR.URL))
                yield return new MenuItem($"New post online")
                {
                    Confirm = NewPostOnline,
                    Tag = ActionType.NewPostOnline.ToString()
                };
            else yield return new MenuItem($"")
            {
                Tag = ActionType.NewPostOnline.ToString()
            };

            yield return new MenuItem($"Change sort")
            {
                Confirm = ChangeSort,
                Tag = ActionType.ChangeSort.ToString()
            };

            // Messaging the moderators is only offered while no post is selected, matching the
            // check in SendPrivateMessageToThisUser.
            if (SRPosts == null || SRPosts.Current() == null)
            {
                yield return new MenuItem($"Send private message to this Subreddit moderators")
                {
                    Confirm = SendPrivateMessageToThisUser,
                    Tag = ActionType.SendPrivateMessageToThisUser.ToString()
                };
            }

            // When UserIsSubscriber is null, both this check and the next one pass, so Subscribe
            // and Unsubscribe are both offered.
            if (SR.SubredditData.UserIsSubscriber != true)
                yield return new MenuItem("Subscribe")
                {
                    Confirm = Subscribe,
                    Tag = ActionType.Subscribe.ToString()
                };
            if (SR.SubredditData.UserIsSubscriber != false)
                yield return new MenuItem("Unsubscribe")
                {
                    Confirm = UnSubscribe,
                    Tag = ActionType.Unsubscribe.ToString()
                };

            // Mirrors the IsActive check in OpenOnline.
            if (IsActive)
                yield return new MenuItem("Open online")
                {
                    Confirm = OpenOnline,
                    Tag = ActionType.OpenOnline.ToString()
                };

            yield return new MenuItem("Monitor / Unmonitor")
            {
                Confirm = ToggleMonitor,
                Tag = ActionType.ToggleMonitoring.ToString()
            };

            yield return new MenuItem("Navigate Up")
            {
                Confirm = NavigateUp,
                Tag = ActionType.NavigateUp.ToString()
            };

            yield return new MenuItem("Navigate Down")
            {
                Confirm = NavigateDown,
                Tag = ActionType.NavigateDown.ToString()
            };

            yield return new MenuItem("Go to top")
            {
                Confirm = GoToTopOfList,
                Tag = ActionType.GoToTopOfList.ToString()
            };

            yield return new MenuItem("Go to bottom")
            {
                Confirm = GoToBottomOfList,
                Tag = ActionType.GoToBottomOfList.ToString()
            };
        }
    }
}
