/*
 * Turns an SVG location into a WPF DrawingImage using the SharpVectors reader. Convert normalizes
 * the bound value to a Uri, and GetImage chooses how to read it from the URI scheme. File and http
 * URIs are read directly, pack URIs go through the application's resource or site-of-origin
 * streams, and .svgz files are decompressed first. Failures inside GetImage, from an unparsed URI
 * to a missing resource or a reader error, produce null instead of an exception.
 */
using SharpVectors.Converters;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using SharpVectors.Renderers.Wpf;
using System.ComponentModel;

namespace PelsaRex.UI.Converters
{
    /// <summary>
    /// Conversion uses no instance state, so one instance can serve many bindings;
    /// MainActionOptions2ImageSourceConverter also creates one per call.
    /// </summary>
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class SvgConverter : IValueConverter
    {
        public SvgConverter()
        {
        }

        public string SvgPath { get; private set; }

        #region IValueConverter Members

        /// <summary>Converts a value. </summary>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields null, so an unset binding shows no image.
            if (value == null)
                return null;

            Uri outputUri;
            // A Uri is used as given, and anything else goes through its string form. If that
            // string cannot be parsed, TryCreate leaves outputUri null and GetImage returns null.
            if (value is Uri)
                outputUri = (Uri)value;
            else
                Uri.TryCreate(value.ToString(), UriKind.RelativeOrAbsolute, out outputUri);

            return GetImage(outputUri, culture);
        }

        /// <summary>Converts a value. </summary>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Returns a DrawingImage, or null when no branch below produces a drawing.
        /// </summary>
        private object GetImage(Uri svgSource, CultureInfo culture = null)
        {
            if (svgSource == null)
            {
                return null;
            }

            try
            {
                string schema;
                // A string beginning with " / TelmeLin" is treated as pack without inspection.
                // Otherwise the scheme is read from the URI. A relative URI such as
                // /TelmeLin;component/images/Icon/Flash.svg has no scheme, so Uri.Scheme throws
                // and the catch treats it as pack. That is how relative component paths reach
                // GetResourceStream.
                if (!svgSource.OriginalString.StartsWith(" / TelmeLin"))
                {
                    try
                    {
                        schema = svgSource.Scheme;
                    }
                    catch
                    {
                        schema = "pack";
                    }
                }
                else
                {
                    schema = "pack";
                }
                if (string.IsNullOrEmpty(schema))
                {
                    return null;
                }
                // The settings are built fresh on each call, so the culture from one conversion
                // never carries into another. TextAsGeometry = false keeps SVG text as text
                // instead of turning it into path geometry.
                var settings = new WpfDrawingSettings() { IncludeRuntime = true, TextAsGeometry = false, OptimizePath = true };
                if (culture != null)
                    settings.CultureInfo = culture;

                // Only file, http and pack are handled. Any other scheme, https included, falls
                // out of the switch and returns null.
                switch (schema)
                {
                    case "file":
                    case "http":
                        {
                            using (var reader = new FileSvgReader(settings))
                            {
                                // FileSvgReader resolves the URI itself. A null drawing falls
                                // through to break and then to the null return.
                                var drawing = reader.Read(svgSource);
                                if (drawing != null)
                                {
                                    return new DrawingImage(drawing);
                                }
                            }
                            break;
                        }
                    case "pack":
                        {
                            StreamResourceInfo resource = null;
                            // Site-of-origin pack URIs name files beside the application, not
                            // compiled resources, so they need GetRemoteStream; every other pack
                            // URI is read from the assembly resources. The test is a
                            // case-insensitive substring match anywhere in the URI text.
                            if (svgSource.ToString().IndexOf("siteoforigin", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                resource = Application.GetRemoteStream(svgSource);
                            }
                            else
                            {
                                resource = Application.GetResourceStream(svgSource);
                            }

                            // A null resource or stream skips reading and ends in the null return.
                            var stream = resource?.Stream;
                            if (stream != null)
                            {
                                // Compression is decided from the extension alone, compared
                                // case-insensitively. Example: "icons/logo.SVGZ" gives ".SVGZ" and
                                // is decompressed, while "logo.svg" is read as it is.
                                var extension = Path.GetExtension(svgSource.ToString());
                                var isCompressed = !string.IsNullOrEmpty(extension) && string.Equals(extension, ".svgz", StringComparison.OrdinalIgnoreCase);

                                if (isCompressed)
                                {
                                    using (stream)
                                    {
                                        // The GZip wrapper and the underlying resource stream are
                                        // both disposed when reading ends, whether or not a
                                        // drawing was produced.
                                        using (var zipStream = new GZipStream(stream, CompressionMode.Decompress))
                                        {
                                            using (var reader = new FileSvgReader(settings))
                                            {
                                                var drawing = reader.Read(zipStream);
                                                if (drawing != null)
                                                {
                                                    return new DrawingImage(drawing);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Plain SVG is read straight from resource.Stream, the same
                                    // stream captured above, which is disposed after reading.
                                    using (resource.Stream)
                                    {
                                        using (var reader = new FileSvgReader(settings))
                                        {
                                            var drawing = reader.Read(resource.Stream);
                                            if (drawing != null)
                                            {
                                                return new DrawingImage(drawing);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch
            {
                // Any exception from the scheme logic, the resource lookup or the reader lands
                // here. Both the design-mode test and the fall-through return null, so the outcome
                // is null either way.
                if (DesignerProperties.GetIsInDesignMode(new DependencyObject()) || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                    return null;
            }
            return null;
        }

        private Uri GetUri(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(SvgPath))
            {
                return null;
            }

            Uri uri;
            if (Uri.TryCreate(SvgPath, UriKind.RelativeOrAbsolute, out uri))
            {
                if (!uri.IsAbsoluteUri)
                {
                    var path = SvgPath;
                    if (SvgPath[0] == '\\' || SvgPath[0] == '/')
                    {
                        path = SvgPath.Substring(1);
                    }
                    path = path.Replace('/', '\\');
                    var assembly = Assembly.GetExecutingAssembly();
                    #region Search in Exceutalbe folder
                    var fullPath = Path.Combine(Path.GetDirectoryName(assembly.Location), path);
                    if (File.Exists(fullPath))
                    {
                        return new Uri(fullPath);
                    }
                    #endregion

                    #region Search in Resources file
                    var uriContext = serviceProvider.GetService(typeof(IUriContext)) as IUriContext;
                    if (uriContext != null && uriContext.BaseUri != null)
                    {
                        return new Uri(uriContext.BaseUri, uri);
                    }
                    #endregion

                    #region Search in executable files           
                    var resourceName = assembly.GetName().Name;
                    var resourcePath = string.Format("pack://application:,,,/{0};component/{1}", resourceName, SvgPath);
                    return new Uri(resourcePath);
                    #endregion
                }
                return uri;
            }
            return null;
        }
    }
}
