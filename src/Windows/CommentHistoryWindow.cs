/*
 * Lets the user step through a user's comment history one comment at a time, opening each as a
 * child CommentWindow in the current tab. Comments come in pages from User.GetCommentHistory, held
 * in a StreamedContainer that calls LoadCommentsBefore and LoadCommentsAfter with an anchor
 * comment to fetch neighbouring pages. The chosen sort and top timeframe live in two Option
 * fields; changing them through the options window rebuilds the container. Every navigation method
 * returns true, so the action counts as handled even when nothing moves.
 */
using Reddit.Controllers;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace reddit_for_blind.Windows
{
    public class CommentHistoryWindow : Window, IActionNavigateUp, IActionNavigateDown, IActionGoToTopBottomOfList, IActionChangeSort, IContextualActions
    {
        public User User { get; private set; }

        // Container with the comment history
        // Full container
        public StreamedContainer<Comment> CommentHistory { get; private set; }

        /// <summary>
        /// The first page is fetched here, so building the window already queries the API; First
        /// throws if the saved default sort or timeframe has no matching option.
        /// </summary>
        public CommentHistoryWindow(User user, Interfaces.Managers.ISettingsManager settings)
        {
            User = user;
            selectedSort = GetSorts().First(o => (HistorySort)o.Value == settings.UserSettings.DefaultCommentHistorySort);
            selectedTopSortTimeframe = GetTimeframes().First(o => (TopTimeframe)o.Value == settings.UserSettings.DefaultCommentHistoryTopSortTimeframe);
            CommentHistory = new StreamedContainer<Comment>(LoadComments(), LoadCommentsBefore, LoadCommentsAfter, null);
        }

        // If before is different than empty, then it will load the before
        // If after is different than empty, then it will load the after
        // Cannot be both not empty
        public List<Comment> LoadComments(string before = "", string after = "")
        {
            // Only one paging anchor is allowed per request, since a page lies either before or
            // after a given comment.
            if (!string.IsNullOrEmpty(before) && !string.IsNullOrEmpty(after))
                throw new InvalidOperationException("After and before cannot both be not empty.");
            // Parse options
            var sort = selectedSort.Value.ToString().ToLower();
            // Enum names are lowercased for the request, for example HistorySort.Controversial
            // gives "controversial" and TopTimeframe.All gives "all".
            var topSortTimeframe = selectedTopSortTimeframe.Value.ToString().ToLower();
            return User.GetCommentHistory(3, topSortTimeframe, 100, sort, after, before);
        }

        /// <summary>
        /// Nothing is spoken on activation; content appears once navigation opens a comment window.
        /// </summary>
        public override void Activate()
        {
        }

        // Navigation functions
        public bool NavigateUp()
        {
            // When no earlier comment can be reached, the currently open comment stays active.
            if (!CommentHistory.Previous(out var newCom, allowLoading: true))
                return true;
            var newWindow = CreateCommentWindow(newCom);
            WindowManager.SetActiveWindowInCurrentTab(newWindow, false);
            return true;
        }

        public bool NavigateDown()
        {
            if (!CommentHistory.Next(out var newCom, allowLoading: true))
            {
                // The message is spoken only when the container holds no items at all, so an empty
                // history for this sort is announced while the end of a non-empty list stays
                // silent.
                if (!CommentHistory.HasItems())
                    Output.ClearAndWrite("No comments with this sort.");
                return true;
            }
            var newWindow = CreateCommentWindow(newCom);
            WindowManager.SetActiveWindowInCurrentTab(newWindow, false);
            return true;
        }

        public Window CreateCommentWindow(Comment comment, Window parent=null)
        {
            // Each step builds a fresh comment window; the parent defaults to this history window.
            var commentWindow = new CommentWindow(comment, isOrphan: false);
            return commentWindow.SetParentAndInterfaces(parent: parent ?? this);
        }

        public List<Comment> LoadCommentsBefore(Comment c)
        {
            // Without an anchor there is nothing to page from, so null is returned.
            if (c == null)
                return null;
            return LoadComments(before: c.Fullname);
        }

        public List<Comment> LoadCommentsAfter(Comment c)
        {
            if (c == null)
            {
                // A null anchor is announced to the user before returning null.
                Output.ClearAndWrite("No comments.");
                return null;
            }
            return LoadComments(after: c.Fullname);
        }

        public bool GoToTopOfList()
        {
            if (!CommentHistory.First(out var newCom, allowLoading: true))
                return true;
            var newWindow = CreateCommentWindow(newCom);
            WindowManager.SetActiveWindowInCurrentTab(newWindow, false);
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!CommentHistory.Last(out var newCom, allowLoading: true))
                return true;
            var newWindow = CreateCommentWindow(newCom);
            WindowManager.SetActiveWindowInCurrentTab(newWindow, false);
            return true;
        }
        /// <summary>
        /// New Option instances are created on each call; the display names are what the slider
        /// offers.
        /// </summary>
        public static List<Option> GetSorts()
        {
            return new List<Option>
            {
                new Option("New", HistorySort.New),
                new Option("Hot", HistorySort.Hot),
                new Option("Controversial", HistorySort.Controversial),
                new Option("Top", HistorySort.Top)
            };
        }

        public static List<Option> GetTimeframes()
        {
            return new List<Option>
            {
                new Option("Hour", TopTimeframe.Hour),
                new Option("Day", TopTimeframe.Day),
                new Option("Week", TopTimeframe.Week),
                new Option("Month", TopTimeframe.Month),
                new Option("Year", TopTimeframe.Year),
                new Option("All", TopTimeframe.All)
            };
        }
        /// <summary>
        /// Slider titles must match the keys ApplySort reads, "Sort" and "Top sort timeframe", or
        /// the dictionary lookups there throw.
        /// </summary>
        public List<Slider> GetSliders()
        {
            return new List<Slider>
            {
                new Slider("Sort", GetSorts(), selectedSort),
                new Slider("Top sort timeframe", GetTimeframes(), selectedTopSortTimeframe),
            };
        }

        // Sort
        Option selectedTopSortTimeframe, selectedSort;
        public bool ChangeSort()
        {
            // ApplySort is called back with the picks; the picker is parented to whichever window
            // is active at that moment.
            var window = new PickOptionsWindow(GetSliders(), ApplySort).SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, true);
            return true;
        }

        public void ApplySort(Dictionary<string, Option> settings)
        {
            var newSelectedSort = settings["Sort"];
            var newSelectedTopSortTimeframe = settings["Top sort timeframe"];
            // Unchanged picks skip the reload and only return to the last waypoint.
            if(newSelectedSort == selectedSort && newSelectedTopSortTimeframe == selectedTopSortTimeframe)
            {
                WindowManager.GoToLastWayPoint();
                return;
            }
            selectedSort = newSelectedSort; selectedTopSortTimeframe = newSelectedTopSortTimeframe;
            var newList = LoadComments();
            // A new container replaces the old one, so the position in the previous list is
            // discarded.
            CommentHistory = new StreamedContainer<Comment>(newList, LoadCommentsBefore, LoadCommentsAfter, null);
            WindowManager.GoToLastWayPoint();
            // After returning, stepping down opens the first comment of the newly sorted list, or
            // announces that the sort has no comments.
            NavigateDown();
        }

        public IEnumerable<MenuItem> GetContextualActions()
        {
            // Each Tag holds the ActionType name of the action its Confirm delegate runs.
            yield return new MenuItem("Change sort") { Confirm = ChangeSort, Tag = ActionType.ChangeSort.ToString() };
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
        }

    }
}
