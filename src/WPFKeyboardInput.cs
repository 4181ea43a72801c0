/*
 * Bridges the app's input calls to a WPF window: a caller switches the MainWindow into an input
 * state through its Dispatcher, then blocks on one of two BlockingCollection queues until an item
 * is added. All three text prompts read MessagesTyped, where a null entry means the prompt was
 * cancelled. Both key waits read ShortcutKeyPressed, and the KeyMap from the key map manager turns
 * keys into action lists. Take blocks the calling thread until an item arrives.
 */
using System.Collections.Generic;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Models;
using RedditForBlindWPF;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace reddit_for_blind
{
    public class WPFKeyboardInput : IInput
    {
        public MainWindow ui;

        public WPFKeyboardInput(MainWindow ui, IOutput output, Interfaces.Managers.IKeyMapManager keyMap)
        {
            this.ui = ui;
            Output = output;
            KeyMapManager = keyMap;
        }

        public IOutput Output { get; }
        public Interfaces.Managers.IKeyMapManager KeyMapManager { get; private set; }
        /// <summary>
        /// No copy is kept here; each access reads the manager's current KeyMap.
        /// </summary>
        public KeyMap KeyMap => KeyMapManager.KeyMap;

        /// <summary>
        /// Producer-consumer queues exposed as public fields so other code can add items while the
        /// input methods take them; a null string in MessagesTyped is treated as a cancelled
        /// prompt.
        /// </summary>
        public BlockingCollection<ShortcutKey> ShortcutKeyPressed = new BlockingCollection<ShortcutKey>();
        public BlockingCollection<string> MessagesTyped = new BlockingCollection<string>();

        public bool CancellableGetString(out string text, IAutoComplete autoComplete = null)
        {
            // Assigned on the calling thread before the state switch; the multiline prompts leave
            // it unchanged.
            ui.AutoCompleteInput = autoComplete;
            // Invoke runs the state change on the UI thread and waits for it to finish before the
            // blocking Take below.
            ui.Dispatcher.Invoke(() =>
            {
                ui.SetState(MainWindow.InputState.OneLineTextInput, "");
            }, DispatcherPriority.Render);
            // Blocks until a string or null arrives; for example a null entry yields text = null
            // and a false result.
            var output = MessagesTyped.Take();
            if (output == null)
            {
                text = null;
                return false;
            }
            text = output;
            return true;

        }

        public bool CancellableGetStringMultiline(out string text)
        {
            ui.Dispatcher.Invoke(() =>
            {
                ui.SetState(MainWindow.InputState.MultiLineTextInput, "");
            }, DispatcherPriority.Render);
            var output = MessagesTyped.Take();
            if (output == null)
            {
                text = null;
                return false;
            }
            text = output;
            return true;
        }

        public void ReviewText()
        {
            ui.Dispatcher.Invoke(() =>
            {
                ui.SetState(MainWindow.InputState.ReviewingText, "");
            }, DispatcherPriority.Render);
        }

        public ShortcutKey WaitForShortcut()
        {
            ShortcutKey key;
            do
            {
                // Modifier-only presses such as a lone LeftCtrl, and Key.None, are discarded and
                // the wait continues, so only a real key is returned.
                key = ShortcutKeyPressed.Take();
            } while (IsModifier(key));
            return key;
        }

        static bool IsModifier(ShortcutKey shortcut)
        {
            return shortcut.Key == System.Windows.Input.Key.None ||
                   shortcut.Key == System.Windows.Input.Key.LeftShift ||
                   shortcut.Key == System.Windows.Input.Key.RightShift ||
                   shortcut.Key == System.Windows.Input.Key.LeftCtrl ||
                   shortcut.Key == System.Windows.Input.Key.RightCtrl ||
                   shortcut.Key == System.Windows.Input.Key.LeftAlt ||
                   shortcut.Key == System.Windows.Input.Key.RightAlt ||
                   shortcut.Key == System.Windows.Input.Key.LWin ||
                   shortcut.Key == System.Windows.Input.Key.RWin;
        }

        public List<ActionType> WaitForUserAction()
        {
            var key = ShortcutKeyPressed.Take();
            // A key with no mapping is dropped by calling again, each skipped key adding one
            // nested call, until a mapped key arrives.
            if (!IsKeyHandled(key))
                return WaitForUserAction();
            return KeyMap.GetActionsForKey(key);
        }

        public bool IsKeyHandled(ShortcutKey key)
        {
            // A key counts as handled only when the key map returns a non-null action list.
            return KeyMap.GetActionsForKey(key) != null;
        }

        public bool CancellableGetStringMultilineEditMode(string textToEdit, out string outText)
        {
            ui.Dispatcher.Invoke(() =>
            {
                // Works like the multiline prompt, but the text box starts filled with textToEdit;
                // the edited result is returned only through outText.
                ui.SetState(MainWindow.InputState.MultiLineTextInput, textToEdit);
            }, DispatcherPriority.Render);
            var output = MessagesTyped.Take();
            if (output == null)
            {
                outText = null;
                return false;
            }
            outText = output;
            return true;
        }
    }
}
