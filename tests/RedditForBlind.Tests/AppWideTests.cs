/*
 * Runs one scripted session, signed in as alice, through the actions every window offers: the list
 * of available actions, Repeat, tab moves, the documentation link and the version. The shell is
 * recorded so the address handed to cmd can be read back.
 */
using reddit_for_blind.Enums;
using Xunit;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// Job 17: the actions every window has.
    /// </summary>
    public class AppWideTests
    {
        [Fact]
        public void AvailableActionsRepeatBackTabsDocumentationAndExit()
        {
            using (var app = new App(StartTests.World, "tok-alice"))
            {
                app.RecordShell();
                Assert.Equal(0, app.Run(ActionType.AvailableActions, ActionType.GoToBottomOfList, ActionType.NavigateUp, ActionType.NavigateUp, ActionType.Confirm,
                    ActionType.Repeat,
                    ActionType.NavigateDown, ActionType.Confirm, ActionType.Cancel,
                    ActionType.NewTab, ActionType.NextTabWithoutCycle, ActionType.NextTabWithCycle, ActionType.PreviousTabWithoutCycle,
                    ActionType.PreviousTabWithCycle, ActionType.GoToTab1, ActionType.CloseTab,
                    ActionType.OpenDocumentation, ActionType.CloseTab, ActionType.Version));
                // Heads keeps only the first line of each reading, so this checks the order of
                // readings, not their full text.
                Assert.Equal(new[] { "Hello, alice", "Switch Subreddit (Ctrl+R)", "Exit application (Ctrl+Q)", "Repeat (F3)", "Version (F12)",
                    "Version 0.99.8", "Version 0.99.8",
                    "Front page", "Span explained", "Front page",
                    "Hello, alice", "Front page", "Hello, alice", "Front page", "Hello, alice" }, app.Heads);
                // The recording cmd writes its arguments, so this shows the documentation address
                // went out through cmd /c start.
                Assert.Contains("/c start " + RedditAppConstants.DocumentationUrl, app.Opened("documentation"));
            }
        }
    }
}
