/*
 * Runs a post search, either across the site or inside one subreddit, and presents the results one
 * post at a time. The constructor takes the default sort from settings and fills a
 * StreamedContainer with the first page from SearchPosts. It gives the container
 * LoadSearchResultsBefore and LoadSearchResultsAfter as paging loaders. Navigation methods take a
 * post from the container and open a PostWindow wired back to them. ChangeSort opens a
 * single-choice picker whose pick reaches ApplySort, which swaps in new results only when the
 * search returns some.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using Reddit;
using Reddit.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace reddit_for_blind.Windows
{
    public class PostSearchResultsWindow : Window, IActionNavigateUp, IActionNavigateDown, IActionGoToTopBottomOfList, IActionChangeSort, IContextualActions
    {
        public bool HasResults => SearchResults.HasItems();
        public Subreddit SR { get; private set; }
        /// <summary>
        /// A null SR means a site-wide search; SearchPosts uses this to choose which search call to
        /// make.
        /// </summary>
        public bool SearchInSubReddit => SR != null;
        public string Q { get; }
        public StreamedContainer<Post> SearchResults { get; private set; }
        /// <summary>
        /// Read by GetSortParameter on every fetch, including the container's paging calls.
        /// </summary>
        Option<PostSearchSort> selectedSort;

        public PostSearchResultsWindow(RedditClient client, Subreddit sr, string q, ISettingsManager settings)
        {
            Reddit = client;
            SR = sr;
            this.Q = q;
            // First throws InvalidOperationException if the saved default sort is not among the
            // GetSorts options.
            selectedSort = GetSorts().First(o => o.Value == settings.UserSettings.DefaultPostSearchSort);
            SearchResults = new StreamedContainer<Post>(SearchPosts(q), LoadSearchResultsBefore, LoadSearchResultsAfter);
        }

        /// <summary>
        /// The before and after cursors are post fullnames, and at most one may be set; both empty
        /// asks for the first page. Both branches send the same sort, the time value "all" and the
        /// cursors.
        /// </summary>
        List<Post> SearchPosts(string q, string before = "", string after = "")
        {
            if (!string.IsNullOrEmpty(before) && !string.IsNullOrEmpty(after)) throw new InvalidOperationException("After and before cannot both be not empty.");
            if (SearchInSubReddit) return SR.Search(q, true, GetSortParameter(), "", false, null, "all", after, before);
            return Reddit.Search(Q, GetSortParameter(), "", false, null, "all", after, before);
        }

        /// <summary>
        /// Maps each PostSearchSort to its lowercase query value; for example, Comments gives
        /// "comments". Any value outside the five listed throws NotSupportedException.
        /// </summary>
        string GetSortParameter()
        {
            switch (selectedSort.Value)
            {
                case PostSearchSort.Relevance:
                    return "relevance";
                case PostSearchSort.Top:
                    return "top";
                case PostSearchSort.New:
                    return "new";
                case PostSearchSort.Hot:
                    return "hot";
                case PostSearchSort.Comments:
                    return "comments";
                default:
                    throw new NotSupportedException("search sort not known.");
            }
        }
        public override void Activate()
        {
        }

        public bool NavigateUp()
        {
            if (!this.SearchResults.Previous(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }
        public bool NavigateDown()
        {
            // At the end of the list, or with no results, this returns true without any message.
            if (!this.SearchResults.Next(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }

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
        /// The loader the container uses for posts before p; the post's fullname is passed as the
        /// before cursor.
        /// </summary>
        public List<Post> LoadSearchResultsBefore(Post p)
        {
            return SearchPosts(Q, p.Fullname, "");
        }

        public List<Post> LoadSearchResultsAfter(Post p)
        {
            return SearchPosts(Q, "", p.Fullname);
        }

        public bool GoToTopOfList()
        {
            if (!this.SearchResults.First(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }
        public bool GoToBottomOfList()
        {
            if (!this.SearchResults.Last(out var p, true)) return true;
            var window = CreatePostWindow(p, this);
            WindowManager.SetActiveWindowInCurrentTab(window);
            return true;
        }

        public static List<Option<PostSearchSort>> GetSorts()
        {
            return new List<Option<PostSearchSort>>
            {
                new Option<PostSearchSort>(nameof(PostSearchSort.New), PostSearchSort.New),
                new Option<PostSearchSort>(nameof(PostSearchSort.Relevance), PostSearchSort.Relevance),
                new Option<PostSearchSort>(nameof(PostSearchSort.Hot), PostSearchSort.Hot),
                new Option<PostSearchSort>(nameof(PostSearchSort.Comments), PostSearchSort.Comments),
                new Option<PostSearchSort>(nameof(PostSearchSort.Top), PostSearchSort.Top),
            };
        }
        /// <summary>
        /// The picker is given the current sort and calls ApplySort with the chosen option.
        /// </summary>
        public bool ChangeSort()
        {
            var window = new PickOptionWindow<PostSearchSort>(GetSorts(), selectedSort, ApplySort)
                .SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, true);
            return true;
        }
        public void ApplySort(Option<PostSearchSort> sort)
        {
            // When the same sort is picked, the window returns to the last waypoint without
            // searching again.
            if (selectedSort == sort)
            {
                WindowManager.GoToLastWayPoint(true);
                return;
            }
            // The new sort is set before searching because SearchPosts reads it from the field
            // through GetSortParameter.
            var oldOption = selectedSort;
            selectedSort = sort;
            var posts = SearchPosts(Q);
            if (posts.IsNullOrEmpty())
            {
                Output.ClearAndWrite("No search results with that sort.");
                // Restoring the old sort keeps the existing container's loaders paging with the
                // sort its posts came from; the old results stay in place.
                selectedSort = oldOption;
                return;
            }
            // Only a non-empty result replaces the list, and the first post is then opened through
            // NavigateDown.
            SearchResults = new StreamedContainer<Post>(posts, LoadSearchResultsBefore, LoadSearchResultsAfter);
            WindowManager.GoToLastWayPoint(false);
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
