/*
 * Declares three attributes that record a number range, a display name and a description for the
 * property or field they mark. Each constructor only stores its arguments in private fields.
 * Between may be placed on properties only.
 */
using System;

namespace reddit_for_blind.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BetweenAttribute : Attribute
    {
        private int low;
        private int high;

        public BetweenAttribute(int low, int high)
        {
            this.low = low;
            this.high = high;
        }
    }
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
    public class DisplayNameAttribute : Attribute
    {
        private string name;

        public DisplayNameAttribute(string name)
        {
            this.name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        private string description;

        public DescriptionAttribute(string description)
        {
            this.description = description;
        }
    }
}
