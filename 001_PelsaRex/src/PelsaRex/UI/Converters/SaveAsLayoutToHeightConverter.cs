/*
 * Maps a SaveAsLayout value to a row height: zero, a fixed 27 pixels, or a star size that takes
 * the remaining space. A layout outside the switch, or a value the cast rejects, also gives zero
 * height.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PelsaRex.UI.Enums;

namespace PelsaRex.UI.Converters
{
    public class SaveAsLayoutToHeightConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value throws during the unboxing cast, and the catch turns that into zero
                // height.
                var layout = (SaveAsLayout)value;
                switch (layout)
                {
                    case SaveAsLayout.NoThumbnails:
                        return new GridLength(0);
                    case SaveAsLayout.Working:
                        return new GridLength(27);
                    case SaveAsLayout.Thumbnails:
                        return new GridLength(1, GridUnitType.Star);
                    default:
                        return new GridLength(0);
                }
            }
            catch
            {
                return new GridLength(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way in practice: whatever the input, it hands back NoThumbnails.
            return SaveAsLayout.NoThumbnails;
        }
    }
}
