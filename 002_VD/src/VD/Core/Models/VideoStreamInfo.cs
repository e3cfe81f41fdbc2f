using System.Drawing;

namespace VD.Core.Models
{
    /// <summary>
    /// What ffmpeg tells of a media file: its length in seconds, picture size, and audio and video
    /// bit rates (kb/s) and audio sampling rate (Hz).
    /// </summary>
    public class VideoStreamInfo
    {
        public long VideoDuration { get; set; }

        public Size Dimensions { get; set; }

        public int VideoBitrate { get; set; }

        public int AudioBitrate { get; set; }

        public int AudioSamplingRate { get; set; }
    }
}
