/*
 * Formats a bound value for display, using the ConverterParameter as a composite format string and
 * falling back to ToString when no usable string parameter is given.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class FormattedTextConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string formatString = null == parameter ? null : parameter as string;
            // A non-string parameter becomes null here and counts as no format. "[{0}]" is swapped
            // for parentheses, so 5 gives "(5)". Other formats with a null value render the
            // placeholder empty.
            return (!string.IsNullOrEmpty(formatString) // If a format string is declared
                    // Special handling of format string '[{0}]'
                    ? (formatString.Equals("[{0}]", StringComparison.OrdinalIgnoreCase) ? (null == value ? null : string.Format("({0})", value)) : string.Format(formatString, value))
                    // If no format string is declared, gets the string available
                    : (null == value ? null : value.ToString())); // Default
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
      
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FormattedTextConverter();
        }
    }
}
