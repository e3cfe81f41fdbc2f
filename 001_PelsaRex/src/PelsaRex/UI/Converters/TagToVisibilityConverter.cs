/*
 * Shows an element only when the bound value is a non-empty string. Null, an empty string and any
 * non-string value, even a non-null object, collapse it. It works one way, and ConvertBack returns
 * null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(Object), typeof(Visibility))]
    public class TagToVisibilityConverter : IValueConverter
    {
        public TagToVisibilityConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            else
                return (value is string) && (value as string).Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
