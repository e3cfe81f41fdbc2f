using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TelmeLin.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Example;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.TalviNia;
using VD.Core.Tasks;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using TelmeLin.ViewControllers.Download;
using VD.Mac;
using Xunit;

namespace VD.Core.Tests.Mac
{
    [Collection("network")]
    public class MacJobsTests : IDisposable
    {
        private readonly string _pageUrl = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
        private readonly WebServer _server = new WebServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly byte[] _data = new byte[1000];

        public MacJobsTests()
        {
            Directory.CreateDirectory(_folder);
            Program.InitNativeMethods();
            _server.Page(_pageUrl, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat</a></div>"
                + "<script>var p = {\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>");
            _server.File("http://vk.example/720.mp4", _data);
            _server.UseAsProxy();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheSaveAsSheetNamesTheVideoWithTheDefaultPattern()
        {
            var sheet = new VDSaveAsController(IntPtr.Zero);
            var text = new TelmeLin.VDTextBox(IntPtr.Zero);
            Set(sheet, "pageUrl", _pageUrl);
            Set(sheet, "conversionProfile", ConversionProfileManager.Instance.FindById(ConversionProfileManager.DEFAULT_PROFILE_ID));
            typeof(VDSaveAsController).GetProperty("txtFileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sheet, text);

            typeof(VDSaveAsController).GetMethod("ResolveURL", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sheet, null);

            Assert.Equal("Cat TelmeLin.MP4", text.StringValue);
        }

        [Fact]
        public void AFlashDownloadIsSavedWithTheExtensionOfItsStream()
        {
            var settings = ApplicationSettings.Instance;
            string automatic = settings.AutomaticDirectory;
            settings.AutomaticDirectory = _folder;
            try
            {
                Helper.FlashDownloadSingleItem(_pageUrl);

                var task = Wait.ForDownload(t => t.VideoPageUrl == _pageUrl);
                Wait.For(() => task.ResultFile != null);
                Assert.Equal(Path.Combine(_folder, "Cat.MP4"), task.ResultFile);
            }
            finally
            {
                settings.AutomaticDirectory = automatic;
            }
        }

        [Fact]
        public void TheFreeNameCheckCountsOnlyAFileOfTheSameName()
        {
            File.WriteAllText(Path.Combine(_folder, "clip.mp4"), "mp4");
            string newName;

            Assert.True(Helper.CheckForDuplicateDownloadTasks(Path.Combine(_folder, "clip.mp3"), null, true, out newName));
            Assert.Equal(string.Empty, newName);
            Assert.True(Helper.CheckForDuplicateDownloadTasks(Path.Combine(_folder, "clip.mp4"), null, true, out newName));
            Assert.Equal(Path.Combine(_folder, "clip (1).mp4"), newName);
        }

        [Fact]
        public void TheConverterDropsStreamsScalesByHeightAndAsksForHardwareDecoding()
        {
            string ffmpeg = FakeTool(_folder, "ffmpeg");
            string path = Environment.GetEnvironmentVariable("PATH");
            var settings = ApplicationSettings.Instance;
            var video = (VideoConversionProfile)ConversionProfileManager.Instance.FindById("VideoHD").Clone();
            video.AudioCodec = "noAudio";
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + path);
            settings.EnableHardwareAcceleration = true;
            try
            {
                new VideoConverter().ConvertFile(Path.Combine(_folder, "in.flv"), Path.Combine(_folder, "out.mp4"), video);
                var args = File.ReadAllLines(ffmpeg + ".args").ToList();
                Assert.Equal(new[] { "-y", "-hwaccel", "auto", "-i" }, args.Take(4));
                Assert.Equal("scale=-1:720", args[args.IndexOf("-vf") + 1]);
                Assert.Contains("-an", args);

                new VideoConverter().ConvertFile(Path.Combine(_folder, "in.flv"), Path.Combine(_folder, "out.mp3"), ConversionProfileManager.Instance.FindById("AudioMP3"));
                args = File.ReadAllLines(ffmpeg + ".args").ToList();
                Assert.Contains("-vn", args);
                Assert.DoesNotContain("-c:v", args);
                Assert.True(File.Exists(Path.Combine(_folder, "out.mp3")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                settings.EnableHardwareAcceleration = false;
            }
        }

        [Fact]
        public void PlayingAFinishedDownloadOpensItWithTheDefaultApplication()
        {
            string file = Path.Combine(_folder, "Cat.MP4");
            string open = FakeTool(_folder, "open");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + path);
            try
            {
                new DownloadViewDelegate(null).PlayItem(new DownloadModel { OriginalCompletedTask = new CompletedTask { FileName = file } });

                Wait.For(() => File.Exists(file));
                Assert.Equal(file, File.ReadAllText(open + ".args").TrimEnd('\n'));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void AnUnansweringServiceListsNoSites()
        {
            string serverUrl = TalviNiaAPI.ServerUrl;
            TalviNiaAPI.ServerUrl = _server.Url("");
            try
            {
                Assert.Empty(new TalviNiaAPI().GetSupportedSites());
            }
            finally
            {
                TalviNiaAPI.ServerUrl = serverUrl;
            }
        }

        [Fact]
        public void CaptionsSetToNeverOnTheSettingsPageAreNotFetched()
        {
            const string url = "http://www.youtube.com/watch?v=abcdefghijk";
            _server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&type=list", "<track id=\"0\" lang_code=\"en\" lang_original=\"English\"/>");
            _server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&lang=en", "<text start=\"1\" dur=\"2\">Hi</text><text start=\"3\" dur=\"1\">Bye</text>");
            var settings = ApplicationSettings.Instance;
            var choice = settings.DownloadClosedCaptions;
            string preferred = settings.CCPreferredLanguage;
            settings.CCPreferredLanguage = "en";
            try
            {
                settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.Yes;
                Assert.NotEmpty(new YouTubeResolver().GetSRTData(url));

                settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.NEVER;
                Assert.Empty(new YouTubeResolver().GetSRTData(url));
            }
            finally
            {
                settings.DownloadClosedCaptions = choice;
                settings.CCPreferredLanguage = preferred;
            }
        }

        /// <summary>
        /// A program of that name in the folder that writes its arguments, one a line, to
        /// its path plus ".args" and then, as the last thing it does, creates the file named last.
        /// </summary>
        internal static string FakeTool(string folder, string name)
        {
            string tool = Path.Combine(folder, name);
            File.WriteAllText(tool, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\nfor last; do :; done\n: > \"$last\"\n");
            File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return tool;
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
