/*
 * Two one-way converters turn a MainActionOptions value into a localized caption and an icon. Both
 * treat DOWNLOAD as one case and every other value as the flash case. The icon converter picks an
 * SVG path and hands it to SvgConverter, so its result is a DrawingImage or null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PelsaRex.UI.Enums;
using VD.Core.Localization;
using System.Windows;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(MainActionOptions), typeof(string))]
    public class MainAction2CaptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MainActionOptions mainAction = (MainActionOptions)value;
            // Any value other than DOWNLOAD gets the "FlashDownload" caption. The text comes from
            // LocExtension.GetString, so it follows the current localization.
            return mainAction == MainActionOptions.DOWNLOAD ? LocExtension.GetString("Download") : LocExtension.GetString("FlashDownload");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(MainActionOptions), typeof(ImageSource))]
    public class MainActionOptions2ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MainActionOptions mainAction = (MainActionOptions)value;
            string imageSource;
            // A null parameter or "0" selects the white variants, and any other parameter the
            // standard ones. Example: DOWNLOAD with parameter "1" yields images/Icon/Download.svg.
            if (parameter == null || parameter.ToString() == "0")
                imageSource = mainAction == MainActionOptions.DOWNLOAD ? "/TelmeLin;component/images/Icon/DownloadWhite.svg" : "/TelmeLin;component/images/Icon/FlashWhite.svg";
            else
                imageSource = mainAction == MainActionOptions.DOWNLOAD ? "/TelmeLin;component/images/Icon/Download.svg" : "/TelmeLin;component/images/Icon/Flash.svg";
            // A new SvgConverter is created on each call, and the resource is read again each
            // time; nothing is cached.
            SvgConverter converter = new SvgConverter();
            object source = converter.Convert(imageSource, typeof(ImageSource), null, CultureInfo.CurrentCulture);
            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
