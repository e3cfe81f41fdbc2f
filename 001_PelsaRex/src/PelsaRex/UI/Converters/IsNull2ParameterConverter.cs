/*
 * Ignores the bound value and returns the ConverterParameter text, or "0" when there is no
 * parameter; a non-string parameter yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class IsNull2ParameterConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null == parameter ? "0" : parameter as string;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion expects a Visibility and returns true only for Visible; Hidden and
            // Collapsed both give false.
            bool visible = (Visibility)value == Visibility.Visible;
            return visible;
        }
      
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new IsNull2ParameterConverter();
        }
    }
}
