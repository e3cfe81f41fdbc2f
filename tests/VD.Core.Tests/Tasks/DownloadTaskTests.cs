using System;
using System.IO;
using System.Linq;
using System.Threading;
using VD.Core.Enums;
using VD.Core.Example;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Tasks
{
    [Collection("network")]
    public class DownloadTaskTests : IDisposable
    {
        // A page of its own for each test, so that no test finds the video in the cache.
        private readonly string _pageUrl = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
        private const string FileUrl = "http://vk.example/720.mp4";
        private readonly WebServer _server = new WebServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly byte[] _data = new byte[600000];
        // Holds each answer of the file after its first half until it is set.
        private readonly ManualResetEventSlim _gate = new ManualResetEventSlim();

        public DownloadTaskTests()
        {
            new Random(7).NextBytes(_data);
            Directory.CreateDirectory(_folder);
            Program.InitNativeMethods();
            _server.Page(_pageUrl, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat</a></div>"
                + "<script>var p = {\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>");
            _server.UseAsProxy();
        }

        public void Dispose()
        {
            _gate.Set();
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void DownloadsTheVideoOfThePage()
        {
            _server.File(FileUrl, _data);

            var task = Program.AddDownload(_pageUrl, _folder);

            Wait.For(() => task.ResultFile != null);
            Assert.Equal(TaskStatus.Ended, task.Status);
            Assert.Equal(Path.Combine(_folder, "Cat.MP4"), task.ResultFile);
            Assert.Equal(_data, File.ReadAllBytes(task.ResultFile));
        }

        [Fact]
        public void ResumeGoesOnFromTheBytesAlreadyThere()
        {
            var task = DownloadHalfThenPause();
            long downloaded = task.Segments[0].Transfered;
            Assert.Equal(TaskStatus.Paused, task.Status);
            Assert.InRange(downloaded, 1, _data.Length - 1);

            TaskManager.Instance.ResumeTask(task);
            Wait.For(() => task.ResultFile != null);

            Assert.Equal(_data, File.ReadAllBytes(task.ResultFile));
            Assert.Equal("bytes=" + downloaded + "-", _server.Requests.Last(r => r.Url == FileUrl).Headers["Range"]);
        }

        [Fact]
        public void ResumeThatCannotConnectEndsInError()
        {
            var task = DownloadHalfThenPause();
            _server.Route(FileUrl, _ => new WebServer.Response { Status = 500 });

            TaskManager.Instance.ResumeTask(task);

            Wait.For(() => task.Status == TaskStatus.EndedWithError);
        }

        [Fact]
        public void TargetTakenMeanwhileGetsANumberedNameInItsFolder()
        {
            _server.File(FileUrl, _data, _gate);
            var task = Program.AddDownload(_pageUrl, _folder);
            Wait.For(() => task.TotalTransfered > 0);
            File.WriteAllText(Path.Combine(_folder, "Cat.MP4"), "taken");
            _gate.Set();

            Wait.For(() => task.ResultFile != null);
            Assert.Equal(Path.Combine(_folder, "Cat (1).MP4"), task.ResultFile);
        }

        [Fact]
        public void CancelLeavesNoTemporaryFiles()
        {
            var cached = Directory.GetFiles(ApplicationSettings.CacheLocation);
            _server.File(FileUrl, _data, _gate);
            var task = Program.AddDownload(_pageUrl, _folder);
            Wait.For(() => task.TotalTransfered > 0);

            TaskManager.Instance.CancelTask(task);
            _gate.Set();

            Assert.Equal(TaskStatus.Canceled, task.Status);
            Assert.DoesNotContain(Directory.GetFiles(ApplicationSettings.CacheLocation),
                file => !cached.Contains(file) && Path.GetFileName(file) != "cache.xml");
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void MissingFileEndsInError()
        {
            var task = Program.AddDownload(_pageUrl, _folder);

            Wait.For(() => task.Status == TaskStatus.EndedWithError);
            Assert.Null(task.ResultFile);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SavedStateRestoresToATaskThatFinishes(bool segmentComplete)
        {
            var task = DownloadHalfThenPause();
            var state = Newtonsoft.Json.JsonConvert.DeserializeObject<DownloadTaskState>(Newtonsoft.Json.JsonConvert.SerializeObject(task.GetState()));
            if (segmentComplete)
            {
                // The whole file was there when the state was saved.
                File.WriteAllBytes(state.TempFile, _data);
                state.VideoSegments[0].StartPosition = state.VideoSegments[0].EndPosition;
            }

            var restored = new DownloadTask(state);
            restored.Invoke();

            Wait.For(() => restored.ResultFile != null);
            Assert.Equal(_data, File.ReadAllBytes(restored.ResultFile));
        }

        /// <summary>
        /// Adds the download and pauses it once half of the file is there.
        /// </summary>
        private DownloadTask DownloadHalfThenPause()
        {
            _server.File(FileUrl, _data, _gate);
            var task = Program.AddDownload(_pageUrl, _folder);
            Wait.For(() => task.TotalTransfered > 0);
            TaskManager.Instance.PauseTask(task);
            _gate.Set();
            Wait.For(() => task.OnEndingWasRun);
            return task;
        }
    }
}
