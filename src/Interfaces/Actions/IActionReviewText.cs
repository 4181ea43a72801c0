namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Unlike the summary templates, this reviews all of the text.
    /// </summary>
    public interface IActionReviewText : IActionInvokable
    {
        // allows for the in depth review of all text in a given item
        bool ReviewText();
    }
}
