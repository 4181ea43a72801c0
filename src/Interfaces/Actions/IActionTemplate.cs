namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Templates are numbered 1 to 3, and each item type keeps its own default.
    /// </summary>
    public interface IActionTemplate : IActionInvokable
    {
        // reddit item (post, comment, user or subreddit) can be summarised
        // through reddit-for-blind item templates.
        // using ctrl+1 to ctrl+3 (or ctrl+alt+1 to ctrl+alt+3)
        // shortcuts that will recite the current item summary for the selected templsate
        // This command (1-3) invokes the template you select (copies item summary to clipboard)
        bool Template(int templateNum);

        // This command (CTRL+HOME -> CTRL+HOME+3) marks the template you have selected as the 
        // default template for that item type (post, comment, user, or subreddit)
        bool MakeTemplateDefault(int templateNum);
    }
}
