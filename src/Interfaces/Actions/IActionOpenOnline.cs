namespace reddit_for_blind.Interfaces.Actions
{
    /// <summary>
    /// What opens depends on the selected view or item, and some views are not supported.
    /// </summary>
    public interface IActionOpenOnline : IActionInvokable
    {
        // opens the selected item in a web viewer, not all views are supported
        // for instance, when in the webviewer view, the web viewer will open a seperate browser window.
        // when a subreddit is selected, the app will invoke a browser window navigated to that subreddit
        // when a post is selected, the app will invoke a browser window navigated to that post
        // when an url is selected in a post, the app will invoke a navigated to that url    
        bool OpenOnline();
    }
}
