/*
 * Eight comment sorts with their EnumMember strings; QuestionsAndAnswer is written as "qa", and
 * Confidence, value 0, is what default(PostCommentsSort) yields.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum PostCommentsSort
    {
        [EnumMember(Value = "confidence")]
        Confidence,
        [EnumMember(Value = "top")]
        Top,
        [EnumMember(Value = "new")]
        New,
        [EnumMember(Value = "controversial")]
        Controversial,
        [EnumMember(Value = "old")]
        Old,
        [EnumMember(Value = "random")]
        Random,
        [EnumMember(Value = "qa")]
        QuestionsAndAnswer,
        [EnumMember(Value = "live")]
        Live
    }
}
