using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaRex.UI.VideoConversion
{
    /// <summary>
    /// true ↔ false, for controls enabled while a check box is off.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
