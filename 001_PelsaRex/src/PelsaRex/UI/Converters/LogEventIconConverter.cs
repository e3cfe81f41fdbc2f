/*
 * Shows a 16x16 icon for a log entry's type by mapping the LogItemType to an image file name and
 * loading it through ImageHelper; ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VD.Core.ErrorManagement;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Converters
{
    public class LogEventIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageHelper.GetLocalImage(string.Format("/images/gui/icons/16x16/{0}.png", MapTypeToFileName((LogItemType)value)), 16, 16);
           
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private string MapTypeToFileName(LogItemType type)
        {
            // MajorChange uses the check image and MinorChange the warning image; any unlisted
            // type falls back to information.
            switch (type)
            {
                case LogItemType.Error: return "error";
                case LogItemType.Information: return "information";
                case LogItemType.MajorChange: return "check";
                case LogItemType.MinorChange: return "warning";
                default: return "information";
            }
        }
    }
}
