/*
 * Shows a ProfileGroup as its Caption. A null passes through as null, and any other type throws
 * NotSupportedException. It works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VD.Core.Conversion;

namespace PelsaRex.UI.Converters
{
    public class SelectedProfileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else if (value is ProfileGroup)
            {
                 ProfileGroup profileGroup = value as ProfileGroup;
                return profileGroup.Caption;
            }
            throw new System.NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
