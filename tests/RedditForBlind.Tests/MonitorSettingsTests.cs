/*
 * Tests the monitors, the settings and shortcuts screens, and the rereading of user files edited
 * while the program runs. Test doubles record sounds and reloads as text in app.Spoken through
 * Note, which pulses threads waiting on that list. This lets a wait on a text such as "New item
 * sound 1" wake once the note is added. When starts another user's action on its own thread after
 * a given text is said, and the tests await these tasks after Run. Settings and Edit write user
 * files directly at the paths FilesManager gives.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using Reddit;
using Reddit.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static reddit_for_blind.Tests.App;
using Key = System.Windows.Input.Key;

namespace reddit_for_blind.Tests
{
    /// <summary>Jobs 14-16: monitors, settings and keyboard shortcuts, user files reloaded.</summary>
    public class MonitorSettingsTests
    {
        /// <summary>
        /// p3 is the oldest post in csharp but has a score of 500; the settings test expects it
        /// first after the default sort becomes Hot. p2 is in misc, so bob can crosspost it into
        /// csharp.
        /// </summary>
        public const string World = @"{
  ""users"": [ { ""name"": ""alice"", ""refreshToken"": ""tok-alice"" }, { ""name"": ""bob"", ""refreshToken"": ""tok-bob"" } ],
  ""subreddits"": [ { ""name"": ""csharp"" }, { ""name"": ""misc"" } ],
  ""posts"": [ { ""id"": ""p1"", ""subreddit"": ""csharp"", ""author"": ""bob"", ""title"": ""Hello C#"", ""selfText"": ""Body one"", ""created"": ""2024-01-01T10:00:00Z"" },
               { ""id"": ""p3"", ""subreddit"": ""csharp"", ""author"": ""bob"", ""title"": ""Popular"", ""selfText"": ""y"", ""created"": ""2024-01-01T08:00:00Z"", ""score"": 500 },
               { ""id"": ""p2"", ""subreddit"": ""misc"", ""author"": ""bob"", ""title"": ""Shared news"", ""selfText"": ""x"", ""created"": ""2024-01-01T09:00:00Z"" } ],
  ""comments"": [ { ""id"": ""c1"", ""post"": ""p1"", ""author"": ""alice"", ""body"": ""First!"", ""created"": ""2024-01-01T11:00:00Z"" } ] }";

        /// <summary>Counts new-item sounds and marks each, numbered, in the transcript so a script can wait for it.</summary>
        class Sounds : ISoundPlayer
        {
            /// <summary>
            /// Left null in the MonitorManager test, where Note then does nothing and only Count is
            /// kept.
            /// </summary>
            public App App;
            /// <summary>
            /// Interlocked keeps the count exact if Play is called from several threads, and its
            /// result numbers each note.
            /// </summary>
            public int Count;
            public void Play(SoundType soundType)
            {
                // Only NewItem sounds are counted and noted; other sound types are ignored.
                if (soundType == SoundType.NewItem)
                    Note(App, "New item sound " + Interlocked.Increment(ref Count));
            }
        }

        /// <summary>Marks in the transcript each user file the program has read again.</summary>
        class Reloads : IPersistedMonitor<string>, IPersistedMonitor<KeyMap>, IPersistedMonitor<UserSettings>
        {
            public App App;
            /// <summary>
            /// Three overloads let one instance register for string, KeyMap and UserSettings
            /// updates. All three write the same "Reloaded &lt;id&gt;" text.
            /// </summary>
            public void FileUpdated(PersistedID id, string newValue) => Note(App, "Reloaded " + id);
            public void FileUpdated(PersistedID id, KeyMap newValue) => Note(App, "Reloaded " + id);
            public void FileUpdated(PersistedID id, UserSettings newValue) => Note(App, "Reloaded " + id);
        }

        /// <summary>
        /// Keeps default UserSettings in memory, and Save does nothing, so MonitorManager can run
        /// without the settings file.
        /// </summary>
        class FixedSettings : ISettingsManager
        {
            public UserSettings UserSettings { get; set; } = new UserSettings();
            public void Save() { }
        }

        static void Note(App app, string text)
        {
            // A null app, as with the Sounds in the unit test, makes Note do nothing.
            if (app == null)
                return;
            // Monitor.PulseAll must be called while holding the lock on the same object. It wakes
            // the threads in Monitor.Wait on app.Spoken so they can look for the new text.
            lock (app.Spoken)
            {
                app.Spoken.Add(text);
                Monitor.PulseAll(app.Spoken);
            }
        }

        /// <summary>
        /// Once the program has said the text, runs the action (another user's doing, or an edit by
        /// hand) a second later: Reddit times are whole seconds, and monitors keep only newer items.
        /// </summary>
        static Task When(App app, string said, Action action) => Task.Factory.StartNew(() =>
        {
            app.WaitFor(said);
            Thread.Sleep(1100);
            action();
        }, TaskCreationOptions.LongRunning); // its own thread: the monitors' timers need the pool

        static string UserFile(PersistedID id) => FilesManager.GetPath(id);

        /// <summary>
        /// Writes a user file the way an editor on Windows saves it: no one reads it half written.
        /// </summary>
        static void Edit(PersistedID id, string text, Encoding encoding)
        {
            // FileMode.Open throws if the file is missing. SetLength(0) truncates the existing
            // file in place before the bytes are written in one call. Encoding.GetBytes adds no
            // byte order mark, so none is written.
            using (var file = new FileStream(UserFile(id), FileMode.Open, FileAccess.Write, FileShare.None))
            {
                file.SetLength(0);
                var bytes = encoding.GetBytes(text);
                file.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Replaces the settings file with the given JSON. Properties left out are expected to take
        /// their defaults, as UserFilesMissingPartsTakeTheDefaults checks.
        /// </summary>
        static void Settings(string json) => File.WriteAllText(UserFile(PersistedID.UserSettings), json);

        [Fact]
        public async Task MonitorsBringNewItemsToTheFeedWithASound()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // Written before Build, so the program starts with the veryFast speed and with the
                // inbox monitored.
                Settings(@"{ ""MonitorSpeed"": ""veryFast"", ""MonitorInbox"": ""yes"" }");
                var sounds = new Sounds { App = app };
                app.Build().SoundPlayer = sounds;
                // bob's own client acts on the same world. Each When waits for a monitor to be
                // announced and then makes the change it should catch: a message, a crosspost of
                // p2 into csharp, a reply to p1, and a reply to c1.
                var bob = new RedditClient(RedditAppConstants.AppId, "tok-bob");
                var others = new[]
                {
                    When(app, "The feed is empty", () => bob.Account.Messages.Compose("alice", "Ping", "Are you there?")),
                    When(app, "Tracking New posts on R/csharp", () => ((SelfPost)bob.Post("t3_p2").About()).XPostTo("csharp", true)),
                    When(app, "Tracking New comments of this post", () => bob.Post("t3_p1").Reply("Welcome aboard")),
                    When(app, "Tracking new comments for this comment", () => bob.Comment("t1_c1").Reply("Thanks alice")),
                };
                // The run waits at each Until for the numbered sound note. The inbox monitor is
                // toggled off. The R/csharp monitor goes on, off and on. The monitors on p1's
                // comments and on c1 each end after their sound, and the c1 one is then toggled on
                // again. That leaves R/csharp and c1 listed until Delete and Confirm clear all.
                Assert.Equal(0, app.Run(
                    // The inbox is monitored from the start (setting); bob's message arrives.
                    ActionType.GoToMonitorFeed, Until("New item sound 1"), ActionType.GoToMonitorFeed, ActionType.Cancel,
                    ActionType.NavigateDown, ActionType.NavigateDown, ActionType.ToggleMonitoring,
                    ActionType.SwitchSubreddit, "csharp", ActionType.ToggleMonitoring, ActionType.ToggleMonitoring, ActionType.ToggleMonitoring,
                    Until("New item sound 2"),
                    ActionType.NavigateDown, ActionType.ToggleMonitoring, Until("New item sound 3"), ActionType.ToggleMonitoring,
                    ActionType.NavigateRight, ActionType.NavigateDown, ActionType.ToggleMonitoring, Until("New item sound 4"),
                    ActionType.ToggleMonitoring, ActionType.ToggleMonitoring,
                    ActionType.GoToMonitorFeed, ActionType.NavigateUp, ActionType.GoToTopOfList,
                    ActionType.ToggleMonitorNotificationSound, ActionType.ToggleMonitorNotificationSound,
                    ActionType.EnableOrDisableMonitors, ActionType.EnableOrDisableMonitors,
                    ActionType.ViewWhatIsMonitored, ActionType.NavigateDown, ActionType.Delete, ActionType.NavigateDown, ActionType.Confirm,
                    ActionType.ViewWhatIsMonitored, ActionType.NavigateDown));
                // Awaiting the When tasks makes any exception from bob's actions fail the test.
                await Task.WhenAll(others);
                app.SaidInOrder("The feed is empty.", "Message from bob to alice", "Subject: Ping", "Hello, alice", "Messages", "No longer tracking your inbox",
                    "Tracking New posts on R/csharp", "No longer tracking New posts on R/csharp", "Tracking New posts on R/csharp",
                    "Hello C#", "Tracking New comments of this post", "No longer tracking New comments of this post",
                    "bob: Welcome aboard", "alice: First!", "Tracking new comments for this comment",
                    "No longer tracking new comments for this comment", "Tracking new comments for this comment",
                    // The feed, newest first, stays on the item it showed: the message, then up and to the top.
                    "Message from bob to alice", "Shared news", "Posted by bob in r/csharp", "bob: Thanks alice",
                    "Sound off", "Sound on", "Monitors off", "Monitors on",
                    "Below is what you are tracking", "New comments for comment First!", "New posts on R/csharp", "Clear all",
                    "Below is what you are tracking", "No monitors.");
                // Four sounds: the message, the crosspost, and the replies to p1 and c1. Toggling
                // the sound and the monitors off and on adds none.
                Assert.Equal(4, sounds.Count);
            }
        }

        [Fact]
        public void SettingsAndShortcutsAreSavedAndApplied()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // The settings list holds a Keyboard Shortcuts entry and one slider per
                // UserSettings property. The nine Downs given plus sliders - 8 make sliders + 1, a
                // full cycle back to the shortcuts entry whatever the property count.
                var sliders = typeof(UserSettings).GetProperties().Length;
                // Three Rights take the refresh rate from slow to very fast, one Right takes the
                // template from 1 to 2, and one Left takes the sort from New to Hot.
                Assert.Equal(0, app.Run(new Step[] { ActionType.GoToBottomOfList, ActionType.Confirm, ActionType.NavigateDown, ActionType.NavigateDown, ActionType.NavigateDown,
                    ActionType.NavigateRight, ActionType.NavigateRight, ActionType.NavigateRight,
                    ActionType.NavigateDown, ActionType.NavigateDown, ActionType.NavigateRight,
                    ActionType.NavigateDown, ActionType.NavigateDown, ActionType.NavigateDown, ActionType.NavigateDown, ActionType.NavigateLeft }
                    .Concat(Enumerable.Repeat<Step>(ActionType.NavigateDown, sliders - 8))
                    .Concat(new Step[] {
                    // Wrapped round to the shortcuts: change F8, delete F12 and give Version Ctrl+F12.
                    ActionType.Confirm, ActionType.GoToBottomOfList, ActionType.NavigateUp, ActionType.Confirm, Press(Key.F10),
                    ActionType.NavigateUp, ActionType.NavigateUp, ActionType.Delete, ActionType.NavigateUp, ActionType.Confirm, Press(Key.F12, ctrl: true),
                    ActionType.GoToBottomOfList, ActionType.Confirm,
                    Press(Key.F10), Press(Key.Escape), Press(Key.F12), Press(Key.F12, ctrl: true),
                    ActionType.SwitchSubreddit, "csharp", ActionType.NavigateDown }).ToArray()));
                app.SaidInOrder("Settings", "Keyboard Shortcuts", "Monitor inbox on app start: No", "Monitor feed focus behavior: Stay where I was",
                    "Monitor refresh rate, faster means less bandwidth for your regular use: slow (10% of API bandwidth)", "very fast (75% of API bandwidth)",
                    "Default post template: 1", "2", "Default subreddit posts sort: New", "Hot", "Default overview top timeframe", "Keyboard Shortcuts",
                    "Remember to save changes", "Save changes", "F8", "Press new shortcut", "F10", "F12", "Version. Speak the version of the app",
                    "Press new shortcut", "Version. Speak the version of the app", "Save changes", "Below is what you are tracking", "Version 0.99.8",
                    // Hot order and the second template.
                    "Now on R/csharp", "Popular", "By bob in r/csharp");
                // After the shortcut changes, F10 opens the monitor list and Escape closes it. F12
                // alone no longer speaks the version and only Ctrl+F12 does, so the version is
                // spoken exactly once.
                Assert.Single(app.Spoken, s => s.StartsWith("Version 0.99"));
                var saved = File.ReadAllText(UserFile(PersistedID.UserSettings));
                Assert.Contains("\"MonitorSpeed\": \"veryFast\"", saved);
                Assert.Contains("\"DefaultPostTemplate\": 2", saved);
                Assert.Contains("\"DefaultSubredditPostsSort\": \"hot\"", saved);
                // The saved speed is also applied to the running MonitorManager, whose interval
                // becomes the 1,333 ms asserted again in the later tests.
                Assert.Equal(1_333, app.Program.MonitorManager.MonitorRefreshRateInMilliSeconds);
                // The key map is read as UTF-16 and \r is dropped, so entries match as
                // "Action:\nKey\n".
                var keys = File.ReadAllText(UserFile(PersistedID.KeyMap), Encoding.Unicode).Replace("\r", "");
                Assert.Contains("Version:\nCtrl+F12\n", keys);
                Assert.Contains("ViewWhatIsMonitored:\nF10", keys);
            }
        }

        [Fact]
        public async Task UserFilesEditedByHandAreReadAgain()
        {
            using (var app = new App(World, "tok-alice"))
            {
                // Build runs first, so app.FilesManager exists when the When task registers, after
                // "Hello, alice" is said.
                app.Build();
                var edits = When(app, "Hello, alice", () =>
                {
                    var reloads = new Reloads { App = app };
                    // One Reloads instance is registered as a string monitor for all three ids.
                    // Each edit should then add a "Reloaded <id>" note, which the Until steps wait
                    // for.
                    foreach (var id in new[] { PersistedID.KeyMap, PersistedID.UserSettings, PersistedID.PostTemplate2 })
                        app.FilesManager.RegisterOnUpdate<string>(id, reloads);
                    // Template 2 becomes a quoted literal in braces followed by {PostTitle}. The
                    // settings then make template 2 the default, so the post reads "Custom: Hello
                    // C#".
                    Edit(PersistedID.PostTemplate2, "{\"Custom: \"}\n{PostTitle}", Encoding.UTF8);
                    Edit(PersistedID.UserSettings, @"{ ""MonitorSpeed"": ""veryFast"", ""DefaultPostTemplate"": 2 }", Encoding.UTF8);
                    var keys = File.ReadAllText(UserFile(PersistedID.KeyMap), Encoding.Unicode).Replace("\r\n", "\n");
                    // The key map is rewritten as UTF-16 with \n line ends, rebinding Version from
                    // F12 to F5, which the run then presses.
                    Edit(PersistedID.KeyMap, keys.Replace("Version:\nF12\n", "Version:\nF5\n"), Encoding.Unicode);
                });
                Assert.Equal(0, app.Run(Until("Reloaded PostTemplate2"), Until("Reloaded UserSettings"), Until("Reloaded KeyMap"),
                    Press(Key.F5), ActionType.SwitchSubreddit, "csharp", ActionType.NavigateDown));
                await edits;
                app.SaidInOrder("Version 0.99.8", "Now on R/csharp", "Custom: Hello C#");
                Assert.Equal(1_333, app.Program.MonitorManager.MonitorRefreshRateInMilliSeconds);
            }
        }

        [Fact]
        public void MonitorManagerKeepsOneMonitorPerThingAndPausesThemAll()
        {
            // Drives MonitorManager directly with its own client, the FixedSettings defaults and a
            // sound counter; the App only supplies the world.
            using (var app = new App(World))
            {
                var reddit = new RedditClient(RedditAppConstants.AppId, "tok-alice");
                var sounds = new Sounds();
                var monitors = new MonitorManager(reddit, new FixedSettings(), sounds);
                var sr = reddit.Subreddit("csharp");
                Assert.True(monitors.MonitorSubreddit(sr, SubredditPostsSort.TopDay));
                // Every Top range is the one Top listing: the second call stops the first monitor.
                Assert.False(monitors.MonitorSubreddit(sr, SubredditPostsSort.TopWeek));
                // New is a listing separate from Top, so it starts a monitor. A second
                // MonitorUnread stops the inbox monitor and returns false.
                Assert.True(monitors.MonitorSubreddit(sr, SubredditPostsSort.New));
                Assert.True(monitors.MonitorUnread());
                Assert.False(monitors.MonitorUnread());
                // Three entries stay in AllMonitors though only R/csharp New runs: the stopped Top
                // and inbox monitors remain listed.
                Assert.Equal(3, monitors.AllMonitors.Count);
                Assert.Equal(new[] { "R/csharp New" }, monitors.ActiveMonitors.Select(m => m.UniqueKey));
                // Disabling drops the idle monitors and pauses the running one, which stays listed.
                Assert.False(monitors.ToggleMonitors());
                Assert.False(sr.Posts.NewPostsIsMonitored());
                Assert.Equal(new[] { "R/csharp New" }, monitors.ActiveMonitors.Select(m => m.UniqueKey));
                Assert.True(monitors.ToggleMonitors());
                Assert.True(sr.Posts.NewPostsIsMonitored());
                // After the off and on cycle only the running monitor is kept: 3 listed before, 1
                // after.
                Assert.Single(monitors.AllMonitors);
                // A new speed restarts the running monitors at it.
                monitors.FileUpdated(PersistedID.UserSettings, new UserSettings { MonitorSpeed = MonitorSpeed.VeryFast });
                Assert.Equal(1_333, monitors.MonitorRefreshRateInMilliSeconds);
                Assert.True(sr.Posts.NewPostsIsMonitored());
                // The monitor still runs after the restart, so asking for R/csharp New again stops
                // it and returns false.
                Assert.False(monitors.MonitorSubreddit(sr, SubredditPostsSort.New));
                // New items go first; with the sound off they come silently.
                monitors.AddItems(new List<object> { "old" });
                // The sound starts on, as the defaults give MonitorNotificationSound Yes, so this
                // toggle turns it off and returns false.
                Assert.False(monitors.ToggleSound());
                monitors.AddItems(new List<object> { "new" });
                // The single count is from "old", added while the sound was on; "new" arrived
                // silently and is first in the feed.
                Assert.Equal(1, sounds.Count);
                Assert.True(monitors.Feed.First(out var first, false) && (string)first == "new");
            }
        }

        [Fact]
        public void UserFilesMissingPartsTakeTheDefaults()
        {
            using (var app = new App())
            {
                // The settings file holds only MonitorSpeed, and template 3 holds only whitespace.
                Settings(@"{ ""MonitorSpeed"": ""veryFast"" }");
                File.WriteAllText(UserFile(PersistedID.PostTemplate3), " \r\n");
                var files = new FilesManager();
                files.LoadAllFiles();
                var settings = files.Load<UserSettings>(PersistedID.UserSettings);
                var defaults = new UserSettings();
                // Pins the default values, so the loop below compares against a known baseline.
                Assert.Equal((MonitorSpeed.Slow, YesNo.No, YesNo.Yes, 1, SubredditPostsSort.New, MonitorFocusBehavior.Stay),
                    (defaults.MonitorSpeed, defaults.MonitorInbox, defaults.MonitorNotificationSound, defaults.DefaultPostTemplate, defaults.DefaultSubredditPostsSort, defaults.MonitorFocusBehavior));
                Assert.Equal(MonitorSpeed.VeryFast, settings.MonitorSpeed);
                // Every property except MonitorSpeed must equal its default, however many
                // properties UserSettings has.
                foreach (var setting in typeof(UserSettings).GetProperties().Where(p => p.Name != nameof(UserSettings.MonitorSpeed)))
                    Assert.Equal(setting.GetValue(defaults), setting.GetValue(settings));
                // A blank template gets the shipped one; a missing settings file is written with the defaults.
                Assert.StartsWith("{PostTitle}", File.ReadAllText(UserFile(PersistedID.PostTemplate3)));
                // Deleting the settings file and loading again recreates it with the defaults, the
                // speed written as "slow".
                File.Delete(UserFile(PersistedID.UserSettings));
                files.LoadAllFiles();
                Assert.Contains("\"MonitorSpeed\": \"slow\"", File.ReadAllText(UserFile(PersistedID.UserSettings)));
                Assert.Equal(MonitorSpeed.Slow, files.Load<UserSettings>(PersistedID.UserSettings).MonitorSpeed);
                // Store writes the whole object, with enum values as camel-case strings: Hot as
                // "hot", VeryFast as "veryFast".
                files.Store(PersistedID.UserSettings, new UserSettings { DefaultPostSearchSort = PostSearchSort.Hot });
                Assert.Contains("\"DefaultPostSearchSort\": \"hot\"", File.ReadAllText(UserFile(PersistedID.UserSettings)));
            }
        }
    }
}
