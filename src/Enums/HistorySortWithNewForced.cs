/*
 * HistorySort plus NewForced ("newForced") inserted second, so Hot, Top and Controversial are 2, 3
 * and 4 here instead of 1, 2 and 3.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum HistorySortWithNewForced
    {
        [EnumMember(Value = "new")]
        New,
        [EnumMember(Value = "newForced")]
        NewForced,
        [EnumMember(Value = "hot")]
        Hot,
        [EnumMember(Value = "top")]
        Top,
        [EnumMember(Value = "controversial")]
        Controversial
    }
}
