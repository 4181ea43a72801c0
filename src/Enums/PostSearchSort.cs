using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    /// <summary>
    /// The EnumMember strings are the values written to the settings file.
    /// </summary>
    public enum PostSearchSort
    {
        [EnumMember(Value = "relevance")]
        Relevance,
        [EnumMember(Value = "top")]
        Top,
        [EnumMember(Value = "new")]
        New,
        [EnumMember(Value = "hot")]
        Hot,
        [EnumMember(Value = "comments")]
        Comments
    }
}
