/*
 * Lets the user view and edit keyboard shortcuts on a copy of the key map, handing that copy to
 * the key map manager only when "Save changes" is confirmed. The menu is one flat circular list: a
 * help item, then for each action (sorted by enum name) a header item followed by one item per
 * assigned shortcut, then the save item. Each add, modify or remove edits the copy, rebuilds the
 * whole menu, puts the cursor back at the same numeric position and speaks the current item. While
 * the window is inactive, navigation returns true without moving, and Confirm and Delete return
 * false.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace reddit_for_blind.Windows
{
    public class KeyboardShortcutsWindow : Window,
        IActionNavigateUp, IActionInvokable, IActionNavigateDown,
        IActionGoToTopBottomOfList, IActionNavigateLeft, IActionNavigateRight,
        IActionConfirm, IActionDelete, IContextualActions
    {
        /// <summary>
        /// All edits go to this clone; SaveChanges is what assigns it to the manager.
        /// </summary>
        private readonly KeyMap keyMap;
        public CircularEnumerator<MenuItem> Menu { get; private set; }
        public KeyboardShortcutsWindow(IKeyMapManager keyMap)
        {
            KeyMapManager = keyMap;
            this.keyMap = KeyMapManager.KeyMap.Clone();
            Menu = BuildMenu();
            // Moves the enumerator onto its first element, the help text, so Activate has a
            // current item to read.
            Menu.MoveNext();
        }
        private CircularEnumerator<MenuItem> BuildMenu()
        {
            // Help items
            List<MenuItem> items = new List<MenuItem>()
            {
                new MenuItem("Remember to save changes if you want them to take effect. Navigate down to see all the shortcut names and their description. Under every shortcut name is all the key combinations that activate it. Confirm (default is Enter) on a shortcut to modify it, confirm on the shortcut name to add a new shortcut, press Delete on a shortcut to remove it. An action with no shortcuts assigned is disabled.")
            };
            // Shortcut items sit between the help item and the save item, so the save item's
            // position shifts whenever shortcuts are added or removed.
            items.AddRange(BuildShortcutsMenu());
            items.Add(new MenuItem("Save changes") { Confirm = SaveChanges });
            return items.GetCircularEnumerator();
        }
        private bool SaveChanges()
        {
            // After this assignment the manager holds the same KeyMap instance this window has
            // been editing.
            KeyMapManager.KeyMap = keyMap;
            KeyMapManager.Save();
            WindowManager.GoToLastWayPoint(true);
            return true;
        }
        private List<MenuItem> BuildShortcutsMenu()
        {
            List<MenuItem> items = new List<MenuItem>();
            // Actions are ordered alphabetically by enum name, not by numeric value.
            var names = typeof(ActionType).GetEnumNames().OrderBy(n => n);
            var fields = names.Select(n => typeof(ActionType).GetField(n));
            foreach (var field in fields.ToList())
            {
                // Reads the field's literal enum constant so it can be captured by the menu item
                // lambdas below.
                var actionValue = (ActionType)field.GetRawConstantValue();
                // Get DisplayName and Description attribute values
                var displayName = (string)field.CustomAttributes.Single(a => a.AttributeType.ToString().Contains("DisplayName")).ConstructorArguments.Single().Value;
                var description = (string)field.CustomAttributes.Single(a => a.AttributeType.ToString().Contains("Description")).ConstructorArguments.Single().Value;
                // The header item has a Confirm handler but no Delete handler, so pressing Delete
                // on a header does nothing.
                var menuItem = new MenuItem($"{displayName}. {description}") { Confirm = () => AddShortcut(actionValue) };
                items.Add(menuItem);
                // Add shortcuts
                foreach (var shortcut in keyMap.GetKeysForAction(actionValue))
                {
                    // Each shortcut item captures its own action and key, so Confirm and Delete
                    // act on exactly the combination shown.
                    items.Add(new MenuItem(shortcut.ToString()) { Confirm = () => ModifyShortCut(actionValue, shortcut), Delete = () => RemoveShortcut(actionValue, shortcut) });
                }
            }
            return items;
        }
        private bool AddShortcut(ActionType action)
        {
            Output.ClearAndWrite("Press new shortcut");
            // Blocks until the user presses a key combination.
            var shortcutInput = (Input.WaitForShortcut());
            var shortcutsForAction = keyMap.GetKeysForAction(action);
            // Only this action's list is checked; on a duplicate the menu is not rebuilt and
            // Activate is not called, so the warning stays as the last output.
            if (shortcutsForAction.Contains(shortcutInput))
            {
                Output.ClearAndWrite($"{shortcutInput} is already assigned to this action.");
                return true;
            }
            shortcutsForAction.Add(shortcutInput);
            keyMap.AddOrUpdateActionKeysMapping(action, shortcutsForAction);
            // Items are inserted after the header, so the restored index still lands on the header
            // the user confirmed.
            ReBuildMenuAndSetFocusSamePlace();
            Activate();
            return true;
        }
        private bool RemoveShortcut(ActionType action, ShortcutKey shortcut)
        {
            var shortcutsForAction = keyMap.GetKeysForAction(action);
            // After the rebuild the same index shows the next item: with shortcuts at positions 5
            // and 6, deleting 5 leaves the old position 6 shortcut at 5.
            shortcutsForAction.Remove(shortcut);
            keyMap.AddOrUpdateActionKeysMapping(action, shortcutsForAction);
            ReBuildMenuAndSetFocusSamePlace();
            Activate();
            return true;
        }
        private bool ModifyShortCut(ActionType action, ShortcutKey shortcut)
        {
            Output.ClearAndWrite("Press new shortcut");
            var shortcutInput = (Input.WaitForShortcut());
            var shortcutsForAction = keyMap.GetKeysForAction(action);
            if (shortcutsForAction.Contains(shortcutInput))
            {
                Output.ClearAndWrite($"{shortcutInput} is already assigned to this action.");
                return true;
            }
            // The key is replaced in place, so the action's other shortcuts keep their order.
            var index = shortcutsForAction.FindIndex(s => s == shortcut);
            shortcutsForAction[index] = shortcutInput;
            keyMap.AddOrUpdateActionKeysMapping(action, shortcutsForAction);
            ReBuildMenuAndSetFocusSamePlace();
            Activate();
            return true;
        }
        /// <summary>
        /// Focus is restored by index, not by item identity, so it follows whatever now occupies
        /// that position.
        /// </summary>
        private void ReBuildMenuAndSetFocusSamePlace()
        {
            var currentPos = Menu.CurrentPos();
            Menu = BuildMenu();
            Menu.SelectPos(currentPos);
        }
        public override void Activate()
        {
            Output.ClearAndWrite(Menu.Current().Text);
        }
        public bool NavigateUp()
        {
            if (!IsActive)
            {
                return true;
            }
            Menu.MovePrevious();
            Activate();
            return true;
        }
        public bool NavigateDown()
        {
            if (!IsActive)
            {
                return true;
            }
            Menu.MoveNext();
            Activate();
            return true;
        }
        public bool GoToTopOfList()
        {
            if (!IsActive)
            {
                return true;
            }
            // The current item is spoken only when MoveToFirst reports that it moved.
            if (Menu.MoveToFirst())
            {
                Activate();
            }
            return true;
        }
        public bool GoToBottomOfList()
        {
            if (!IsActive)
            {
                return true;
            }
            if (Menu.MoveToLast())
            {
                Activate();
            }
            return true;
        }
        public bool Confirm()
        {
            if (!IsActive)
            {
                return false;
            }
            // The help item has no Confirm handler, so confirming it does nothing but still
            // returns true.
            if (Menu.Current().ConfirmWasSet)
            {
                Menu.Current().Confirm.Invoke();
            }
            return true;
        }
        public bool Delete()
        {
            if (!IsActive)
            {
                return false;
            }
            if (Menu.Current().DeleteWasSet)
            {
                Menu.Current().Delete.Invoke();
            }
            return true;
        }
        /// <summary>
        /// Confirm and Delete entries appear only when the current item supports them; the
        /// navigation entries are yielded even when the window is inactive.
        /// </summary>
        public IEnumerable<MenuItem> GetContextualActions()
        {
            if (IsActive)
            {
                if (Menu.Current().ConfirmWasSet)
                {
                    yield return new MenuItem("Confirm") { Confirm = Confirm, Tag = ActionType.Confirm.ToString() };
                }
                if (Menu.Current().DeleteWasSet)
                {
                    yield return new MenuItem("Delete") { Confirm = Delete, Tag = ActionType.Delete.ToString() };
                }
            }
            if (IsActive)
            {
                // These entries have empty text and no Confirm handler; they carry only the left
                // and right action tags.
                yield return new MenuItem("") { Tag = ActionType.NavigateLeft.ToString() };
                yield return new MenuItem("") { Tag = ActionType.NavigateRight.ToString() };
            }
            yield return new MenuItem("Navigate Up") { Confirm = NavigateUp, Tag = ActionType.NavigateUp.ToString() };
            yield return new MenuItem("Navigate Down") { Confirm = NavigateDown, Tag = ActionType.NavigateDown.ToString() };
            yield return new MenuItem("Go to top") { Confirm = GoToTopOfList, Tag = ActionType.GoToTopOfList.ToString() };
            yield return new MenuItem("Go to bottom") { Confirm = GoToBottomOfList, Tag = ActionType.GoToBottomOfList.ToString() };
        }
        /// <summary>
        /// Left and right do nothing in this window and always report true.
        /// </summary>
        public bool NavigateLeft()
        {
            return true;
        }
        public bool NavigateRight()
        {
            return true;
        }
    }
}
