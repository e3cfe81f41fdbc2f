using System;
using System.Collections.Generic;
using PelsaRex.UI.Helpers;
using VD.Core.Models;

namespace PelsaRex.Instrumentation
{
    /// <summary>
    /// A tab asks for a download: one URL (with its options), or a list of videos added together.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        public string Url { get; set; }

        public VideoConversionProfile ConversionProfile { get; set; }

        public bool IsAutomaicDownloadTask { get; set; }

        public bool ShowDialog { get; set; }

        /// <summary>
        /// The title, when the tab knows it.
        /// </summary>
        public object UserData { get; set; }

        public string DefaultFolder { get; set; }

        public List<MovieInfo> Videos { get; set; }

        public string PlaylistName { get; set; }

        /// <summary>
        /// Adds the task without asking for a file name.
        /// </summary>
        public bool SilentDownload { get; set; }

        public DownloadStartNotification DownloadStartNotification { get; set; }
    }
}
