/*
 * Reads the shortcut file into a KeyMap and fills gaps from an embedded default file. LoadFromPath
 * creates the file from the defaults when it is absent, parses it, and adds the default keys for
 * each ActionType the file does not mention. It then rewrites the file in canonical form when the
 * serialized map differs from what was read. Parse works as a small state machine: a line ending
 * in a colon starts an action, and the lines after it are that action's shortcuts. ParseShortcut
 * turns each shortcut line into modifier flags plus a WPF Key.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace reddit_for_blind.Storage
{
    public class KeyMapLoader : FileLoader<KeyMap>
    {
        public override KeyMap LoadFromPath(string path)
        {
            if (!File.Exists(path))
            {
                // The file is written and read as UTF-16 (Encoding.Unicode), the same encoding
                // KeyMapStorer uses.
                File.WriteAllText(path, GetDefault(), Encoding.Unicode);
            }

            var input = File.ReadAllText(path, Encoding.Unicode);

            var keyMap = Parse(input);

            var defKeyMap = Parse(GetDefault());

            // An action absent from the file makes GetKeysForAction throw KeyNotFoundException,
            // which is the signal to copy that action's default keys.
            foreach (ActionType actionType in Enum.GetValues(typeof(ActionType)).Cast<ActionType>())
            {
                try
                {
                    keyMap.GetKeysForAction(actionType);
                }
                catch (KeyNotFoundException)
                {
                    keyMap.AddOrUpdateActionKeysMapping(actionType, defKeyMap.GetKeysForAction(actionType));
                }
            }

            var keyMapStorer = new KeyMapStorer();

            // Comparing against the storer's own output leaves a file that is already in canonical
            // form untouched. Any other text, such as extra comments or a different order, causes
            // the file to be rewritten from the map.
            if (!input.Equals(keyMapStorer.KeyMapToString(keyMap)))
            {
                keyMapStorer.StoreToPath(path, keyMap);
            }

            return keyMap;
        }

        public KeyMap Parse(string fileContent)
        {
            var skip = false;
            // Splitting on both CR and LF with RemoveEmptyEntries accepts either line ending and
            // drops blank lines.
            var lines = fileContent.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // -1 marks that no action header has been seen yet, so the first header has nothing to
            // flush.
            ActionType actionType = (ActionType)(-1);
            List<ShortcutKey> keys = null;
            var keyMap = new KeyMap();

            // Only comment detection trims the line. Header and shortcut lines are used as they
            // are, so a space after the colon stops a line being read as a header.
            foreach (var line in lines.Where(l => !l.Trim().StartsWith("//") && !l.Trim().StartsWith("#")))
            {
                if(line.EndsWith(":"))
                {
                    skip = false;

                    // Flushes the previous action's keys before a new header starts. After an
                    // unknown header, actionType still holds the last valid action, which is
                    // re-added with the same list.
                    if(actionType.ToInt32() != -1)
                    {
                        keyMap.AddOrUpdateActionKeysMapping(actionType, keys);
                    }

                    // Action names match case-insensitively once the colon is removed. An unknown
                    // name sets skip, so its shortcut lines are ignored until the next header.
                    if(!Enum.TryParse<ActionType>(line.Replace(":", ""), true, out var act))
                    {
                        skip = true;
                        continue;
                    }
                    else
                    {
                        actionType = (ActionType)act;
                        keys = new List<ShortcutKey>();
                    }
                }
                else
                {
                    if(skip)
                    {
                        continue;
                    }

                    keys.Add(ParseShortcut(line));
                }
            }

            // The last action has no header after it, so it is flushed here unless its header was
            // unknown.
            if(actionType.ToInt32() != -1 && !skip)
            {
                keyMap.AddOrUpdateActionKeysMapping(actionType, keys);
            }

            return keyMap;
        }

        public ShortcutKey ParseShortcut(string text)
        {
            var ctrl = false;
            var shift = false;
            var alt = false;

            // Each modifier is detected case-insensitively and all its occurrences are removed.
            // For example, "ctrl+shift+a" sets Ctrl and Shift and leaves "a", which Enum.Parse
            // with ignoreCase maps to Key.A.
            if (text.IndexOf("Ctrl+", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                ctrl = true;
                text = Regex.Replace(text, @"Ctrl\+", "", RegexOptions.IgnoreCase);
            }
            if (text.IndexOf("Shift+", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                shift = true;
                text = Regex.Replace(text, @"Shift\+", "", RegexOptions.IgnoreCase);
            }
            if (text.IndexOf("Alt+", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                alt = true;
                text = Regex.Replace(text, @"Alt\+", "", RegexOptions.IgnoreCase);
            }

            // Enum.Parse throws when the remaining text is not a Key name, and neither this method
            // nor Parse catches it.
            var parsed = (System.Windows.Input.Key)System.Enum.Parse(typeof(System.Windows.Input.Key), text, true);

            return new ShortcutKey(parsed, ctrl, alt, shift);
        }

        public string GetDefault()
        {
            // This overload prefixes the resource name with RedditAppConstants' namespace.
            var rs = typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "Storage.Defaults.KeyMap.txt");
            var defaultContent = new StreamReader(rs).ReadToEnd();

            return defaultContent;
        }
    }
}
