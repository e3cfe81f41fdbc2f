using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Tasks;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Tasks
{
    [Collection("network")]
    public class ConversionTaskTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ConversionTaskTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "clip.flv"), "flv");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheConverterMakesTheTargetOfTheProfile()
        {
            var converter = new RecordingConverter();
            var profile = ConversionProfileManager.Instance.FindById("VideoHD");

            TaskManager.Instance.AddConversionTask(Path.Combine(_folder, "clip.flv"), null, profile, converter, false);

            var task = WaitForEnd();
            Assert.Equal(TaskStatus.Ended, task.Status);
            Assert.Equal(new[] { Path.Combine(_folder, "clip.flv"), Path.Combine(_folder, "clip.mp4") }, converter.Files);
            Assert.Same(profile, converter.Profile);
            Assert.Equal(Path.Combine(_folder, "clip.mp4"), task.ResultFile);
        }

        [Fact]
        public void AFailedConversionEndsInError()
        {
            var converter = new RecordingConverter { Fails = true };

            TaskManager.Instance.AddConversionTask(Path.Combine(_folder, "clip.flv"), null, ConversionProfileManager.Instance.FindById("VideoHD"), converter, false);

            var task = WaitForEnd();
            Assert.Equal(TaskStatus.EndedWithError, task.Status);
            Assert.Null(task.ResultFile);
        }

        private ConversionTask WaitForEnd()
        {
            var task = TaskManager.Instance.Tasks.OfType<ConversionTask>().Last(t => t.OriginalFile.StartsWith(_folder));
            Wait.For(() => task.Status == TaskStatus.Ended || task.Status == TaskStatus.EndedWithError);
            return task;
        }

        /// <summary>
        /// Writes the target file, or fails as ffmpeg does on a file it can't read.
        /// </summary>
        internal class RecordingConverter : IVideoConverter
        {
            public bool Fails;
            public string[] Files;
            public VideoConversionProfile Profile;

            public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

            public string TempFileName { get; set; }

            public virtual void ConvertFile(string sourceFile, string targetFile, VideoConversionProfile conversionProfile)
            {
                Files = new[] { sourceFile, targetFile };
                Profile = conversionProfile;
                if (Fails)
                {
                    throw new TelmeLinException("ffmpeg failed");
                }
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(50, null));
                File.WriteAllText(targetFile, "mp4");
            }

            public string GetTempFileName() => throw new NotSupportedException();

            public void MergeVideoAndAudio(string videoFile, string audioFile, string targetFile) => throw new NotSupportedException();

            public void MergeFiles(List<string> files, string originalFilePath) => throw new NotSupportedException();

            public void DumpRTMPStream(string targetFile, RTMPResourceLocation rtmpLocation, DownloadTask downloadTask) => throw new NotSupportedException();

            public void DumpF4MStream(string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask, bool isLive = false,
                string user_Agent = null, string header_String = null) => throw new NotSupportedException();

            public void DumpF4MAdobeStream(string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask) => throw new NotSupportedException();

            public void AbortConversion(string targetFile = "", bool isLive = false) => throw new NotSupportedException();

            public int GetVideoLength(string videoFile) => throw new NotSupportedException();
        }
    }
}
