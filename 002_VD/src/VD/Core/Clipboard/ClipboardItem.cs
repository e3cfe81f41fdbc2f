using System;
using System.Xml.Serialization;
using VD.Core.Helpers;

namespace VD.Core.Clipboard
{
    /// <summary>
    /// A copied address the program took as a video or a playlist, with what its page tells.
    /// </summary>
    public class ClipboardItem
    {
        public string ItemURL { get; set; }

        public string ItemTitle { get; set; }

        public string ItemImageURL { get; set; }

        public string SiteIconSmallUrl { get; set; }

        public string TalviNiaAPIGroupId { get; set; }

        /// <summary>
        /// The site the address belongs to, e.g. "YouTube".
        /// </summary>
        public string TalviNiaAPISiteName { get; set; }

        public ClipboardItemType ItemType { get; set; }

        public DateTime ItemCopiedDate { get; set; }

        /// <summary>
        /// The length of the video in seconds; 0 when it is not known.
        /// </summary>
        public int VideoLength { get; set; }

        /// <summary>
        /// VideoLength as "hh:mm:ss", empty when it is not known.
        /// </summary>
        [XmlIgnore]
        public string VideoLengthFormatted =>
            VideoLength > 0 ? StringHelper.FormatDurationInSeconds(VideoLength.ToString()) : string.Empty;
    }
}
