/*
 * Drives the app from start to exit. It opens the sign-in window or the home page, depending on
 * whether a refresh token is stored, then loops, dispatching each user action. An action goes to
 * the active window first, then up its parent chain, then to the window manager, and last to this
 * object, which handles app-wide commands. Sign-in finishes through the Authenticated callback,
 * which builds the Reddit client and monitor manager the same way a stored token does. All
 * services are assigned through properties before Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using reddit_for_blind.Interfaces.Actions;
using System.Text;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Managers;
using reddit_for_blind.Windows;
using Reddit;
using Reddit.Controllers;
using reddit_for_blind.Models;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Enums;

namespace reddit_for_blind
{
    public class RedditForBlind :
        IActionExitApplication,
        IActionInvokable,
        IActionRepeat,
        IActionVersion,
        IActionOpenDocumentation,
        IActionReviewText,
        IActionCloseTab,
        IActionAvailableActions,
        IContextualActions
    {
        /// <summary>
        /// Run and the action handlers use these services without null checks, so each must be
        /// assigned first.
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        public ISoundPlayer SoundPlayer { get; set; }
        public IPersistenceManager PersistenceManager { get; set; }
        public IActionManager ActionManager { get; set; }
        public IInput Input { get; set; }
        public IOutput Output { get; set; }
        public ITelemetry Telemetry { get; set; }
        public ITemplateManager TemplateManager { get; set; }
        public ISettingsManager SettingsManager { get; set; }
        public IKeyMapManager KeyMapManager { get; set; }
        public RedditClient Reddit;
        public MonitorManager MonitorManager { get; set; }
        public bool Exit;

        /// <summary>
        /// Any exception that escapes Run is sent to telemetry and spoken in full, interrupting
        /// current speech, and the method returns 1 instead of 0.
        /// </summary>
        public int RunSafe()
        {
            try
            {
                return Run();
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                DavyKager.Tolk.Speak(ex.ToString(), true);
                return 1;
            }
        }

        public int Run()
        {
            // Without a stored token, the sign-in window comes first; the loop below still runs,
            // and Authenticated swaps in the home page once sign-in succeeds.
            if (!PersistenceManager.Exists(PersistedID.RefreshToken))
            {
                WindowManager.SetActiveWindowInCurrentTab(GetAuthenticateWindow());
            }
            else if (CreateRedditClient() == false)
            {
                // Exit is set before the loop starts, so no input is read; the message is left to
                // be heard for 6.5 seconds, and Run still returns 0.
                Exit = true;
                Output.ClearAndWrite("Failed to fetch account data. If problem persists, consider deleting the token.rt file under the UserConfig folder.");
                Thread.Sleep(6500);
            }
            else
            {
                SetupMonitorManager();
                WindowManager.CreateNewTab = () => GetFirstWindow();
                WindowManager.SetActiveWindowInCurrentTab(GetFirstWindow());
            }

            while (!Exit)
            {
                ActionManager.WaitForUserInput();
                var actionExecuted = false;
                var w = WindowManager.ActiveWindow;

                // Bubbles the action outward: the active window, then each parent, then
                // WindowManager, then this object, stopping at the first handler that returns
                // true. If none handles it, the action is dropped.
                while (!actionExecuted && w != null)
                {
                    actionExecuted = ActionManager.InvokeAction(w);
                    w = w.Parent;
                }
                if (!actionExecuted)
                    actionExecuted = ActionManager.InvokeAction(WindowManager);
                if (!actionExecuted)
                    actionExecuted = ActionManager.InvokeAction(this);
            }

            // This is null if the app never got past sign-in or if client creation failed.
            MonitorManager?.CloseAll();

            return 0;
        }

        private void SetupMonitorManager()
        {
            this.MonitorManager = new MonitorManager(this.Reddit, this.SettingsManager, this.SoundPlayer);
            // The monitor listens for UserSettings updates, but inbox monitoring starts here only
            // if the current setting is Yes.
            PersistenceManager.RegisterOnUpdate(PersistedID.UserSettings, MonitorManager);

            if (SettingsManager.UserSettings.MonitorInbox == YesNo.Yes)
                MonitorManager.MonitorUnread();
        }

        public Window GetAuthenticateWindow()
        {
            return new AuthenticateWindow(Authenticated)
            {
                Input = this.Input,
                Output = this.Output,
                Telemetry = this.Telemetry
            };
        }

        /// <summary>
        /// Each call builds a new home window that shares this object's services and current Reddit
        /// client, so start-up, sign-in and every new tab each get their own instance.
        /// </summary>
        public Window GetFirstWindow()
        {
            return new HomePageWindow()
            {
                Reddit = this.Reddit,
                WindowManager = WindowManager,
                Input = this.Input,
                Output = this.Output,
                SoundPlayer = this.SoundPlayer,
                Telemetry = this.Telemetry,
                TemplateManager = this.TemplateManager,
                SettingsManager = this.SettingsManager,
                KeyMapManager = this.KeyMapManager,
                MonitorManager = this.MonitorManager
            };
        }

        public void Authenticated(string refreshToken)
        {
            // Store the token first, because CreateRedditClient reads it back from persistence
            // instead of taking it as an argument.
            PersistenceManager.Store(PersistedID.RefreshToken, refreshToken);
            this.CreateRedditClient();
            SetupMonitorManager();
            var window = GetFirstWindow();
            WindowManager.CreateNewTab = () => GetFirstWindow();
            WindowManager.SetActiveWindowInCurrentTab(window);
        }

        /// <summary>
        /// Builds the client from the stored token and checks it by fetching the account, up to
        /// three tries. Only RedditUnauthorizedException is retried, after a 3-second pause each
        /// time, so three in a row take about 9 seconds and return false. Other exceptions reach
        /// RunSafe. The window manager is given the client in either case.
        /// </summary>
        public bool CreateRedditClient()
        {
            var connectionOk = true;
            this.Reddit = new RedditClient(RedditAppConstants.AppId, PersistenceManager.Load<string>(PersistedID.RefreshToken));

            int tries = 3;
            while (tries > 0)
            {
                try
                {
                    var me = Reddit.Account.Me.About();
                    this.Telemetry.SetUserID(GetUserID(me.Id));
                    tries = 0;
                }
                catch (Reddit.Exceptions.RedditUnauthorizedException)
                {
                    Thread.Sleep(3000);
                    tries--;
                    if (tries == 0)
                    {
                        connectionOk = false;
                    }
                }
            }

            WindowManager.SetRedditAPI(Reddit);
            return connectionOk;
        }

        /// <summary>
        /// The MD5 hash of the account ID is 16 bytes, exactly what the Guid constructor needs, so
        /// the same account ID always gives the same GUID string.
        /// </summary>
        private static string GetUserID(string accountID)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var res = new Guid(md5.ComputeHash(Encoding.Default.GetBytes(accountID)));
                return res.ToString();
            }
        }

        public bool ExitApplication()
        {
            Exit = true;
            return true;
        }

        public bool Version()
        {
            Output.ClearAndWrite("Version " + RedditAppConstants.Version);
            return true;
        }

        public bool Repeat()
        {
            Output.RepeatSinceLastCleared();
            return true;
        }

        public bool OpenDocumentation()
        {
            // Passes the URL to cmd's start command, which opens it with the system's default
            // handler and shows no console window.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cmd", $"/c start {RedditAppConstants.DocumentationUrl}") { CreateNoWindow = true });
            return true;
        }

        public bool ReviewText()
        {
            Input.ReviewText();
            return true;
        }

        /// <summary>
        /// At this outermost level, closing the tab exits the whole application.
        /// </summary>
        public bool CloseTab()
        {
            return this.ExitApplication();
        }

        /// <summary>
        /// Gathers actions from the active window outward, then the window manager, then this
        /// object, into a picker. The first item with a given Tag wins, so an inner window's entry
        /// hides outer ones; an entry with empty Text claims its tag but is not listed. Key
        /// bindings are appended to each listed item: keys A, B and C give " (A, B or C)", one key
        /// gives " (A)", and none gives " (unassigned)".
        /// </summary>
        public bool AvailableActions()
        {
            if (WindowManager.ActiveWindow == null)
                return false;

            var actions = new List<MenuItem>();
            var tags = new HashSet<string>();

            void AddItems(IEnumerable<MenuItem> items) {
                foreach (var i in items)
                {
                    if (!tags.Contains(i.Tag))
                    {
                        tags.Add(i.Tag);

                        if (!String.IsNullOrEmpty(i.Text)) {
                            actions.Add(i);
                            // Tag must be an ActionType name, or Enum.Parse throws.
                            var keys = KeyMapManager.KeyMap.GetKeysForAction((ActionType)Enum.Parse(typeof(ActionType), i.Tag));

                            if (keys.Count == 0) {
                                i.Append(" (unassigned)");
                            }
                            else if (keys.Count == 1) {
                                i.Append(" (" + keys.Single() + ")");
                            }
                            else if (keys.Count > 1) {
                                i.Append(" (" + String.Join(", ", keys.Take(keys.Count - 1)) + " or " + keys.Last() + ")");
                            }
                        }
                    }
                }
            }

            for (var w = WindowManager.ActiveWindow; w != null; w = w.Parent)
            {
                if (w is IContextualActions wa)
                    AddItems(wa.GetContextualActions());
            }

            // This cast throws if the window manager does not implement IContextualActions.
            AddItems(((IContextualActions) WindowManager).GetContextualActions());
            AddItems(GetContextualActions());

            var window = new PickContextualActionWindow(actions).SetParentAndInterfaces(WindowManager.ActiveWindow);
            WindowManager.SetActiveWindowInCurrentTab(window, true, true);

            return true;
        }

        /// <summary>
        /// Tags are ActionType names so that AvailableActions can parse them back to look up key
        /// bindings.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            yield return new MenuItem("Close tab") { Confirm = CloseTab, Tag = ActionType.CloseTab.ToString() };
            yield return new MenuItem("Review text") { Confirm = ReviewText, Tag = ActionType.ReviewText.ToString() };
            yield return new MenuItem("Open documentation") { Confirm = OpenDocumentation, Tag = ActionType.OpenDocumentation.ToString() };
            yield return new MenuItem("Version") { Confirm = this.Version, Tag = ActionType.Version.ToString() };
            yield return new MenuItem("Repeat") { Confirm = this.Repeat, Tag = ActionType.Repeat.ToString() };
            yield return new MenuItem("Exit application") { Confirm = this.ExitApplication, Tag = ActionType.ExitApplication.ToString() };
        }
    }
}
