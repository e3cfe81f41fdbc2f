using System;
using System.Collections.Generic;
using System.ComponentModel;
using VD.Core.Models;
using VD.Core.Tasks;

namespace VD.Core.Interfaces
{
    /// <summary>
    /// The app's converter (ffmpeg): it converts and merges downloaded files and records streams
    /// that are not plain HTTP files, telling its progress in percent.
    /// </summary>
    public interface IVideoConverter
    {
        event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// The file a recording is written to while it runs.
        /// </summary>
        string TempFileName { get; set; }

        string GetTempFileName();

        void ConvertFile(string sourceFile, string targetFile, VideoConversionProfile conversionProfile);

        void MergeVideoAndAudio(string videoFile, string audioFile, string targetFile);

        /// <summary>
        /// Joins the files, listed last part first, into one and deletes them.
        /// </summary>
        void MergeFiles(List<string> files, string originalFilePath);

        void DumpRTMPStream(string targetFile, RTMPResourceLocation rtmpLocation, DownloadTask downloadTask);

        void DumpF4MStream(string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask, bool isLive = false,
            string user_Agent = null, string header_String = null);

        void DumpF4MAdobeStream(string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask);

        void AbortConversion(string targetFile = "", bool isLive = false);

        /// <summary>
        /// The length of the video in seconds.
        /// </summary>
        int GetVideoLength(string videoFile);
    }
}
