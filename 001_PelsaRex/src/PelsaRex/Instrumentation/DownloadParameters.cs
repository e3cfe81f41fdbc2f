using PelsaRex.UI.Helpers;
using VD.Core.Models;

namespace PelsaRex.Instrumentation
{
    /// <summary>
    /// What a queued download needs, handed to the thread that resolves the URL.
    /// </summary>
    public class DownloadParameters
    {
        public string DownloadUrl { get; set; }

        public string Title { get; set; }

        public bool ShowDialog { get; set; }

        public string TargetPath { get; set; }

        public VideoConversionProfile ConversionProfile { get; set; }

        public bool IsAutomaticTask { get; set; }

        /// <summary>
        /// Told whether the task could be added.
        /// </summary>
        public DownloadStartNotification NotificationProcedure { get; set; }

        /// <summary>
        /// Data captured with the URL (an RTMP capture).
        /// </summary>
        public object UserData { get; set; }
    }
}
