using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VD.Core.Clipboard;
using VD.Core.Common;

namespace VD.Core.Cache
{
    /// <summary>
    /// A viewed page in the history of an app's cache: what it is, when it was viewed, and the
    /// cache file its video was written to. The apps keep a list of them as XML.
    /// </summary>
    public class CacheItem : Notifier
    {
        private string _caption;
        private string _videoLength;
        private string _thumbnail;
        private DateTime? _lastViewed;
        private long _viewsCount;
        private long _size;

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                NotifyPropertyChanged(nameof(Caption));
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The same as Caption.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get { return Caption; }
            set { Caption = value; }
        }

        /// <summary>
        /// The address of the page viewed.
        /// </summary>
        public string RefererURL { get; set; }

        /// <summary>
        /// The same as RefererURL.
        /// </summary>
        [XmlIgnore]
        public string PageURL
        {
            get { return RefererURL; }
            set { RefererURL = value; }
        }

        /// <summary>
        /// The cache file the video data was written to.
        /// </summary>
        public string FileName { get; set; }

        public string Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                NotifyPropertyChanged(nameof(Thumbnail));
            }
        }

        /// <summary>
        /// The length as the page tells it, e.g. "00:02:05".
        /// </summary>
        public string VideoLength
        {
            get { return _videoLength; }
            set
            {
                _videoLength = value;
                NotifyPropertyChanged(nameof(VideoLength));
            }
        }

        public string SiteName { get; set; }

        public string GroupId { get; set; }

        public ClipboardItemType ItemType { get; set; }

        public DateTime? FirstViewed { get; set; }

        public DateTime? LastViewed
        {
            get { return _lastViewed; }
            set
            {
                _lastViewed = value;
                NotifyPropertyChanged(nameof(LastViewed));
            }
        }

        /// <summary>
        /// The size of the cache file in bytes (of a playlist: its number of videos).
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                NotifyPropertyChanged(nameof(Size));
            }
        }

        public long ViewsCount
        {
            get { return _viewsCount; }
            set
            {
                _viewsCount = value;
                NotifyPropertyChanged(nameof(ViewsCount));
            }
        }

        /// <summary>
        /// The length of the cached video; kept as LongLength, since XmlSerializer does not
        /// write a TimeSpan.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Length
        {
            get { return new TimeSpan(LongLength); }
            set { LongLength = value.Ticks; }
        }

        /// <summary>
        /// Length in ticks (100 ns).
        /// </summary>
        public long LongLength { get; set; }

        public long VideoBitrate { get; set; }

        public long AudioBitrate { get; set; }

        public long AudioSamplingrate { get; set; }

        /// <summary>
        /// The addresses the video data of the page came from.
        /// </summary>
        public List<string> ItemLocations { get; set; } = new List<string>();

        /// <summary>
        /// Images taken from the cached video.
        /// </summary>
        public List<byte[]> PreviewImages { get; set; } = new List<byte[]>();

        /// <summary>
        /// Whether the cache file holds the video.
        /// </summary>
        public bool Saved { get; set; }

        [XmlIgnore]
        public bool IsChannel => ItemType == ClipboardItemType.Channel;

        [XmlIgnore]
        public bool IsPlaylist => ItemType == ClipboardItemType.Playlist;

        /// <summary>
        /// Whether the entry can be played as one video: anything but a playlist or a channel.
        /// </summary>
        [XmlIgnore]
        public bool IsVideo => !IsPlaylist && !IsChannel;

        /// <summary>
        /// The spelling the Windows app calls NotifyPropertyChanged by.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }
}
