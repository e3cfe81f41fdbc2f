/*
 * Inverts a bool in both directions, but only when a ConverterParameter is present; without one,
 * both directions return null. As a MarkupExtension it can be written inline in XAML, and every
 * use gets a new instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    class NegativeConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NegativeConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter's value is never read, so any non-null parameter, even "false", turns
            // negation on. A null or non-bool value throws at the cast.
            if (parameter != null)
                return !(bool)value;
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
                return !(bool)value;
            else
                return null;
        }
    }
}
