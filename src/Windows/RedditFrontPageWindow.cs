/*
 * Lists posts from the subreddit object that reddit.Subreddit() returns, fetched 100 at a time in
 * the user's chosen sort, and opens each post in its own window as the user steps through them.
 * Posts sit in a StreamedContainer that calls LoadPostsBefore and LoadPostsAfter to pull
 * neighbouring pages, and both of these go through LoadPosts and its switch on selectedSort. Each
 * navigation method moves the container's cursor and, when it finds a post, opens a PostWindow
 * wired back to these same methods, so next and previous keep working from inside a post.
 * ChangeSort opens a picker whose choice reaches ApplySort, which replaces the container.
 */
using Reddit;
using Reddit.Controllers;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace reddit_for_blind.Windows
{
    public class RedditFrontPageWindow : Window, IActionNavigateUp, IActionNavigateDown, IActionGoToTopBottomOfList, IActionChangeSort, IContextualActions
    {
        public Subreddit SR { get; private set; }

        public Reddit.Things.RulesContainer SRRules { get; set; }

        public StreamedContainer<Post> SRPosts { get; private set; }

        /// <summary>
        /// The sort that every LoadPosts call switches on; it must be set before the first load,
        /// and ApplySort swaps it.
        /// </summary>
        private Option<SubredditPostsSort> selectedSort;


        public RedditFrontPageWindow(RedditClient reddit, ISettingsManager settings)
        {
            SR = reddit.Subreddit();
            // Picks the entry whose value matches the user's default sort, and First throws if
            // GetSorts has no such entry. This has to run before LoadPosts on the next line,
            // because LoadPosts reads selectedSort.
            selectedSort = GetSorts().First(o => o.Value == settings.UserSettings.DefaultRedditFrontPageSort);
            SRPosts = new StreamedContainer<Post>(LoadPosts(), LoadPostsBefore, LoadPostsAfter);
        }

        /// <summary>
        /// Fetches up to 100 posts in the current sort, anchored either before or after a post's
        /// Fullname but not both; with neither anchor it fetches the first page.
        /// </summary>
        public List<Post> LoadPosts(string before = "", string after = "")
        {
            if (!String.IsNullOrEmpty(before) && !String.IsNullOrEmpty(after))
                throw new InvalidOperationException("After and before cannot both be not empty.");

            switch (selectedSort.Value)
            {
                case SubredditPostsSort.Hot:
                    // Unlike New and Rising, GetHot takes an extra leading argument, passed here
                    // as an empty string, ahead of the after and before anchors.
                    return SR.Posts.GetHot("", after, before, 100);
                case SubredditPostsSort.New:
                    return SR.Posts.GetNew(after, before, 100);
                case SubredditPostsSort.Rising:
                    return SR.Posts.GetRising(after, before, 100);
                case SubredditPostsSort.Controversial:
                    // Controversial is fetched over the "all" window; the Top sorts below differ
                    // only in the window string they pass.
                    return SR.Posts.GetControversial("all", after, before, 100);
                case SubredditPostsSort.TopHour:
                    return SR.Posts.GetTop("hour", after, before, 100);
                case SubredditPostsSort.TopDay:
                    return SR.Posts.GetTop("day", after, before, 100);
                case SubredditPostsSort.TopWeek:
                    return SR.Posts.GetTop("week", after, before, 100);
                case SubredditPostsSort.TopMonth:
                    return SR.Posts.GetTop("month", after, before, 100);
                case SubredditPostsSort.TopYear:
                    return SR.Posts.GetTop("year", after, before, 100);
                case SubredditPostsSort.TopAll:
                    return SR.Posts.GetTop("all", after, before, 100);
                // A sort value that has no case in this switch throws here and loads nothing.
                default:
                    throw new NotSupportedException("Sort missing.");
            }   
        }

        public override void Activate()
        {
        }

        /// <summary>
        /// Moves the container back one post, loading an earlier page if needed, and opens that
        /// post. It returns true even when there is no earlier post, so the key still counts as
        /// handled.
        /// </summary>
        public bool NavigateUp()
        {
            if (!SRPosts.Previous(out var post, allowLoading: true))
                return true;

            var w = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(w, false, true);
            return true;
        }

        public bool NavigateDown()
        {
            if (!SRPosts.Next(out var post, allowLoading: true))
                return true;

            var w = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(w, false, true);
            return true;
        }

        /// <summary>
        /// Gives the new PostWindow delegates to this window's navigation methods, so the user can
        /// move between posts from inside one; parent defaults to this window.
        /// </summary>
        public Window CreatePostWindow(Post post, Window parent = null)
        {
            return new PostWindow(post, SettingsManager)
            {
                PreviousPost = NavigateUp,
                NextPost = NavigateDown,
                FirstPost = GoToTopOfList,
                LastPost = GoToBottomOfList
            }
                .SetParentAndInterfaces(parent ?? this);
        }

        /// <summary>
        /// The container calls this loader for posts before p and passes p's Fullname as the before
        /// anchor; a null p yields null with no output.
        /// </summary>
        public List<Post> LoadPostsBefore(Post p)
        {
            if (p == null)
                return null;

            return LoadPosts(p.Fullname);
        }

        /// <summary>
        /// Loader for posts after p; unlike LoadPostsBefore, a null p announces "No posts." before
        /// it returns null.
        /// </summary>
        public List<Post> LoadPostsAfter(Post p)
        {
            if (p == null)
            {
                Output.ClearAndWrite("No posts.");
                return null;
            }
            return LoadPosts("", p.Fullname);
        }

        /// <summary>
        /// Works like NavigateUp but jumps to the container's first post, and GoToBottomOfList
        /// below does the same for the last; both return true when no post is found.
        /// </summary>
        public bool GoToTopOfList()
        {
            if (!SRPosts.First(out var post, allowLoading: true))
                return true;

            var w = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(w, false, true);
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!SRPosts.Last(out var post, allowLoading: true))
                return true;

            var w = CreatePostWindow(post, this);
            WindowManager.SetActiveWindowInCurrentTab(w, false, true);
            return true;
        }

        /// <summary>
        /// Builds a new list of sort choices on each call, in the order the picker shows them. The
        /// constructor and ChangeSort both read it, so a sort missing here can neither be the
        /// default nor be picked.
        /// </summary>
        public static List<Option<SubredditPostsSort>> GetSorts()
        {
            return new List<Option<SubredditPostsSort>>()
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
        /// Opens a picker over all sorts with the current one selected and ApplySort as its
        /// callback, parented to whichever window is active at the time.
        /// </summary>
        public bool ChangeSort()
        {
            var w = new PickOptionWindow<SubredditPostsSort>(GetSorts(), selectedSort, ApplySort)
                .SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(w, true);
            return true;
        }

        public void ApplySort(Option<SubredditPostsSort> sort)
        {
            // Choosing the sort already in use returns to the last waypoint without reloading.
            if (selectedSort == sort)
            {
                WindowManager.GoToLastWayPoint(true);
                return;
            }

            // The new sort is tried first and rolled back if it yields no posts; in that case the
            // old sort and container stay in use.
            var previous = selectedSort;
            selectedSort = sort;

            if (LoadPosts().IsNullOrEmpty())
            {
                Output.ClearAndWrite("No posts with that sort.");
                selectedSort = previous;
                return;
            }

            // The container is rebuilt from a new LoadPosts call. The window then returns to the
            // last waypoint without activating it, and NavigateDown opens a post from the new
            // list.
            SRPosts = new StreamedContainer<Post>(LoadPosts(), LoadPostsBefore, LoadPostsAfter);
            WindowManager.GoToLastWayPoint(activateWayPoint: false);
            NavigateDown();
        }

        /// <summary>
        /// Yields the five actions this window offers, each tagged with its ActionType name.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            yield return new MenuItem("Change sort")
            {
                Confirm = ChangeSort,
                Tag = ActionType.ChangeSort.ToString()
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
