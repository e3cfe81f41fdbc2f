/*
 * Picks the icon for a task or a string key and returns a bitmap from local images, a BitmapImage
 * from the TelmeLin resources for conversion profile groups, or a favicon URL string. A
 * DownloadTask supplies a domain and a key from its type; conversion and merge tasks get an empty
 * string. Any other value is used as a string key. The parameter sets the pixel size and the size
 * folder. Keys containing "convert" are matched against ConversionProfileGroups identities and
 * looked up in the Icons table; other keys go through ImageHelper.MapProtocolToIcon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using VD.Core.Conversion;
using VD.Core.Helpers;
using VD.Core.Tasks;
using VD.Core.Enums;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Converters
{
    /// <summary>
    /// The attribute is metadata for tools only: Convert also accepts task objects and may return a
    /// URL string, a BitmapImage or an empty string.
    /// </summary>
    [ValueConversion(typeof (string), typeof (System.Windows.Media.Imaging.RenderTargetBitmap))]
    public class SiteIconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Maps each profile group icon to the base name of a PNG under
        /// /TelmeLin;component/images/Icon/. An enum member with no entry here falls back to the
        /// local-file image.
        /// </summary>
        static readonly Dictionary<ProfileGroupIcons, string> Icons = new Dictionary<ProfileGroupIcons, string>
        {
            {ProfileGroupIcons.Advanced, "advanced"},
            {ProfileGroupIcons.Custom, "custom"},
            {ProfileGroupIcons.Favorites, "favorites"},
            {ProfileGroupIcons.GamingConsole, "gaming console"},
            {ProfileGroupIcons.GeneralAudio, "general audio"},
            {ProfileGroupIcons.GeneralVideo, "general video"},
            {ProfileGroupIcons.GeneralAudioSmall, "general audio small"},
            {ProfileGroupIcons.GeneralVideoSmall, "general video small"},
            {ProfileGroupIcons.MobleDevice, "mobile device"},
            {ProfileGroupIcons.Simple, "simple"},
            {ProfileGroupIcons.Television, "television"},
            {ProfileGroupIcons.AppleIOS, "apple ios"},
            {ProfileGroupIcons.Android, "android"},
            {ProfileGroupIcons.Nokia, "nokia"},
            {ProfileGroupIcons.Samsung, "samsung"},
            {ProfileGroupIcons.Sony, "sony"},
            {ProfileGroupIcons.Blackberry, "blackberry"},
            {ProfileGroupIcons.Internet, "internet"},
            {ProfileGroupIcons.YouTube, "youtube"},
            {ProfileGroupIcons.FaceBook, "facebook"},
            {ProfileGroupIcons.html5, "HTML5"},
            {ProfileGroupIcons.Flash, "flash"},
            {ProfileGroupIcons.Shockwave, "Shockwave"},
            {ProfileGroupIcons.AVI, "avi"},
            {ProfileGroupIcons.AAC, "aac"},
            {ProfileGroupIcons.MPEG, "mpeg"},
            {ProfileGroupIcons.d3GP, "3gp"},
            {ProfileGroupIcons.MOV, "mov"},
            {ProfileGroupIcons.WMV, "wmv"},
            {ProfileGroupIcons.MP4, "mp4"},
            {ProfileGroupIcons.MP3, "mp3"},
            {ProfileGroupIcons.MP2, "mp2"},
            {ProfileGroupIcons.AC3, "ac3"},
            {ProfileGroupIcons.WMA, "wma"},
            {ProfileGroupIcons.WAV, "wav"},
            {ProfileGroupIcons.FLAC, "flac"},
            {ProfileGroupIcons.OGG, "ogg"},
            {ProfileGroupIcons.GIF, "gif"},
            {ProfileGroupIcons.DVD, "dvd"},
            {ProfileGroupIcons.AppleTV, "apple tv"},
            {ProfileGroupIcons.Blueray, "Blueray"},
            {ProfileGroupIcons.Xbox, "xbox"},
            {ProfileGroupIcons.XBoxOne, "xboxone"},
            {ProfileGroupIcons.PlayStation, "playstation"},
            {ProfileGroupIcons.Wii, "wii"},
            {ProfileGroupIcons.KindleHD, "kindlehd"},
            {ProfileGroupIcons.KindleHDX, "kindlehdx"},

            {ProfileGroupIcons.AlcatelOneTouchStar, "alcatelonetouchstar"},
            {ProfileGroupIcons.Archos50Helium4G, "archos50helium4g"},
            {ProfileGroupIcons.GalaxyExpress, "galaxyexpress"},
            {ProfileGroupIcons.HTCDesire816, "htcdesire816"},
            {ProfileGroupIcons.HTCOneM8, "htconem8"},
            {ProfileGroupIcons.HTCOneX, "htconex"},
            {ProfileGroupIcons.HTCStatus, "htcstatus"},
            {ProfileGroupIcons.HuaweiAscendP2, "huaweiascendp2"},
            {ProfileGroupIcons.KcoeraHydroElite, "kyocerahydroelite"},
            {ProfileGroupIcons.LGMotion4G, "lgmotion4g"},
            {ProfileGroupIcons.LGOptimusGPro, "lgoptimusgpro"},
            {ProfileGroupIcons.MotoE, "motoe"},
            {ProfileGroupIcons.MotoX, "motox"},
            {ProfileGroupIcons.Nexus5, "nexus5"},
            {ProfileGroupIcons.OnePlusOne, "oneplusone"},
            {ProfileGroupIcons.SamsungGalaxyS5, "samsunggalaxys5"},
            {ProfileGroupIcons.SharpAquosCrystal, "sharpaquoscrystal"},
            {ProfileGroupIcons.TMobileMytouch, "tmobilemytouch"},
            {ProfileGroupIcons.XiaomiRedmi, "xiaomiredmi"},
            {ProfileGroupIcons.XperiaC, "xperiac"},
            {ProfileGroupIcons.XperiaZ1, "xperiaz1"},
            {ProfileGroupIcons.XperiaZ2, "xperiaz2"},

            {ProfileGroupIcons.Nexus10, "nexus10"},
            {ProfileGroupIcons.Nexus7, "nexus7"},
            {ProfileGroupIcons.Note2, "note2"},
            {ProfileGroupIcons.Note3, "note3"},
            {ProfileGroupIcons.NotePro, "notepro"},
            {ProfileGroupIcons.Padfone, "padfone"},
            {ProfileGroupIcons.XiaomiPad, "xiaomipad"},

            {ProfileGroupIcons.Ativse, "ativse"},
            {ProfileGroupIcons.Htc8s, "htc8s"},
            {ProfileGroupIcons.Htc8x, "htc8x"},
            {ProfileGroupIcons.HtcOneM8windows, "htconem8windows"},
            {ProfileGroupIcons.Lumia1020, "lumia1020"},
            {ProfileGroupIcons.Lumia1520, "lumia1520"},
            {ProfileGroupIcons.Lumia520, "lumia520"},
            {ProfileGroupIcons.Lumia525, "lumia525"},
            {ProfileGroupIcons.Lumia930, "lumia920"},
            {ProfileGroupIcons.Lumia930big, "lumia930"},
            {ProfileGroupIcons.LumiaIcon, "lumiaicon"},
            {ProfileGroupIcons.XperiaZL, "xperiazl"},
            {ProfileGroupIcons.WPLogo, "wplogo"},

            {ProfileGroupIcons.BlackberryQ10, "blackberryq10"},
            {ProfileGroupIcons.BlackberryZ3, "blackberryz3"},
            {ProfileGroupIcons.BlackberryZ30, "blackberryz30"},
            {ProfileGroupIcons.Bold9900, "bold9900"},
            {ProfileGroupIcons.Passport, "passport"},
            {ProfileGroupIcons.Porsche, "porsche"},

            {ProfileGroupIcons.Ipad, "ipad"},
            {ProfileGroupIcons.Ipad2, "ipad2"},
            {ProfileGroupIcons.Ipad4, "ipad4"},
            {ProfileGroupIcons.IpadAir, "ipadair"},
            {ProfileGroupIcons.IpadMini, "ipadmini"},
            {ProfileGroupIcons.Iphone3GS, "iphone3gs"},
            {ProfileGroupIcons.Iphone4G, "iphone4g"},
            {ProfileGroupIcons.Iphone5S, "iphone5s"},
            {ProfileGroupIcons.Ipodtouch5G, "ipodtouch5g"},

            {ProfileGroupIcons.C6, "c6"},
            {ProfileGroupIcons.Duos, "duos"},
            {ProfileGroupIcons.E6, "e6"},
            {ProfileGroupIcons.Focus, "focus"},
            {ProfileGroupIcons.Monte, "monte"},
            {ProfileGroupIcons.N900, "n900"},

            {ProfileGroupIcons.Vibrant, "vibrant"},
            {ProfileGroupIcons.Wave, "wave"},
            {ProfileGroupIcons.X7, "X7"},
            {ProfileGroupIcons.Captivate, "captivate"},
            {ProfileGroupIcons.Droidcharge, "droidcharge"},
            {ProfileGroupIcons.Epic4g, "epic4g"},
            {ProfileGroupIcons.Exhibit4g, "exhibit4g"},
            {ProfileGroupIcons.Galaxy, "galaxy"},
            {ProfileGroupIcons.Galaxy550, "galaxy550"},
            {ProfileGroupIcons.Galaxyace, "galaxyace"},
            {ProfileGroupIcons.Galaxyfit, "galaxyfit"},
            {ProfileGroupIcons.Galaxygio, "galaxygio"},
            {ProfileGroupIcons.Galaxymini, "galaxymini"},
            {ProfileGroupIcons.Galaxys2, "galaxys2"},
            {ProfileGroupIcons.Fascinate, "fascinate"},

            {ProfileGroupIcons.Torch9300, "torch9300"},
            {ProfileGroupIcons.Torch9650, "torch9650"},
            {ProfileGroupIcons.Torch9780, "torch9780"},
            {ProfileGroupIcons.Pearl3G, "pearl3g"},
            {ProfileGroupIcons.Torch9670, "torch9670"},
            {ProfileGroupIcons.Torch9800, "torch9800"},
            {ProfileGroupIcons.Torch9860, "torch9860"},

            {ProfileGroupIcons.Storm, "storm"},
            {ProfileGroupIcons.Flip, "flip"},
            {ProfileGroupIcons.Playbook, "playbook"},
            {ProfileGroupIcons.Psp, "psp"},
            {ProfileGroupIcons.Microsoft, "microsoft"},
            {ProfileGroupIcons.Ps4, "ps4"},
            {ProfileGroupIcons.Nintendo, "Nintendo"},
            {ProfileGroupIcons.AmazonPhone, "amazonphone"},
            {ProfileGroupIcons.AmazonLogo, "amazonlogo"}

        };

        #region Converter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Size folder under /images/Sites/; it stays "16x16" unless the parameter parses.
            var recordIcon = "16x16";
            var strValue = string.Empty;
            var videoPageUrl = string.Empty;
            if(value != null && value is DownloadTask)
            {
                var t = value as DownloadTask;
                // When ExtractDomain hands back the URL unchanged, the host is taken from Uri
                // instead; a relative or malformed URL gives no host.
                videoPageUrl = StringHelper.ExtractDomain(t.VideoPageUrl);
                if (videoPageUrl == t.VideoPageUrl)
                {
                    videoPageUrl = Uri.TryCreate(t.VideoPageUrl, UriKind.Absolute, out Uri pageUri) ? pageUri.Host : string.Empty;
                }
                // For this task type the page URL itself becomes the key, and MapProtocolToIcon
                // receives it; for other types the key is the type name.
                if (t.Type.ToString() == "TalviNiaDownloader")
                    strValue = t.VideoPageUrl;
                else
                    strValue = t.Type.ToString();
            }
            else if (value != null && value is ConversionTask)
            {
                // Conversion and merge tasks get no icon, only an empty string.
                return string.Empty;
            }
            else if (value != null && value is DownloadsMergeTask)
                return string.Empty;
            else
            {
                // A non-null value that is not a string makes this cast throw InvalidCastException
                // out of Convert, since no try surrounds it.
                if (value != null)
                    strValue = (string)value;
            }


            // Parameter examples: "32x32" gives 32 by 32 and folder "32x32"; "24" gives 24 by 24
            // and "24x24"; "32x" or "big" leaves 16 by 16 and "16x16".
            int width = 16, height = 16;
            if (parameter is string)
            {
                var strParameter = (string)parameter;
                if (strParameter.Contains('x'))
                {
                    int w, h;
                    // With an 'x' present there are always at least two parts; "1x2x3" uses only
                    // the first two.
                    var dim = strParameter.Split(new[] { 'x' });
                    if (int.TryParse(dim[0], out w) && int.TryParse(dim[1], out h))
                    {
                        width = w;
                        height = h;
                        recordIcon = string.Format("{0}x{1}", width, height);
                    }
                }
                else
                {
                    int size;
                    if (int.TryParse(strParameter, out size))
                    {
                        width = height = size;
                        recordIcon = string.Format("{0}x{1}", width, height);
                    }
                }
            }

            // A key such as "abc$convert" becomes the identity "abc". Text that contains "convert"
            // without the "$" prefix is left unchanged and matched as is.
            if(strValue.Contains("convert"))
            {
                strValue = strValue.Replace("$convert", string.Empty);
                var pgs = ConversionProfileGroups.Groups.Flatten(f => f.Groups).ToList();
                if (pgs == null)
                    return ImageHelper.GetLocalImage(string.Format("/images/Sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon("localfile"), recordIcon), width, height);
                // The first group whose Identity equals the stripped key decides the icon.
                var group = pgs.FirstOrDefault(f => f.Identity == strValue);
                if (group != null)
                {
                    var icons = group.Icon;
                    string iconString;
                    if (Icons.TryGetValue(icons, out iconString))
                    {
                        if (icons == ProfileGroupIcons.GeneralVideoSmall && icons == ProfileGroupIcons.GeneralAudioSmall)
                        {
                            System.Windows.Media.Imaging.BitmapImage src = 
                            new BitmapImage(new Uri(String.Format("/TelmeLin;component/images/Icon/{0}.png", iconString), UriKind.Relative));
                            using (MemoryStream outStream = new MemoryStream())
                            {
                                Bitmap bitmap = new Bitmap(src.StreamSource);
                                using (Graphics g = Graphics.FromImage(bitmap))
                                {
                                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    g.DrawImage(bitmap, 0, 0, 16, 16); 
                                }
                            }
                            return src;
                        }
                        // This resource image is returned at its own size; width and height are
                        // not applied to it.
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(String.Format("/TelmeLin;component/images/Icon/{0}.png", iconString), UriKind.Relative));
                    }
                    else
                        return ImageHelper.GetLocalImage(string.Format("/images/Sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon("localfile"), recordIcon), width, height);
                }
                // If no group matches the identity, the local-file image at the requested size is
                // used.
                return ImageHelper.GetLocalImage(string.Format("/images/Sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon("localfile"), recordIcon), width, height);
            }
            else
            {
                // Only the width is checked, so a parameter of "16", "16x16" or "16x24" returns
                // the favicon URL whenever a domain was found. Other widths, or an empty domain,
                // use the local site image for the key.
                if(width == 16 && !string.IsNullOrEmpty(videoPageUrl))
                {
                    return "http://www.google.com/s2/favicons?domain=" + videoPageUrl;
                }
                else
                    return ImageHelper.GetLocalImage(string.Format("/images/Sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon(strValue), recordIcon), width, height);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter: converting back always throws.
            throw new NotSupportedException();
        }

        #endregion

        #region MarkupExtension

        /// <summary>
        /// Each use in XAML gets a new instance; the only state shared between instances is the
        /// static Icons table.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SiteIconConverter();
        }

        #endregion
    }
}
