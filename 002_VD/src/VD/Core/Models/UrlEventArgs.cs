using System;
using System.Collections.Generic;

namespace VD.Core.Models
{
    /// <summary>
    /// A page or video to open (browse or play): its URL, or, for a playlist, its name, size and
    /// the videos already known.
    /// </summary>
    public class UrlEventArgs : EventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// Url holds a video to show in a generated page rather than a page address.
        /// </summary>
        public bool IsHtml { get; set; }

        public string PlaylistName { get; set; }

        public int VideosNumber { get; set; }

        public string SiteName { get; set; }

        public List<MovieInfo> Movies { get; set; }
    }
}
