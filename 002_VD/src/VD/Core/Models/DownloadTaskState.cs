using System.Collections.Generic;
using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// What is kept of a download between runs of the program (DownloadTask.GetState), and what a
    /// DownloadTask is made again from.
    /// </summary>
    public class DownloadTaskState
    {
        public string VideoPageURL { get; set; }

        public InitialResourceInfo VideoResourceInfo { get; set; }

        public VideoConversionProfile OutputProfile { get; set; }

        public string SpecifiedTargetFile { get; set; }

        public int SegmentsCount { get; set; }

        public TaskStatus Status { get; set; }

        public string StatusInfo { get; set; }

        public string Type { get; set; }

        public string TempFile { get; set; }

        public string TempAudioFilePath { get; set; }

        public long DownloadedBytes { get; set; }

        public long ExpectedFileSize { get; set; }

        public bool IgnoreSchedule { get; set; }

        public string OriginalFileName { get; set; }

        public string CachedThumbnailUrl { get; set; }

        public string ThumbnailUrl { get; set; }

        public string Duration { get; set; }

        public bool IsMergeTaskNeeded { get; set; }

        public List<Segment> VideoSegments { get; set; }

        public List<Segment> AudioSegments { get; set; }

        public RemoteFileInfo RemoteFileInfo { get; set; }

        public RemoteFileInfo RemoteAudioFileInfo { get; set; }
    }
}
