/*
 * Maps a location string to a site icon. It finds a download handler for the location, derives an
 * icon name through ImageHelper, and loads that icon at the size the parameter gives. A non-string
 * value, a missing handler or icon name, or any exception returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using VD.Core.Services;
using VD.Core.Video;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Controls;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(string), typeof(RenderTargetBitmap))]
    public class LocationToIconConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else if (!(value is string))
                return null;

            string location = (string)value;

            int imageWidth = 24;
            int imageHeight = 24;

            // The parameter is either "WxH", such as "48x32" for 48 wide and 32 high, or one
            // number such as "32" for a square. Text that fails to parse, including an upper-case
            // X, keeps the 24x24 default.
            if(parameter is string)
            {
                string size = parameter as string;
                int width;
                if(size.Contains("x"))
                {
                    string[] sizeValues = size.Split('x');
                    // Splitting a string that contains 'x' always gives at least two parts, so
                    // index 1 exists; "48x" leaves an empty second part that fails TryParse.
                    if(int.TryParse(sizeValues[0],out width) && int.TryParse(sizeValues[1],out int height))
                    {
                        imageWidth = width;
                        imageHeight = height;
                    }
                }
                else if(int.TryParse(size,out width))
                {
                    imageWidth = imageHeight = width;
                }
            }
            
          
         
            try
            {
                var handler = VideoDownloadExtension.GetHandlerByURL(location);
                if (handler != null)
                {
                    // For the handler named "TalviNia" the icon is chosen from the full location,
                    // for all others from the handler type's name.
                    string icon = handler.Name == "TalviNia" ? ImageHelper.MapProtocolToIcon(location) : ImageHelper.MapProtocolToIcon(handler.Type.Name);
                    if (!string.IsNullOrEmpty(icon))
                    {
                        // The small asset set is used whenever either side is 24 or less, so 48x20
                        // uses it and only sizes like 48x48 load from the larger set.
                        if(imageWidth<=24 || imageHeight <= 24)
                            return ImageHelper.GetLocalImage(string.Format("/img/sites/24x24/{0}.png", icon), imageWidth, imageHeight);
                        else
                            return ImageHelper.GetLocalImage(string.Format("/img/sites/300x300/{0}.png", icon), imageWidth, imageHeight);
                    }
                }
            }
            catch { }
           
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
      
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new LocationToIconConverter();
        }
    }
}
