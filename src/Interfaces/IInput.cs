/*
 * Abstracts user input: single-line text with an optional IAutoComplete, multiline entry and
 * editing through bool-returning methods with out parameters, text review, shortcut capture and
 * action lists.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Models;
using System.Collections.Generic;

namespace reddit_for_blind.Interfaces
{
    public interface IInput
    {
        bool CancellableGetString(out string text, IAutoComplete autoComplete = null);

        bool CancellableGetStringMultiline(out string text);

        bool CancellableGetStringMultilineEditMode(string textToEdit, out string outText);

        void ReviewText();

        ShortcutKey WaitForShortcut();

        List<ActionType> WaitForUserAction();
    }
}
