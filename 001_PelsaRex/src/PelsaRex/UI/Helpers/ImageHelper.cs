using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelsaRex.UI.Helpers
{
    public static class ImageHelper
    {
        private const string ResourcePrefix = "pack://application:,,,/TelmeLin;component";

        /// <summary>
        /// An image shipped with the app: the loose file of that path beside the executable, else the
        /// app's resource of that path; decoded at width x height. Null when neither exists.
        /// </summary>
        public static ImageSource GetLocalImage(string path, int width, int height)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string relative = path.TrimStart('/', '\\');
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative.Replace('/', Path.DirectorySeparatorChar));
            try
            {
                Uri uri = File.Exists(file)
                    ? new Uri(file, UriKind.Absolute)
                    : new Uri(ResourcePrefix + "/" + relative, UriKind.Absolute);
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.CacheOption = BitmapCacheOption.OnLoad;
                if (width > 0)
                    image.DecodePixelWidth = width;
                else if (height > 0)
                    image.DecodePixelHeight = height;
                image.EndInit();
                if (image.CanFreeze)
                    image.Freeze();
                return image;
            }
            catch (IOException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// The icon name of a site: from an address its domain name ("https://www.vimeo.com/1" gives
        /// "vimeo"), from a resolver's type name the site ("YouTubeResolver" gives "youtube"), else
        /// the name itself, lower case.
        /// </summary>
        public static string MapProtocolToIcon(string protocol)
        {
            if (string.IsNullOrEmpty(protocol))
                return "localfile";
            Uri uri;
            if (Uri.TryCreate(protocol, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                string[] parts = uri.Host.ToLowerInvariant().Split('.').Where(p => p != "www" && p != "m").ToArray();
                if (parts.Length >= 2)
                    return parts[parts.Length - 2];
                return parts.Length == 1 ? parts[0] : "localfile";
            }
            string name = protocol;
            if (name.EndsWith("Resolver", StringComparison.Ordinal) && name.Length > "Resolver".Length)
                name = name.Substring(0, name.Length - "Resolver".Length);
            return Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9_-]", string.Empty);
        }

        /// <summary>
        /// The width a button needs for text in the font (size in points), with room for its padding.
        /// </summary>
        public static double GetStringLengthInPixels(string text, string fontFamilyName, float fontSizeInPoints)
        {
            const double padding = 30;
            if (string.IsNullOrEmpty(text))
                return padding;
            double sizeInPixels = fontSizeInPoints * 96d / 72d;
            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily(fontFamilyName), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                sizeInPixels, Brushes.Black);
            return Math.Ceiling(formatted.WidthIncludingTrailingWhitespace) + padding;
        }
    }
}
