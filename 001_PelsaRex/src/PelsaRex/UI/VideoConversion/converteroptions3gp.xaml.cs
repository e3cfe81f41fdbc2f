/*
 * Mobile (3GP) conversion panel. Its profile overrides stamp the Mobile device and the "3gp"
 * format onto the base profile. GetConversionString turns such a profile into one ffmpeg argument
 * line by replacing each bracketed token of a fixed template with a profile or application-setting
 * value, while the input and output paths stay as {0} and {1} placeholders.
 */
using System;
using PelsaRex.UI.VideoConversion;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;
using System.Windows.Controls;
using System.Globalization;

namespace PelsaRex.UI.VideoConversion
{
    public partial class ConverterOptions3GP : ConverterOptions
    {
        public ConverterOptions3GP()
        {
            InitializeComponent();
        }

        public override VideoConversionProfile.TargetDevices TargetDevice
        {
            get { return VideoConversionProfile.TargetDevices.Mobile; }
        }

        /// <summary>
        /// Tokens whose setting is off ([SS], [TT], [HWACCEL]) become empty strings, which leaves
        /// only extra spaces behind.
        /// </summary>
        private const string FfmpegCommandLineArgs =
            "-threads 1 -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" -r [FPS] -vcodec [VCODEC] [VSIZE] [VBITRATE] -acodec [ACODEC] [ABITRATE] -ac [ACHANNELS] -ar [ASAMPLERATE] [AVOLUME] -f 3gp \"{1}\"";

        public static string[] GetConversionString(VideoConversionProfile profile)
        {
            // A profile with AudioCodec "libfaac" gets "aac -strict experimental", and IsMono
            // picks 1 audio channel instead of 2.
            return new string[]
            {
                FfmpegCommandLineArgs.Replace("[VCODEC]", profile.VideoCodec).
                                        Replace("[VSIZE]", GetVideoSize(profile)).
                                        Replace("[VBITRATE]", string.Format("-b:v {0}k", profile.VideoBitrate)).
                                        Replace("[ACODEC]", profile.AudioCodec == "libfaac" ? "aac -strict experimental" : profile.AudioCodec).
                                        Replace("[ABITRATE]", string.Format("-b:a {0}k", profile.AudioBitrate)).
                                        Replace("[ACHANNELS]", profile.IsMono ? "1" : "2").
                                        Replace("[ASAMPLERATE]", profile.AudioSampleRate.ToString(CultureInfo.InvariantCulture)).
                                        Replace("[AVOLUME]", string.Format("-vol {0}", profile.VolumeLevel)).
                                        Replace("[FPS]", profile.Fps.ToString(CultureInfo.InvariantCulture)).
                                        Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? "-hwaccel auto" : string.Empty).
                                        Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline).
                                        Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline)
            };
        }

        /// <summary>
        /// Builds on the base clone-or-new result, then always overwrites device and format, so a
        /// profile cloned from another device becomes a 3GP one.
        /// </summary>
        public override VD.Core.Models.VideoConversionProfile ConversionProfile(string profileName, VideoConversionProfile originalProfile)
        {
            var profile = base.ConversionProfile(profileName, originalProfile);
            profile.TargetDevice = this.TargetDevice;
            profile.FileFormat = "3gp";
            return profile;
        }

        public override VD.Core.Models.VideoConversionProfile ConversionProfile(string profileName)
        {
            // Routes through the two-argument overload with null so a fresh profile also gets the
            // Mobile device and 3gp format.
            return this.ConversionProfile(profileName, null);
        }

        public override void SetUI(VD.Core.Models.VideoConversionProfile lProfile)
        {

        }

        /// <summary>
        /// IgnoreAspectRatio forces an exact "-s WxH". Otherwise the scale filter fixes one side:
        /// for landscape input (iw&gt;ih), width becomes Width and height follows the aspect ratio,
        /// rounded down to even by trunc(x/2)*2; for portrait or square input, height becomes
        /// Height and width follows. Each if/ifnot term is zero when its condition fails, so their
        /// sum picks one value.
        /// </summary>
        private static string GetVideoSize(VideoConversionProfile profile)
        {
            return profile.IgnoreAspectRatio ?
                string.Format("-s {0}x{1}", profile.Width, profile.Height) :
                string.Format("-vf scale=\"'if(gt(iw,ih),{0})+ifnot(gt(iw,ih),trunc(oh*a/2)*2)':'if(gt(iw,ih),trunc(ow/a/2)*2)+ifnot(gt(iw,ih),{1})'\"", profile.Width, profile.Height);
        }

        public override string[] SupportedFileFormats
        {
            get
            {
                return new string[] { "3gp" };
            }
        }
    }
}
