/*
 * Menu entry whose text is computed by a delegate on every read. Append wraps the previous
 * delegate, so repeated appends chain and text from the Func constructor stays live. Confirm,
 * Expand and Delete default to one shared always-false delegate.
 */
using System;

namespace reddit_for_blind.Models
{
    public class MenuItem
    {
        public MenuItem(string text)
        {
            GetText = () => text;
        }

        public MenuItem(Func<string> text)
        {
            GetText = text;
        }

        protected Func<string> GetText;

        public string Text { get => GetText(); }
        public string Tag { get; set; }

        private static readonly Func<bool> ReturnFalse = () => false;
        public Func<bool> Confirm { get; set; } = ReturnFalse;
        public Func<bool> Expand { get; set; } = ReturnFalse;
        public Func<bool> Delete { get; set; } = ReturnFalse;

        /// <summary>
        /// These compare by reference against the shared default, so a callback counts as set even
        /// when it also returns false.
        /// </summary>
        public bool ConfirmWasSet => Confirm != ReturnFalse;
        public bool ExpandWasSet => Expand != ReturnFalse;
        public bool DeleteWasSet => Delete != ReturnFalse;

        public void Append(string text)
        {
            var currGetText = GetText;
            GetText = () => currGetText() + text;
        }
    }
}
