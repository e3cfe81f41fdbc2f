/*
 * Converts enum values to localized text by looking up a resource string keyed by the member name
 * in the UI culture. It converts such text back by scanning the target enum's members for the
 * first one whose localized text matches.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using VD.Core.Localization;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(Enum), typeof(String))]
    public sealed class EnumToStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else if (parameter != null && parameter.ToString() == "1")
            {
                try
                {
                    // With parameter "1" the numeric value is shown instead; unboxing works for
                    // int-based enums, and any other value falls to the catch and gets its
                    // localized text.
                    return ((int)value).ToString();
                }
                catch
                {
                    return Resources.ResourceManager.GetString(value.ToString(), LocalizationManager.UICulture);
                }

            }

            return Resources.ResourceManager.GetString(value.ToString(), LocalizationManager.UICulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = (string)value;
            foreach (object i in Enum.GetValues(targetType))
            {
                if (str == Resources.ResourceManager.GetString(i.ToString(), LocalizationManager.UICulture))
                    return i;
            }

            // Text that matches no member's localized string throws instead of returning a
            // default.
            throw new ArgumentException(null, "value");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
