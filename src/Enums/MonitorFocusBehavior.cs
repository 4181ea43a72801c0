/*
 * Two choices for focus when monitors add items: EnumMember gives the stored string, and
 * DisplayName gives the human-readable label.
 */
using reddit_for_blind.Models;
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum MonitorFocusBehavior
    {
        [EnumMember(Value = "stay")]
        [DisplayName("Stay where I was")]
        Stay,
        [EnumMember(Value = "newest")]
        [DisplayName("Focus newest item")]
        Newest
    }
}
