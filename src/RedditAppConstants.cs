/*
 * Holds app-wide settings as mutable static strings: the version, app and redirect identifiers,
 * web locations and config folders under UserConfig. Several values are built from others when the
 * class initialises. After that, changing Version or RedditForBlindUrl no longer updates
 * DocumentationUrl or AutoUpdateUrl.
 */
namespace reddit_for_blind
{
    public class RedditAppConstants
    {
        public RedditAppConstants()
        {
        }

        public static string Version = "0.99.8";
        public static string AppId = "YOUR_REDDIT_APP_ID";
        public static string AppInsightsInstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
        public static string RedditUrl = "https://reddit.com";
        public static string RedditForBlindUrl = "https://www.accessible-reader.example/";
        public static string DocumentationUrl = RedditForBlindUrl + "docs/documentation_" + RedditAppConstants.Version + ".html";
        public static string AutoUpdateUrl = RedditForBlindUrl + "downloads/AutoUpdater.xml";
        /// <summary>
        /// Keep the trailing slash, since RefreshTokenHelper adds this as an HttpListener prefix
        /// and also sends it as redirect_uri.
        /// </summary>
        public static string RedirectUri = "http://localhost:61151/";
        /// <summary>
        /// Reddit's sign-in server (authorize, access_token, revoke_token). REDDIT_SIGNIN_URL, when
        /// set, points it elsewhere, such as the sign-in stand-in on this machine.
        /// </summary>
        public static string SignInUrl = System.Environment.GetEnvironmentVariable("REDDIT_SIGNIN_URL") ?? "https://www.reddit.com/api/v1/";
        public static string UserConfigBasePath = @"UserConfig\";
        public static string SoundsBasePath = System.IO.Path.Combine(UserConfigBasePath, "Sounds");
        public static string TemplatesBasePath = System.IO.Path.Combine(UserConfigBasePath, "Templates");
        public static string DocumentationBasePath = "";
        /// <summary>
        /// Both patterns take an optional leading slash and r/ or u/ in either case, and capture
        /// the rest; for example "/r/blind" captures "blind".
        /// </summary>
        public static string SubredditRegex = "^/?[rR]/(.+)\\b$";
        public static string UserRegex = "^/?[uU]/(.+)\\b$";
    }
}
