using System.Drawing;
using VD.Core.Models;

namespace VD.Core.Interfaces
{
    /// <summary>
    /// The app's ffmpeg runner: frames of a video as image files, its stream facts, its peak volume
    /// and a stream copy of a part of a remote file.
    /// </summary>
    public interface IFFmpegUtility
    {
        string[] GetThumbnails(string videoFileName, string targetPath, Size thumbnailSize, out VideoStreamInfo videoInfo);

        string[] GetThumbnailBitmaps(string videoFileName, Size thumbnailSize, out VideoStreamInfo videoInfo, out string tempFilesPattern, bool isLocal = false);

        double GetVideoMaxVolume(string filePath);

        VideoStreamInfo GetVideoInfo(string filePath);

        /// <summary>
        /// Copies secondsOffset seconds from secondsStart of the file at url into a local file and
        /// returns its path, or an empty string when ffmpeg fails.
        /// </summary>
        string RemoteCutFFMPEG(string url, uint secondsStart, uint secondsOffset);
    }
}
