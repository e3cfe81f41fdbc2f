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
    }
}
