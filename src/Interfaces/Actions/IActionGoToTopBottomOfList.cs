namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// These jump straight to either end of a list, so the user does not have to press the arrow
    /// keys many times.
    /// </summary>
    public interface IActionGoToTopBottomOfList : IActionInvokable
    {
        // reddit lists could often be quite large and scrolling top to bottom
        // requires quite a lot of uparrow presses
        // or, press Ctrl+Alt+Home to go to the top of the list
        bool GoToTopOfList();

        // reddit lists could often be quite large and scrolling top to bottom
        // requires quite a lot of downarrow presses
        // or, press Ctrl+Alt+End to go to the bottom of the list
        bool GoToBottomOfList();
    }
}
