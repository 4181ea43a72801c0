using System.ComponentModel;
using System.Reflection;

namespace reddit_for_blind.Utils
{
    public static class ObjectExtensions
    {
        //Done for every property that has DefaultValue attribute on it
        //(This just attempts to write the value into it if it's there)
        public static void InitializePropertyDefaultValues(this object obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties())
                if (property.GetCustomAttribute(typeof(DefaultValueAttribute)) is DefaultValueAttribute attribute)
                    property.SetValue(obj, attribute.Value);
        }
    }
}
