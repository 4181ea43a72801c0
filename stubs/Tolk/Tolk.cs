// Stands in for Tolk (DavyKager.Tolk), the screen reader bridge that speaks through whichever
// screen reader is running. A screen reader is a host program, so this plain stand-in writes what
// would be spoken to standard output, one line each, and reports that no screen reader is running.
// Only the members the program calls are here.
using System;

namespace DavyKager
{
    /// <summary>
    /// Writes speech to standard output instead of sending it to a screen reader.
    /// </summary>
    public static class Tolk
    {
        /// <summary>
        /// Nothing to load: there is no screen reader to connect to.
        /// </summary>
        public static void Load()
        {
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public static void Unload()
        {
        }

        /// <summary>
        /// Writes the text as one line to standard output. Text with nothing to speak (empty or
        /// only whitespace, which callers send to interrupt speech) writes nothing. Interrupt has
        /// no effect, as written lines cannot be taken back.
        /// </summary>
        public static void Speak(string text, bool interrupt)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            Console.WriteLine(text);
        }

        /// <summary>
        /// Nothing is speaking, so there is nothing to silence.
        /// </summary>
        public static void Silence()
        {
        }

        /// <summary>
        /// Returns null: no screen reader is running.
        /// </summary>
        public static string DetectScreenReader()
        {
            return null;
        }
    }
}
