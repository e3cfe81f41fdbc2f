/*
 * Base WPF control for video conversion option panels: it builds a VideoConversionProfile for a
 * named profile and reports the target device, accepted file formats and validity, all of which
 * derived panels override. Without overrides, every profile it produces is an "flv" profile for
 * the Generic device, and the static GetConversionString returns null.
 */
using VD.Core.Models;
using VD.Core.Helpers;
using System.Windows.Controls;

namespace PelsaRex.UI.VideoConversion
{
    public class ConverterOptions : UserControl
    {
        /// <summary>
        /// When an original profile is given, its clone is renamed, so all its other settings carry
        /// over; a null original gives a new flv profile with only the name set.
        /// </summary>
        public virtual VideoConversionProfile ConversionProfile(string profileName, VideoConversionProfile originalProfile)
        {
            VideoConversionProfile profile;

            if (originalProfile != null)
            {
                profile = Utils.Clone(originalProfile);
                profile.Name = profileName;
            }
            else
            {
                profile = new VideoConversionProfile { Name = profileName, FileFormat = "flv" };
            }

            return profile;
        }

        public virtual VD.Core.Models.VideoConversionProfile ConversionProfile(string profileName)
        {
            return new VideoConversionProfile { Name = profileName, FileFormat = "flv" };
        }

        public virtual VideoConversionProfile.TargetDevices TargetDevice
        {
            get { return VideoConversionProfile.TargetDevices.Generic; }
        }

        public virtual string TargetDeviceName
        {
            get { return this.TargetDevice.ToString(); }
        }

        public virtual void SetUI(VD.Core.Models.VideoConversionProfile profile)
        {

        }

        public static string[] GetConversionString(VideoConversionProfile profile)
        {
            return null;
        }

        public virtual bool IsValid
        {
            get
            {
                return true;
            }

        }

        public virtual string[] SupportedFileFormats
        {
            get
            {
                return new string[] { "flv" };
            }
        }

        public override string ToString()
        {
            return this.TargetDevice.ToString();
        }

    }
}
