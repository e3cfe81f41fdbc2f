/*
 * Estimates the width in pixels that a TextBlock's text needs by measuring it with GDI+ in the
 * block's own font, then adding a margin and enforcing a minimum. Although the declared input is a
 * string, it expects the TextBlock itself, and any other value gives 0.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(string), typeof(double))]
    public class StringToWidthConverter : IValueConverter
    {
        public StringToWidthConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The 0 returned here is a boxed int, while the measured path returns a double.
            if (value == null || !(value is TextBlock))
                return 0;
            else
            {
                TextBlock text = value as TextBlock;
                string s = text.Text;
                // WPF FontSize is in 1/96-inch units, while a System.Drawing Font defaults to
                // points (1/72 inch), so the size is scaled by 72/96. Example: FontSize 16 becomes
                // a 12-point font.
                float fontSize = (float)(text.FontSize * 72 / 96);
                string fontFamily = text.FontFamily.ToString();

                Font f = new Font(fontFamily, fontSize);
                using (Graphics g = Graphics.FromImage(new Bitmap(1, 1)))
                {
                    SizeF size = g.MeasureString(s, f);
                    // Adds 2 to the measured width, then raises anything below 15 to 15. Example:
                    // a measured 10.4 becomes 12.4 and is returned as 15; empty text also ends at
                    // 15.
                    double result = size.Width + 2;
                    if (result < 15)
                        result = 15;

                    return result;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
