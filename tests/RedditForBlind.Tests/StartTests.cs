using reddit_for_blind.Enums;
using System.IO;
using Xunit;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    public class StartTests
    {
        public const string World = @"{ ""users"": [ { ""name"": ""alice"", ""refreshToken"": ""tok-alice"" } ] }";

        [Fact]
        public void StartWithStoredTokenGreetsTheUser()
        {
            using (var app = new App(World, "tok-alice"))
            {
                Assert.Equal(0, app.Run());
                Assert.Contains("Hello, alice", app.Transcript);
                Assert.True(File.Exists(Path.Combine(RedditAppConstants.UserConfigBasePath, "KeyMap.txt")));
            }
        }
    }
}
