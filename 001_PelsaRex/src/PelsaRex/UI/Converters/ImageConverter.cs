/*
 * Maps ProfileGroupIcons values to PNG images embedded in the TelmeLin assembly, in two forms: WPF
 * BitmapImage objects for bindings, and 16×16 System.Drawing bitmaps. Both paths share the static
 * Icons table, which turns an enum value into a file name without folder or extension; a value
 * missing from the table yields null on either path. Convert picks the folder from the icon's
 * group and the converter parameter and returns an image for a relative component path. The two
 * GetIconBitmap overloads build an absolute pack URI, load the resource, and return a new scaled
 * copy. The converter works in one direction only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using VD.Core.Conversion;

namespace PelsaRex.UI.Converters
{
    /// <summary>
    /// Holds no instance fields, only the static Icons table, so one instance can be shared by any
    /// number of bindings.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        /// <summary>
        /// Builds a component path from three pieces: the folder for the icon's group, an optional
        /// size subfolder, and the file name from Icons. Each group test returns at once on a
        /// match, so values caught by an earlier branch never reach the generic path at the end.
        /// Example: SYSTEM_ANDROID with parameter "16" passes every group test and becomes
        /// /TelmeLin;component/Images/Profiles/16x16/android.png.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a ProfileGroupIcons. A null or a value of another type
            // throws at this cast instead of returning null.
            ProfileGroupIcons icon = (ProfileGroupIcons)value;
            // Receives the file name from Icons and stays null when the lookup fails.
            string profileIcon;
            // Only the exact string "16" selects the 16x16 subfolder. A numeric 16, a null or any
            // other parameter leaves the prefix empty, so the full-size image in the Profiles
            // folder is used. The prefix is joined into the format string before string.Format
            // runs, which works because it contains no braces.
            string smallIcon = parameter is string && (string)parameter == "16" ? "16x16/" : string.Empty;
            // Values with no entry in Icons skip every branch and reach the null return below,
            // which the binding target shows as no image.
            if (Icons.TryGetValue(icon, out profileIcon))
            {
                if (icon == ProfileGroupIcons.SYSTEM_GENERAL_AUDIO_SMALL && icon == ProfileGroupIcons.SYSTEM_GENERAL_VIDEO_SMALL)
                {
                    BitmapImage iconBitmap = new BitmapImage(new Uri(string.Format("/TelmeLin;component/Images/Profiles/" + smallIcon + "{0}.png", profileIcon), UriKind.Relative));
                    using (MemoryStream ms = new MemoryStream())
                    {
                        Bitmap cachedBitmap = new Bitmap(iconBitmap.StreamSource);
                        using (Graphics gr = Graphics.FromImage(cachedBitmap))
                        {
                            gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            gr.DrawImage(cachedBitmap, 0, 0, 16, 16);
                        }
                    }
                        return iconBitmap;
                }
                // Movie and music icons come from the PelsaRex.Controls assembly, not from
                // TelmeLin, so their pack path names that component.
                if (icon == ProfileGroupIcons.SYSTEM_MOVIE || icon == ProfileGroupIcons.SYSTEM_MUSIC)
                {
                    // Movie and music ignore the size parameter and always load from the Profiles
                    // root, so passing "16" has no effect on them.
                    return new BitmapImage(new Uri(string.Format("/TelmeLin;component/Images/Profiles/{0}.png", profileIcon), UriKind.Relative));
                }
                // These six format icons always use the 128x128 folder, whatever the parameter.
                // The PROFILE_FORMAT_* values that map to the same names, such as
                // PROFILE_FORMAT_MP4 to "mp4", are not in this list, so they take the generic path
                // at the end and honour the size parameter.
                if (icon == ProfileGroupIcons.FORMAT_MP4 || icon == ProfileGroupIcons.FORMAT_WEBM || icon == ProfileGroupIcons.FORMAT_3GP || icon == ProfileGroupIcons.FORMAT_FLV || icon == ProfileGroupIcons.FORMAT_MOV || icon == ProfileGroupIcons.FORMAT_WMV)
                {
                    // Example: FORMAT_WEBM resolves to
                    // /TelmeLin;component/Images/Profiles/128x128/webm.png.
                    return new BitmapImage(new Uri(string.Format("/TelmeLin;component/Images/Profiles/128x128/{0}.png", profileIcon), UriKind.Relative));
                }
                // Feature icons come from a separate folder tree, images/gui/icons/48x48, not from
                // Images/Profiles, and they also ignore the size parameter.
                if (icon == ProfileGroupIcons.FEATURE_REFRESH || icon == ProfileGroupIcons.FEATURE_DOWNLOAD || icon == ProfileGroupIcons.FEATURE_RSS_DOWNLOAD)
                {
                    // Example: FEATURE_RSS_DOWNLOAD loads
                    // images/gui/icons/48x48/rss-syndicate-disabled.png from the TelmeLin
                    // component.
                    return new BitmapImage(new Uri(string.Format("/TelmeLin;component/images/gui/icons/48x48/{0}.png", profileIcon), UriKind.Relative));
                }
                // Every other mapped icon lands here, with the size prefix from the parameter
                // applied. File names are inserted exactly as stored, including names with spaces
                // such as "general video", so the resource files must carry those same names.
                return new BitmapImage(new Uri(string.Format("/TelmeLin;component/Images/Profiles/" + smallIcon + "{0}.png", profileIcon), UriKind.Relative));
            }
            // Reached only when the icon has no entry in Icons.
            return null;
        }

        /// <summary>
        /// Returns a new 16×16 GDI+ copy of the icon, or null. Unlike Convert, it always reads the
        /// full-size image from the Profiles root and never uses the 16x16, 128x128 or gui icon
        /// folders. Each call allocates a fresh Bitmap, and the caller is responsible for disposing
        /// it.
        /// </summary>
        public static Bitmap GetIconBitmap(ProfileGroupIcons icon)
        {
            string profileIcon;
            // Uses the same Icons table as Convert, so an unmapped value returns null without
            // touching any resource.
            if (Icons.TryGetValue(icon, out profileIcon))
            {
                var assemblyIconPath = string.Format("pack://application:,,,/TelmeLin;component/Images/Profiles/{0}.png", profileIcon);
                return GetIconBitmap(assemblyIconPath);
            }
            return null;
        }

        /// <summary>
        /// Loads any image resource by absolute pack URI and redraws it onto a new 16×16 bitmap. A
        /// 128×128 source, for example, is shrunk by a factor of eight. The aspect ratio is not
        /// kept, so a 32×16 source is squeezed into the square.
        /// </summary>
        public static Bitmap GetIconBitmap(string assemblyIconPath)
        {
            // Stays null unless loading gets as far as the allocation below, so a failure while
            // opening or decoding the resource returns null.
            Bitmap bitmap = null;
            // Every exception is swallowed, including a malformed URI, a missing resource or
            // undecodable image data, so the caller only ever sees the returned value. If
            // something throws after the 16×16 bitmap has been allocated, that bitmap is still
            // returned, possibly without the drawn image.
            try
            {
                // The decoded source is disposed when this block ends. Only the 16×16 copy leaves
                // the method, so the result does not depend on the resource stream staying open,
                // which a GDI+ Bitmap built directly from a stream would.
                using (Bitmap bmp = new Bitmap(Application.GetResourceStream(new System.Uri(assemblyIconPath)).Stream))
                {
                    bitmap = new Bitmap(16, 16);
                    // Drawing into a separate bitmap, instead of resizing the source in place, is
                    // what allows the source to be disposed above.
                    using (Graphics gr = Graphics.FromImage(bitmap))
                    {
                        // The interpolation mode must be set before DrawImage, because it only
                        // affects draws made after it.
                        gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        // Drawing at 0,0 with width and height 16 stretches the whole source to
                        // fill the target exactly.
                        gr.DrawImage(bmp, 0, 0, 16, 16);
                    }
                }
            }
            catch
            { }

            return bitmap;
        }

        /// <summary>
        /// Images cannot be mapped back to enum values, so bindings that use this converter must be
        /// one-way; a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps each icon value to a resource file name without the .png extension; Convert and
        /// GetIconBitmap add the folder and extension. Several values share a name, such as
        /// FORMAT_MP4 and PROFILE_FORMAT_MP4 both mapping to "mp4", which is allowed because only
        /// keys must be distinct; Convert may still load the two from different folders. The table
        /// is built once when the class is first used and only read afterwards. An enum value
        /// without an entry here always yields null.
        /// </summary>
        static readonly Dictionary<ProfileGroupIcons, string> Icons = new Dictionary<ProfileGroupIcons, string>
                                                                      	{
                                                                      		{ProfileGroupIcons.SYSTEM_ADVANCED, "advanced"},
                                                                      		{ProfileGroupIcons.SYSTEM_CUSTOM, "custom"},
                                                                      		{ProfileGroupIcons.SYSTEM_FAVORITES, "favorites"},
                                                                      		{ProfileGroupIcons.SYSTEM_GAMING_CONSOLE, "gaming console"},
                                                                      		{ProfileGroupIcons.SYSTEM_GENERAL_AUDIO, "general audio"},
                                                                      		{ProfileGroupIcons.SYSTEM_GENERAL_VIDEO, "general video"},
                                                                      		{ProfileGroupIcons.SYSTEM_GENERAL_AUDIO_SMALL, "general audio small"},
                                                                      		{ProfileGroupIcons.SYSTEM_GENERAL_VIDEO_SMALL, "general video small"},
                                                                      		{ProfileGroupIcons.SYSTEM_MOBILE_DEVICE, "mobile device"},
                                                                      		{ProfileGroupIcons.SYSTEM_SIMPLE, "simple"},
                                                                      		{ProfileGroupIcons.SYSTEM_TELEVISION, "television"},
                                                                      		{ProfileGroupIcons.SYSTEM_APPLE_IOS, "apple ios"},
                                                                      		{ProfileGroupIcons.SYSTEM_ANDROID, "android"},
                                                                      		{ProfileGroupIcons.SYSTEM_NOKIA, "nokia"},
                                                                      		{ProfileGroupIcons.SYSTEM_SAMSUNG, "samsung"},
                                                                      		{ProfileGroupIcons.SYSTEM_SONY, "sony"},
                                                                      		{ProfileGroupIcons.SYSTEM_BLACKBERRY, "blackberry"},
                                                                      		{ProfileGroupIcons.SYSTEM_INTERNET, "internet"},
                                                                      		{ProfileGroupIcons.SYSTEM_YOUTUBE, "youtube"},
                                                                      		{ProfileGroupIcons.SYSTEM_FACEBOOK, "facebook"},
                                                                      		{ProfileGroupIcons.SYSTEM_HTML5, "HTML5"},
                                                                      		{ProfileGroupIcons.SYSTEM_FLASH, "flash"},
                                                                      		{ProfileGroupIcons.SYSTEM_ShockWave, "Shockwave"},
                                                                      		{ProfileGroupIcons.FORMAT_AVI, "avi"},
                                                                      		{ProfileGroupIcons.FORMAT_AAC, "aac"},
                                                                      		{ProfileGroupIcons.FORMAT_MPEG, "mpeg"},
                                                                      		{ProfileGroupIcons.PROFILE_FORMAT_3GP, "3gp"},
                                                                      		{ProfileGroupIcons.PROFILE_FORMAT_MOV, "mov"},
                                                                      		{ProfileGroupIcons.PROFILE_FORMAT_WMV, "wmv"},
                                                                      		{ProfileGroupIcons.PROFILE_FORMAT_MP4, "mp4"},
                                                                      		{ProfileGroupIcons.FORMAT_MP3, "mp3"},
                                                                      		{ProfileGroupIcons.FORMAT_MP2, "mp2"},
                                                                      		{ProfileGroupIcons.FORMAT_AC3, "ac3"},
                                                                      		{ProfileGroupIcons.FORMAT_WMA, "wma"},
                                                                      		{ProfileGroupIcons.FORMAT_WAV, "wav"},
                                                                      		{ProfileGroupIcons.FORMAT_FLAC, "flac"},
                                                                      		{ProfileGroupIcons.FORMAT_OGG, "ogg"},
                                                                      		{ProfileGroupIcons.FORMAT_GIF, "gif"},
                                                                      		{ProfileGroupIcons.FORMAT_DVD, "dvd"},
                                                                      		{ProfileGroupIcons.FORMAT_APPLE_TV, "apple tv"},
                                                                      		{ProfileGroupIcons.FORMAT_BLUERAY, "Blueray"},
                                                                      		{ProfileGroupIcons.FORMAT_XBOX, "xbox"},
                                                                            { ProfileGroupIcons.FORMAT_XBOXONE, "xboxone"},
                                                                            {ProfileGroupIcons.FORMAT_PLAYSTATION, "playstation"},
                                                                      		{ProfileGroupIcons.FORMAT_WII, "wii"},
                                                                      		{ProfileGroupIcons.FORMAT_MKV, "mkv"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_KINDLE_FIRE_HD,"kindlehd"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_KINDLE_FIRE_HDX,"kindlehdx"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_ALCATEL_ONE_TOUCH_STAR,"alcatelonetouchstar"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_ARCHOS_50_HELIUM_4G,"archos50helium4g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_GALAXY_EXPRESS,"galaxyexpress"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_DESIRE_816,"htcdesire816"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_ONE_M8,"htconem8"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_ONE_X,"htconex"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_STATUS,"htcstatus"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HUAWEI_ASCEND_P2,"huaweiascendp2"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_KYOCERA_HYDRO_ELITE,"kyocerahydroelite"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_LG_MOTION_4G,"lgmotion4g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_LG_OPTIMUS_G_PRO,"lgoptimusgpro"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_MOTOROLA_MOTO_E,"motoe"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_MOTOROLA_MOTO_X,"motox"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NEXUS_5,"nexus5"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_ONEPLUS_ONE,"oneplusone"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_S5,"samsunggalaxys5"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SHARP_AQUOS_CRYSTAL,"sharpaquoscrystal"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_TMOBILE_MY_TOUCH,"tmobilemytouch"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_XIAOMI_REDMI,"xiaomiredmi"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SONY_XPERIA_C,"xperiac"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SONY_XPERIA_ZL,"xperiazl"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SONY_XPERIA_Z1,"xperiaz1"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SONY_XPERIA_Z2,"xperiaz2"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NEXUS_10,"nexus10"},
                                                                			{ProfileGroupIcons.GLOBAL_DISTINCT_NEXUS_7,"nexus7"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_NOTE_2,"note2"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_NOTE_3,"note3"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_NOTE_PRO_1,"notepro"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_ASUS_PADFONE,"padfone"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_XIAOMI_XIAOMIPAD,"xiaomipad"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_ATIV_S,"ativse"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_8S,"htc8s"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_8X,"htc8x"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_ONE_M8_UKMOBILESHOP_COM_UK_PHONE,"htconem8windows"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_1020,"lumia1020"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_1520,"lumia1520"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_520,"lumia520"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_525,"lumia525"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_920,"lumia920"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_930,"lumia930"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_LUMIA_ICON,"lumiaicon"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_WINDOWS_PHONE,"wplogo"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERRY_Q10,"blackberryq10"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERRY_Z3,"blackberryz3"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERRY_Z30,"blackberryz30"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BOLD_9900,"bold9900"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_PASSPORT,"passport"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_PORSCHE_DESIGN_P9981_BY_BLACKBERRY,"porsche"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NEW_IPAD,"ipad"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPAD2,"ipad2"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPAD4,"ipad4"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPAD_AIR,"ipadair"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPAD_MINI,"ipadmini"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPHONE_3GS,"iphone3gs"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPHONE_4,"iphone4g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPHONE_5S,"iphone5s"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_IPOD_TOUCH,"ipodtouch5g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_ACE_2_X_S800_C,"c6"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_ONE_DUOS,"duos"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_ACE_2_D,"e6"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_FOCUS_4_G,"focus"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_MONTE,"monte"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_N900,"n900"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_S_VIBRANT,"vibrant"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_WAVE_3_HOXTON,"wave"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_X7,"X7"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_CAPTIVATE,"captivate"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_DROID_CHARGE,"droidcharge"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_HTC_EPIC_4_G,"epic4g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_EXHIBIT_4_G_GOOGLE_NEXUS_BLADE_RSGNTN,"exhibit4g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_S_B,"galaxy"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_550,"galaxy550"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_ACE,"galaxyace"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_FIT,"galaxyfit"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_GIO_GOOGLE_NEXUS_HAPPY,"galaxygio"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_MINI,"galaxymini"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_S_II_T_MOBILE_HERCULES,"galaxys2"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_SAMSUNG_GALAXY_S_FASCINATE,"fascinate"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_300,"torch9300"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_EGYPT,"torch9650"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_TORCH_9780,"torch9780"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_3930_PEARL3G,"pearl3g"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_TORCH_9670,"torch9670"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NOKIA_TORCH_9800,"torch9800"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERRY_STORM,"storm"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERRY_FLIP,"flip"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERY_PLAYBOOK, "playbook"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_BLACKBERRY_TORCH_9860,"torch9860"},
                                                                    		{ProfileGroupIcons.FORMAT_PSP,"psp"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_MICROSOFT,"microsoft"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_PS4,"ps4"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_NINTENDO,"Nintendo" },
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_AMAZON_PHONE, "amazonphone"},
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_AMAZON_FIRE_PHONE, "amazonlogo" },
                                                                    		{ProfileGroupIcons.GLOBAL_DISTINCT_G3_STYLUS,"g3stylus"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_MOTO_X_PLUS_1,"motoxplus1"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_NEXUS_6,"nexus6"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_GALAXY_NOTE_4,"note4"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_GALAXY_4,"galaxyalpha"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_XPERIA_Z3,"xperiaz3"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_YOTAPHONE_2,"yotaphone"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_PADFONE_X_MINI,"padfonexmini"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_G_VISTA_2,"gvista"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_ALCATEL_ONE_TOUCH_LIQUE_M7,"liquide700"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_AGORA_4_G,"agora4g"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_ZMAX,"zmax"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_VERTU_ASTER,"vertuaster"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_VIBE_X2,"vibex2"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_OPPO_N3,"oppon3"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_OPPO_R5,"oppor5"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_LUMIA_530,"lumia530"},
																			{ProfileGroupIcons.GLOBAL_DISTINCT_IPHONE_6_PLUS,"iphone66plus"},
																			{ ProfileGroupIcons.SYSTEM_MOVIE,"movie"},
																			{ ProfileGroupIcons.SYSTEM_MUSIC,"music"},
																			{ ProfileGroupIcons.FORMAT_MP4,"mp4"},
																			{ ProfileGroupIcons.FORMAT_WEBM,"webm"},
																			{ ProfileGroupIcons.FORMAT_3GP,"3gp"},
																			{ ProfileGroupIcons.FORMAT_FLV,"flv"},
																			{ ProfileGroupIcons.FORMAT_MOV,"mov"},
																			{ ProfileGroupIcons.FORMAT_WMV,"wmv"},
																			{ ProfileGroupIcons.FEATURE_REFRESH,"refresh"},
																			{ ProfileGroupIcons.FEATURE_DOWNLOAD,"download"},
																			{ ProfileGroupIcons.FEATURE_RSS_DOWNLOAD,"rss-syndicate-disabled"},
                                                                      	};
    }
}
