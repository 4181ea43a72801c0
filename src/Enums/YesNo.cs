/*
 * A two-value choice serialized as "yes" or "no"; Yes is 0 and therefore the default.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum YesNo
    {
        [EnumMember(Value = "yes")]
        Yes,
        [EnumMember(Value = "no")]
        No
    }
}
