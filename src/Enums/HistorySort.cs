/*
 * Four history sort orders, each serialized as its EnumMember string; New is value 0 and the
 * default.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum HistorySort
    {
        [EnumMember(Value = "new")]
        New,
        [EnumMember(Value = "hot")]
        Hot,
        [EnumMember(Value = "top")]
        Top,
        [EnumMember(Value = "controversial")]
        Controversial
    }
}
