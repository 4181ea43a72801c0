/*
 * Serializes a KeyMap to the text format KeyMapLoader parses and writes it as UTF-16. The output
 * is a fixed comment header, followed by each ActionType in enum value order as "Name:" with one
 * shortcut per line below it.
 */
using System;
using System.Linq;
using System.Text;
using reddit_for_blind.Models;
using reddit_for_blind.Enums;
using System.IO;

namespace reddit_for_blind.Storage
{
    public class KeyMapStorer : FileStorer<KeyMap>
    {
        public override void StoreToPath(string path, KeyMap obj)
        {
            File.WriteAllText(path, KeyMapToString(obj), Encoding.Unicode);
        }

        public string KeyMapToString (KeyMap keyMap)
        {
            var sb = new StringBuilder();

            sb.AppendLine("// This file defines the keyboard shortcuts. The same shortcut can be used for different actions, as long as they don't conflict (actions cannot be triggered at the same time)");
            sb.AppendLine("// Format is meant to be readable and manually editable. The format is an action, followed by a colon. Then the shortcuts for this action follow each on their own line underneath.");
            sb.AppendLine("// A shortcut is defined by modifiers and a key, every element separated by a plus in between. Modifiers can be Ctrl, Shift, Alt. An example would be Ctrl+Shift+C");
            sb.AppendLine("// See all possible keys under the Fields section, first column of the table at https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.key?view=netcore-3.1");

            // Walks every enum value rather than the map's entries, so GetKeysForAction throws for
            // any action absent from the map; the loader fills such gaps before storing.
            foreach (ActionType actionType in Enum.GetValues(typeof(ActionType)).Cast<ActionType>().OrderBy(a => a))
            {
                sb.AppendLine(actionType.ToString() + ":");

                // ShortcutKey.ToString yields the Ctrl+Shift+Alt+Key form that ParseShortcut reads
                // back.
                foreach(var key in keyMap.GetKeysForAction(actionType))
                {
                    sb.AppendLine(key.ToString());
                }
            }

            return sb.ToString();
        }
    }
}
