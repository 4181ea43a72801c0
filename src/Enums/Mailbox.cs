/*
 * Three mailboxes with lowercase EnumMember strings; Inbox is 0 and the default.
 */
using System.Runtime.Serialization;

namespace reddit_for_blind.Enums
{
    public enum Mailbox
    {
        [EnumMember(Value = "inbox")]
        Inbox,
        [EnumMember(Value = "unread")]
        Unread,
        [EnumMember(Value = "sent")]
        Sent
    }
}
