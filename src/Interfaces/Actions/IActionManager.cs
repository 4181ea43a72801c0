namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// This routes user input to the IActionInvokable commands declared in this namespace.
    /// </summary>
    public interface IActionManager
    {
        /// <summary>
        /// This waits for the next user input before an action is chosen.
        /// </summary>
        void WaitForUserInput();

        // check the action given to see if it can be invoked, check the action, make
        // sure it's applicable, if it is, invoke it
        // returns true if the action was performed
        bool InvokeAction(IActionInvokable actionTarget);
    }
}
