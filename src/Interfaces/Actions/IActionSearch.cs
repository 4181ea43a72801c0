namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// Results are capped at roughly a hundred by the API.
    /// </summary>
    public interface IActionSearch : IActionInvokable
    {
        // allow the user to search reddit for text
        // this action not advertised as search is typically limited in reddit API to ~100 results
        // www.reddit.com/ has a great search engine that returns multiple pages of results
        bool Search();
    }
}
