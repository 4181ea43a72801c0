/*
 * Tests messages, subscriptions, friends, the user profile menu, mailbox paging and name
 * completion. The world has alice signed in with two friends and two subscriptions. Start puts a
 * mail list in place of the world's MAIL placeholder, so a test can run with the default three
 * messages, thirty generated ones or none. As builds another client on the same world for any
 * token. The tests use it in Do steps or after the run to check what the program changed, or to
 * act as bob.
 */
using reddit_for_blind.Utils;
using Reddit;
using System;
using System.Linq;
using Xunit;
using static reddit_for_blind.Enums.ActionType;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    /// <summary>Jobs 8-11: messages, subscriptions, friends, user profile.</summary>
    public class PeopleTests
    {
        /// <summary>
        /// csharpjobs and bobby sit beside csharp and bob so completion has names that share a
        /// prefix.
        /// </summary>
        public const string World = @"{
  ""users"": [ { ""id"": ""u1"", ""name"": ""alice"", ""refreshToken"": ""tok-alice"", ""friends"": [""bob"", ""carol""], ""subscriptions"": [""csharp"", ""accessibility""] },
               { ""id"": ""u2"", ""name"": ""bob"", ""refreshToken"": ""tok-bob"" }, { ""id"": ""u3"", ""name"": ""bobby"" }, { ""id"": ""u4"", ""name"": ""carol"" } ],
  ""subreddits"": [ { ""id"": ""s1"", ""name"": ""csharp"", ""moderators"": [""bob""] }, { ""id"": ""s2"", ""name"": ""accessibility"" }, { ""id"": ""s3"", ""name"": ""csharpjobs"" } ],
  ""posts"": [ { ""id"": ""p1"", ""subreddit"": ""csharp"", ""author"": ""bob"", ""title"": ""Welcome post"", ""selfText"": ""Hi all"", ""created"": ""2020-12-01T10:00:00Z"" } ],
  ""comments"": [ { ""id"": ""c1"", ""post"": ""p1"", ""author"": ""alice"", ""body"": ""Glad to be here"", ""created"": ""2020-12-01T11:00:00Z"" },
                  { ""id"": ""c2"", ""post"": ""p1"", ""parent"": ""c1"", ""author"": ""bob"", ""body"": ""Welcome, alice"", ""created"": ""2020-12-01T11:30:00Z"" } ],
  ""messages"": [ MAIL ] }";

        /// <summary>
        /// Three messages. The first is an unread one from bob. The second is bob's comment reply
        /// c2 as the inbox holds it, pointing to alice's c1 through parentId. The third is one
        /// alice sent to bob.
        /// </summary>
        public const string Mail = @"{ ""id"": ""m1"", ""author"": ""bob"", ""to"": ""alice"", ""subject"": ""Lunch?"", ""body"": ""Want lunch?"", ""created"": ""2020-12-12T09:00:00Z"", ""unread"": true },
  { ""id"": ""c2"", ""wasComment"": true, ""author"": ""bob"", ""to"": ""alice"", ""subject"": ""comment reply"", ""body"": ""Welcome, alice"", ""subreddit"": ""csharp"", ""parentId"": ""t1_c1"", ""created"": ""2020-12-01T11:30:00Z"" },
  { ""id"": ""m2"", ""author"": ""alice"", ""to"": ""bob"", ""subject"": ""Your post"", ""body"": ""Thanks"", ""created"": ""2020-12-02T08:00:00Z"" }";

        private static App Start(string mail = Mail) => new App(World.Replace("MAIL", mail), "tok-alice");

        /// <summary>The client as the test sees the world after (or during) the run.</summary>
        private static RedditClient As(string token = "tok-alice") => new RedditClient("", token);

        /// <summary>
        /// Each sent message as "recipient: subject". The assertions expect newest first: the reply
        /// to Lunch? is sent before the message to carol but listed after it.
        /// </summary>
        private static string[] Sent() => As().Account.Messages.GetMessagesSent(false).Select(m => m.Dest + ": " + m.Subject).ToArray();

        [Fact]
        public void MessagesReadReplyComposeChangeMailboxAndGoToItem()
        {
            using (var app = Start())
            {
                // The first message is read with template 2, and QuickReply sends "See you at
                // noon" as "re: Lunch?". Sending to "nobody" fails with the error message, and
                // Complete("car") gives carol. The Do step has bob send "Dinner?" mid-run, which
                // then shows under Unread. GoToItem opens the reply comment, and GoToItemRoot
                // opens its post.
                app.Run(NavigateDown, NavigateDown, Confirm, Template2, QuickReply, "See you at noon",
                    ComposeNewPrivateMessage, "nobody", "Hi", "Body",
                    ComposeNewPrivateMessage, Complete("car"), "Hello", "Text",
                    ChangeMailbox, NavigateDown, NavigateDown, Confirm, NavigateDown, ChangeMailbox, NavigateUp, NavigateUp, Confirm,
                    Do(a => As("tok-bob").Account.Messages.Compose("alice", "Dinner?", "Tonight")), ChangeMailbox, NavigateDown, Confirm,
                    ChangeMailbox, NavigateUp, Confirm, NavigateDown, NavigateDown, GoToItem, Cancel, Confirm, NavigateDown, NavigateDown, GoToItemRoot);
                app.SaidInOrder("Messages", "Unread. Message from bob to alice", "Subject: Lunch?", "bob: Lunch?", "Type reply",
                    "Send a private message to who?", "An error occured while trying to send the message.",
                    "Send a private message to who?", "Enter Body",
                    "Inbox", "Unread", "Sent", "Message from alice to carol", "Subject: Hello", "Message from alice to bob", "Subject: re: Lunch?",
                    "Sent", "Unread", "Inbox", "Message from bob to alice", "Unread", "Subject: Dinner?", "Inbox", "Subject: Dinner?",
                    "Comment reply from bob to alice in r/csharp",
                    "bob: Welcome, alice", "Messages", "Comment reply from bob", "Welcome post", "Posted by bob in r/csharp");
                Assert.Equal(new[] { "carol: Hello", "bob: re: Lunch?", "bob: Your post" }, Sent());
                // Nothing is unread after the run, including bob's "Dinner?" and the first-unread
                // "Lunch?".
                Assert.Empty(As().Account.Messages.GetMessagesUnread(false));
            }
        }

        [Fact]
        public void SubscriptionsUnsubscribeSubscribeMessageModeratorsAndOpen()
        {
            using (var app = Start())
            {
                // Reads alice's subscriptions through another client, so the Do step sees the
                // state mid-run.
                Func<string[]> subs = () => As().Account.MySubscribedSubreddits(25, "", "", "all", true, false, 0).Select(s => s.Name).ToArray();
                // Three Downs open My subscriptions, and Down reaches csharp. Unsubscribe leaves
                // only accessibility, and Subscribe restores csharp. The message to the subreddit
                // is recorded as sent to "r/csharp".
                app.Run(NavigateDown, NavigateDown, NavigateDown, Confirm, NavigateDown,
                    Unsubscribe, Do(a => Assert.Equal(new[] { "accessibility" }, subs())),
                    Subscribe, SendPrivateMessageToThisUser, "Question", "Body", Confirm, Cancel, NavigateUp);
                app.SaidInOrder("My subscriptions", "accessibility", "csharp", "Unsubscribed from R/csharp.", "Subscribed to R/csharp.",
                    "Send a private message to R/csharp. Enter subject", "Enter Body", "csharp", "Now on R/csharp", "csharp", "accessibility");
                Assert.Equal(new[] { "accessibility", "csharp" }, subs());
                Assert.Equal("r/csharp: Question", Sent()[0]);
            }
        }

        [Fact]
        public void FriendsMessageRemoveAndOpenProfile()
        {
            using (var app = Start())
            {
                // Four Downs open My friends. After messaging bob, Down reaches carol and Delete
                // removes her. Confirm on bob then opens his page.
                app.Run(NavigateDown, NavigateDown, NavigateDown, NavigateDown, Confirm, SendPrivateMessageToThisUser, "Hey", "Body",
                    NavigateDown, Delete, Confirm);
                app.SaidInOrder("My friends", "bob", "Send a private message to U/bob. Enter subject", "Enter Body", "bob", "carol", "bob", "U/bob's page");
                Assert.Equal(new[] { "bob" }, As().Account.Friends().Select(f => f.Name));
                Assert.Equal("bob: Hey", Sent()[0]);
            }
        }

        [Fact]
        public void UserProfileMenuFriendToggleHistoriesAndMessage()
        {
            using (var app = Start())
            {
                // "nobody" is refused. On bob's page the first entry removes him from friends, as
                // the Do step checks. The last steps add him back, so both friends remain.
                app.Run(SwitchToUserProfile, "nobody", SwitchToUserProfile, "bob", NavigateDown, Confirm,
                    Do(a => Assert.Equal(new[] { "carol" }, As().Account.Friends().Select(f => f.Name))),
                    NavigateDown, Confirm, Cancel, NavigateDown, Confirm, Cancel, NavigateDown, NavigateRight, Cancel,
                    SendPrivateMessageToThisUser, "Yo", "Body", GoToTopOfList, NavigateDown, Confirm);
                app.SaidInOrder("Switch to U/", "That user does not exist.", "Switch to U/", "U/bob's page", "Remove from friends", "Add to friends",
                    "Overview", "bob: Welcome, alice", "Overview", "Post history", "Welcome post", "Post history",
                    "Comment history", "bob: Welcome, alice", "Comment history", "Send a private message to U/bob", "U/bob's page", "Add to friends", "Remove from friends");
                Assert.Equal(new[] { "bob", "carol" }, As().Account.Friends().Select(f => f.Name).OrderBy(n => n));
                Assert.Equal("bob: Yo", Sent()[0]);
            }
        }

        /// <summary>
        /// The inbox loads its first 25 messages, the rest when Down passes the last loaded one, and
        /// mail that arrives later when Up passes the first; nothing is shown twice.
        /// </summary>
        [Fact]
        public void MessageMailboxPagesBothWays()
        {
            // Thirty messages with two-digit subjects S01 to S30, each dated on day 31 - i of the
            // month. m1 has the latest day (30) and m30 the earliest (1), so S01 is listed first.
            var mail = string.Join(",", Enumerable.Range(1, 30).Select(i =>
                $@"{{ ""id"": ""m{i}"", ""author"": ""bob"", ""to"": ""alice"", ""subject"": ""S{i:00}"", ""body"": ""b"", ""created"": ""2020-11-{31 - i:00}T09:00:00Z"" }}"));
            using (var app = Start(mail))
            {
                // The bottom of the first page is S25, and Down loads S26 onward. Bob's "Fresh"
                // arrives after the list is loaded, and Up past S01 brings it in. The counts check
                // that S30 and Fresh are each spoken only once.
                app.Run(NavigateDown, NavigateDown, Confirm, GoToBottomOfList, NavigateDown, GoToBottomOfList, NavigateDown,
                    Do(a => As("tok-bob").Account.Messages.Compose("alice", "Fresh", "New mail")),
                    GoToTopOfList, NavigateUp, NavigateUp);
                app.SaidInOrder("Subject: S01", "Subject: S25", "Subject: S26", "Subject: S30", "Subject: S01", "Subject: Fresh");
                Assert.Equal(1, app.Spoken.Count(s => s.Contains("Subject: S30")));
                Assert.Equal(1, app.Spoken.Count(s => s.Contains("Subject: Fresh")));
            }
        }

        /// <summary>
        /// With no mail the messages say so, and the message actions have nothing to act on.
        /// </summary>
        [Fact]
        public void EmptyMailboxHasNoAuthorToGoTo()
        {
            using (var app = Start(""))
            {
                // An empty mail string leaves the messages array empty. GoToUserProfile then has
                // no author, and the last spoken text stays "No messages".
                Assert.Equal(0, app.Run(NavigateDown, NavigateDown, Confirm, GoToUserProfile));
                Assert.Equal("No messages", app.Last);
            }
        }

        /// <summary>
        /// Tab completes to the first match, Tab again cycles and wraps, Shift+Tab goes back; a new
        /// query starts over; no match leaves the text as typed.
        /// </summary>
        [Fact]
        public void CompletionsCycleAndWrap()
        {
            using (var app = Start())
            {
                // "csh" completes to csharp. Fed "csharp" it moves to csharpjobs, and fed
                // "csharpjobs" it wraps back to csharp. In reverse, csharp wraps to csharpjobs.
                var sr = new SRAutoComplete(As());
                Assert.Equal(new[] { "csharp", "csharpjobs", "csharp" }, new[] { sr.AutoComplete("csh"), sr.AutoComplete("csharp"), sr.AutoComplete("csharpjobs") });
                Assert.Equal("csharpjobs", sr.AutoCompleteInReverse("csharp"));
                Assert.Equal("accessibility", sr.AutoCompleteInReverse("acc"));
                // No match returns the input unchanged, also on a repeated call.
                Assert.Equal("zzz", sr.AutoComplete("zzz"));
                Assert.Equal("zzz", sr.AutoComplete("zzz"));

                var all = new UserAndSRAutoComplete(As());
                // Each call is fed the previous result, so the six results trace one full cycle
                // that wraps back to U/alice. The U/ and R/ prefixes mark users and subreddits.
                var got = new[] { all.AutoComplete("a") };
                for (var i = 0; i < 5; i++)
                    got = got.Concat(new[] { all.AutoComplete(got.Last()) }).ToArray();
                Assert.Equal(new[] { "U/alice", "U/carol", "R/accessibility", "R/csharp", "R/csharpjobs", "U/alice" }, got);
                Assert.Equal("R/csharpjobs", all.AutoCompleteInReverse("U/alice"));
                // Reverse completion of "bo" gives U/bob, and an unmatched name is returned as
                // typed.
                Assert.Equal("U/bob", all.AutoCompleteInReverse("bo"));
                Assert.Equal("nobody", all.AutoComplete("nobody"));
            }
        }
    }
}
