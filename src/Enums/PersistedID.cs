/*
 * Names stored items: refresh token, key map, user settings, then five templates each for posts,
 * comments and messages, 18 ids in all, with no EnumMember strings.
 */
namespace reddit_for_blind.Enums
{
    public enum PersistedID
    {
        RefreshToken,
        KeyMap,
        UserSettings,
        PostTemplate1,
        PostTemplate2,
        PostTemplate3,
        PostTemplate4,
        PostTemplate5,
        CommentTemplate1,
        CommentTemplate2,
        CommentTemplate3,
        CommentTemplate4,
        CommentTemplate5,
        MessageTemplate1,
        MessageTemplate2,
        MessageTemplate3,
        MessageTemplate4,
        MessageTemplate5
    }
}
