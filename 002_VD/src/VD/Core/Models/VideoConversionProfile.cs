using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// What a download or a conversion makes of a video: its format, size, quality and the part of
    /// it that is kept.
    /// </summary>
    public class VideoConversionProfile
    {
        public enum TargetDevices
        {
            Universal
        }

        public string Name { get; set; }

        public string Identity { get; set; }

        /// <summary>
        /// The extension of the output, with or without its dot, e.g. ".mp3" or "mp4".
        /// </summary>
        public string FileFormat { get; set; }

        /// <summary>
        /// The folder of the output; empty for the folder of the download.
        /// </summary>
        public string FileLocation { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// The quality level wanted (VideoQuality); 4000 and above keep the download as it is.
        /// </summary>
        public int PreferedQuality { get; set; }

        public VideoStreamTypes? PreferedStreamType { get; set; }

        /// <summary>
        /// Whether a stream of the preferred type is downloaded as it is before any other.
        /// </summary>
        public bool TryOriginal { get; set; }

        public TargetDevices TargetDevice { get; set; }

        /// <summary>
        /// Where the kept part starts and how long it is ("hh:mm:ss"); empty for the whole video.
        /// </summary>
        public string InitTimeline { get; set; }

        public string DurationTimeline { get; set; }

        /// <summary>
        /// The pattern of file names, e.g. "%title%", when the settings give none.
        /// </summary>
        public string FeedFileNameFormat { get; set; }
    }
}
