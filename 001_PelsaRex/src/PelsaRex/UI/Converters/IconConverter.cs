/*
 * Turns a binding value into an icon, and can be used as a converter directly in markup. Convert
 * first reduces the value to a lookup key. A download task gives its type name (or, for one type,
 * its page URL) plus a domain; conversion and merge tasks give an empty string; a plain string is
 * used as it is. An optional parameter then sets the icon size and the matching size folder
 * together. Keys containing "convert" are looked up in the conversion profile groups and the
 * static Icons table to find a packaged profile image; other keys become either a favicon address
 * for a 16-pixel domain icon or a local site image loaded through ImageHelper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using VD.Core.Conversion;
using VD.Core.Helpers;
using VD.Core.Tasks;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Converters
{
    [ValueConversion(typeof(string), typeof(RenderTargetBitmap))]
    public class IconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Maps each profile group icon value to the base file name of its image under
        /// images/Profiles. The lookup must go through this table and not through the enum's
        /// ToString, because several names differ from their enum values: kindleHDX maps to
        /// "kindlehd", Xperiaz to "xperiazl" and html5 to "HTML5". An enum value with no entry here
        /// falls back to the local-file icon.
        /// </summary>
        private static readonly Dictionary<ProfileGroupIcons, string> Icons = new Dictionary<ProfileGroupIcons, string>()
        {
            { ProfileGroupIcons.advanced, "advanced" },
            { ProfileGroupIcons.custom, "custom" },
            { ProfileGroupIcons.favorites, "favorites" },
            { ProfileGroupIcons.gamingconsole, "gaming console" },
            { ProfileGroupIcons.generalaudio, "general audio" },
            { ProfileGroupIcons.generalvideo , "general video" },
            { ProfileGroupIcons.generalaudiosmall, "general audio small" },
            { ProfileGroupIcons.generalvideosmall, "general video small" },
            { ProfileGroupIcons.mobiledevice, "mobile device" },
            { ProfileGroupIcons.simple, "simple" },
            { ProfileGroupIcons.television, "television" },
            { ProfileGroupIcons.appleios, "apple ios" },
            { ProfileGroupIcons.android, "android" },
            { ProfileGroupIcons.nokia, "nokia" },
            { ProfileGroupIcons.samsung, "samsung" },
            { ProfileGroupIcons.sonyericsson, "sony" },
            { ProfileGroupIcons.blackberry, "blackberry" },
            { ProfileGroupIcons.internet, "internet" },
            { ProfileGroupIcons.youtube, "youtube" },
            { ProfileGroupIcons.facebook, "facebook" },
            { ProfileGroupIcons.html5, "HTML5" },
            { ProfileGroupIcons.flash, "flash" },
            { ProfileGroupIcons.shockwave, "Shockwave" },
            { ProfileGroupIcons.avi, "avi" },
            { ProfileGroupIcons.aac, "aac" },
            { ProfileGroupIcons.mpeg, "mpeg" },
            { ProfileGroupIcons._3gp, "3gp" },
            { ProfileGroupIcons.mov, "mov" },
            { ProfileGroupIcons.wmv, "wmv" },
            { ProfileGroupIcons.mp4, "mp4" },
            { ProfileGroupIcons.mp3, "mp3" },
            { ProfileGroupIcons.mp2, "mp2" },
            { ProfileGroupIcons.ac3, "ac3" },
            { ProfileGroupIcons.wma, "wma" },
            { ProfileGroupIcons.wav, "wav" },
            { ProfileGroupIcons.flac, "flac" },
            { ProfileGroupIcons.ogg, "ogg" },
            { ProfileGroupIcons.gif, "gif" },
            { ProfileGroupIcons.dvd, "dvd" },
            { ProfileGroupIcons.appletv, "apple tv" },
            { ProfileGroupIcons.blueray, "Blueray" },
            { ProfileGroupIcons.xbox, "xbox" },
            { ProfileGroupIcons.xboxone, "xboxone" },
            { ProfileGroupIcons.playstation, "playstation" },
            { ProfileGroupIcons.wii, "wii" },
            { ProfileGroupIcons.kindleHDX, "kindlehd" },
            { ProfileGroupIcons.kindleHDXLarge, "kindlehdx" },
            { ProfileGroupIcons.alcatelonetouchstar, "alcatelonetouchstar" },
            { ProfileGroupIcons.archos50helium4g, "archos50helium4g" },
            { ProfileGroupIcons.galaxyexpress, "galaxyexpress" },
            { ProfileGroupIcons.htcdesire816, "htcdesire816" },
            { ProfileGroupIcons.htconem8, "htconem8" },
            { ProfileGroupIcons.htconex, "htconex" },
            { ProfileGroupIcons.htcstatus, "htcstatus" },
            { ProfileGroupIcons.huaweiascendp2, "huaweiascendp2" },
            { ProfileGroupIcons.kyocerahydroelite, "kyocerahydroelite" },
            { ProfileGroupIcons.lgmotion4g, "lgmotion4g" },
            { ProfileGroupIcons.lgoptimusg, "lgoptimusgpro" },
            { ProfileGroupIcons.motoe, "motoe" },
            { ProfileGroupIcons.motox, "motox" },
            { ProfileGroupIcons.nexus5, "nexus5" },
            { ProfileGroupIcons.oneplusone, "oneplusone" },
            { ProfileGroupIcons.samsunggalaxys5, "samsunggalaxys5" },
            { ProfileGroupIcons.sharpaquoscrystal, "sharpaquoscrystal" },
            { ProfileGroupIcons.tmobilemytouch, "tmobilemytouch" },
            { ProfileGroupIcons.xiaomiredmi, "xiaomiredmi" },
            { ProfileGroupIcons.xperiaT, "xperiac" },
            { ProfileGroupIcons.xperiaZ1, "xperiaz1" },
            { ProfileGroupIcons.xperiaZ2, "xperiaz2" },
            { ProfileGroupIcons.nexus10, "nexus10" },
            { ProfileGroupIcons.nexus7, "nexus7" },
            { ProfileGroupIcons.note2, "note2" },
            { ProfileGroupIcons.note3, "note3" },
            { ProfileGroupIcons.notepro, "notepro" },
            { ProfileGroupIcons.padfone, "padfone" },
            { ProfileGroupIcons.xiaomipad, "xiaomipad" },
            { ProfileGroupIcons.ativse, "ativse" },
            { ProfileGroupIcons.htc8s, "htc8s" },
            { ProfileGroupIcons.htc8x, "htc8x" },
            { ProfileGroupIcons.htconem8windows, "htconem8windows" },
            { ProfileGroupIcons.lumia1020, "lumia1020" },
            { ProfileGroupIcons.lumia1520, "lumia1520" },
            { ProfileGroupIcons.lumia520, "lumia520" },
            { ProfileGroupIcons.lumia525, "lumia525" },
            { ProfileGroupIcons.lumia920, "lumia920" },
            { ProfileGroupIcons.lumia930, "lumia930" },
            { ProfileGroupIcons.lumiaicon, "lumiaicon" },
            { ProfileGroupIcons.Xperiaz, "xperiazl" },
            { ProfileGroupIcons.windowsphoneappbar, "wplogo" },
            { ProfileGroupIcons.blackberryq10, "blackberryq10" },
            { ProfileGroupIcons.blackberryz3, "blackberryz3" },
            { ProfileGroupIcons.blackberryz30, "blackberryz30" },
            { ProfileGroupIcons.bold9900, "bold9900" },
            { ProfileGroupIcons.passport, "passport" },
            { ProfileGroupIcons.porsche, "porsche" },
            { ProfileGroupIcons.ipad, "ipad" },
            { ProfileGroupIcons.ipad2, "ipad2" },
            { ProfileGroupIcons.ipad4, "ipad4" },
            { ProfileGroupIcons.ipadair, "ipadair" },
            { ProfileGroupIcons.ipadmini, "ipadmini" },
            { ProfileGroupIcons.iphone3gs, "iphone3gs" },
            { ProfileGroupIcons.iphone4g, "iphone4g" },
            { ProfileGroupIcons.iphone5s, "iphone5s" },
            { ProfileGroupIcons.ipodtouch5g, "ipodtouch5g" },
            { ProfileGroupIcons.c6, "c6" },
            { ProfileGroupIcons.duos, "duos" },
            { ProfileGroupIcons.e6, "e6" },
            { ProfileGroupIcons.focus, "focus" },
            { ProfileGroupIcons.monte, "monte" },
            { ProfileGroupIcons.n900, "n900" },
            { ProfileGroupIcons.vibrant, "vibrant" },
            { ProfileGroupIcons.wave, "wave" },
            { ProfileGroupIcons.X7, "X7" },
            { ProfileGroupIcons.captivate, "captivate" },
            { ProfileGroupIcons.droidcharge, "droidcharge" },
            { ProfileGroupIcons.epic4g, "epic4g" },
            { ProfileGroupIcons.exhibit4g, "exhibit4g" },
            { ProfileGroupIcons.galaxy, "galaxy" },
            { ProfileGroupIcons.galaxy550, "galaxy550" },
            { ProfileGroupIcons.galaxyace, "galaxyace" },
            { ProfileGroupIcons.galaxyfit, "galaxyfit" },
            { ProfileGroupIcons.galaxygio, "galaxygio" },
            { ProfileGroupIcons.galaxymini, "galaxymini" },
            { ProfileGroupIcons.galaxys2, "galaxys2" },
            { ProfileGroupIcons.fascinate, "fascinate" },
            { ProfileGroupIcons.pearl3g, "pearl3g" },
            { ProfileGroupIcons.torch9300, "torch9300" },
            { ProfileGroupIcons.torch9650, "torch9650" },
            { ProfileGroupIcons.torch9670, "torch9670" },
            { ProfileGroupIcons.torch9780, "torch9780" },
            { ProfileGroupIcons.torch9800, "torch9800" },
            { ProfileGroupIcons.torch9860, "torch9860" },
            { ProfileGroupIcons.storm, "storm" },
            { ProfileGroupIcons.flip, "flip" },
            { ProfileGroupIcons.playbook, "playbook" },
            { ProfileGroupIcons.psp, "psp" },
            { ProfileGroupIcons.microsoft, "microsoft" },
            { ProfileGroupIcons.ps4, "ps4" },
            { ProfileGroupIcons.nintendo, "Nintendo" },
            { ProfileGroupIcons.amazonphone, "amazonphone" },
            { ProfileGroupIcons.amazonlogo, "amazonlogo" },
        };


        /// <summary>
        /// One-way conversion. It can return an empty string, a favicon address string or an image
        /// object, depending on the kind of value and on the size parameter.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The default folder matches the default 16×16 size. The parameter parsing below
            // updates both only together, so the folder name always agrees with the width and
            // height passed to ImageHelper.
            string folder = "16x16";
            string strValue = string.Empty;
            // The domain is set only for download tasks, so only they can reach the favicon branch
            // near the end.
            string domain = string.Empty;
            int width;
            int height;

            if (value != null && value is DownloadTask)
            {
                var dt = value as DownloadTask;
                domain = StringHelper.ExtractDomain(dt.VideoPageUrl);
                
                // ExtractDomain hands back the whole URL unchanged when it finds no domain, so the
                // host is parsed from the URL instead. A relative or malformed page URL gives no
                // domain.
                if (domain == dt.VideoPageUrl)
                {
                    domain = Uri.TryCreate(dt.VideoPageUrl, UriKind.Absolute, out Uri pageUri) ? pageUri.Host : string.Empty;
                }

                // The task type is compared through its name string. For this one type, the page
                // URL itself, not the type name, becomes the key handed to MapProtocolToIcon.
                if (dt.Type.ToString() == "TalviNiaDownloader")
                {
                    strValue = dt.VideoPageUrl;
                }
                else
                {
                    strValue = dt.Type.ToString();
                }
                
                
            }
            else if (value != null && value is ConversionTask)
            {
                // Conversion tasks get no icon. The method returns before any size parsing or
                // image lookup.
                return string.Empty;
            }
            else if (value != null && value is DownloadsMergeTask)
            {
                return string.Empty;
            }
            else if (value != null)
            {
                // Any other non-null value must be a string. The cast throws InvalidCastException
                // for other types. A null value leaves the key empty.
                strValue = (string) value;
            }

            width = 16;
            height = 16;

            // The parameter is either "WxH" or a single number for a square icon. Text that fails
            // to parse leaves the 16×16 defaults and the "16x16" folder unchanged.
            if (parameter is string)
            {

                var p = (string) parameter;
                if (p.Contains('x'))
                {
                    // Because the text contains an 'x', Split always yields at least two parts.
                    // For example, "32x24" gives width 32, height 24 and folder "32x24". "16x16x3"
                    // parses only the first two parts, and "x16" fails the first parse and keeps
                    // the defaults.
                    var split = p.Split('x');
                    if (int.TryParse(split[0], out int intWidth) && int.TryParse(split[1], out int intHeight))
                    {
                        width = intWidth;
                        height = intHeight;
                        folder = $"{width}x{height}";
                    }
                }
                else
                {
                    // For example, "48" gives a 48×48 icon loaded from folder "48x48".
                    if (int.TryParse(p, out int value2))
                    {
                        width = height = value2;
                        folder = $"{width}x{height}";
                    }
                }
            }

            // This test is case-sensitive and looks for "convert" anywhere in the key. Only the
            // "$convert" marker is removed, so a key such as "$convertmp4" becomes the group
            // identity "mp4".
            if (strValue.Contains("convert"))
            {
                strValue = strValue.Replace("$convert", string.Empty);
                // The nested profile groups are flattened into one list so that a single search by
                // Identity covers them.
                var profileGroup = ConversionProfileGroups.Groups.Flatten(f => f.Groups).ToList();
                if (profileGroup == null)
                {
                    return ImageHelper.GetLocalImage(string.Format("/img/sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon("localfile"), folder), width, height);
                }


                // Identity is matched with an ordinal, case-sensitive string comparison. If two
                // groups share an identity, the first one in the flattened order wins.
                var group = profileGroup.FirstOrDefault(f => f.Identity == strValue);
                if (group != null)
                {
                    var icon = group.Icon;
                    if (Icons.TryGetValue(icon, out string name))
                    {

                        if (icon == ProfileGroupIcons.generalaudiosmall && icon == ProfileGroupIcons.generalvideosmall)
                        {

                            var originalBitmapImage = new BitmapImage(new Uri($"/TelmeLin;component/images/Profiles/{name}.png", UriKind.Relative));
                            using (MemoryStream outStream = new MemoryStream())
                            {
                                var bitmap = new Bitmap(originalBitmapImage.StreamSource);
                                using (var graphics = Graphics.FromImage(bitmap))
                                {
                                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(bitmap, 0, 0, 16, 16);
                                }
                            }

                            return originalBitmapImage;
                        }

                        // Relative URI into the application's packaged resources. The group's icon
                        // name from the Icons table picks the file, and the size parameter does
                        // not apply to this path.
                        return new BitmapImage(new Uri($"/TelmeLin;component/images/Profiles/{name}.png", UriKind.Relative));
                    }
                    else
                    {
                        // A group whose icon value has no entry in Icons gets the generic
                        // local-file icon, sized from the parameter.
                        return ImageHelper.GetLocalImage(string.Format("/images/sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon("localfile"), folder), width, height);
                    }
                }

                // No profile group has this identity, so the generic local-file icon is used
                // instead.
                return ImageHelper.GetLocalImage(string.Format("/images/sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon("localfile"), folder), width, height);
            }
		
			// Only the width is checked, so a parameter such as "16x32" still gets the favicon
			// address. That branch returns a string naming an external favicon service for the
			// task's domain, not an image.
			if (width == 16 && !string.IsNullOrEmpty(domain))
				return "http://www.google.com/s2/favicons?domain=" + domain;

			// Default path. MapProtocolToIcon turns the key (a task type name, a page URL or a
			// plain string) into an image name inside the size folder. For example, parameter "32"
			// loads "/images/sites/32x32/<name>.png" at 32×32.
			return ImageHelper.GetLocalImage(string.Format("/images/sites/{1}/{0}.png", ImageHelper.MapProtocolToIcon(strValue), folder), width, height);
        }

        /// <summary>
        /// The converter works in one direction only. A two-way binding that writes back through it
        /// gets NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returning a new instance lets markup use the converter inline as an extension, without
        /// first declaring it as a resource. Each use gets its own instance.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return new IconConverter();
        }
    }
}
