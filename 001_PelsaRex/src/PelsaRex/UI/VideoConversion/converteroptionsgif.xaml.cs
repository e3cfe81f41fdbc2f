/*
 * GIF conversion panel. The width, height and frame-rate text boxes feed the profile it builds,
 * and GetConversionString turns that profile into two ffmpeg passes: the first generates a colour
 * palette image and the second applies it to produce the GIF. The passes must run in this order
 * because the second reads the "_pal.png" file that the first writes next to the output path.
 */
using System;
using PelsaRex.UI.VideoConversion;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;
using System.Windows.Controls;
using System.IO;

namespace PelsaRex.UI.VideoConversion
{
    public partial class ConverterOptionsGif : ConverterOptions
    {
        public ConverterOptionsGif()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the current text-box values over whatever a cloned original held, so the panel's
        /// fields always win.
        /// </summary>
        public override VD.Core.Models.VideoConversionProfile ConversionProfile(string profileName, VideoConversionProfile originalProfile)
        {
            var profile = base.ConversionProfile(profileName, originalProfile);
            profile.TargetDevice = VideoConversionProfile.TargetDevices.Gif;
            profile.Height = this.VideoHeight;
            profile.Width = this.VideoWidth;
            profile.Fps = this.FrameRate;
            profile.FileFormat = "gif";
            return profile;
        }

        public override VideoConversionProfile.TargetDevices TargetDevice
        {
            get { return VideoConversionProfile.TargetDevices.Gif; }
        }

        /// <summary>
        /// Empty or unparseable text reads as 0, which GetVideoSettings treats as "not set".
        /// </summary>
        public int VideoWidth
        {
            get
            {
                int result;
                return int.TryParse(this.txtProfileWidth.Text, out result) ? result : 
                    0;
            }
            set { this.txtProfileWidth.Text = value.ToString(); }
        }

        public int VideoHeight
        {
            get
            {
                int result;
                return int.TryParse(this.txtProfileHeight.Text, out result) ? result :
                    0;
            }
            set { this.txtProfileHeight.Text = value.ToString(); }
        }

        public int FrameRate
        {
            get
            {
                int result;
                // The frame-rate value is read from the txtFrameBitrate box.
                return int.TryParse(this.txtFrameBitrate.Text, out result) ? result :
                    0;
            }
            set { this.txtFrameBitrate.Text = value.ToString(); }
        }

        public override VD.Core.Models.VideoConversionProfile ConversionProfile(string profileName)
        {
            return this.ConversionProfile(profileName, null);
        }

        const string CMD_LINE0 = "-i \"{0}\" -vf [VIDEO]palettegen -y \"{1}_pal.png\"";
        const string CMD_LINE1 = "-i \"{0}\" -i \"{1}_pal.png\" -lavfi [VIDEO]paletteuse -y \"{1}\"";
        /// <summary>
        /// Both lines share the same filter prefix, so the palette is generated from the same
        /// scaled, frame-rate-adjusted frames it is later applied to.
        /// </summary>
        public static string[] GetConversionString(VideoConversionProfile profile)
        {
            var palFile = Path.GetTempFileName();

            return new string[]
            {
                CMD_LINE0.Replace("[VIDEO]", GetVideoSettings(profile)).Replace("[TEMPFOLDER]", palFile),
                CMD_LINE1.Replace("[VIDEO]", GetVideoSettings(profile)).Replace("[TEMPFOLDER]", palFile)
            };
        }

        /// <summary>
        /// Builds a comma-terminated filter prefix. For example, Fps 10, Width 320 and Height 0
        /// give "fps=10,scale=320:-1:flags=lanczos,", where -1 keeps the aspect ratio. All zeros
        /// give an empty string, leaving plain palettegen and paletteuse.
        /// </summary>
        private static string GetVideoSettings(VideoConversionProfile profile)
        {
            var result = string.Empty;
            if (profile.Fps != 0)
            {
                result += string.Format("fps={0}", profile.Fps);
            }

            if ((profile.Width != 0 || profile.Height != 0) &&
                        !string.IsNullOrEmpty(result))
            {
                result += ",";
            }

            if (profile.Width != 0 && profile.Height != 0)
            {
                result += string.Format("scale={0}:{1}:flags=lanczos", profile.Width, profile.Height);
            }
            else if (profile.Width != 0)
            {
                result += string.Format("scale={0}:-1:flags=lanczos", profile.Width);
            }
            else if (profile.Height != 0)
            {
                result += string.Format("scale=-1:{0}:flags=lanczos", profile.Height);
            }

            // The trailing comma chains the prefix onto palettegen or paletteuse in the templates.
            if (!string.IsNullOrEmpty(result))
            {
                result += ",";
            }

            return result;
        }

        public override string[] SupportedFileFormats
        {
            get
            {
                return new string[] { "gif" };
            }
        }
    }
}
