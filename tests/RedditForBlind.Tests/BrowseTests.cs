/*
 * Drives the program, signed in as alice, through the front page, a subreddit, a post and its
 * comments. Each scripted test checks what was spoken, through Heads or SaidInOrder, then rereads
 * the world file for what was stored: edits, votes, messages, cross posts. The last three tests
 * call StreamedContainer, TemplateParser and LinkExtractor directly, with no script.
 */
using Newtonsoft.Json.Linq;
using reddit_for_blind.Enums;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static reddit_for_blind.Enums.ActionType;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// Jobs 4-7: front page, subreddit, post and comment, plus the rules they rest on
    /// (StreamedContainer, TemplateParser, LinkExtractor).
    /// </summary>
    public class BrowseTests
    {
        // In the New sort r/csharp lists p3, p2, p1; by score p1 comes first. Under p1: c1 (replies
        // c3, c2 newest first) and the deleted c4, kept because c5 answers it.
        public const string World = @"{
  ""users"": [ { ""id"": ""u1"", ""name"": ""alice"", ""refreshToken"": ""tok-alice"", ""subscriptions"": [""csharp""] },
    { ""id"": ""u2"", ""name"": ""bob"" }, { ""id"": ""u3"", ""name"": ""carol"" } ],
  ""subreddits"": [ { ""id"": ""s1"", ""name"": ""csharp"", ""moderators"": [""bob""],
      ""rules"": [ { ""shortName"": ""Be kind"", ""description"": ""No insults."", ""violationReason"": ""Unkind"" } ] },
    { ""id"": ""s2"", ""name"": ""cooking"", ""moderators"": [""carol""] } ],
  ""posts"": [
    { ""id"": ""p1"", ""subreddit"": ""csharp"", ""author"": ""bob"", ""title"": ""Older post"", ""created"": ""2026-12-01T10:00:00Z"", ""score"": 50,
      ""selfText"": ""See [docs & more](https://example.org/docs?a=1&b=2) and [spec](https://example.org/spec)."" },
    { ""id"": ""p2"", ""subreddit"": ""csharp"", ""author"": ""alice"", ""title"": ""My draft"", ""selfText"": ""First text"", ""created"": ""2026-12-05T10:00:00Z"", ""score"": 2 },
    { ""id"": ""p3"", ""subreddit"": ""csharp"", ""author"": ""carol"", ""title"": ""Newest link"", ""url"": ""https://example.org/new"", ""created"": ""2026-12-10T10:00:00Z"", ""score"": 1 },
    { ""id"": ""p4"", ""subreddit"": ""cooking"", ""author"": ""carol"", ""title"": ""Soup tips"", ""selfText"": ""Salt."", ""created"": ""2026-12-11T10:00:00Z"", ""score"": 1 } ],
  ""comments"": [
    { ""id"": ""c1"", ""post"": ""p1"", ""author"": ""carol"", ""body"": ""Top comment"", ""created"": ""2026-12-01T11:00:00Z"", ""score"": 5 },
    { ""id"": ""c2"", ""post"": ""p1"", ""parent"": ""c1"", ""author"": ""alice"", ""body"": ""First reply"", ""created"": ""2026-12-01T12:00:00Z"", ""score"": 3 },
    { ""id"": ""c3"", ""post"": ""p1"", ""parent"": ""c1"", ""author"": ""bob"", ""body"": ""Second reply"", ""created"": ""2026-12-01T13:00:00Z"", ""score"": 1 },
    { ""id"": ""c4"", ""post"": ""p1"", ""author"": ""carol"", ""body"": ""Gone"", ""created"": ""2026-12-01T09:00:00Z"", ""deleted"": true },
    { ""id"": ""c5"", ""post"": ""p1"", ""parent"": ""c4"", ""author"": ""bob"", ""body"": ""Under it"", ""created"": ""2026-12-01T09:30:00Z"" } ] }";

        /// <summary>
        /// Rereads the world file after the run, so changes made during the session can be checked
        /// once the program has exited.
        /// </summary>
        private static JObject Saved(App app) => JObject.Parse(File.ReadAllText(app.WorldPath));

        [Fact]
        public void FrontPageListsPostsChangesSortAndOpensAPost()
        {
            using (var app = new App(World, "tok-alice"))
            {
                Assert.Equal(0, app.Run(NavigateDown, Confirm, NavigateDown, NavigateUp,
                    ChangeSort, Confirm, ChangeSort, Cancel, ChangeSort, NavigateUp, Confirm, NavigateRight));
                // Confirm opens the front page on Newest link, as New is the starting sort. p4 in
                // r/cooking is newer but does not lead, matching alice's one subscription.
                // ChangeSort reads the current sort and Confirm or Cancel keeps it. NavigateUp
                // then Confirm picks Top of all time, where p1, with score 50, leads.
                Assert.Equal(new[] { "Hello, alice", "Front page", "Newest link", "My draft", "Newest link",
                    "New", "Newest link", "New", "Newest link", "New", "Top of all time", "Older post", "carol: Top comment" }, app.Heads);
            }
        }

        [Fact]
        public void SubredditSwitchRulesSubscribeSearchSortNewPostAndModmail()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // The submit address that NewPostOnline opens gets its own recorder so Opened can
                // see it.
                app.RecordShell("https://reddit.com/r/csharp/submit");
                // Cancelled() returns to the greeting, an unknown name is refused, and
                // Complete("csh") fills in csharp through the prompt's completion. Unsubscribe
                // then Subscribe leaves alice subscribed, and the message goes to the subreddit
                // itself.
                Assert.Equal(0, app.Run(SwitchSubreddit, Cancelled(), SwitchSubreddit, "nosuchsub", SwitchSubreddit, Complete("csh"),
                    Unsubscribe, Subscribe, NewPostOnline, SendPrivateMessageToThisUser, "Hi mods", "A question",
                    Search, "draft", Cancel, ChangeSort, NavigateUp, Confirm, NavigateDown));
                app.SaidInOrder("Hello, alice", "Switch to R/", "Hello, alice", "Switch to R/",
                    "That Subreddit doesn't exist.", "Switch to R/", "Now on R/csharp", "1. Be kind: No insults.\nViolation reason: Unkind",
                    "Unsubscribed from R/csharp", "Subscribed to R/csharp", "Send a private message to R/csharp. Enter subject", "Enter Body",
                    "Now on R/csharp", "Search on R/csharp for", "My draft", "Now on R/csharp", "New", "Top of all time", "Now on R/csharp", "Older post");
                Assert.Contains("https://reddit.com/r/csharp/submit", app.Opened("submit"));
                var world = Saved(app);
                Assert.Contains("csharp", world["users"][0]["subscriptions"].Values<string>());
                // A subreddit recipient is stored with its r/ prefix, unlike the user recipient
                // bob in the tests below.
                Assert.Contains(world["messages"], m => (string)m["to"] == "r/csharp" && (string)m["subject"] == "Hi mods" && (string)m["author"] == "alice");
            }
        }

        [Fact]
        public void PostTemplatesEditVoteSaveCrossPostLinksReplyCommentsAndAuthor()
        {
            using (var app = new App(World, "tok-alice"))
            {
                app.RecordShell("https://example.org/docs?a=1&b=2");
                // My draft is alice's own post, so Edit and Delete apply to it. Once template 4 is
                // the default, moving away and back reads each post by title alone. The two
                // SaveOrUnsavePost steps toggle the save back off, and both cross posts go to
                // r/cooking, credited and then uncredited.
                Assert.Equal(0, app.Run(SwitchSubreddit, "csharp", NavigateDown, NavigateDown, Edit, "Second text", Delete,
                    NavigateDown, Template2, Template3, Template5, MakeTemplate4Default, NavigateUp, NavigateDown, Template1,
                    UpVote, DownVote, ResetVote, SaveOrUnsavePost, SaveOrUnsavePost, CrossPost, "cooking", CrossPostUncredited, "cooking",
                    CycleLinks, CycleLinks, CycleLinksBackwards, OpenOnline, Cancel, CycleLinksBackwards,
                    QuickReply, "Nice post", NavigateRight, ChangeSort, Cancel, ChangeSort, NavigateUp, Confirm, NavigateLeft,
                    SendPrivateMessageToThisUser, "Subj", "Body", GoToUserProfile));
                // The quick reply is a top-level comment on p1. It leads the comments in the New
                // sort, while Top puts carol's comment, with score 5, first.
                app.SaidInOrder("My draft\nPosted by alice", "Second text", "Post deleted",
                    "Older post\nPosted by bob in r/csharp", "Older post\nBy bob in r/csharp", "Older post\nSee [docs & more]",
                    "Older post\nPosted on December 1, 2026 by bob", "Post template 4 is now default.", "My draft", "Older post", "Older post\nPosted by bob",
                    "Upvoted", "Downvoted", "Vote resetted", "Post saved.", "Post removed from saved list.",
                    "Cross post to R/", "Older post", "Cross post to R/", "Older post",
                    "docs & more (https://example.org/docs?a=1&b=2)", "spec (https://example.org/spec)", "docs & more (", "spec (https://example.org/spec)",
                    "Type reply", "alice: Nice post", "New", "alice: Nice post", "New", "Top", "carol: Top comment", "Older post",
                    "Send a private message to U/bob. Enter subject", "Enter Body", "U/bob's page");
                // Once template 4 (the title alone) is the default, each post is read by it.
                Assert.Equal(new[] { "My draft", "Older post" }, app.Spoken.Where(s => s == "My draft" || s == "Older post").Take(2));
                Assert.Contains("https://example.org/docs?a=1&b=2", app.Opened("docs"));
                Assert.Contains("\"DefaultPostTemplate\": 4", File.ReadAllText(FilesManager.GetPath(PersistedID.UserSettings)));
                var world = Saved(app);
                var posts = world["posts"];
                // Deleting after an edit keeps the edited text and sets the deleted flag.
                Assert.Contains(posts, p => (string)p["id"] == "p2" && (string)p["selfText"] == "Second text" && (bool?)p["deleted"] == true);
                // The credited cross post points back at p1 by its fullname, t3_p1; the uncredited
                // one below has no parent field.
                Assert.Contains(posts, p => (string)p["subreddit"] == "cooking" && (string)p["title"] == "Older post" && (string)p["crosspostParent"] == "t3_p1");
                Assert.Contains(posts, p => (string)p["subreddit"] == "cooking" && (string)p["title"] == "Older post" && p["crosspostParent"] == null);
                // Up, down and reset together leave no vote recorded for p1.
                Assert.Null(world["users"][0]["votes"]["t3_p1"]);
                Assert.DoesNotContain("t3_p1", world["users"][0]["saved"].Values<string>());
                Assert.Contains(world["comments"], c => (string)c["post"] == "p1" && c["parent"] == null && (string)c["body"] == "Nice post");
                Assert.Contains(world["messages"], m => (string)m["to"] == "bob" && (string)m["subject"] == "Subj");
            }
        }

        [Fact]
        public void CommentRepliesParentSiblingsVoteEditDeleteReplyAndGoTo()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // NavigateRight enters c1's replies, where c3 comes before c2 because replies run
                // newest first. Alice's own c2 can be edited and deleted. NavigateLeft climbs back
                // to the top level, where the deleted c4 refuses a reply. The last steps move
                // between the post and carol's top comment.
                Assert.Equal(0, app.Run(SwitchSubreddit, "csharp", NavigateDown, NavigateDown, NavigateDown,
                    NavigateRight, NavigateRight, NavigateDown, NavigateUp, UpVote, DownVote, ResetVote,
                    SendPrivateMessageToThisUser, "Question", "Why?", GoToUserProfile, Cancel,
                    NavigateDown, Edit, "First reply, edited", Delete, NavigateLeft, NavigateDown, QuickReply, "Hello?",
                    NavigateUp, QuickReply, "Thanks", BackToPost, NavigateRight, GoToItem, NavigateLeft,
                    NavigateRight, GoToItemRoot, Cancel));
                // The deleted c4 is listed because c5 answers it. The reply typed under it is
                // taken at the prompt and then refused.
                Assert.Equal(new[] { "Hello, alice", "Switch to R/", "Now on R/csharp", "Rules", "Newest link", "My draft", "Older post",
                    "carol: Top comment", "bob: Second reply", "alice: First reply", "bob: Second reply", "Upvoted", "Downvoted", "Vote resetted",
                    "Send a private message to U/bob. Enter subject", "Enter Body", "bob: Second reply", "U/bob's page", "bob: Second reply",
                    "alice: First reply", "alice: First reply, edited", "Comment deleted, it will still hang around until next refresh",
                    "carol: Top comment", "[deleted]: [deleted]", "Type reply", "Cannot reply to deleted comments",
                    "carol: Top comment", "Type reply", "carol: Top comment", "Older post", "carol: Top comment", "carol: Top comment",
                    "Older post", "carol: Top comment", "Older post", "carol: Top comment" }, app.Heads);
                var world = Saved(app);
                Assert.Contains(world["comments"], c => (string)c["id"] == "c2" && (string)c["body"] == "First reply, edited" && (bool?)c["deleted"] == true);
                Assert.Contains(world["comments"], c => (string)c["parent"] == "c1" && (string)c["body"] == "Thanks" && (string)c["author"] == "alice");
                // The refused reply to c4 never reaches the world.
                Assert.DoesNotContain(world["comments"], c => (string)c["body"] == "Hello?");
                // Up, down and reset together leave no vote recorded for c3.
                Assert.Null(world["users"][0]["votes"]["t1_c3"]);
                Assert.Contains(world["messages"], m => (string)m["to"] == "bob" && (string)m["subject"] == "Question");
            }
        }

        [Fact]
        public void StreamedContainerLoadsAtBothEndsOnceInTwoSecondsAndSkipsFilteredPages()
        {
            var loads = new List<int>();
            // Seeded with 3 and 4. The before-loader gets the first held item and returns the two
            // below it; the after-loader gets the last and returns the one above. Each logs its
            // argument, negated for the before side, so loads shows which end loaded.
            var c = new StreamedContainer<int>(new List<int> { 3, 4 },
                b => { loads.Add(-b); return new List<int> { b - 2, b - 1 }; },
                a => { loads.Add(a); return new List<int> { a + 1 }; });
            Assert.False(c.Previous(out _));
            // The first Next returns 3, so the cursor starts ahead of the seeded items.
            Assert.True(c.Next(out var i) && i == 3);
            // Stepping back from 3 loads 1 and 2 in front of it and returns 2.
            Assert.True(c.Previous(out i) && i == 2);
            Assert.True(c.First(out i) && i == 1);
            Assert.True(c.Last(out i) && i == 4);
            // Past 4 the after-loader runs with 4 and adds 5.
            Assert.True(c.Next(out i) && i == 5);
            // A second load at the same end within two seconds is not made, so Next fails rather
            // than loading 6, and the cursor stays on 5.
            Assert.False(c.Next(out i));
            Assert.Equal(5, c.Current());
            Assert.Equal(new[] { -3, 4 }, loads);

            // Only even numbers pass the filter, and the loader returns nothing once its argument
            // reaches 20. Of 1, 2 and 3 only 2 is kept. Reaching 6 in one Next shows that a page
            // with nothing even is passed over without failing.
            var even = new StreamedContainer<int>(new List<int> { 1, 2, 3 }, null, a => a < 20 ? new List<int> { a + 1, a + 3 } : new List<int>(), n => n % 2 == 0);
            Assert.True(even.Next(out i) && i == 2);
            Assert.True(even.Next(out i) && i == 6);
            Assert.True(even.Next(out i) && i == 8);
        }

        [Fact]
        public void TemplateParserJoinsLinesAndRunsConditionsFieldsAndFunctions()
        {
            // App here only sets the working folder and REDDIT_STANDIN_DATA so the client below
            // reads this world; no script runs.
            using (new App(World))
            {
                var reddit = new Reddit.RedditClient("app", "tok-alice");
                var post = new PostTemplateContext { Post = reddit.Post("t3_p1").About(), Client = reddit };
                // p1's creation time in local time, written with the same pattern and en-US
                // culture the template asks for.
                var created = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("MMM d HH:mm", new System.Globalization.CultureInfo("en-US"));
                var render = TemplateParser.ParsePostTemplate("{posttitle}\n\n{\" by \"}\ntext\n{PostIsSelfPost ? \"PostIsSelfPost\" : \"Link\"}\n" +
                    "{PostIsLinkPost ? PostBody : \"-\"}\n{PostIsMine ? \"mine\" : PostAuthor}\n{PostHasComments ? DateTimeFormat PostCreated MMM d HH:mm : \"none\"}");
                // A blank line yields a line break, and other lines join with no separator. The
                // lowercase posttitle still resolves, and quoted text keeps its leading space. p1
                // is a self post, not a link post and not alice's, and it has comments, so the
                // conditions give PostIsSelfPost, -, bob and the date.
                Assert.Equal("Older post\n by textPostIsSelfPost-bob" + created, render(post).Replace(Environment.NewLine, "\n"));

                var errors = TemplateParser.ParsePostTemplate("{PostTitle}\n{Nope}\n{PostIsNSFW ? PostTitle}\n{PostTitle\n{PostTitle ? \"a\" : \"b\"}")(post);
                // Each faulty line is reported with its number, and the valid first line gives no
                // error. Only the first four words of each message are compared.
                Assert.Equal(new[] { "Line 2: The field", "Line 3: A conditional", "Line 4: Lines starting", "Line 5: In a" },
                    errors.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(l => string.Join(" ", l.Split(' ').Take(4))));

                var comment = TemplateParser.ParseCommentTemplate("{CommentAuthor}\n{CommentHasComments ? \" has replies\" : \"\"}\n{\" on \"}\n{RootPostTitle}");
                Assert.Equal("carol has replies on Older post", comment(new CommentTemplateContext { Comment = reddit.Comment("t1_c1").About(), Client = reddit }));
                // c1 has replies and c3 has none, so only the first gets the quoted text; both end
                // with p1's title.
                Assert.Equal("bob on Older post", comment(new CommentTemplateContext { Comment = reddit.Comment("t1_c3").About(), Client = reddit }));
            }
        }

        [Fact]
        public void LinkExtractorReadsHrefsAndTextDecodedAndNullWithoutLinks()
        {
            var links = new LinkExtractor("<p><a href=\"https://x.org/?a=1&amp;b=2\">Tom &amp; <b>Jerry</b></a> <a name=\"n\">no</a> <a href=\"/r/cooking\">r/cooking</a></p>").GetLinks();
            // Entities are decoded in both address and text, and nested tag text is flattened. An
            // anchor with no href is skipped, and a relative address is kept as it is.
            Assert.Equal(new List<(string, string)> { ("https://x.org/?a=1&b=2", "Tom & Jerry"), ("/r/cooking", "r/cooking") }, links);
            Assert.Null(new LinkExtractor("<p>No <b>links</b></p>").GetLinks());
            // Input with no links and null input both give null, not an empty list.
            Assert.Null(new LinkExtractor(null).GetLinks());
        }
    }
}
