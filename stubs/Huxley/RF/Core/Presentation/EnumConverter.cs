// Stand-in for Huxley's enum converter (VALNEVIK.Huxley.RF presentation utilities): the display name of an enum value.
using System;
using System.ComponentModel;
using System.Linq;

namespace VALNEVIK.Huxley.RF.Core.Presentation.Utils
{
    public static class EnumConverter
    {
        /// <summary>The value's Description attribute, or else the name of the first member declared with the value.</summary>
        public static string Convert(Enum value)
        {
            if (value == null)
                return null;
            var field = value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .FirstOrDefault(f => Equals(f.GetValue(null), value));
            if (field == null)
                return value.ToString();
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description?.Description ?? field.Name;
        }
    }
}
