using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    /// <summary>
    /// The Hot value is serialized with trailing spaces exactly as written, so any comparison on it
    /// has to match those spaces too.
    /// </summary>
    public enum PostSearchSort
    {
        [EnumMember(Value = "relevance")]
        Relevance,
        [EnumMember(Value = "top")]
        Top,
        [EnumMember(Value = "new")]
        New,
        [EnumMember(Value = "hot    ")]
        Hot,
        [EnumMember(Value = "comments")]
        Comments
    }
}
