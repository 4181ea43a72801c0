using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using ITelemetry = reddit_for_blind.Interfaces.ITelemetry;
using reddit_for_blind.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Telemetry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// A step the scripted input hands out: an action, a key, typed text, a cancelled prompt, a
    /// Tab completion, or a wait for something the program says.
    /// </summary>
    public class Step
    {
        public ActionType? Action;
        public ShortcutKey Key;
        public string Text;
        public bool Cancel;
        public string Complete;
        public string WaitFor;
        public Action<App> Do;

        public static implicit operator Step(ActionType action) => new Step { Action = action };
        public static implicit operator Step(string text) => new Step { Text = text };
    }

    /// <summary>
    /// The test's IInput: feeds the scripted steps in order and exits the program once they run
    /// out.
    /// </summary>
    public class ScriptedInput : IInput
    {
        public Queue<Step> Steps = new Queue<Step>();
        public App Harness;

        private Step Next()
        {
            while (Steps.Count > 0 && (Steps.Peek().WaitFor != null || Steps.Peek().Do != null))
            {
                var step = Steps.Dequeue();
                if (step.Do != null)
                    step.Do(Harness);
                else
                    Harness.WaitFor(step.WaitFor);
            }
            return Steps.Count > 0 ? Steps.Dequeue() : new Step { Action = ActionType.ExitApplication };
        }

        public List<ActionType> WaitForUserAction()
        {
            var step = Next();
            if (step.Key != null)
                return Harness.KeyMapManager.KeyMap.GetActionsForKey(step.Key);
            Assert.True(step.Action.HasValue, "The program waited for an action, the script gave text: " + step.Text);
            return new List<ActionType> { step.Action.Value };
        }

        public ShortcutKey WaitForShortcut()
        {
            var step = Next();
            Assert.NotNull(step.Key);
            return step.Key;
        }

        public bool CancellableGetString(out string text, IAutoComplete autoComplete = null)
        {
            var step = Next();
            text = step.Complete != null ? autoComplete.AutoComplete(step.Complete) : step.Text;
            Assert.True(step.Cancel || text != null, "The program asked for text, the script gave an action: " + step.Action);
            return !step.Cancel;
        }

        public bool CancellableGetStringMultiline(out string text) => CancellableGetString(out text);

        public bool CancellableGetStringMultilineEditMode(string textToEdit, out string outText) => CancellableGetString(out outText);

        public void ReviewText()
        {
        }
    }

    /// <summary>
    /// Runs the program as MainWindow.InitApp wires it, in a fresh working folder, against a
    /// Reddit stand-in world written by the test, and records all it says.
    /// </summary>
    public class App : IDisposable
    {
        public static readonly string StartFolder = Directory.GetCurrentDirectory();
        public string Folder = Path.Combine(Path.GetTempPath(), "rfb-test-" + Guid.NewGuid().ToString("N"));
        public string WorldPath => Path.Combine(Folder, "world.json");
        public ScriptedInput Input = new ScriptedInput();
        public List<string> Spoken = new List<string>();
        public FilesManager FilesManager;
        public KeyMapManager KeyMapManager;
        public RedditForBlind Program;

        /// <summary>
        /// The world is the stand-in's JSON file; the token, when given, is stored as a signed-in
        /// user's would be.
        /// </summary>
        public App(string world = "{}", string token = null)
        {
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            // The folders App.OnStartup creates before the main window starts.
            Directory.CreateDirectory(RedditAppConstants.UserConfigBasePath);
            Directory.CreateDirectory(RedditAppConstants.SoundsBasePath);
            Directory.CreateDirectory(RedditAppConstants.TemplatesBasePath);
            File.WriteAllText(WorldPath, world);
            Environment.SetEnvironmentVariable("REDDIT_STANDIN_DATA", WorldPath);
            if (token != null)
                File.WriteAllText(FilesManager.GetPath(PersistedID.RefreshToken), token);
            Input.Harness = this;
        }

        public static ITelemetry Telemetry()
        {
            // Built as App.OnStartup builds it, but sending nothing off this machine.
            var configuration = new TelemetryConfiguration(RedditAppConstants.AppInsightsInstrumentationKey, new InMemoryChannel())
            {
                TelemetryInitializers = { new AppInsightsScrubber() },
                DisableTelemetry = true
            };
            configuration.TelemetryProcessorChainBuilder.Use(p => new AppInsightsScrubber(p)).Build();
            return new AppInsightsTelemetry(new TelemetryClient(configuration));
        }

        /// <summary>
        /// The same wiring as MainWindow.InitApp, with the scripted input in place of the window.
        /// </summary>
        public RedditForBlind Build()
        {
            FilesManager = new FilesManager();
            FilesManager.LoadAllFiles();
            var tolkOutput = new TolkOutput(Record);
            KeyMapManager = new KeyMapManager(FilesManager);
            var settingsManager = new SettingsManager(FilesManager);
            Program = new RedditForBlind
            {
                WindowManager = new WindowManager(),
                PersistenceManager = FilesManager,
                SoundPlayer = new WindowsSoundPlayer(),
                Output = tolkOutput,
                Input = Input,
                ActionManager = new ActionManager() { Input = Input },
                Telemetry = Telemetry(),
                TemplateManager = new TemplateManager(FilesManager),
                SettingsManager = settingsManager,
                KeyMapManager = KeyMapManager
            };
            return Program;
        }

        private void Record(string text, bool append)
        {
            lock (Spoken)
            {
                Spoken.Add(text);
                Monitor.PulseAll(Spoken);
            }
        }

        /// <summary>
        /// Runs the script to its end (the program then exits) and returns the exit code.
        /// </summary>
        public int Run(params Step[] steps)
        {
            foreach (var s in steps)
                Input.Steps.Enqueue(s);
            if (Program == null)
                Build();
            return Program.RunSafe();
        }

        /// <summary>
        /// Blocks until the program has said something containing the text (monitors speak from
        /// their own threads).
        /// </summary>
        public void WaitFor(string text)
        {
            lock (Spoken)
            {
                var until = DateTime.Now.AddSeconds(20);
                while (!Spoken.Any(s => s.Contains(text)))
                {
                    Assert.True(DateTime.Now < until, "Never said: " + text + "\n" + Transcript);
                    Monitor.Wait(Spoken, 200);
                }
            }
        }

        public string Transcript
        {
            get { lock (Spoken) return string.Join("\n", Spoken); }
        }

        public string Last
        {
            get { lock (Spoken) return Spoken.LastOrDefault(s => s != ""); }
        }

        public bool Said(string text) => Transcript.Contains(text);

        /// <summary>
        /// The first non-empty line of each thing said, in order.
        /// </summary>
        public string[] Heads
        {
            get { lock (Spoken) return Spoken.Where(s => s.Trim() != "").Select(s => s.Split('\n').Select(l => l.Trim()).First(l => l != "")).ToArray(); }
        }

        /// <summary>
        /// Each text was said, in this order (a text may be part of a longer reading).
        /// </summary>
        public void SaidInOrder(params string[] texts)
        {
            var transcript = Transcript.Replace("\r\n", "\n");
            var at = 0;
            foreach (var text in texts)
            {
                var i = transcript.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(i >= 0, "Not said (in order): " + text + "\n---\n" + transcript.Substring(at));
                at = i + text.Length;
            }
        }

        /// <summary>
        /// Puts a recording xdg-open and cmd first on PATH; what the program hands the desktop
        /// shell is then read back with Opened. Mono here never hands a URL to xdg-open: it only
        /// runs a program found at the URL's own path under a PATH folder, so each URL the test
        /// expects gets a recorder there too (a URL ending in "/" cannot be caught this way).
        /// </summary>
        public void RecordShell(params string[] urls)
        {
            foreach (var name in new[] { "xdg-open", "cmd" }.Concat(urls))
                OnPath(name, "echo \"" + (name == "cmd" || name == "xdg-open" ? "$*" : name) + "\" >> '" + Path.Combine(Folder, "opened.txt") + "'");
        }

        /// <summary>
        /// Puts a `cmd` first on PATH that plays the browser: it fetches the address handed to
        /// `cmd /c start` (its ^ escapes removed), follows the redirects and keeps the page it
        /// ends on for Opened.
        /// </summary>
        public void PlayBrowser() => OnPath("cmd", "curl -sL \"$(echo \"$3\" | tr -d '^')\" >> '" + Path.Combine(Folder, "opened.txt") + "'");

        private void OnPath(string name, string command)
        {
            var bin = Path.Combine(Folder, "bin");
            var script = Path.Combine(bin, name);
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            File.WriteAllText(script, "#!/bin/sh\n" + command + "\n");
            System.Diagnostics.Process.Start("chmod", "+x '" + script + "'").WaitForExit();
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(bin + ":"))
                Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Everything handed to the shell so far, waiting briefly for the shell to have run.
        /// </summary>
        public string Opened(string expected)
        {
            var file = Path.Combine(Folder, "opened.txt");
            for (var i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public static Step Type(string text) => new Step { Text = text };
        public static Step Cancelled() => new Step { Cancel = true };
        public static Step Complete(string prefix) => new Step { Complete = prefix };
        public static Step Until(string text) => new Step { WaitFor = text };
        public static Step Do(Action<App> action) => new Step { Do = action };
        public static Step Press(System.Windows.Input.Key key, bool ctrl = false, bool alt = false, bool shift = false) =>
            new Step { Key = new ShortcutKey(key, ctrl, alt, shift) };

        public void Dispose()
        {
            Directory.SetCurrentDirectory(StartFolder);
        }
    }
}
