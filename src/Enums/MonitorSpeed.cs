/*
 * Five monitor speeds, slowest first, whose DisplayName labels give shares of API bandwidth from
 * 5% to 75%. EnumMember gives camelCase strings such as "veryFast", and VerySlow is 0, the
 * default.
 */
using reddit_for_blind.Models;
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum MonitorSpeed
    {
        [EnumMember(Value = "verySlow")]
        [DisplayName("very slow (5% of API bandwidth)")]
        VerySlow,
        [EnumMember(Value = "slow")]
        [DisplayName("slow (10% of API bandwidth)")]
        Slow,
        [EnumMember(Value = "medium")]
        [DisplayName("medium (25% of API bandwidth)")]
        Medium,
        [EnumMember(Value = "fast")]
        [DisplayName("fast (50% of API bandwidth)")]
        Fast,
        [EnumMember(Value = "veryFast")]
        [DisplayName("very fast (75% of API bandwidth)")]
        VeryFast
    }
}
