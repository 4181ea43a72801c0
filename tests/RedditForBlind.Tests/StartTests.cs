/*
 * Runs the whole application against a JSON world served to it, with or without a stored refresh
 * token. Each test queues a script of actions, or Do callbacks from App, and then checks what was
 * spoken, the transcript, opened pages and files on disk. The sign-in test also starts external
 * SignIn.exe processes under mono. Every App is disposed at the end of its using block.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Managers;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// Jobs 1 to 3: start with or without a stored token, and the home menu.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Two users, the first with one friend and one subscription, plus one subreddit, one post,
        /// one comment and one message. Their titles and bodies are the texts the home menu test
        /// expects to hear.
        /// </summary>
        public const string World = @"{ ""users"": [ { ""name"": ""alice"", ""refreshToken"": ""tok-alice"", ""friends"": [""bob""], ""subscriptions"": [""csharp""] },
            { ""name"": ""bob"", ""refreshToken"": ""tok-bob"" } ],
          ""subreddits"": [ { ""name"": ""csharp"" } ],
          ""posts"": [ { ""id"": ""p1"", ""subreddit"": ""csharp"", ""author"": ""alice"", ""title"": ""Span explained"", ""selfText"": ""Fast."", ""created"": ""2026-12-01T10:00:00Z"" } ],
          ""comments"": [ { ""id"": ""c1"", ""post"": ""p1"", ""author"": ""alice"", ""body"": ""My own note"", ""created"": ""2026-12-02T10:00:00Z"" } ],
          ""messages"": [ { ""id"": ""m1"", ""author"": ""bob"", ""to"": ""alice"", ""subject"": ""Lunch?"", ""body"": ""At noon"", ""created"": ""2026-12-02T09:00:00Z"" } ] }";

        [Fact]
        public void StartWithStoredTokenWritesUserFilesAndGreetsTheUser()
        {
            // This token matches the first user's refresh token in World.
            using (var app = new App(World, "tok-alice"))
            {
                Assert.Equal(0, app.Run());
                Assert.Equal("Hello, alice", app.Spoken[0]);
                Assert.True(File.Exists(FilesManager.GetPath(PersistedID.KeyMap)));
                Assert.True(File.Exists(FilesManager.GetPath(PersistedID.UserSettings)));
                // Every persisted file must exist after the run except the refresh token, since
                // the token here is passed to App.
                foreach (PersistedID id in Enum.GetValues(typeof(PersistedID)))
                    Assert.True(id == PersistedID.RefreshToken || File.Exists(FilesManager.GetPath(id)), id.ToString());
            }
        }

        [Fact]
        public void TokenTheServerRefusesEndsTheRun()
        {
            // This token matches no user in World, so the account fetch fails.
            using (var app = new App(World, "tok-revoked"))
            {
                Assert.Equal(0, app.Run(ActionType.Version));
                Assert.StartsWith("Failed to fetch account data.", app.Last);
                // The queued Version action never runs, because the run ends first.
                Assert.DoesNotContain("Version", app.Transcript);
            }
        }

        /// <summary>
        /// Starts the sign-in stand-in with the user signed in in the browser, once it listens.
        /// </summary>
        static Process SignIn(int port, string user)
        {
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SignIn.exe") + $"\" {port} {user}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("Signing in " + user, process.StandardOutput.ReadLine());
            return process;
        }

        [Fact]
        public void SignInStoresTheTokenAndOpensTheHomeMenu()
        {
            using (var app = new App(World))
            using (var refused = SignIn(61153, "nobody"))
            using (var signIn = SignIn(61152, "alice"))
            {
                try
                {
                    // Reddit's sign-in server is the stand-in: first with nobody, who gets no token,
                    // then with alice signed in in the browser.
                    RedditAppConstants.SignInUrl = "http://localhost:61153/api/v1/";
                    app.PlayBrowser();
                    // The first Confirm tries the refusing server, Do then points the URL at the
                    // second port, and the second Confirm succeeds.
                    Assert.Equal(0, app.Run(ActionType.Confirm, Do(a => RedditAppConstants.SignInUrl = "http://localhost:61152/api/v1/"),
                        ActionType.Confirm, ActionType.NewTab));
                    // The welcome is spoken once per sign-in attempt.
                    Assert.Equal(2, app.Spoken.FindAll(s => s.StartsWith("Welcome to Reddit for blind!")).Count);
                    // The pages opened in the browser show the failure before the success.
                    Assert.Matches("(?s)<h1>Failed</h1>.*<h1>Success</h1>", app.Opened("Success"));
                    Assert.Equal("tok-alice", File.ReadAllText(FilesManager.GetPath(PersistedID.RefreshToken)));
                    Assert.Equal("Hello, alice", app.Last);
                }
                finally
                {
                    // Killed in finally so neither process outlives the test, even when an
                    // assertion fails.
                    refused.Kill();
                    signIn.Kill();
                }
            }
        }

        [Fact]
        public void HomeMenuMovesAndOpensEachEntry()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // Trace: the greeting, then NavigateUp at the top says nothing, Down says "Front
                // page", Bottom says "Settings", and Down at the bottom says nothing. Top then
                // says the greeting again, Down says "Front page" and Up says the greeting. The
                // menu does not wrap.
                app.Run(ActionType.NavigateUp, ActionType.NavigateDown, ActionType.GoToBottomOfList, ActionType.NavigateDown,
                    ActionType.GoToTopOfList, ActionType.NavigateDown, ActionType.NavigateUp);
                Assert.Equal(new[] { "Hello, alice", "Front page", "Settings", "Hello, alice", "Front page", "Hello, alice" }, app.Spoken.ToArray());
            }

            // Entries in menu order below the greeting. Each string is the text expected after
            // opening that entry.
            var opened = new[] { "Span explained", "Subject: Lunch?", "csharp", "bob", "The feed is empty.", "My own note", "Span explained", "My own note", "Keyboard Shortcuts" };
            for (var entry = 1; entry <= opened.Length; entry++)
            {
                using (var app = new App(World, "tok-alice"))
                {
                    var steps = new System.Collections.Generic.List<Step>();
                    for (var i = 0; i < entry; i++)
                        steps.Add(ActionType.NavigateDown);
                    // Even entries are opened with NavigateRight and odd ones with Confirm, so
                    // both ways of opening are covered.
                    steps.Add(entry % 2 == 0 ? ActionType.NavigateRight : ActionType.Confirm);
                    app.Run(steps.ToArray());
                    // Index 0 is the greeting and indices 1 to entry are the moves, so entry+1 is
                    // the first line after opening. For entry 1 that is index 2, which contains
                    // "Span explained".
                    Assert.Contains(opened[entry - 1], app.Spoken[entry + 1]);
                }
            }
        }
    }
}
