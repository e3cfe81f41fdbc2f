using System;

namespace VD.Core.Feeds
{
    /// <summary>
    /// A video a feed has listed, kept with the feed to tell which videos the user has already
    /// seen (IsNew) and which were already queued for download (Downloaded).
    /// </summary>
    public class DownloadedFeedItems
    {
        public string Url { get; set; }

        public string VideoName { get; set; }

        /// <summary>
        /// The day the video was first found in the feed.
        /// </summary>
        public DateTime? Created { get; set; }

        public bool IsNew { get; set; }

        public bool Downloaded { get; set; }
    }
}
