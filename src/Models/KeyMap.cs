/*
 * Maps actions to keyboard shortcuts and back. ShortcutKey is a key plus three modifier flags,
 * with equality and hashing over all four, so it works as a dictionary key. KeyMap keeps the
 * action-to-keys dictionary as the source of truth and builds the key-to-actions dictionary
 * lazily. Every add or update marks the reverse lookup dirty, and the next GetActionsForKey call
 * rebuilds it, so one shortcut can resolve to several actions.
 */
using reddit_for_blind.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace reddit_for_blind.Models
{
    public class ShortcutKey : System.IEquatable<ShortcutKey>
    {
        public Key Key { get; private set; }
        public bool Ctrl { get; private set; }
        public bool Alt { get; private set; }
        public bool Shift { get; private set; }

        public ShortcutKey(Key key, bool ctrl, bool alt, bool shift)
        {
            Key = key;
            Ctrl = ctrl;
            Shift = shift;
            Alt = alt;
        }

        /// <summary>
        /// Modifiers are written in the order Ctrl, Shift, Alt, then the key name. For example,
        /// Ctrl and Shift with Key.C give "Ctrl+Shift+C", the form the loader parses.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (Ctrl)
            {
                sb.Append("Ctrl+");
            }
            if (Shift)
            {
                sb.Append("Shift+");
            }
            if (Alt)
            {
                sb.Append("Alt+");
            }

            sb.Append(Key.ToString());

            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ShortcutKey);
        }

        public bool Equals(ShortcutKey other)
        {
            return other != null &&
                   Key == other.Key &&
                   Ctrl == other.Ctrl &&
                   Alt == other.Alt &&
                   Shift == other.Shift;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Key, Ctrl, Alt, Shift);
        }

        public static bool operator ==(ShortcutKey key1, ShortcutKey key2)
        {
            // EqualityComparer.Default checks for nulls before calling Equals, so two null
            // operands compare equal without recursing into this operator.
            return EqualityComparer<ShortcutKey>.Default.Equals(key1, key2);
        }

        public static bool operator !=(ShortcutKey key1, ShortcutKey key2)
        {
            return !(key1 == key2);
        }
    }

    public class KeyMap
    {
        
        private Dictionary<ActionType, List<ShortcutKey>> ActionToKeys { get; set; } = new Dictionary<ActionType, List<ShortcutKey>>();
        private Dictionary<ShortcutKey, List<ActionType>> KeyToActions { get; set; }

        /// <summary>
        /// Starts true because KeyToActions is null until the first lookup builds it.
        /// </summary>
        private bool IsReverseLookupDirty = true;

        public KeyMap Clone()
        {
            var keyMap = new KeyMap();
            foreach(var actionKeysKvp in ActionToKeys)
            {
                // ToList gives the clone its own lists, so replacing or editing them leaves this
                // map's lists untouched.
                keyMap.AddOrUpdateActionKeysMapping(actionKeysKvp.Key, actionKeysKvp.Value.ToList());
            }

            return keyMap;
        }

        public void AddOrUpdateActionKeysMapping(ActionType actionType, List<ShortcutKey> keys)
        {
            if(!ActionToKeys.ContainsKey(actionType))
            {
                ActionToKeys.Add(actionType, keys);
            }
            else
            {
                ActionToKeys[actionType] = keys;
            }

            IsReverseLookupDirty = true;
        }

        public List<ShortcutKey> GetKeysForAction(ActionType actionType)
        {
            // Throws KeyNotFoundException when the action has no entry; the loader relies on this
            // to find actions missing from the file.
            return ActionToKeys[actionType];
        }

        public List<ActionType> GetActionsForKey(ShortcutKey key)
        {
            if (IsReverseLookupDirty)
            {
                // Flattens each action and key pair, groups the pairs by ShortcutKey equality and
                // collects the actions for each key. For example, Ctrl+C bound to actions A and B
                // gives Ctrl+C mapped to [A, B].
                KeyToActions = ActionToKeys.SelectMany(kvp => kvp.Value.Select(v => new { Key = v, Action = kvp.Key })).GroupBy(kv => kv.Key).ToDictionary(group => group.Key, group => group.Select(v => v.Action).ToList());
                IsReverseLookupDirty = false;
            }

            if (KeyToActions.TryGetValue(key, out var actions))
            {
                return actions;
            }

            // Returns null, not an empty list, when no action uses the key.
            return null;
        }
    }
}
