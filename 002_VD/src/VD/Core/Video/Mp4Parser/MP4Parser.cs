using System;
using System.IO;
using System.Net;
using VD.Core.Interfaces;
using VD.Core.Models;

namespace VD.Core.Video.Mp4Parser
{
    /// <summary>
    /// Reads what a remote MP4 file is and takes preview frames from a part of it without
    /// downloading the whole file.
    /// </summary>
    public class MP4Parser
    {
        private static readonly System.Drawing.Size ThumbnailSize = new System.Drawing.Size(280, 170);

        /// <summary>
        /// Asks the server about the file (a HEAD request). Throws when the server refuses it.
        /// </summary>
        public Mp4File GetMp4File(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            request.AllowAutoRedirect = true;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return new Mp4File
                {
                    Url = response.ResponseUri != null ? response.ResponseUri.ToString() : url,
                    ContentLength = response.ContentLength,
                    ContentType = response.ContentType,
                    AcceptsRanges = string.Equals(response.Headers["Accept-Ranges"], "bytes", StringComparison.OrdinalIgnoreCase)
                };
            }
        }

        /// <summary>
        /// Copies offset seconds from startSecond of the remote file to a local file, takes one frame
        /// a second from it and deletes the copy. tempFilesPattern is set to the pattern of the frame
        /// files, so the caller can delete them later. Returns the frame files, or none.
        /// </summary>
        public string[] GetRemoteThumbnails(string url, uint startSecond, uint offset, Mp4File file, ref string tempFilesPattern, IFFmpegUtility ffmpeg)
        {
            if (ffmpeg == null)
                throw new ArgumentNullException(nameof(ffmpeg));
            string source = file != null && !string.IsNullOrEmpty(file.Url) ? file.Url : url;
            string part = ffmpeg.RemoteCutFFMPEG(source, startSecond, offset);
            if (string.IsNullOrEmpty(part) || !File.Exists(part))
                return new string[0];
            try
            {
                VideoStreamInfo info;
                string pattern;
                string[] frames = ffmpeg.GetThumbnailBitmaps(part, ThumbnailSize, out info, out pattern, true);
                tempFilesPattern = pattern;
                return frames;
            }
            finally
            {
                try
                {
                    File.Delete(part);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
