/*
 * Code-behind for the TV conversion options panel. It copies the selected TV format from a combo
 * box into a conversion profile, restores the selection from a saved profile, and turns a profile
 * into one command-line string. The output format is always mpg, and the panel counts as valid
 * only once a format is selected.
 */
namespace PelsaRex.UI.VideoConversion
{
    using System.Windows.Controls;
    using VD.Core.Models;
    using VD.Core.Settings;

    /// <summary>
    /// Interaction logic for ConverterOptionsTV.xaml
    /// </summary>
    public partial class ConverterOptionsTV : ConverterOptions
    {
        /// <summary>
        /// GetConversionString replaces the bracketed tokens, while {0} and {1} are left as format
        /// placeholders for the input and output paths.
        /// </summary>
        private const string CMD_LINE = "-threads 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" -target [TVFORMAT] [VOL] \"{1}\"";
        public ConverterOptionsTV()
        {
            InitializeComponent();
        }

         public override VideoConversionProfile ConversionProfile(string profileName, VideoConversionProfile originalProfile)
        {
            // The base builds the shared profile fields; this panel then sets device, preset and
            // file format.
            VideoConversionProfile lResult = base.ConversionProfile(profileName, originalProfile);
            lResult.TargetDevice = this.TargetDevice;
            // The preset is null when nothing is selected, so IsValid should be checked first.
            lResult.Preset = this.cbTVFormat.SelectedValue as string;
            lResult.FileFormat = "mpg";
            return lResult;
        }

        public override VideoConversionProfile ConversionProfile(string profileName)
        {
            return this.ConversionProfile(profileName, null);
        }

        public static string[] GetConversionString(VideoConversionProfile profile)
        {

            // Optional tokens become empty when unset, which leaves extra spaces. Example:
            // InitTimeline 00:01:00, no duration, VolumeLevel 256 and acceleration off. Then [SS]
            // becomes -ss 00:01:00, [TT] and [HWACCEL] vanish, and [VOL] becomes -vol 256.
            return new string[] { CMD_LINE.Replace("[TVFORMAT]", profile.Preset)
                                     .Replace("[VOL]", string.Format("-vol {0}", profile.VolumeLevel))
                                     .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? "-hwaccel auto" : string.Empty)
                                     .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : "-ss " + profile.InitTimeline)
                                     .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : "-t " + profile.DurationTimeline)};
        }

        public override VideoConversionProfile.TargetDevices TargetDevice => VideoConversionProfile.TargetDevices.TV;

        public override void SetUI(VideoConversionProfile lProfile)
        {
            // A profile with no preset leaves the current selection unchanged.
            if (lProfile != null && !string.IsNullOrEmpty(lProfile.Preset))
            {
                this.cbTVFormat.SelectedValue = lProfile.Preset;
            }
        }

        public override bool IsValid =>
             this.cbTVFormat.SelectedIndex >= 0;

        public override string[] SupportedFileFormats
        {
            get
            {
                return new string[] { "mpg" };
            }
        }
    }
}
