/*
 * Hosts a read-only output box and an input box, builds the app object on a background worker,
 * runs it there until it returns, and then closes the window. Keystrokes arrive through WPF
 * preview key events or, when JAWS is detected, through a global keyboard hook that tracks
 * modifier state itself. Both routes end in HandleKey, which turns keys into shortcut entries or
 * finished text messages on appInput, depending on inputState. SetState and PopState switch
 * between command mode and text entry. At startup the window checks for updates, and after an
 * update download it deletes installed files that still match the embedded defaults before
 * closing.
 */
using Microsoft.ApplicationInsights;
using AutoUpdaterDotNET;
using DavyKager;
using reddit_for_blind.Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using reddit_for_blind.Managers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Utilities;
using reddit_for_blind;
using reddit_for_blind.Enums;
using System.Collections.Generic;
using reddit_for_blind.Models;

namespace RedditForBlindWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned on the background worker thread in BW_DoWork, so it stays null until
        /// initialization runs.
        /// </summary>
        public RedditForBlind app;
        /// <summary>
        /// Set inside InitApp; until then HandleKey returns false, so keys pressed during startup
        /// are left unhandled.
        /// </summary>
        public WPFKeyboardInput appInput;
        /// <summary>
        /// Text entry box for both one-line and multi-line input; SetState toggles its
        /// AcceptsReturn.
        /// </summary>
        public TextBox tb;
        /// <summary>
        /// Read-only output box that UpdateTextBlock writes to and that holds focus in command
        /// mode.
        /// </summary>
        public TextBox lb;
        public GlobalKeyboardHook keyhook;
        public StackPanel grid;
        /// <summary>
        /// When non-null, Tab and Shift+Tab in one-line input cycle through completions; PopState
        /// clears it.
        /// </summary>
        public IAutoComplete AutoCompleteInput;
        /// <summary>
        /// Commands turns keys into shortcuts, OneLineTextInput submits on Enter,
        /// MultiLineTextInput submits on Ctrl+Enter, and ReviewingText handles only Escape.
        /// </summary>
        public enum InputState
        {
            Commands,
            OneLineTextInput,
            MultiLineTextInput,
            ReviewingText
        };
        public ITelemetry Telemetry { get; }

        /// <summary>
        /// Lowercased here, but OnActivated stores it without lowercasing, so IsJaws and IsNVDA
        /// lowercase it again before comparing.
        /// </summary>
        public string detectedScreenReader = Tolk.DetectScreenReader()?.ToLower();
        /// <summary>
        /// Only KeyboardHookPressed maintains these modifier flags; the WPF key route reads
        /// modifiers from the event instead.
        /// </summary>
        public bool ctrl;
        public bool alt;
        public bool shift;
        public bool win;
        public bool screenReaderKey;
        public InputState inputState = InputState.Commands;
        private bool noKeyHook;

        /// <summary>
        /// Builds the layout in code: a stack panel with the output box above the input box becomes
        /// the window content.
        /// </summary>
        public MainWindow(ITelemetry telemetry)
        {
            InitializeComponent();
            this.Title = "Reddit for blind";
            this.WindowState = System.Windows.WindowState.Maximized;

            grid = new StackPanel();
            lb = new TextBox();
            lb.IsReadOnly = true;
            lb.IsReadOnlyCaretVisible = true;
            lb.AcceptsReturn = true;
            grid.Children.Add(lb);
            tb = new TextBox();
            tb.TextWrapping = TextWrapping.Wrap;
            tb.ContextMenu = null;
            grid.Children.Add(tb);
            this.Content = grid;
            Telemetry = telemetry;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // SetKeyHook creates a hook only when JAWS is detected, so other screen readers rely
            // on OnPreviewKeyDown.
            Loaded += MainWindow_Loaded;
            SetKeyHook();
        }

        /// <summary>
        /// LoadAllFiles runs before the managers that share filesManager are built. On failure the
        /// exception is sent to telemetry, spoken in full and rethrown, so the worker completes and
        /// BW_Completed closes the window.
        /// </summary>
        private RedditForBlind InitApp()
        {
            try
            {
                var filesManager = new FilesManager();
                filesManager.LoadAllFiles();
                var tolkOutput = new TolkOutput(UpdateTextBlock);
                var keyMapManager = new KeyMapManager(filesManager);
                // Kept as a field as well as in the returned object, so HandleKey on the UI thread
                // can reach it.
                appInput = new WPFKeyboardInput(this, tolkOutput, keyMapManager);
                var settingsManager = new SettingsManager(filesManager);

                return new RedditForBlind
                {
                    WindowManager = new WindowManager(),
                    PersistenceManager = filesManager,
                    SoundPlayer = new reddit_for_blind.WindowsSoundPlayer(),
                    Output = tolkOutput,
                    Input = appInput,
                    ActionManager = new ActionManager() { Input = appInput },
                    Telemetry = Telemetry,
                    TemplateManager = new TemplateManager(filesManager),
                    SettingsManager = settingsManager,
                    KeyMapManager = keyMapManager
                };
            }
            catch (Exception e)
            {
                Telemetry.TrackException(e);
                Tolk.Speak(e.ToString(), true);
                throw;
            }
        }

        /// <summary>
        /// Output callback handed to TolkOutput; it is called from the worker thread, so each write
        /// goes through Dispatcher.Invoke, which blocks until the UI thread applies it. Append adds
        /// a CRLF and then the text; otherwise the box is replaced.
        /// </summary>
        private void UpdateTextBlock(string text, bool append)
        {
            if (append)
            {
                lb.Dispatcher.Invoke(() => lb.AppendText("\r\n" + text));
            }
            else
            {
                lb.Dispatcher.Invoke(() => lb.Text = text);
            }
        }

        public void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AutoUpdate();
            // The app loop runs on a BackgroundWorker so the UI thread stays free to process key
            // events; when RunSafe returns, the completion handler closes the window.
            BackgroundWorker BW = new BackgroundWorker();
            BW.DoWork += new DoWorkEventHandler(BW_DoWork);
            BW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BW_Completed);
            BW.RunWorkerAsync();
            lb.Focus();
        }

        private void AutoUpdate()
        {
            AutoUpdater.InstalledVersion = new Version(RedditAppConstants.Version);
            AutoUpdater.LetUserSelectRemindLater = true;
            AutoUpdater.HttpUserAgent = "AutoUpdater";
            AutoUpdater.ApplicationExitEvent += DownloadComplete;
            AutoUpdater.CheckForUpdateEvent += AutoUpdate_CheckForUpdates;
            AutoUpdater.Start(RedditAppConstants.AutoUpdateUrl);
        }

        /// <summary>
        /// Errors go to telemetry and no form is shown. A download URL containing [VERSION] gets
        /// the reported CurrentVersion in its place; for example, with CurrentVersion 2.1 the text
        /// [VERSION] becomes 2.1.
        /// </summary>
        private void AutoUpdate_CheckForUpdates(UpdateInfoEventArgs args)
        {
            if (args.Error != null)
            {
                Telemetry.TrackException(args.Error);
                return;
            }

            args.DownloadURL = args.DownloadURL.Replace("[VERSION]", args.CurrentVersion);
            if (args.IsUpdateAvailable)
            {
                Telemetry.TrackEvent(reddit_for_blind.Telemetry.EventNames.UpdateAvailable);
                AutoUpdater.ShowUpdateForm(args);
            }
        }

        public void BW_DoWork(object sender, DoWorkEventArgs e)
        {
            app = InitApp();
            app.RunSafe();
        }

        /// <summary>
        /// Raised after RunSafe returns or InitApp throws; CloseApp is not awaited and closes the
        /// window after a 100 ms delay.
        /// </summary>
        public void BW_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            CloseApp();
        }

        /// <summary>
        /// The hook was removed on deactivation, so key releases made while the window was inactive
        /// went unseen; clearing the flags keeps modifiers from staying stuck.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            detectedScreenReader = Tolk.DetectScreenReader();
            SetKeyHook();
            ctrl = false;
            shift = false;
            alt = false;
            win = false;
            screenReaderKey = false;
        }
        /// <summary>
        /// Removes the global hook so keys typed in other applications are no longer intercepted.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Tolk.Silence();
            UnSetKeyHook();
        }

        public void SetKeyHook()
        {
            // Creates at most one hook, and only when JAWS is detected.
            if (keyhook == null && IsJaws() && !noKeyHook)
            {
                keyhook = new GlobalKeyboardHook();
                keyhook.KeyboardPressed += KeyboardHookPressed;
            }
        }

        /// <summary>
        /// Nulling the field lets SetKeyHook build a new hook later and makes OnPreviewKeyDown stop
        /// deferring to the hook.
        /// </summary>
        public void UnSetKeyHook()
        {
            if (keyhook != null)
            {
                keyhook.Dispose();
                keyhook = null;
            }
        }

        private async Task CloseApp()
        {
            await Task.Delay(100);
            CloseAppSync();
        }

        /// <summary>
        /// Handler for AutoUpdater's exit event.
        /// </summary>
        private void DownloadComplete()
        {
            DeleteDefaultFiles();
            Telemetry.TrackEvent(reddit_for_blind.Telemetry.EventNames.DownloadComplete);
            CloseAppSync();
        }

        /// <summary>
        /// Deletes only installed files whose bytes match the embedded default exactly. Any
        /// exception, such as a missing file or a missing resource, skips that entry silently.
        /// </summary>
        private void DeleteDefaultFiles()
        {
            string userConfigPath = RedditAppConstants.UserConfigBasePath;
            string templatesPath = RedditAppConstants.TemplatesBasePath;
            string soundsPath = RedditAppConstants.SoundsBasePath;
            var defaultFilesToCompare = new List<(string fileName, string filePath)>
            {
                ("Storage.Defaults.Sound_Expandable.wav", Path.Combine(soundsPath, "Sound_Expandable.wav")),
                ("Storage.Defaults.Sound_New_Item.wav", Path.Combine(soundsPath, "Sound_New_Item.wav")),
                ("Storage.Defaults.KeyMap.txt", Path.Combine(userConfigPath, "KeyMap.txt")),
            };

            // Adds template ids 3 through 17 inclusive, which is 15 templates, for 18 entries in
            // total.
            for (int i = 3; i <= 17; i++)
            {
                var id = (PersistedID)i;
                defaultFilesToCompare.Add(
                    ("Storage.Defaults.Templates." + FilesManager.GetTemplateFileName(id),
                    Path.Combine(templatesPath, FilesManager.GetTemplateFileName(id))));
            }
            
            foreach (var fileInfo in defaultFilesToCompare)
            {
                try
                {
                    // This GetManifestResourceStream overload scopes the resource name by the
                    // namespace of the given type.
                    using (var defaultFile = typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), fileInfo.fileName))
                    using (var file = new FileStream(fileInfo.filePath, FileMode.Open))
                    {
                        // Files of a different length were changed, so they are kept.
                        if (defaultFile.Length != file.Length) continue;

                        var contentAreEqual = true;
                        // Lengths are equal here, so both streams reach their end together.
                        while (defaultFile.Position < defaultFile.Length)
                        {
                            if (defaultFile.ReadByte() != file.ReadByte())
                            {
                                contentAreEqual = false;
                                break;
                            }
                        }

                        if (!contentAreEqual) continue;

                        // The stream is closed before the delete because a file still held open by
                        // this FileStream cannot be deleted.
                        file.Close();
                        File.Delete(fileInfo.filePath);
                    }
                }
                catch (Exception) { }
            }
        }
        
        /// <summary>
        /// The hook is disposed first so it does not outlive the window.
        /// </summary>
        private void CloseAppSync()
        {
            UnSetKeyHook();
            Close();
        }

        /// <summary>
        /// Text states load the initial text into tb and focus it. One-line input refuses newlines
        /// because Enter submits, while multi-line input accepts them because Ctrl+Enter submits.
        /// Other states only record the state.
        /// </summary>
        public void SetState(InputState state, string text = "")
        {
            inputState = state;
            if (state == InputState.OneLineTextInput)
            {
                tb.Text = text;
                tb.AcceptsReturn = false;
                tb.Focus();
            }
            if (state == InputState.MultiLineTextInput)
            {
                tb.Text = text;
                tb.AcceptsReturn = true;
                tb.Focus();
            }
        }

        /// <summary>
        /// Returns to command mode with focus on the output box.
        /// </summary>
        public void PopState()
        {
            inputState = InputState.Commands;
            lb.Focus();
            AutoCompleteInput = null;
        }

        /// <summary>
        /// A null detection result yields false.
        /// </summary>
        public bool IsJaws()
        {
            return detectedScreenReader?.ToLower().Contains("jaws") == true;
        }

        public bool IsNVDA()
        {
            return detectedScreenReader?.ToLower().Contains("nvda") == true;
        }

        /// <summary>
        /// The hook reports both presses and releases; for modifier keys a KeyDown or SysKeyDown
        /// state means pressed, and any other state means released. CapsLock and Insert both count
        /// as the screen reader key.
        /// </summary>
        public void KeyboardHookPressed(object sender, GlobalKeyboardHookEventArgs e)
        {
            Predicate<GlobalKeyboardHook.KeyboardState> isKeyDown =
                                (GlobalKeyboardHook.KeyboardState s) =>
                                {
                                    return s == GlobalKeyboardHook.KeyboardState.KeyDown || s == GlobalKeyboardHook.KeyboardState.SysKeyDown;
                                };

            var key = e.KeyboardData.Key;
            // Keys pass through unless HandleKey claims them.
            e.Handled = false;
            if (key == System.Windows.Input.Key.LWin|| key == System.Windows.Input.Key.RWin)
            {
                win = isKeyDown(e.KeyboardState);
            }
            else if (key == System.Windows.Input.Key.LeftCtrl || key == System.Windows.Input.Key.RightCtrl)
            {
                ctrl = isKeyDown(e.KeyboardState);
            }
            else if (key == System.Windows.Input.Key.LeftShift || key == System.Windows.Input.Key.RightShift)
            {
                shift = isKeyDown(e.KeyboardState);
            }
            else if (key == System.Windows.Input.Key.LeftAlt || key == System.Windows.Input.Key.RightAlt)
            {
                alt = isKeyDown(e.KeyboardState);
            }
            else if (key == System.Windows.Input.Key.CapsLock || key == System.Windows.Input.Key.Insert)
            {
                screenReaderKey = isKeyDown(e.KeyboardState);
            }
            else
            {
                alt = alt || e.KeyboardData.IsAltDown; // Alt can be represented either in GlobalKeyboardHook or here.
                if (win) return; // Blocks system shortcuts that the user is not responsible for.
                if (alt && key == Key.Tab) return; // Blocks switch between apps that the user is not responsible for.

                // If the JAWS key and space were pressed, remove the keyhook and let the JAWS script handle the keys
                if (IsJaws() && screenReaderKey && e.KeyboardState == GlobalKeyboardHook.KeyboardState.KeyDown && key == Key.Space)
                {
                    // The hook is not recreated until the next activation, so later keys travel
                    // through OnPreviewKeyDown.
                    UnSetKeyHook();
                    return;
                }

                // Only presses reach HandleKey; releases only update the modifier flags above.
                if (isKeyDown(e.KeyboardState))
                {
                    if (this.inputState == InputState.Commands)
                    {
                        Tolk.Speak(" ", true); // Used to interrupt Jaws speech to be more responsive in command mode.
                    }
                    e.Handled = HandleKey(key, ctrl, shift, alt);
                }
            }
        }
         

        /// <summary>
        /// In command mode the hook, if present, has already processed the key, so this route
        /// returns early to avoid handling it twice.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (keyhook != null && this.inputState == InputState.Commands)
            { // Block messages if GlobalKeyboardHook already handled them
                return;
            }

            // Cutting off current speech lets the response to the new command be heard at once.
            if (this.inputState == InputState.Commands) Tolk.Silence();

            e.Handled = HandleKey(
                e.Key == Key.System ? e.SystemKey : e.Key, // If key = System then there is a more useful key in SystemKey.
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control),
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift),
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Alt) || e.Key == Key.System);
        }

        /// <summary>
        /// Returns true when the key is consumed.
        /// </summary>
        private bool HandleKey(Key key, bool ctrl, bool shift, bool alt)
        {
            if (appInput == null) return false;
            
            if (this.inputState == InputState.Commands)
            {
                // In command mode every key is queued on appInput, and IsKeyHandled decides
                // whether it is consumed; note the constructor order is ctrl, alt, shift.
                var shortcutKey = new ShortcutKey(key, ctrl, alt, shift);
                appInput.ShortcutKeyPressed.Add(shortcutKey);
                return appInput.IsKeyHandled(shortcutKey);
            }
            else if (inputState == InputState.OneLineTextInput && key == Key.Enter && !ctrl && !shift && !alt)
            {
                // Text is read before PopState; Enter submits the text and Escape submits null, so
                // a consumer can tell a cancel from an empty string.
                var text = tb.Text;
                PopState();
                appInput.MessagesTyped.Add(text);
                return true;
            }
            else if (inputState == InputState.OneLineTextInput && key == Key.Escape && !ctrl && !shift && !alt)
            {
                PopState();
                appInput.MessagesTyped.Add(null);
                return true;
            }
            else if (inputState == InputState.OneLineTextInput && key == Key.Tab && !ctrl && !alt && AutoCompleteInput != null)
            {
                // Exceptions are swallowed but Tab is still consumed, so focus does not leave the
                // box; the caret moves to the end and the completion is spoken.
                try
                {
                    if (shift) tb.Text = AutoCompleteInput.AutoCompleteInReverse(tb.Text);
                    else tb.Text = AutoCompleteInput.AutoComplete(tb.Text);
                    tb.CaretIndex = tb.Text.Length;
                    Tolk.Speak(tb.Text,true);
                    return true;
                }
                catch (Exception)
                {
                    return true;
                }
            }
            else if (inputState == InputState.MultiLineTextInput && key == Key.Enter && ctrl && !alt && !shift)
            {
                var text = tb.Text;
                PopState();
                appInput.MessagesTyped.Add(text);
                return true;
            }
            else if (inputState == InputState.MultiLineTextInput && key == Key.Escape && !ctrl && !shift && !alt)
            {
                PopState();
                appInput.MessagesTyped.Add(null);
                return true;
            }
            else if (inputState == InputState.ReviewingText && key == Key.Escape && !ctrl && !shift && !alt)
            {
                PopState();
                return true;
            }
            // Unclaimed keys, such as ordinary typing in text modes, go on to the text box.
            return false;
        }
    }
}
