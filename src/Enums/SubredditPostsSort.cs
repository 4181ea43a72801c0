/*
 * Subreddit post sorts in which each top period is its own member, written as one string like
 * "topWeek"; TopHour to TopAll are values 4 to 9, while TopTimeframe holds the period separately.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum SubredditPostsSort
    {
        [EnumMember(Value = "hot")]
        Hot,
        [EnumMember(Value = "new")]
        New,
        [EnumMember(Value = "rising")]
        Rising,
        [EnumMember(Value = "controversial")]
        Controversial,
        [EnumMember(Value = "topHour")]
        TopHour,
        [EnumMember(Value = "topDay")]
        TopDay,
        [EnumMember(Value = "topWeek")]
        TopWeek,
        [EnumMember(Value = "topMonth")]
        TopMonth,
        [EnumMember(Value = "topYear")]
        TopYear,
        [EnumMember(Value = "topAll")]
        TopAll
    }
}
