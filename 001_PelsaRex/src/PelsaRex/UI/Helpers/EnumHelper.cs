using System;
using System.Reflection;
using PelsaRex.CrispReporting.Core;
using VD.Core.Localization;

namespace PelsaRex.UI.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// The text the value's [StringValue] attribute carries, or the value's name without one.
        /// </summary>
        public static string ToString(Enum value)
        {
            if (value == null)
                return string.Empty;
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                var attribute = (StringValue)Attribute.GetCustomAttribute(field, typeof(StringValue));
                if (attribute != null)
                    return attribute.Text;
            }
            return value.ToString();
        }

        /// <summary>
        /// The value's text in the user's language: its [StringValue] text (or name) looked up in the
        /// strings, which keep the text itself where they have none.
        /// </summary>
        public static string GetLocalizedText(Enum value)
        {
            return LocExtension.GetString(ToString(value));
        }
    }
}
