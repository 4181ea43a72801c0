/*
 * Shows a user's post history one post at a time and lets the user move through the list. The
 * constructor takes the sort, top timeframe and filter from user settings. It then fills a
 * StreamedContainer with the first page from LoadPosts and gives it LoadPostsBefore and
 * LoadPostsAfter for paging. Each navigation action asks the container for a post and opens a
 * PostWindow that is wired back to these same navigation methods. ChangeSort opens a picker whose
 * result reaches ApplySort, which rebuilds the container from the new choices.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using Reddit.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace reddit_for_blind.Windows
{
    public class PostHistoryWindow : Window, IActionNavigateUp, IActionNavigateDown, IActionGoToTopBottomOfList, IActionChangeSort, IContextualActions
    {
        public User User { get; private set; }
        /// <summary>
        /// The three selected options are read by LoadPosts on every fetch, including the
        /// container's paging calls, so changing them changes every later page too.
        /// </summary>
        private Option selectedFilter;
        private Option selectedTopSortTimeframe;
        private Option selectedSort;
        public StreamedContainer<Post> PostHistory { get; private set; }
        /// <summary>
        /// Decides which filters GetFilters offers, so it must be set before GetFilters is first
        /// called.
        /// </summary>
        private bool isMe;

        /// <summary>
        /// Loads post history and determines filters, timeframes and sorts for this user.
        /// </summary>
        public PostHistoryWindow(User user, bool isMe, ISettingsManager settings)
        {
            User = user;
            // Assigned before the filter lookup below, because GetFilters reads isMe.
            this.isMe = isMe;
            // First throws InvalidOperationException if the saved default sort is not among the
            // GetSorts options; the timeframe lookup on the next line behaves the same way.
            selectedSort = GetSorts().First(o => (HistorySortWithNewForced)o.Value == settings.UserSettings.DefaultPostHistorySort);
            selectedTopSortTimeframe = GetTimeframes().First(o => (TopTimeframe)o.Value == settings.UserSettings.DefaultPostHistoryTopSortTimeframe);
            // Falls back to the first option, Submitted, because a saved default such as UpVoted
            // is missing from the list when isMe is false.
            selectedFilter = GetFilters().FirstOrDefault(o => (PostHistoryFilter)o.Value == settings.UserSettings.DefaultPostHistoryFilter) ?? GetFilters().First();
            // Built last because LoadPosts reads all three selections set above.
            PostHistory = new StreamedContainer<Post>(LoadPosts(), LoadPostsBefore, LoadPostsAfter);
        }

        /// <summary>
        /// The before and after cursors are post fullnames, and at most one may be set; both empty
        /// asks for the first page.
        /// </summary>
        public List<Post> LoadPosts(string before = "", string after = "")
        {
            if (!string.IsNullOrEmpty(before) && !string.IsNullOrEmpty(after)) throw new InvalidOperationException("After and before cannot both be not empty.");
            // The enum names are lowercased to form query values, so
            // HistorySortWithNewForced.NewForced becomes "newforced" and PostHistoryFilter.UpVoted
            // becomes "upvoted"; the timeframe is sent whatever the sort.
            var filter = selectedFilter.Value.ToString().ToLower();
            var sort = selectedSort.Value.ToString().ToLower();
            var timeframe = selectedTopSortTimeframe.Value.ToString().ToLower();
            return User.GetPostHistory(filter, 3, timeframe, 100, sort, after, before);
        }
        public override void Activate()
        {
        }

        /// <summary>
        /// Returns true even when there is no previous post, in which case nothing else happens.
        /// </summary>
        public bool NavigateUp()
        {
            if (!this.PostHistory.Previous(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }
        public bool NavigateDown()
        {
            if (!this.PostHistory.Next(out var p, true))
            {
                // A message appears only when the container has no items at all; at the end of a
                // non-empty list the call just returns.
                if (!this.PostHistory.HasItems()) Output.ClearAndWrite("No posts with this sort and filters.");
                return true;
            }
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }

        /// <summary>
        /// The delegates let the post window's previous, next, first and last actions step through
        /// this history. Each step opens the next post window under the same parent, which is
        /// parent or else this window.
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
        /// Passed to the container as the loader for posts before p. A null p gives null without a
        /// request; otherwise the fullname goes in positionally as the before cursor.
        /// </summary>
        public List<Post> LoadPostsBefore(Post p)
        {
            if (p == null) return null;
            return LoadPosts(p.Fullname);
        }

        public List<Post> LoadPostsAfter(Post p)
        {
            // Unlike LoadPostsBefore, a null post here also writes "No posts." before returning
            // null.
            if (p == null)
            {
                Output.ClearAndWrite("No posts.");
                return null;
            }
            return LoadPosts(after: p.Fullname);
        }

        public bool GoToTopOfList()
        {
            if (!this.PostHistory.First(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }
        public bool GoToBottomOfList()
        {
            if (!this.PostHistory.Last(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }

        public static List<Option> GetSorts()
        {
            return new List<Option>
            {
                new Option(nameof(HistorySortWithNewForced.New), HistorySortWithNewForced.New),
                new Option(nameof(HistorySortWithNewForced.Hot), HistorySortWithNewForced.Hot),
                new Option(nameof(HistorySortWithNewForced.Controversial), HistorySortWithNewForced.Controversial),
                new Option(nameof(HistorySortWithNewForced.NewForced), HistorySortWithNewForced.NewForced),
                new Option(nameof(HistorySortWithNewForced.Top), HistorySortWithNewForced.Top),
            };
        }
        public static List<Option> GetTimeframes()
        {
            return new List<Option>
            {
                new Option(nameof(TopTimeframe.Hour), TopTimeframe.Hour),
                new Option(nameof(TopTimeframe.Day), TopTimeframe.Day),
                new Option(nameof(TopTimeframe.Week), TopTimeframe.Week),
                new Option(nameof(TopTimeframe.Month), TopTimeframe.Month),
                new Option(nameof(TopTimeframe.Year), TopTimeframe.Year),
                new Option(nameof(TopTimeframe.All), TopTimeframe.All),
            };
        }
        /// <summary>
        /// With isMe the order is Submitted, UpVoted, DownVoted, Hidden, Gilded, Saved, Overview;
        /// otherwise it is only Submitted, Gilded, Overview.
        /// </summary>
        public List<Option> GetFilters()
        {
            var list = new List<Option>();
            list.Add(new Option(nameof(PostHistoryFilter.Submitted), PostHistoryFilter.Submitted));

            if (isMe)
            {
                list.Add(new Option(nameof(PostHistoryFilter.UpVoted), PostHistoryFilter.UpVoted));
                list.Add(new Option(nameof(PostHistoryFilter.DownVoted), PostHistoryFilter.DownVoted));
                list.Add(new Option(nameof(PostHistoryFilter.Hidden), PostHistoryFilter.Hidden));
            }
            list.Add(new Option(nameof(PostHistoryFilter.Gilded), PostHistoryFilter.Gilded));
            if (isMe)
            {
                list.Add(new Option(nameof(PostHistoryFilter.Saved), PostHistoryFilter.Saved));
            }
            list.Add(new Option(nameof(PostHistoryFilter.Overview), PostHistoryFilter.Overview));
            return list;
        }
        /// <summary>
        /// The three labels are the keys ApplySort reads. Renaming one without the other makes the
        /// dictionary lookup throw KeyNotFoundException. The current selections are passed along
        /// with each option list.
        /// </summary>
        public List<Slider> GetSliders()
        {
            return new List<Slider>
            {
                new Slider("Sort", GetSorts(), selectedSort),
                new Slider("Top sort timeframe", GetTimeframes(), selectedTopSortTimeframe),
                new Slider("Filter", GetFilters(), selectedFilter)
            };
        }
        public bool ChangeSort()
        {
            // ApplySort is given as the callback that receives the picked options keyed by slider
            // label.
            var window = new PickOptionsWindow(GetSliders(), ApplySort)
                .SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, true);
            return true;
        }
        public void ApplySort(Dictionary<string, Option> settings)
        {
            var sort = settings["Sort"];
            var topSortTimeFrame = settings["Top sort timeframe"];
            var filter = settings["Filter"];
            // When nothing changed, the window returns to the last waypoint without reloading.
            if (selectedSort == sort && selectedTopSortTimeframe == topSortTimeFrame && selectedFilter == filter)
            {
                WindowManager.GoToLastWayPoint(true);
                return;
            }
            (selectedSort, selectedTopSortTimeframe, selectedFilter) = (sort, topSortTimeFrame, filter);
            // The fields are assigned first because LoadPosts reads them. The new container
            // replaces the old one even when the page is empty; NavigateDown then reports "No
            // posts with this sort and filters."
            var posts = LoadPosts();
            PostHistory = new StreamedContainer<Post>(posts, LoadPostsBefore, LoadPostsAfter);
            WindowManager.GoToLastWayPoint(true);
            this.NavigateDown();
        }

        public IEnumerable<MenuItem> GetContextualActions()
        {
            // Each menu item confirms through the same method as its direct action and carries the
            // ActionType name as its tag.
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
