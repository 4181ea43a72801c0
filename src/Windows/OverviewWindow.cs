/*
 * Shows a user's overview feed, a mix of posts and comments, one item at a time by opening a post
 * or comment window for each. Pages of up to 100 items come from User.GetOverview, using the
 * selected sort and top-sort timeframe. StreamedContainer hands LoadOverviewBefore/After its edge
 * item, whose Name becomes the paging cursor. ChangeSort opens a two-slider picker, and ApplySort
 * receives the choices, replaces the container with a fresh first page and opens its first item.
 * The initial sort and timeframe come from user settings.
 */
using Reddit.Controllers;
using Reddit.Controllers.EventArgs;
using CommentOrPost = Reddit.Things.CommentOrPost;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace reddit_for_blind.Windows
{
    public class OverviewWindow : Window, IActionNavigateUp, IActionInvokable, IActionNavigateDown, IActionGoToTopBottomOfList, IActionChangeSort, IContextualActions
    {
        public User User { get; private set; }
        public StreamedContainer<CommentOrPost> Overview { get; private set; }
        Option selectedSort;
        Option selectedTopSortTimeframe;

        public OverviewWindow(Reddit.RedditClient reddit, User user, ISettingsManager settings)
        {
            Reddit = reddit;
            User = user;
            // First throws if the settings value matches no entry in GetSorts, and likewise for
            // timeframes below. Both must be chosen before LoadOverview reads them.
            selectedSort = GetSorts().First(o => (HistorySortWithNewForced)o.Value == settings.UserSettings.DefaultOverviewSort);
            selectedTopSortTimeframe = GetTimeframes().First(o => (TopTimeframe)o.Value == settings.UserSettings.DefaultOverviewTopSortTimeframe);
            Overview = new StreamedContainer<CommentOrPost>(LoadOverview(), LoadOverviewBefore, LoadOverviewAfter, null);
        }


        public List<CommentOrPost> LoadOverview(string before="", string after="")
        {
            // Before and after are mutually exclusive; with both empty, the first page is loaded.
            if(!String.IsNullOrEmpty(before) && !String.IsNullOrEmpty(after))
            {
                throw new InvalidOperationException("After and before cannot both be not empty.");
            }
            // Enum names are lowercased for the request, e.g. NewForced becomes "newforced" and
            // Week becomes "week".
            var strSort = selectedSort.Value.ToString().ToLower();
            var strTimeframe = selectedTopSortTimeframe.Value.ToString().ToLower();
            return User.GetOverview(3, strTimeframe, limit:100,strSort, after, before);
        }

        /// <summary>
        /// Intentionally silent; speech comes from the item windows that navigation opens.
        /// </summary>
        public override void Activate()
        {
        }


        public bool NavigateUp()
        {
            if (!Overview.Previous(out CommentOrPost c))
            {
                return true;
            }
            Window overviewWindow = CreateCommentOrPostWindow(c, this);
            WindowManager.SetActiveWindowInCurrentTab(overviewWindow, false, true);
            return true;
        }

        public bool NavigateDown()
        {
            // At the end of the list it stays put. The "no overview" message is spoken only when
            // the container holds no items at all.
            if(!Overview.Next(out CommentOrPost c))
            {
                if(!Overview.HasItems())
                {
                    Output.ClearAndWrite("No Overview with this sort.");
                }
                return true;
            }
            Window overviewWindow = CreateCommentOrPostWindow(c, this);
            WindowManager.SetActiveWindowInCurrentTab(overviewWindow, false, true);
            return true;
        }

        public Window CreateCommentOrPostWindow(CommentOrPost c, Window parent = null)
        {
            // An item is treated as a post when Post is set, and as a comment otherwise. Posts are
            // wrapped and About() is called before the window opens.
            if (c.Post != null)
            {
                return CreatePostWindow(new Post(Reddit.Models, c.Post).About(), parent);
            }
            return CreateCommentWindow(new Comment(Reddit.Models, c.Comment), parent);
        }
        public Window CreateCommentWindow(Comment comment, Window parent = null)
        {
            // Comment windows get no previous/next callbacks, unlike post windows, so stepping
            // from inside a comment does not walk this list.
            CommentWindow window = new CommentWindow(comment, false);
            return window.SetParentAndInterfaces(parent ?? this);
        }
        public Window CreatePostWindow(Post post, Window parent = null)
        {
            PostWindow window = new PostWindow(post, SettingsManager);
            // These callbacks let stepping inside a post walk this overview list.
            window.PreviousPost = NavigateUp;
            window.NextPost = NavigateDown;
            window.FirstPost = GoToTopOfList;
            window.LastPost = GoToBottomOfList;
            return window.SetParentAndInterfaces(parent ?? this);
        }
        public List<CommentOrPost>? LoadOverviewBefore(CommentOrPost c)
        {
            // A null edge item loads nothing and returns null.
            if (c == default) return default;
            
            // The cursor is the post's Name when present, otherwise the comment's Name.
            return LoadOverview(before:c?.Post?.Name ?? c?.Comment?.Name);

        }
        public List<CommentOrPost>? LoadOverviewAfter(CommentOrPost c)
        {
            // A null edge item speaks "No Overview." and returns null instead of loading.
            if(c == default)
            {
                Output.ClearAndWrite("No Overview.");
                return default;
            }
            return LoadOverview(after:c?.Post?.Name ?? c?.Comment?.Name);
        }
        public bool GoToTopOfList()
        {
            if (!Overview.First(out CommentOrPost c)) return true;

            Window overviewWindow = CreateCommentOrPostWindow(c, this);
            WindowManager.SetActiveWindowInCurrentTab(overviewWindow, false, true);
            return true;
        }

        public bool GoToBottomOfList()
        {
            if (!Overview.Last(out CommentOrPost c)) return true;
            Window overviewWindow = CreateCommentOrPostWindow(c, this);
            WindowManager.SetActiveWindowInCurrentTab(overviewWindow, false, true);
            return true;

        }

        public static List<Option> GetSorts()
        {
            return new List<Option>()
            {
                new Option("New", HistorySortWithNewForced.New),
                new Option("Hot", HistorySortWithNewForced.Hot),
                new Option("Controversial", HistorySortWithNewForced.Controversial),
                new Option( "NewForced", HistorySortWithNewForced.NewForced),    
                new Option( "Top", HistorySortWithNewForced.Top)

            };
        }
        public static List<Option> GetTimeframes()
        {
            return new List<Option>()
            {
                new Option("Hour", TopTimeframe.Hour),
                new Option("Day", TopTimeframe.Day),
                new Option("Week", TopTimeframe.Week),
                new Option( "Month", TopTimeframe.Month),
                new Option( "Year", TopTimeframe.Year),                
                new Option( "All", TopTimeframe.All)

            };
        }

        /// <summary>
        /// The slider names are the dictionary keys that ApplySort reads; renaming one without the
        /// other makes ApplySort throw on lookup.
        /// </summary>
        public List<Slider> GetSliders()
        {
            return new List<Slider>()
            {
                new Slider("Sort", GetSorts(), selectedSort),
                new Slider("Top sort timeframe", GetTimeframes(), selectedTopSortTimeframe)

            };
        }

        public bool ChangeSort()
        {
            // The picker's parent is whichever window is active, usually an item window opened
            // from this list rather than this window itself.
            Window window = new PickOptionsWindow(GetSliders(), ApplySort).SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, true, true);
            return true;
        }

        public void ApplySort(Dictionary<string, Option> settings)
        {
            var newSort = settings["Sort"];
            var newTopSortTimeframe = settings["Top sort timeframe"];
            // When nothing changed, it just returns to the last waypoint without reloading or
            // moving.
            if(selectedSort == newSort && selectedTopSortTimeframe == newTopSortTimeframe)
            {
                WindowManager.GoToLastWayPoint(true);
                return;
            }
            selectedSort = newSort;
            selectedTopSortTimeframe = newTopSortTimeframe;
            // Reloads from the first page with the new sort, so the previous position is lost.
            var result = LoadOverview();
            Overview = new StreamedContainer<CommentOrPost>(result, LoadOverviewBefore, LoadOverviewAfter, null);
            WindowManager.GoToLastWayPoint(true);
            // Opens the first item of the fresh container, or speaks "No Overview with this sort."
            // when the new page is empty.
            NavigateDown();
        }

        public IEnumerable<MenuItem> GetContextualActions()
        {
            // "Change sort" is listed first, ahead of the four list-navigation entries.
            yield return new MenuItem("Change sort") { Confirm = () => ChangeSort(), Tag = Enums.ActionType.ChangeSort.ToString() };
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = Enums.ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = Enums.ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = Enums.ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = Enums.ActionType.GoToBottomOfList.ToString() };

        }
    }
}
