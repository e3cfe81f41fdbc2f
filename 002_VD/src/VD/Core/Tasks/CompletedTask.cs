using System;
using System.Collections.Generic;

namespace VD.Core.Tasks
{
    /// <summary>
    /// A finished download or conversion as the app's list of completed operations keeps it.
    /// </summary>
    public class CompletedTask
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Caption { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// The page the video was downloaded from.
        /// </summary>
        public string RefererURL { get; set; }

        /// <summary>
        /// The files that the operation made.
        /// </summary>
        public List<string> ItemLocations { get; set; } = new List<string>();

        public string Thumbnail { get; set; }

        public List<byte[]> PreviewImages { get; set; } = new List<byte[]>();

        public bool DoNotRecreatePreviews { get; set; }

        public string VideoLength { get; set; }

        public TimeSpan Length { get; set; }

        public long Size { get; set; }

        public int ViewsCount { get; set; }

        public DateTime CompletionTime { get; set; }

        public int AudioBitrate { get; set; }

        public int AudioSamplingrate { get; set; }

        public int VideoBitrate { get; set; }

        /// <summary>
        /// The page the video was downloaded from (RefererURL).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, System.Xml.Serialization.XmlIgnore]
        public string PageURL
        {
            get { return RefererURL; }
            set { RefererURL = value; }
        }

        /// <summary>
        /// The title shown for the operation (Caption).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, System.Xml.Serialization.XmlIgnore]
        public string Name
        {
            get { return Caption; }
            set { Caption = value; }
        }

        /// <summary>
        /// For a playlist's download: the videos it downloaded, each with its own caption,
        /// thumbnail, file and length. Empty for a single video.
        /// </summary>
        public List<CompletedTask> ListItem { get; set; } = new List<CompletedTask>();

        /// <summary>
        /// The id of the playlist's group of downloads (DownloadTask.GroupUuid); empty for a
        /// single video.
        /// </summary>
        public Guid GroupUuid { get; set; }

        /// <summary>
        /// The address of the playlist the videos came from.
        /// </summary>
        public string GroupUrl { get; set; }

        /// <summary>
        /// The title of the playlist the videos came from.
        /// </summary>
        public string GroupTitle { get; set; }

        /// <summary>
        /// Adds a video of the playlist, its files among the operation's files and its size to
        /// the operation's.
        /// </summary>
        public void AddListItem(CompletedTask item)
        {
            ListItem.Add(item);
            if (item.ItemLocations != null)
            {
                ItemLocations.AddRange(item.ItemLocations);
            }
            Size += item.Size;
            if (item.CompletionTime > CompletionTime)
            {
                CompletionTime = item.CompletionTime;
            }
        }
    }
}
