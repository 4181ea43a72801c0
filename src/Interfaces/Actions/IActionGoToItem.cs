namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Both commands shift focus back to a previously selected item, not to a new one.
    /// </summary>
    public interface IActionGoToItem : IActionInvokable
    {
        // if an item in a list has been selected, this command will focus on that item
        // this is useful when a post or comment has been edited, to ensure the correct content is being viewed
        // or if the text of that item was lost
        bool GoToItem();

        // if a comment has been selected (nested in a comment tree), go to the top level commmnent
        bool GoToItemRoot();
    }
}
