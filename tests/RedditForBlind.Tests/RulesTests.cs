/*
 * Exercises four subsystems directly, outside a full app run: key map parsing and loading, window
 * history and tabs, action dispatch, and the telemetry pipeline. Each test builds its subject
 * itself and watches it through a small in-class fake. Screen records activations into a shared
 * list, Target records which handler ran, Fixed feeds a fixed list of actions, and Recorder keeps
 * every item the channel would send. Only the key map load needs an App, for the file path it
 * reads and rewrites.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Storage;
using reddit_for_blind.Telemetry;
using reddit_for_blind.Windows;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Input;
using Xunit;
using ITelemetry = Microsoft.ApplicationInsights.Channel.ITelemetry;

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// The rules under every job: shortcut parsing, window history and tabs, action dispatch,
    /// telemetry.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void KeyMapParsesShortcutsSkipsUnknownActionsAndFillsMissingOnes()
        {
            // Modifiers come out in Ctrl+Shift order whatever order they were typed in, the
            // lowercase "cancel" header still maps to Cancel, and the unknown header NoSuchAction
            // is dropped together with its key A.
            var map = new KeyMapLoader().Parse("// note\r\nConfirm:\r\nshift+ctrl+F5\r\nReturn\r\nNoSuchAction:\r\nA\r\ncancel:\r\nalt+Escape\r\n");
            Assert.Equal(new[] { "Ctrl+Shift+F5", "Return" }, map.GetKeysForAction(ActionType.Confirm).ConvertAll(k => k.ToString()));
            // The second flag of ShortcutKey is the one "alt+Escape" sets, as this lookup shows.
            Assert.Equal(new List<ActionType> { ActionType.Cancel }, map.GetActionsForKey(new ShortcutKey(Key.Escape, false, true, false)));
            // Because NoSuchAction was dropped, A has no actions, and the lookup gives null rather
            // than an empty list.
            Assert.Null(map.GetActionsForKey(new ShortcutKey(Key.A, false, false, false)));

            // FilesManager.GetPath is called only inside the App scope.
            using (var app = new App())
            {
                var path = FilesManager.GetPath(PersistedID.KeyMap);
                // The file is written as UTF-16 and names only Confirm.
                File.WriteAllText(path, "Confirm:\r\nSpace\r\n", Encoding.Unicode);
                var loaded = new KeyMapLoader().LoadFromPath(path);
                var defaults = new KeyMapLoader().Parse(new KeyMapLoader().GetDefault());
                Assert.Equal(new[] { "Space" }, loaded.GetKeysForAction(ActionType.Confirm).ConvertAll(k => k.ToString()));
                // Cancel is absent from the file, so the loaded map takes its keys from the
                // default map.
                Assert.Equal(defaults.GetKeysForAction(ActionType.Cancel), loaded.GetKeysForAction(ActionType.Cancel));
                // Loading rewrites the file with the completed map, so its text equals the
                // storer's serialization of what was loaded.
                Assert.Equal(new KeyMapStorer().KeyMapToString(loaded), File.ReadAllText(path, Encoding.Unicode));
            }
        }

        /// <summary>
        /// Activate appends Name to the shared list, so the test can check the exact order in which
        /// windows were shown.
        /// </summary>
        class Screen : Window
        {
            public string Name;
            public List<string> Said;
            public override void Activate() => Said.Add(Name);
        }

        [Fact]
        public void WindowManagerKeepsWayPointsAndReturnsToTheLastTab()
        {
            var said = new List<string>();
            var manager = new WindowManager();
            // Every screen shares the same spoken list and the same manager.
            Screen Make(string name, Window parent = null) => new Screen { Name = name, Said = said, Parent = parent, WindowManager = manager };
            var home = Make("home");
            manager.CreateNewTab = () => Make("tab");
            manager.SetActiveWindowInCurrentTab(home);
            var list = Make("list", home);
            manager.SetActiveWindowInCurrentTab(list, true);
            manager.SetActiveWindowInCurrentTab(Make("item", list));

            // No window matches: the waypoints stay as they were, so Cancel still returns home.
            Assert.False(manager.RewindTo(w => false));
            // Cancel from item goes straight to home and skips list; the said list records no
            // second "list".
            Assert.True(manager.Cancel());
            Assert.Same(home, manager.ActiveWindow);
            // At the first window of the tab there is nothing left to return to.
            Assert.False(manager.Cancel());

            // Each NewTab builds its window through CreateNewTab, so two "tab" activations follow.
            manager.NewTab();
            manager.NewTab();
            manager.GoToTab(1);
            manager.GoToTab(3);
            // Tabs are numbered from 1 here, and only three exist.
            Assert.False(manager.GoToTab(4));
            // Closing tab 3 goes back to tab 1, the one shown before it.
            Assert.True(manager.CloseTab());
            Assert.Same(home, manager.ActiveWindow);
            // After the close two tabs remain. The first call moves to tab 2 and shows "tab", and
            // the second fails at the last tab, so the whole expression is false.
            Assert.False(manager.NextTabWithoutCycle() && manager.NextTabWithoutCycle());
            // The order is: three opens, Cancel to home, two new tabs, GoToTab 1 and 3, the close
            // back to home, then the one successful NextTabWithoutCycle.
            Assert.Equal(new[] { "home", "list", "item", "home", "tab", "tab", "home", "tab", "home", "tab" }, said);
        }

        /// <summary>
        /// Implements only the up and down handlers; up reports false so its own result can be told
        /// apart.
        /// </summary>
        class Target : IActionNavigateUp, IActionNavigateDown
        {
            public List<string> Calls = new List<string>();
            public bool NavigateUp() { Calls.Add("up"); return false; }
            public bool NavigateDown() { Calls.Add("down"); return true; }
        }

        /// <summary>
        /// Every call to WaitForUserAction returns the same list, and every text prompt declines.
        /// </summary>
        class Fixed : IInput
        {
            public List<ActionType> Actions;
            public List<ActionType> WaitForUserAction() => Actions;
            public bool CancellableGetString(out string text, IAutoComplete autoComplete = null) { text = null; return false; }
            public bool CancellableGetStringMultiline(out string text) { text = null; return false; }
            public bool CancellableGetStringMultilineEditMode(string textToEdit, out string outText) { outText = null; return false; }
            public void ReviewText() { }
            public ShortcutKey WaitForShortcut() => null;
        }

        [Fact]
        public void ActionManagerGivesTheKeyToTheFirstActionTheTargetKnows()
        {
            var target = new Target();
            var manager = new ActionManager { Input = new Fixed { Actions = new List<ActionType> { ActionType.Confirm, ActionType.NavigateUp, ActionType.NavigateDown } } };
            manager.WaitForUserInput();
            // Target has no Confirm handler, so NavigateUp is the first action it knows. Only that
            // one runs, NavigateDown is never called, and the result is NavigateUp's false.
            Assert.False(manager.InvokeAction(target));
            Assert.Equal(new[] { "up" }, target.Calls);
            Assert.False(manager.InvokeAction(new WindowManager()));
        }

        /// <summary>
        /// Keeps each item instead of transmitting it, so the test reads exactly what reached the
        /// channel.
        /// </summary>
        class Recorder : ITelemetryChannel
        {
            public List<ITelemetry> Items = new List<ITelemetry>();
            public bool? DeveloperMode { get; set; }
            public string EndpointAddress { get; set; }
            public void Send(ITelemetry item) => Items.Add(item);
            public void Flush() { }
            public void Dispose() { }
        }

        [Fact]
        public void TelemetrySendsScrubbedEventsWithPropertiesAndMetrics()
        {
            var channel = new Recorder();
            // The scrubber is added twice: once as an initializer, and once as a processor in the
            // chain below.
            var configuration = new TelemetryConfiguration("key", channel) { TelemetryInitializers = { new AppInsightsScrubber() } };
            // Build applies the processor chain; without it the Use call has no effect.
            configuration.TelemetryProcessorChainBuilder.Use(p => new AppInsightsScrubber(p)).Build();
            var client = new TelemetryClient(configuration);
            // Set so the test can see the scrubber clear it.
            client.Context.Cloud.RoleInstance = "my-pc";
            var telemetry = new AppInsightsTelemetry(client);
            telemetry.AddOrUpdateContextProperties(PropertyNames.IsDebug, "true");
            // A second call with the same name replaces the value instead of adding a second
            // entry.
            telemetry.AddOrUpdateContextProperties(PropertyNames.IsDebug, "false");
            // Arguments after the event name come in name/value pairs. The number 12 lands in
            // Metrics as 12.0, and the string "home" lands in Properties.
            telemetry.TrackEvent(EventNames.Shutdown, PropertyNames.DurationMinutes, 12, "Screen", "home");
            // An odd argument count sends nothing, which is why only one item reaches the channel.
            telemetry.TrackEvent(EventNames.Startup, "odd");

            var item = (EventTelemetry)Assert.Single(channel.Items);
            Assert.Equal(12.0, item.Metrics[PropertyNames.DurationMinutes]);
            Assert.Equal("home", item.Properties["Screen"]);
            Assert.Equal("false", item.Context.GlobalProperties[PropertyNames.IsDebug]);
            Assert.Equal("WPFApp", item.Context.User.UserAgent);
            Assert.True(string.IsNullOrEmpty(item.Context.Cloud.RoleInstance));
        }
    }
}
