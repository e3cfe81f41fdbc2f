using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaRex.UI.Converters
{
    /// <summary>
    /// True when the text contains the converter parameter (trimmed), e.g. whether the output file
    /// name template holds a placeholder.
    /// </summary>
    public class Contains2BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            string part = parameter == null ? null : parameter.ToString().Trim();
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(part))
                return false;
            return text.Contains(part);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
