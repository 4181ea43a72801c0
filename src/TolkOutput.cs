/*
 * Speaks text through Tolk, mirrors it to a callback, and keeps the text written since the last
 * clear so it can be repeated. The callback's flag is true for appended text and false when the
 * display should be replaced. Speaking with the interrupt flag set cuts off current speech.
 */
using reddit_for_blind.Interfaces;
using System;
using System.Text;

namespace reddit_for_blind
{
    public class TolkOutput : IOutput
    {
        public Action<string, bool> OutputCallback { get; }

        public TolkOutput(Action<string, bool> outputCallback)
        {
            OutputCallback = outputCallback;
        }

        /// <summary>
        /// Holds the lines written since the last Clear or ClearAndWrite, each ending in a line
        /// break.
        /// </summary>
        StringBuilder History { get; set; } = new StringBuilder();

        public void Clear()
        {
            History.Clear();
            DavyKager.Tolk.Speak("", true);
            OutputCallback.Invoke("", false);
        }

        public void Write(string text)
        {
            DavyKager.Tolk.Speak(text, false);
            History.AppendLine(text);
            OutputCallback.Invoke(text, true);
        }

        public void ClearAndWrite(string text)
        {
            History.Clear();
            DavyKager.Tolk.Speak(text, true);
            History.AppendLine(text);
            OutputCallback.Invoke(text, false);
        }

        public void RepeatSinceLastCleared()
        {
            // Read before ClearAndWrite empties History, without the line end it adds again. The
            // repeated text then becomes the new history.
            var last = History.ToString().TrimEnd('\r', '\n');
            ClearAndWrite(last);
        }
    }
}
