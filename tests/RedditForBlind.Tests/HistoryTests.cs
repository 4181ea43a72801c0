/*
 * Tests the overview, post history and comment history of alice and of bob, and post search, by
 * running key steps in the App harness and checking the spoken texts. The world gives creation
 * times as hours before now, and World rewrites them to UTC timestamps each time it is read. This
 * keeps time-based sorts and the week timeframe in the same relative order whenever the tests run.
 * Each test starts a fresh App on that world, signed in with alice's token.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using static reddit_for_blind.Enums.ActionType;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// Jobs 12 (overview, post and comment history, own and someone else's) and 13 (search Reddit
    /// for posts), and the rules they rest on: the sort, timeframe and filter chosen on the
    /// PickOptionsWindow sliders become the listing request.
    /// </summary>
    public class HistoryTests
    {
        // Times are hours before now ("-23h"), so the week timeframe holds whenever the tests run.
        // alice: p2 (link, 25), p4 (self, 1), comments c1 (7), c3 (5); she upvoted p3, saved p1.
        // bob: p1 (gilded), p3, comment c2.
        private const string WorldTemplate = @"{
 ""users"": [ { ""name"": ""alice"", ""refreshToken"": ""tok-alice"", ""votes"": { ""t3_p3"": 1 }, ""saved"": [""t3_p1""] }, { ""name"": ""bob"" } ],
 ""subreddits"": [ { ""name"": ""csharp"" } ],
 ""posts"": [
  { ""id"": ""p1"", ""subreddit"": ""csharp"", ""author"": ""bob"", ""title"": ""Welcome all"", ""selfText"": ""Hi"", ""created"": ""-300h"", ""score"": 2, ""gold"": 1 },
  { ""id"": ""p2"", ""subreddit"": ""csharp"", ""author"": ""alice"", ""title"": ""Span explained"", ""url"": ""https://example.org/span"", ""created"": ""-240h"", ""score"": 25 },
  { ""id"": ""p3"", ""subreddit"": ""csharp"", ""author"": ""bob"", ""title"": ""Async tips"", ""selfText"": ""Await explained"", ""created"": ""-24h"", ""score"": 9 },
  { ""id"": ""p4"", ""subreddit"": ""csharp"", ""author"": ""alice"", ""title"": ""Records in C#"", ""selfText"": ""Records are neat"", ""created"": ""-48h"", ""score"": 1 } ],
 ""comments"": [
  { ""id"": ""c1"", ""post"": ""p1"", ""author"": ""alice"", ""body"": ""Glad to be here"", ""created"": ""-290h"", ""score"": 7 },
  { ""id"": ""c2"", ""post"": ""p4"", ""author"": ""bob"", ""body"": ""Nice records"", ""created"": ""-47h"", ""score"": 8 },
  { ""id"": ""c3"", ""post"": ""p3"", ""author"": ""alice"", ""body"": ""Await all the things"", ""created"": ""-23h"", ""score"": 5 } ] }";

        /// <summary>
        /// Each quoted "-Nh" becomes now minus N hours in ISO 8601 UTC; for example "-24h" becomes
        /// the time one day ago. World is a property, so every test gets fresh times.
        /// </summary>
        private static string World => Regex.Replace(WorldTemplate, @"""-(\d+)h""",
            m => "\"" + DateTime.UtcNow.AddHours(-int.Parse(m.Groups[1].Value)).ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"");

        [Fact]
        public void OverviewAndHistoriesOpenItemsAndMoveOnFromInside()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // Run's result must be 0. The later steps switch to bob's profile, where two Ups
                // from the bottom open his overview.
                Assert.Equal(0, app.Run(GoToBottomOfList, NavigateUp, NavigateUp, NavigateUp, Confirm, // Overview
                    NavigateDown, AvailableActions, Cancel,
                    ChangeSort, NavigateLeft, Confirm, NavigateDown, Cancel,
                    SwitchToUserProfile, "bob", GoToBottomOfList, NavigateUp, NavigateUp, Confirm, NavigateDown, NavigateDown));
                // Newest first, alice's overview starts with c3 (-23h) and then p4 (-48h). Under
                // Top it starts with p2 (25 points) and then c1 (7). Bob's overview, newest first,
                // is p3 (-24h), c2 (-47h), p1 (-300h).
                app.SaidInOrder("Overview", "Await all the things", "Records in C#",
                    "Save post (Ctrl+S)", "Records in C#", // the actions menu of a post listed in the overview
                    "Sort: New", "Top", "Span explained", "Glad to be here", "Overview",
                    "U/bob's page", "Overview", "Async tips", "bob: Nice records", "Welcome all");
            }
        }

        [Fact]
        public void SearchRedditForPostsChangeSortAndNoMatch()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // "explained" matches p2's title and p3's self text. The query is a step of its
                // own, after Search. New lists p3 (-24h) before p2 (-240h), and Top reverses them,
                // 25 points over 9. "zebra" matches nothing.
                Assert.Equal(0, app.Run(Search, "explained", NavigateDown, ChangeSort, NavigateUp, Confirm, NavigateDown,
                    Search, "zebra"));
                app.SaidInOrder("Search posts on Reddit for ", "Async tips", "Span explained", // newest first
                    "New", "Top", "Span explained", "Async tips", "Search posts on Reddit for ", "No search results.");
            }
        }

        [Fact]
        public void PostHistoryFiltersBecomeTheListingRequest()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // One pass opens the picker, goes to its last slider (the filter), moves it one
                // step right and confirms. Six passes step alice's filter from Submitted through
                // UpVoted, DownVoted, Hidden, Gilded and Saved to Overview.
                Step[] nextFilter = { ChangeSort, GoToBottomOfList, NavigateRight, Confirm };
                // Two Ups from the bottom of alice's menu open her post history, filtered to
                // Submitted.
                var steps = new System.Collections.Generic.List<Step> { GoToBottomOfList, NavigateUp, NavigateUp, Confirm };
                for (var i = 0; i < 6; i++)
                    steps.AddRange(nextFilter);
                steps.AddRange(new Step[] { Cancel, SwitchToUserProfile, "bob", GoToBottomOfList, NavigateUp, Confirm });
                steps.AddRange(nextFilter);
                // For bob, one filter pass moves Submitted to Gilded, which lists p1. The last
                // picker then goes right twice without confirming: from Gilded to Overview, then
                // wrapping to Submitted.
                steps.AddRange(new Step[] { ChangeSort, GoToBottomOfList, NavigateRight, NavigateRight });
                Assert.Equal(0, app.Run(steps.ToArray()));
                // From the world's votes and saved lists, UpVoted lists p3 and Saved lists p1.
                // DownVoted, Hidden and Gilded list nothing for alice.
                const string none = "No posts with this sort and filters.";
                app.SaidInOrder("Records in C#", "Filter: Submitted", "UpVoted", "Async tips", "DownVoted", none,
                    "Hidden", none, "Gilded", none, "Saved", "Welcome all", "Overview", "Records in C#",
                    // someone else's history offers only Submitted, Gilded and Overview
                    "U/bob's page", "Async tips", "Filter: Submitted", "Gilded", "Welcome all",
                    "Filter: Gilded", "Overview", "Submitted");
            }
        }

        [Fact]
        public void CommentHistorySortAndTimeframeBecomeTheRequestAndAnUnchangedPickerReturnsToTheComment()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // One Up from the bottom opens comment history. Cancel and an unchanged Confirm
                // both return to the comment that had focus. Left moves the sort from New to Top.
                // Down then reaches the timeframe slider, where three Rights go from All to Week.
                Assert.Equal(0, app.Run(GoToBottomOfList, NavigateUp, Confirm,
                    ChangeSort, Cancel, ChangeSort, Confirm,
                    ChangeSort, NavigateLeft, Confirm, // top
                    ChangeSort, NavigateDown, NavigateRight, NavigateRight, NavigateRight, Confirm)); // top of the week
                app.SaidInOrder("Comment history", "Await all the things",
                    "Sort: New", "Await all the things", "Sort: New", "Await all the things",
                    "Top", "Glad to be here", // top: 7 before 5
                    "Top sort timeframe: All", "Hour", "Day", "Week", "Await all the things");
                Assert.StartsWith("alice: Await all the things", app.Last); // the 7-point comment is older than a week
            }
        }

        [Fact]
        public void PickOptionsWindowSlidersWrapAndHandBackEverySelection()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // Up from the sort slider wraps to the filter slider, and Left from Submitted
                // wraps to Overview. With Top chosen, Down passes the timeframe slider and then
                // the filter, and Confirm hands back all three choices.
                Assert.Equal(0, app.Run(GoToBottomOfList, NavigateUp, NavigateUp, Confirm,
                    ChangeSort, NavigateUp, NavigateLeft, GoToTopOfList, NavigateLeft, NavigateDown, NavigateDown, Confirm, NavigateDown));
                app.SaidInOrder("Records in C#", "Sort: New", "Filter: Submitted", "Overview", "Sort: New", "Top",
                    "Top sort timeframe: All", "Filter: Overview", "Span explained", "Records in C#");
            }
        }
    }
}
