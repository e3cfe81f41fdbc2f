/*
 * Holds the option panel for computer-target video conversion profiles and turns a finished
 * profile into encoder command lines. The instance properties map named WPF controls to profile
 * values. ConversionProfile reads those controls, checks the numeric text, blocks on an async
 * codec/container compatibility check and fills a VideoConversionProfile; SetUI does the reverse.
 * The static GetConversionString uses only the profile, not the UI: it fills bracketed tokens in
 * fixed templates through small helper methods and returns one line, or two for two-pass encoding.
 * The selected file format is shared state, set through SetFileFormat or SetUI, and each change
 * re-runs the format handler that forces or locks the codec combos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using VD.Core.Models;
using VD.Core.Enums;

using VD.Core.Localization;
using VD.Core.Settings;

using System.Threading.Tasks;
using PelsaRex.UI.Helpers;

using Graphics = System.Drawing.Graphics;
using Font = System.Drawing.Font;
using Brushes = System.Drawing.Brushes;

namespace PelsaRex.UI.VideoConversion
{
    public partial class ConverterOptionsPC
    {
        /// <summary>
        /// Starts empty and is only replaced with non-null values through the SelectedFormat
        /// setter. The format handler, the compatibility check and ConversionProfile all read it.
        /// </summary>
        private string _selectedFormat = string.Empty;

        /// <summary>
        /// InitializeComponent creates the named controls that every property below reads, so no
        /// property may be used before the constructor finishes.
        /// </summary>
        public ConverterOptionsPC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backed by three radio buttons. The getter tests Auto, then Manual, and falls back to
        /// Disabled when neither is checked, even if no button is checked at all.
        /// </summary>
        public CropOption Crop
        {
            get
            {
                if (rbCroppingOptionAuto.IsChecked == true)
                    return CropOption.Auto;
                else if (rbCroppingOptionManual.IsChecked == true)
                    return CropOption.Manual;
                else
                    return CropOption.Disabled;
            }
            set
            {
                // Any value other than Auto or Manual, including unknown enum values, checks the
                // Disabled button.
                switch (value)
                {
                    case CropOption.Auto:
                        rbCroppingOptionAuto.IsChecked = true;
                        break;
                    case CropOption.Manual:
                        rbCroppingOptionManual.IsChecked = true;
                        break;
                    default:
                        rbCroppingOptionDisabled.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Yields a rectangle only in Manual mode and null otherwise. Each box is parsed on its
        /// own, and a box that does not parse leaves its member at 0. Example: Left "10", Top "x",
        /// Bottom "20", Right "30" gives X=10, Y=0, Height=20, Width=30.
        /// </summary>
        public Rectangle? CropArea
        {
            get
            {
                if (Crop == CropOption.Manual)
                {
                    Rectangle cropArea = new Rectangle();

                    int result;

                    if (int.TryParse(txtCroppingLeft.Text, out result))
                    {
                        cropArea.X = result;
                    }

                    if (int.TryParse(txtCroppingTop.Text, out result))
                    {
                        cropArea.Y = result;
                    }

                    // The Bottom box is read into Height and the Right box into Width. The setter
                    // writes them back the same way, so a round trip keeps each number in its own
                    // box. GetCropSettings relies on this pairing.
                    if (int.TryParse(txtCroppingBottom.Text, out result))
                    {
                        cropArea.Height = result;
                    }

                    if (int.TryParse(txtCroppingRight.Text, out result))
                    {
                        cropArea.Width = result;
                    }

                    return cropArea;
                }
                else
                    return null;
            }
            set
            {
                // Assigning a non-null area also switches the radio buttons to Manual, so the
                // getter will return it again.
                if (value != null)
                {
                    Crop = CropOption.Manual;
                    Rectangle area = (Rectangle)value;
                    txtCroppingLeft.Text = area.X.ToString();
                    txtCroppingTop.Text = area.Y.ToString();
                    txtCroppingBottom.Text = area.Height.ToString();
                    txtCroppingRight.Text = area.Width.ToString();
                }
                else
                {
                    // Null only switches cropping off. The four text boxes keep their old numbers,
                    // and those numbers come back if Manual is chosen again.
                    Crop = CropOption.Disabled;
                }
            }
        }

        public bool Deinterlace
        {
            get
            {
                // An indeterminate (null) check state reads as false.
                return chkDeinterlace.IsChecked.GetValueOrDefault();
            }
            set
            {
                chkDeinterlace.IsChecked = value;
            }
        }

        public override bool IsValid
        {
            // SelectedIndex is -1 when nothing is chosen, so both a video and an audio codec must
            // be selected.
            get { return cbCodec.SelectedIndex >= 0 && cbAudioCodec.SelectedIndex >= 0; }
        }

        #region Common Initialization
        /// <summary>
        /// Goes into the command line as a literal token in place of a -vol option when
        /// normalization is on. It is public, so code outside this class can search for it.
        /// </summary>
        public const string NORMALIZE_AUDIO = "[NORMALIZE_AUDIO]";

        /// <summary>
        /// Each template is filled with chained string.Replace calls on its bracketed tokens. An
        /// unused token is replaced with an empty string, which leaves extra spaces but no token
        /// text.
        /// </summary>
        private const string CMD_AUDIO_SUBLINE = "-acodec [ACODEC][ABITRATE] [ASAMPLERATE] -ac [ACHANNELS]";
        /// <summary>
        /// Filled by string.Format in GetCropSettings: the first two slots are subtracted from the
        /// input width and height, and the last two are the top-left offset.
        /// </summary>
        private const string CMD_CROP_SUBLINE = " -vf crop=in_w-{0}:in_h-{1}:{2}:{3}";
        /// <summary>
        /// The first pass has no [AUDIO], [VOL] or [CROP] tokens and always drops audio with -an,
        /// so the values supplied for those tokens do not affect it.
        /// </summary>
        private const string CMD_LINE_MULTIPASS1 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] -an [FORMAT] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] -pass 1 \"{1}\"";
        private const string CMD_LINE_MULTIPASS2 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] -pass 2 \"{1}\"";
        /// <summary>
        /// The {0} and {1} slots, quoted input after -i and quoted output at the end, are never
        /// filled in this class. The returned lines still contain them for the caller to format.
        /// </summary>
        private const string CMD_LINE_SINGLEPASS = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [CROP] [DEINTERLACE] [MOTIONESTIMATION] [LOGO] \"{1}\"";
        private const string CMD_VIDEO_SUBLINE = "-vcodec [VCODEC][SIZE][VBITRATE]";

        /// <summary>
        /// Fixed to Computer. ConversionProfile also writes this value into every profile it
        /// builds.
        /// </summary>
        public override VideoConversionProfile.TargetDevices TargetDevice
        {
            get
            {
                return VideoConversionProfile.TargetDevices.Computer;
            }
        }

        public bool TwoPassEncoding
        {
            get
            {
                return chk2PassEncoding.IsChecked.GetValueOrDefault();
            }
            set
            {
                chk2PassEncoding.IsChecked = value;
            }
        }

        public bool UseMotionEstimation
        {
            get
            {
                return chkUseMotionEstimation.IsChecked.GetValueOrDefault();
            }
            set
            {
                chkUseMotionEstimation.IsChecked = value;
            }
        }

        /// <summary>
        /// Passes straight through to the file-browse control. GetLogoSettings later checks whether
        /// the file exists.
        /// </summary>
        public string WatermarkImage
        {
            get
            {
                return fbImageWatermark.Value;
            }
            set
            {
                fbImageWatermark.Value = value;
            }
        }

        /// <summary>
        /// Combo index 0 stands for no watermark. Any index outside 1–5, including -1, reads as
        /// null, and the setter maps null or an unknown value back to index 0.
        /// </summary>
        public ItemPosition? WatermarkPosition
        {
            get
            {
                if (cbWatermarkPosition.SelectedIndex == 1)
                    return ItemPosition.TopLeft;
                else if (cbWatermarkPosition.SelectedIndex == 2)
                    return ItemPosition.TopRight;
                else if (cbWatermarkPosition.SelectedIndex == 3)
                    return ItemPosition.BottomLeft;
                else if (cbWatermarkPosition.SelectedIndex == 4)
                    return ItemPosition.BottomRight;
                else if (cbWatermarkPosition.SelectedIndex == 5)
                    return ItemPosition.Center;
                return null;
            }
            set
            {
                switch (value)
                {
                    case ItemPosition.TopLeft:
                        cbWatermarkPosition.SelectedIndex = 1;
                        break;
                    case ItemPosition.TopRight:
                        cbWatermarkPosition.SelectedIndex = 2;
                        break;
                    case ItemPosition.BottomLeft:
                        cbWatermarkPosition.SelectedIndex = 3;
                        break;
                    case ItemPosition.BottomRight:
                        cbWatermarkPosition.SelectedIndex = 4;
                        break;
                    case ItemPosition.Center:
                        cbWatermarkPosition.SelectedIndex = 5;
                        break;
                    default:
                        cbWatermarkPosition.SelectedIndex = 0;
                        break;
                }
            }
        }

        public string WatermarkText
        {
            get
            {
                return txtWatermarkText.Text;
            }
            set
            {
                txtWatermarkText.Text = value;
            }
        }

        /// <summary>
        /// Same index-to-position mapping as WatermarkPosition, but for the text watermark combo.
        /// </summary>
        public ItemPosition? WatermarkTextPosition
        {
            get
            {
                if (cbWatermarkText.SelectedIndex == 1)
                    return ItemPosition.TopLeft;
                else if (cbWatermarkText.SelectedIndex == 2)
                    return ItemPosition.TopRight;
                else if (cbWatermarkText.SelectedIndex == 3)
                    return ItemPosition.BottomLeft;
                else if (cbWatermarkText.SelectedIndex == 4)
                    return ItemPosition.BottomRight;
                else if (cbWatermarkText.SelectedIndex == 5)
                    return ItemPosition.Center;
                return null;
            }
            set
            {
                switch (value)
                {
                    case ItemPosition.TopLeft:
                        cbWatermarkText.SelectedIndex = 1;
                        break;
                    case ItemPosition.TopRight:
                        cbWatermarkText.SelectedIndex = 2;
                        break;
                    case ItemPosition.BottomLeft:
                        cbWatermarkText.SelectedIndex = 3;
                        break;
                    case ItemPosition.BottomRight:
                        cbWatermarkText.SelectedIndex = 4;
                        break;
                    case ItemPosition.Center:
                        cbWatermarkText.SelectedIndex = 5;
                        break;
                    default:
                        cbWatermarkText.SelectedIndex = 0;
                        break;
                }
            }
        }

        private string SelectedAudioCodec
        {
            get
            {
                // Uses the Tag of the selected ComboBoxItem, not SelectedValue. The result is null
                // when nothing is selected or the Tag is not a string.
                return cbAudioCodec.SelectedIndex >= 0 ? ((ComboBoxItem)cbAudioCodec.Items[cbAudioCodec.SelectedIndex]).Tag as string : null;
            }
        }

        public string SelectedFormat
        {
            get
            {
                return _selectedFormat;
            }

            // Null is ignored, so the format never becomes null. Each accepted value immediately
            // re-runs the format handler with null arguments; the handler reads SelectedFormat
            // itself and never touches sender or args.
            private set
            {
                if (value != null)
                {
                    _selectedFormat = value;
                    cbFileFormat_SelectionChanged(null, null);
                }
            }
        }

        private string SelectedVideoCodec
        {
            get
            {
                return cbCodec.SelectedIndex >= 0 ? ((ComboBoxItem)cbCodec.Items[cbCodec.SelectedIndex]).Tag as string : null;
            }
        }

        private int SelectedVolume
        {
            get
            {
                // The cast truncates the slider value, so 255.7 becomes 255.
                return (int)volSlider.Value;
            }
        }

        /// <summary>
        /// Builds the argument lines for one profile. In the single-pass branch a minimal line is
        /// built first, with only format, hardware acceleration and the timeline trim. It is
        /// replaced by a full line only when TargetDevice is not the enum's default value. For
        /// "ogg" the full line uses only the size fragment as video, drops the audio fragment and
        /// forces "-f ogg". With two-pass encoding, every fragment is computed once and shared by
        /// both passes.
        /// </summary>
        public static string[] GetConversionString(VideoConversionProfile profile)
        {
            if (!profile.TwoPassEncoding)
            {
                string line = CMD_LINE_SINGLEPASS
                            .Replace("[THREADS]", string.Empty)
                            .Replace("[VIDEO]", string.Empty)
                            .Replace("[AUDIO]", string.Empty)
                            .Replace("[FORMAT]", GetFormat(profile.FileFormat))
                            .Replace("[CROP]", string.Empty)
                            .Replace("[DEINTERLACE]", string.Empty)
                            .Replace("[MOTIONESTIMATION]", string.Empty)
                            .Replace("[LOGO]", string.Empty)
                            .Replace("[VOL]", string.Empty)
                            .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                            .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                            .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");


                // Only this branch calls GetLogoSettings in single-pass mode, and that call is
                // what writes the watermark image files to disk.
                if (profile.TargetDevice != default(VideoConversionProfile.TargetDevices))
                {
                    if (profile.FileFormat != "ogg")
                        line = CMD_LINE_SINGLEPASS
                            .Replace("[THREADS]", GetThreadsSettings(profile))
                            .Replace("[VIDEO]", GetVideoSettings(profile))
                            .Replace("[AUDIO]", GetAudioSettings(profile))
                            .Replace("[FORMAT]", GetFormat(profile.FileFormat))
                            .Replace("[CROP]", GetCropSettings(profile))
                            .Replace("[DEINTERLACE]", GetDeinterlaceSettings(profile))
                            .Replace("[MOTIONESTIMATION]", GetMotionEstimationSettings(profile))
                            .Replace("[LOGO]", GetLogoSettings(profile))
                            .Replace("[VOL]", VolumeOption(profile))
                            .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                            .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                            .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");
                    else
                        line = CMD_LINE_SINGLEPASS
                            .Replace("[THREADS]", GetThreadsSettings(profile))
                            .Replace("[VIDEO]", GetVideoSize(profile))
                            .Replace("[AUDIO]", string.Empty)
                            .Replace("[FORMAT]", "-f ogg")
                            .Replace("[CROP]", GetCropSettings(profile))
                            .Replace("[DEINTERLACE]", GetDeinterlaceSettings(profile))
                            .Replace("[MOTIONESTIMATION]", GetMotionEstimationSettings(profile))
                            .Replace("[LOGO]", GetLogoSettings(profile))
                            .Replace("[VOL]", VolumeOption(profile))
                            .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                            .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                            .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");
                }

                return new string[]
                {
                    line
                };
            }

            // Each fragment is computed once here on purpose. GetLogoSettings copies the logo
            // under a new random name and CreateImageFileFromText writes a PNG, so calling them
            // once per pass would create different files for the two lines.
            string threads = GetThreadsSettings(profile);
            string video = GetVideoSettings(profile);
            string audio = GetAudioSettings(profile);
            string format = GetFormat(profile.FileFormat);
            string crop = GetCropSettings(profile);
            string deinterlace = GetDeinterlaceSettings(profile);
            string motionEstimation = GetMotionEstimationSettings(profile);
            string logoSettings = GetLogoSettings(profile);
            string volume = VolumeOption(profile);

            string line1;
            string line2;

            // In the two-pass ogg case both passes receive the full video fragment, while the
            // single-pass ogg line above uses only the size fragment.
            if (profile.FileFormat != "ogg")
            {
                line1 = CMD_LINE_MULTIPASS1
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", audio)
                    .Replace("[FORMAT]", format)
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logoSettings)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");

                // Only the second pass carries audio, volume and crop settings, because only its
                // template has those tokens.
                line2 = CMD_LINE_MULTIPASS2.Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", audio)
                    .Replace("[FORMAT]", format)
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logoSettings)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");
            }
            else
            {
                line1 = CMD_LINE_MULTIPASS1
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", string.Empty)
                    .Replace("[FORMAT]", "-f ogg")
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logoSettings)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");

                line2 = CMD_LINE_MULTIPASS2
                    .Replace("[THREADS]", threads)
                    .Replace("[VIDEO]", video)
                    .Replace("[AUDIO]", string.Empty)
                    .Replace("[FORMAT]", "-f ogg")
                    .Replace("[CROP]", crop)
                    .Replace("[DEINTERLACE]", deinterlace)
                    .Replace("[MOTIONESTIMATION]", motionEstimation)
                    .Replace("[LOGO]", logoSettings)
                    .Replace("[VOL]", volume)
                    .Replace("[HWACCEL]", ApplicationSettings.Instance.EnableHardwareAcceleration ? $"-hwaccel auto" : string.Empty)
                    .Replace("[SS]", string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}")
                    .Replace("[TT]", string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}");
            }

            // Pass 1 comes first and pass 2 second. In the encoder's two-pass mode the second pass
            // reads the statistics the first one writes, so the lines must run in this order.
            return new string[]
            {
                line1,
                line2
            };
        }

        /// <summary>
        /// Builds on the base class's profile and overlays every control value. The first field
        /// that fails to parse shows a localized notification and returns null. The MPEG
        /// compatibility check can also return null after showing its own messages.
        /// </summary>
        public override VideoConversionProfile ConversionProfile(string profileName, VideoConversionProfile originalProfile)
        {
            VideoConversionProfile profile = base.ConversionProfile(profileName, originalProfile);

            profile.Name = profileName;
            profile.AudioCodec = cbAudioCodec.SelectedValue as string;
            profile.VideoCodec = cbCodec.SelectedValue as string;
            profile.FileFormat = SelectedFormat;

            profile.VolumeLevel = SelectedVolume;
            profile.NormalizeAudioVolume = chkUseNormalization.IsChecked.GetValueOrDefault();

            // An empty box counts as 0, and GetVideoBitrate then falls back to quality presets.
            // Example: "" gives 0 and "1500" gives 1500, but "1500k" fails the parse and aborts.
            int videoBitrate = 0;
            int audioBitrate = 0;
            int audioSamplerate = 44100;
            if (string.IsNullOrEmpty(txtVBitrate.Text) || int.TryParse(txtVBitrate.Text, out videoBitrate))
            {
                profile.VideoBitrate = videoBitrate;
            }
            else
            {
                UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidBitrate"));
                return null;
            }

            if (string.IsNullOrEmpty(txtABitrate.Text) || int.TryParse(txtABitrate.Text, out audioBitrate))
            {
                profile.AudioBitrate = audioBitrate;
            }
            else
            {
                UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidBitrate"));
                return null;
            }

            // A sample-rate item must be selected and its value must parse as an integer. An empty
            // selection aborts instead of keeping 44100.
            if (cbASamplingRate.SelectedItem != null && int.TryParse(cbASamplingRate.SelectedValue.ToString(), out audioSamplerate))
            {
                profile.AudioSampleRate = audioSamplerate;
            }
            else
            {
                UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidSamplerate"));
                return null;
            }

            int height = 0;
            int width = 0;
            // Each dimension must be either an integer or empty; empty becomes 0. Example: height
            // "720" and width "" store 720 and 0, while "72O" in either box aborts both.
            if ((int.TryParse(txtProfileHeight.Text, out height) || string.IsNullOrEmpty(txtProfileHeight.Text)) && (int.TryParse(txtProfileWidth.Text, out width) || string.IsNullOrEmpty(txtProfileWidth.Text)))
            {
                profile.Height = height;
                profile.Width = width;
            }
            else
            {
                UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidDimensions"));
                return null;
            }



            // Blocks until the async check finishes. The check may wait on one or more
            // notification dialogs before it returns false.
            Task<bool> task = CheckMPEGCompatiblitySettings();
            task.Wait();

            if (!task.Result)
                return null;

            // These remaining values come from the typed properties, which cannot fail, so they
            // are assigned only after every check has passed.
            profile.UseMotionEstimation = UseMotionEstimation;
            profile.Deinterlace = Deinterlace;
            profile.CropArea = CropArea;
            profile.WatermarkLogo = WatermarkImage;
            profile.WatermarkText = WatermarkText;
            profile.WatermarkPosition = WatermarkPosition;
            profile.WatermarkTextPosition = WatermarkTextPosition;
            profile.TwoPassEncoding = TwoPassEncoding;
            profile.TargetDevice = VideoConversionProfile.TargetDevices.Computer;
            return profile;
        }

        public override VideoConversionProfile ConversionProfile(string profileName)
        {
            // Starts from no existing profile and lets the base class decide what to create.
            return ConversionProfile(profileName, null);
        }

        public void SetFileFormat(string fileformat)
        {
            // Goes through the SelectedFormat setter, so null is ignored and a real value re-runs
            // the format handler.
            SelectedFormat = fileformat;
        }

        /// <summary>
        /// Copies a profile into the controls, or resets them to defaults when the profile is null.
        /// SelectedFormat is set after the codec combos, so its handler may replace the loaded
        /// video codec: mp3 and aac force noVideo, and mpeg forces mpeg1video.
        /// </summary>
        public override void SetUI(VideoConversionProfile lProfile)
        {
            if (lProfile != null)
            {
                cbAudioCodec.SelectedValue = lProfile.AudioCodec;
                cbCodec.SelectedValue = lProfile.VideoCodec;
                SelectedFormat = lProfile.FileFormat;
                volSlider.Value = lProfile.VolumeLevel;
                chkUseNormalization.IsChecked = lProfile.NormalizeAudioVolume;
                cbASamplingRate.SelectedValue = lProfile.AudioSampleRate;

                // Zero or negative bitrates and sizes are shown as empty boxes, which
                // ConversionProfile reads back as 0, so the values survive a round trip.
                txtVBitrate.Text = lProfile.VideoBitrate > 0 ? lProfile.VideoBitrate.ToString() : string.Empty;
                txtABitrate.Text = lProfile.AudioBitrate > 0 ? lProfile.AudioBitrate.ToString() : string.Empty;

                txtProfileWidth.Text = lProfile.Width > 0 ? lProfile.Width.ToString() : string.Empty;
                txtProfileHeight.Text = lProfile.Height > 0 ? lProfile.Height.ToString() : string.Empty;

                UseMotionEstimation = lProfile.UseMotionEstimation;
                Deinterlace = lProfile.Deinterlace;
                // Through the CropArea setter, a non-null area also selects Manual and a null area
                // selects Disabled.
                CropArea = lProfile.CropArea;
                WatermarkImage = lProfile.WatermarkLogo;
                WatermarkText = lProfile.WatermarkText;
                WatermarkPosition = lProfile.WatermarkPosition;
                WatermarkTextPosition = lProfile.WatermarkTextPosition;
                TwoPassEncoding = lProfile.TwoPassEncoding;
            }
            else
            {
                // The reset branch leaves the selected file format as it was.
                cbAudioCodec.SelectedValue = null;
                cbASamplingRate.SelectedValue = 44100;
                cbCodec.SelectedValue = null;
                volSlider.Value = 256;
                chkUseNormalization.IsChecked = false;
                txtVBitrate.Text = null;
                txtABitrate.Text = null;

                txtProfileWidth.Text = null;
                txtProfileHeight.Text = null;

                UseMotionEstimation = true;
                Deinterlace = false;
                CropArea = null;
                WatermarkImage = null;
                WatermarkText = null;
                WatermarkPosition = null;
                WatermarkTextPosition = null;
                TwoPassEncoding = false;
            }
        }

        /// <summary>
        /// Returns an x:y overlay position, where W and H are the main video size and w and h the
        /// overlay size. 5 is a fixed pixel margin. Null or an unknown position falls back to
        /// bottom right. Example: Center with a 1280x720 video and a 200x40 overlay gives x=540 and
        /// y=340.
        /// </summary>
        private static string ComposeWatermarkPos(ItemPosition? watermartPosition)
        {
            string ret;
            switch (watermartPosition)
            {
                case ItemPosition.BottomLeft:
                    ret = "5:(H-h)";
                    break;
                case ItemPosition.BottomRight:
                    ret = "(W-w):(H-h)";
                    break;
                case ItemPosition.TopLeft:
                    ret = "5:5";
                    break;
                case ItemPosition.TopRight:
                    ret = "(W-w):5";
                    break;
                case ItemPosition.Center:
                    ret = "(W-w)/2:(H-h)/2";
                    break;
                default:
                    ret = "(W-w):(H-h)";
                    break;
            }

            return ret;
        }

        private static string CreateImageFileFromText(VideoConversionProfile profile)
        {
            // This 300x40 bitmap is only a surface for measuring the text. It is thrown away once
            // the real size is known.
            var bmp = new Bitmap(300, 40);
            var g = Graphics.FromImage(bmp);
            var stringFormat = new System.Drawing.StringFormat
            {
                LineAlignment = System.Drawing.StringAlignment.Near,
                Alignment = System.Drawing.StringAlignment.Near
            };

            var fnt = new Font("Tahoma", 12);
            var sizeOfText = g.MeasureString(profile.WatermarkText, fnt);

            bmp.Dispose();
            g.Dispose();
            // The measured size is truncated to whole pixels, so 153.6 x 19.8 becomes a 153 x 19
            // bitmap.
            bmp = new Bitmap((int)sizeOfText.Width, (int)sizeOfText.Height);
            g = Graphics.FromImage(bmp);
            g.DrawString(profile.WatermarkText, fnt, Brushes.White, new System.Drawing.RectangleF(0, 0, sizeOfText.Width, sizeOfText.Height), stringFormat);
            // Takes the colour of pixel (1,1), normally background, and makes every pixel of that
            // colour transparent so only the white text is overlaid.
            bmp.MakeTransparent(bmp.GetPixel(1, 1));
            // The name comes from the profile's Identity, so each profile reuses one file.
            // FileMode.Create overwrites it on every build.
            string file = profile.Identity + ".png";

            string folder = Path.GetDirectoryName(Application.ResourceAssembly.Location);
            string img = Path.Combine(folder, file);
            var fs = new FileStream(img, FileMode.Create);
            bmp.Save(fs, System.Drawing.Imaging.ImageFormat.Png);
            bmp.Dispose();
            g.Dispose();
            fs.Close();
            // Only the bare file name is returned, not the folder, and the filter string refers to
            // the image by that name.
            return file;
        }

        /// <summary>
        /// Values above 1000 are treated as bits per second, and smaller ones as kbit/s with a "k"
        /// suffix. Examples: 128000 gives " -b:a 128000", 192 gives " -b:a 192k", and 0 gives "
        /// -b:a 128k".
        /// </summary>
        private static string GetABitrate(int abitrate)
        {
            if (abitrate > 1000)
                return string.Format(" -b:a {0}", abitrate == 0 ? 128 : abitrate);
            else
                return string.Format(" -b:a {0}k", abitrate == 0 ? 128 : abitrate);
        }

        /// <summary>
        /// Values above 1000 are written as Hz. Smaller values get a "k" suffix, and 0 becomes
        /// 44.1k. Example: 48000 gives " -ar 48000".
        /// </summary>
        private static string GetASampleRate(int asamplerate)
        {
            if (asamplerate > 1000)
                return string.Format(" -ar {0}", asamplerate == 0 ? 44100 : asamplerate);
            else
                return string.Format(" -ar  {0}k", asamplerate == 0 ? 44.1 : asamplerate);
        }

        private static string GetAudioCodec(string acodec)
        {
            // An empty codec becomes "copy", which passes the source audio stream through without
            // re-encoding.
            return string.IsNullOrEmpty(acodec) ? "copy" : acodec;
        }

        /// <summary>
        /// Builds the audio fragment unless the codec is "noAudio", in which case audio is dropped.
        /// Example: libmp3lame, 192, 44100, stereo gives "-acodec libmp3lame -b:a 192k  -ar 44100
        /// -ac 2".
        /// </summary>
        private static string GetAudioSettings(VideoConversionProfile profile)
        {
            if (profile.AudioCodec != "noAudio")
            {
                return CMD_AUDIO_SUBLINE
                    .Replace("[ACODEC]", GetAudioCodec(profile.AudioCodec))
                    .Replace("[ABITRATE]", GetABitrate(profile.AudioBitrate))
                    .Replace("[ASAMPLERATE]", GetASampleRate(profile.AudioSampleRate))
                    .Replace("[ACHANNELS]", profile.IsMono ? "1" : "2")
                    .Replace("libfaac", "libvo_aacenc");
            }
            return " -an";
        }

        /// <summary>
        /// Cuts X plus Width from the width and Y plus Height from the height, starting at (X, Y).
        /// Because CropArea stores the Right box in Width and the Bottom box in Height, Left and
        /// Right pixels come off the sides, and Top and Bottom pixels come off the top and bottom.
        /// Example: X=10, Y=20, Width=30, Height=40 gives " -vf crop=in_w-40:in_h-60:10:20".
        /// </summary>
        private static string GetCropSettings(VideoConversionProfile profile)
        {
            if (profile.CropArea == null)
            {
                return string.Empty;
            }
            else
            {
                Rectangle cropArea = (Rectangle)profile.CropArea;
                return string.Format(CMD_CROP_SUBLINE, cropArea.Width + cropArea.X, cropArea.Height + cropArea.Y, cropArea.X, cropArea.Y);
            }
        }

        private static string GetDeinterlaceSettings(VideoConversionProfile profile)
        {
            if (!profile.Deinterlace)
                return string.Empty;
            else
                return "-deinterlace";
        }

        /// <summary>
        /// Maps a file extension to a container name for -f. An empty format defaults to mp4.
        /// Example: "mkv" gives " -f matroska" and "avi" gives " -f avi". For wma and aac no -f is
        /// written, so the container is taken from the output file name.
        /// </summary>
        private static string GetFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
                return " -f mp4";
            switch (format)
            {
                case "mkv":
                    return " -f matroska";
                case "wmv":
                    return " -f asf";
                case "m4v":
                    return " -f mp4";
                case "wma":
                case "aac":
                    return string.Empty;
                default:
                    return string.Format(" -f {0}", format);
            }
        }

        /// <summary>
        /// Builds the overlay filter for the image and/or text watermark. When both are set, the
        /// image part leaves the filter graph open at the label [in+logo1] without a closing quote,
        /// and the text part continues from that label and closes it with [out]". Example result:
        /// -vf "movie='&lt;guid&gt;.png' [logo1]; [in][logo1] overlay=5:5 [in+logo1];
        /// movie='&lt;identity&gt;.png' [logo2]; [in+logo1][logo2] overlay=(W-w):(H-h) [out]".
        /// </summary>
        private static string GetLogoSettings(VideoConversionProfile profile)
        {
            var logoLogo = string.Empty;
            if (!string.IsNullOrEmpty(profile.WatermarkLogo))
            {
                if (File.Exists(profile.WatermarkLogo))
                {
                    string template = !string.IsNullOrEmpty(profile.WatermarkText) ? " -vf \"movie='{0}' [logo1]; [in][logo1] overlay={1} [in+logo1];" : "-vf \"movie='{0}' [logo1]; [in][logo1] overlay={1} [out]\"";
                    // Each call copies the logo into the executable's folder under a new random
                    // name. The filter then refers to that copy by its bare name.
                    string folder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                    string file = Guid.NewGuid().ToString() + Path.GetExtension(profile.WatermarkLogo);
                    File.Copy(profile.WatermarkLogo, Path.Combine(folder, file));
                    logoLogo = string.Format(template, file, ComposeWatermarkPos(profile.WatermarkPosition));

                }
            }

            if (!string.IsNullOrEmpty(profile.WatermarkText))
            {
                // Writes the text image to disk as a side effect of building the string.
                string watermarkFile = CreateImageFileFromText(profile);
                string logoText = !string.IsNullOrEmpty(profile.WatermarkLogo) ? " movie='{0}' [logo2]; [in+logo1][logo2] overlay={1} [out]\"" : "-vf \"movie='{0}' [logo2]; [in][logo2] overlay={1} [out]\"";
                logoLogo += string.Format(logoText, watermarkFile, ComposeWatermarkPos(profile.WatermarkTextPosition));
            }

            return logoLogo;
        }

        private static string GetMotionEstimationSettings(VideoConversionProfile profile)
        {
            // With motion estimation on, no option is written and the encoder default applies.
            // With it off, a method is named explicitly.
            if (profile.UseMotionEstimation)
                return string.Empty;
            else
                return "-me_method dia";
        }

        private static string GetThreadsSettings(VideoConversionProfile profile)
        {
            // One thread for these two codecs or when hardware acceleration is on; otherwise two.
            if (profile.VideoCodec == "msmpeg4v2" || profile.VideoCodec == "wmv2" || ApplicationSettings.Instance.EnableHardwareAcceleration)
                return "-threads 1";
            else
                return "-threads 2";
        }

        /// <summary>
        /// A positive bitrate is written in kbit/s. Otherwise PreferedQuality picks a preset tier:
        /// below 100, below 1000, or 1000 and up. Example: 50 picks the 1M tier, 500 the 2M tier
        /// and 1000 the 2500k tier. In the first two tiers, mpeg1video also gets an explicit -b:v;
        /// the last tier is the same for every codec.
        /// </summary>
        private static string GetVideoBitrate(int videoBitrate, int quality, string videoCodec)
        {
            if (videoBitrate > 0)
            {
                if (videoCodec != "mpeg1video")
                    return string.Format(" -b:v {0}k", videoBitrate);
                else
                    return string.Format(" -b:v {0}k", videoBitrate);
            }
            else
            {
                if (quality < 100)
                {
                    if (videoCodec != "mpeg1video")
                        return " -qmin 2 -qmax 28 -qdiff 4 -crf 22 -minrate 0k -maxrate 1M -bufsize 1M";
                    else
                        return " -qmin 2 -qmax 28 -qdiff 4 -b:v 1M -crf 22 -minrate 0k -maxrate 1M -bufsize 1M";
                }
                else if (quality < 1000)
                {
                    if (videoCodec != "mpeg1video")
                        return " -qmin 5 -qmax 31 -qdiff 4 -crf 18 -minrate 0k -maxrate 2M -bufsize 2M";
                    else
                        return " -qmin 5 -qmax 31 -qdiff 4 -b:v 2M -crf 18 -minrate 0k -maxrate 2M -bufsize 2M";
                }
                else
                {
                    return " -partitions +parti8x8+parti4x4+partp8x8+partb8x8 -qmin 10 -qmax 51 -qdiff 4 -b:v 2500k -minrate 0k -maxrate 5500k -bufsize 8M";
                }
            }
        }

        private static string GetVideoCodec(VideoConversionProfile profile)
        {
            return profile.VideoCodec;
        }

        /// <summary>
        /// Checks in order: a timeline start suppresses all video options, SameQuality gives
        /// -sameq, and "noVideo" drops video. Otherwise it fills codec, size and bitrate. Example:
        /// libx264, 1500, IgnoreAspectRatio, 640x480 gives "-vcodec libx264 -s 640x480 -b:v 1500k".
        /// </summary>
        private static string GetVideoSettings(VideoConversionProfile profile)
        {
            if (!string.IsNullOrEmpty(profile.InitTimeline))
                return string.Empty;
            else if (profile.SameQuality)
                return " -sameq";
            else if (profile.VideoCodec == "noVideo")
                return " -vn";

            return CMD_VIDEO_SUBLINE.Replace("[VCODEC]", GetVideoCodec(profile))
                .Replace("[VBITRATE]", GetVideoBitrate(profile.VideoBitrate, profile.PreferedQuality, profile.VideoCodec))
                .Replace("[SIZE]", GetVideoSize(profile));
        }

        /// <summary>
        /// With IgnoreAspectRatio the exact size is forced. Otherwise a scale filter fixes the
        /// width for landscape input and the height for portrait or square input, and derives the
        /// other side from the aspect ratio, truncated to an even number. Example: 1920x1080 input
        /// with Width 1280 gives 1280x720. A 1080x1920 input with Height 1280 gives 720x1280.
        /// </summary>
        private static string GetVideoSize(VideoConversionProfile profile)
        {
            if (profile.VideoCodec == "noVideo")
                return " -vn";
            if (profile.IgnoreAspectRatio)
                return string.Format(" -s {0}x{1}", profile.Width, profile.Height);
            else
                return string.Format(" -vf scale=\"'if(gt(iw,ih),{0})+ifnot(gt(iw,ih),trunc(oh*a/2)*2)':'if(gt(iw,ih),trunc(ow/a/2)*2)+ifnot(gt(iw,ih),{1})'\"", profile.Width, profile.Height);
        }

        private static string VolumeOption(VideoConversionProfile profile)
        {
            // Example: normalization off with VolumeLevel 256 gives "-vol 256". Normalization on
            // gives the NORMALIZE_AUDIO token instead.
            return !profile.NormalizeAudioVolume ? string.Format("-vol {0}", profile.VolumeLevel) : NORMALIZE_AUDIO;
        }
        #endregion

        #region UI Event Handlers
        private void cbAudioCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that fire before the control has loaded, such as during
            // InitializeComponent, are ignored.
            if (IsLoaded)
            {
                string acodec = cbAudioCodec.SelectedIndex >= 0 ? ((ComboBoxItem)cbAudioCodec.Items[cbAudioCodec.SelectedIndex]).Tag as string : null;

                // A null codec counts as audio enabled; only "noAudio" disables the bitrate box.
                bool enableAudio = acodec != "noAudio";
                txtABitrate.IsEnabled = enableAudio;
                lblABitrate.IsEnabled = enableAudio;
            }
        }

        private void cbCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                string vcodec = cbCodec.SelectedIndex >= 0 ? ((ComboBoxItem)cbCodec.Items[cbCodec.SelectedIndex]).Tag as string : null;

                // Only "noVideo" disables the size, bitrate and codec label controls, and a null
                // selection keeps them enabled.
                bool enableVideo = vcodec != "noVideo";
                txtProfileWidth.IsEnabled = enableVideo;
                txtProfileHeight.IsEnabled = enableVideo;
                txtVBitrate.IsEnabled = enableVideo;
                lblDimensions.IsEnabled = enableVideo;
                lblVBitrate.IsEnabled = enableVideo;
                lblVCodec.IsEnabled = enableVideo;
            }
        }

        /// <summary>
        /// Reads SelectedFormat rather than the sender, so the SelectedFormat setter can call it
        /// with nulls. Setting cbCodec.SelectedValue raises cbCodec_SelectionChanged, which then
        /// updates the video controls.
        /// </summary>
        private void cbFileFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                string format = SelectedFormat;

                bool ogg = format == "ogg";
                bool mpeg = format == "mpeg";

                if (format == "mp3" || format == "aac")
                    cbCodec.SelectedValue = "noVideo";
                else if (mpeg)
                    cbCodec.SelectedValue = "mpeg1video";
                else if (ogg)
                {
                    // For ogg the size boxes are turned back on even when the current video codec
                    // is noVideo.
                    txtProfileWidth.IsEnabled = true;
                    txtProfileHeight.IsEnabled = true;
                }

                // The video codec can only be picked freely when the format is neither ogg nor
                // mpeg, and the audio codec only when it is not ogg.
                cbCodec.IsEnabled = !ogg && !mpeg;
                cbAudioCodec.IsEnabled = !ogg;
            }
        }
        #endregion

        #region Private stuff

        /// <summary>
        /// Checks the selected audio and video codecs against the selected container. Every failing
        /// rule shows its own message, each awaited in turn, before the combined result is
        /// returned. mpeg accepts only libmp3lame, mp2 or noAudio, so a null audio codec also
        /// fails. mp4 and m4v reject libvorbis audio and wmv2 or msmpeg4v2 video. All other formats
        /// pass.
        /// </summary>
        private async Task<bool> CheckMPEGCompatiblitySettings()
        {
            string selectedAcodec = SelectedAudioCodec;
            bool res = true;

            switch (SelectedFormat)
            {
                case "mpeg":
                    if (selectedAcodec != "libmp3lame" && selectedAcodec != "mp2" && selectedAcodec != "noAudio")
                    {
                        res = false;
                        await UIHelper.ShowNotificationMessageSync(LocExtension.GetString("MPEG_Inavid_ACodec"));
                    }
                    break;

                case "mp4":
                    if (selectedAcodec == "libvorbis")
                    {
                        res = false;
                        await UIHelper.ShowNotificationMessageSync(LocExtension.GetString("MP4_Inavid_ACodec"));
                    }

                    if (SelectedVideoCodec == "wmv2" || SelectedVideoCodec == "msmpeg4v2")
                    {
                        res = false;
                        await UIHelper.ShowNotificationMessageSync(LocExtension.GetString("MP4_Inavid_ACodec"));
                    }

                    break;

                case "m4v":
                    if (selectedAcodec == "libvorbis")
                    {
                        res = false;
                        await UIHelper.ShowNotificationMessageSync(LocExtension.GetString("M4V_Inavid_ACodec"));
                    }

                    if (SelectedVideoCodec == "wmv2" || SelectedVideoCodec == "msmpeg4v2")
                    {
                        res = false;
                        await UIHelper.ShowNotificationMessageSync(LocExtension.GetString("M4V_Inavid_VCodec"));
                    }
                    break;

                default:
                    break;

            }
            return res;
        }

        private void SyncAspectRatio()
        {
        }

        private void txtProfileWidthHeigh_TextChanged(object sender, TextChangedEventArgs e)
        {
            SyncAspectRatio();
        }
        #endregion

        /// <summary>
        /// Returns a new array of 13 extensions on each call, so a caller may change its copy
        /// freely. Extensions that GetFormat does not map are passed to -f unchanged.
        /// </summary>
        public override string[] SupportedFileFormats
        {
            get
            {
                return new string[]
                    {
                        "avi",
                        "mpeg",
                        "mp4",
                        "m4v",
                        "mkv",
                        "ogg",
                        "mp3",
                        "wmv",
                        "wma",
                        "flv",
                        "aac",
                        "ac3",
                        "gif"
                    };
            }
        }

        private void chkUseNormalization_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
