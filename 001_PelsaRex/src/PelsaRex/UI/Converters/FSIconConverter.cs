/*
 * Picks an image for a file-system record. Favorite records get a fixed packed image, and other
 * records get a large thumbnail when one is asked for and available. Otherwise they get an icon
 * from Win32.GetFileIcon for the path. The parameter selects large or small output, and
 * ConvertBack is unsupported.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Disk;
using WindowsThumbnailProvider = PelsaRex.Instrumentation.WindowsThumbnailProvider;

namespace PelsaRex.UI.Converters
{
    public class FSIconConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageSource = null;
            if (value == null)
                imageSource = null;
            else
            {
                // Favorites are checked first, so they never reach the path lookup below.
                if (value is FavoriteRecord)
                    imageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/TelmeLin;component/Images/Icon/png/favorite.png"));
                else
                {
                    string path = ((IFileSystemRecord)value).FullPath;
                    bool useLarge;
                    if (parameter != null)
                        useLarge = bool.Parse(parameter.ToString());
                    else
                        useLarge = false;
                   
                    // File.Exists is false for directories and missing paths, so those skip the
                    // thumbnail and go straight to the icon.
                    bool fileExists = File.Exists(path); 

                    if (fileExists&& useLarge)
                     imageSource = WindowsThumbnailProvider.GetThumbnailSource(path, 140,71, ThumbnailOptions.ThumbnailOnly);
                  
                    if (imageSource == null) //else if not possible to get thumbnail, will try to get the icon.
                        imageSource = GetFileIcon(path, useLarge);
                }
            }
            return imageSource;
        }

        private static ImageSource GetFileIcon(string filePath, bool useLarge)
        {
            Icon icon = Win32.GetFileIcon(filePath, useLarge ? Win32.IconSize.Large : Win32.IconSize.Small, false);
            // Int32Rect.Empty takes the whole icon, and FromEmptyOptions keeps its own pixel size.
            System.Windows.Media.ImageSource img = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
