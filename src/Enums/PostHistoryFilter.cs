/*
 * Seven filters over a user's history, serialized as lowercase strings; UpVoted and DownVoted
 * become "upvoted" and "downvoted", and Overview is 0.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum PostHistoryFilter
    {
        [EnumMember(Value = "overview")]
        Overview,
        [EnumMember(Value = "submitted")]
        Submitted,
        [EnumMember(Value = "upvoted")]
        UpVoted,
        [EnumMember(Value = "downvoted")]
        DownVoted,
        [EnumMember(Value = "hidden")]
        Hidden,
        [EnumMember(Value = "saved")]
        Saved,
        [EnumMember(Value = "gilded")]
        Gilded
    }
}
