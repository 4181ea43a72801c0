/*
 * Six periods from Hour to All, serialized in lowercase; Hour is 0 and the default, and the names
 * match the suffixes of SubredditPostsSort's Top members.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum TopTimeframe
    {
        [EnumMember(Value = "hour")]
        Hour,
        [EnumMember(Value = "day")]
        Day,
        [EnumMember(Value = "week")]
        Week,
        [EnumMember(Value = "month")]
        Month,
        [EnumMember(Value = "year")]
        Year,
        [EnumMember(Value = "all")]
        All
    }
}
