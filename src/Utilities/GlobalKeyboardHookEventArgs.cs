using System.ComponentModel;

namespace Utilities {
    /// <summary>
    /// Derives from HandledEventArgs, so a handler can set Handled to mark the key event as
    /// consumed.
    /// </summary>
    public class GlobalKeyboardHookEventArgs : HandledEventArgs {
        /// <summary>
        /// <para>Defines the state of a keyboard input event</para>
        /// </summary>
        public GlobalKeyboardHook.KeyboardState KeyboardState { get; private set; }

        /// <summary>
        /// Defines the raw data of a keyboard input event
        /// </summary>
        public GlobalKeyboardHook.LowLevelKeyboardInputEvent KeyboardData { get; private set; }

        /// <summary>
        /// Global keyboard low level hook event arguments
        /// </summary>
        /// <param name="keyboardData"></param>
        /// <param name="keyboardState"></param>
        public GlobalKeyboardHookEventArgs(
            GlobalKeyboardHook.LowLevelKeyboardInputEvent keyboardData,
            GlobalKeyboardHook.KeyboardState keyboardState) {
            // Both properties have private setters, so they are fixed once the event is
            // constructed.
            KeyboardData = keyboardData;
            KeyboardState = keyboardState;
        }
    }
}
