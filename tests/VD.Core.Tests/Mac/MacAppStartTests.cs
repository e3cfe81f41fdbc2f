using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using ObjCRuntime;
using TelmeLin;
using TelmeLin.TabControllers;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Tests.Support;
using VD.Mac;
using Xunit;

namespace VD.Core.Tests.Mac
{
    /// <summary>
    /// The Mac app, started once through its entry point as MainClass.Main runs it (no update
    /// server is asked; Terminate first, so that Main returns once the app has started).
    /// </summary>
    public class MacApp
    {
        public MacApp()
        {
            var settings = ApplicationSettings.Instance;
            settings.CheckForUpdates = 0;
            int logged = LogManager.Instance.Count;
            NSApplication.SharedApplication.Terminate(null);

            typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

            settings.CheckForUpdates = 1;
            StartErrors = LogManager.Instance.Skip(logged).Where(l => l.Type == LogItemType.Error).ToList();
        }

        public System.Collections.Generic.List<LogItem> StartErrors { get; }

        public NSApplication App => NSApplication.SharedApplication;

        public VDMainController Main => ((AppDelegate)App.Delegate).MainController;

        public T Get<T>(string member)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var property = typeof(VDMainController).GetProperty(member, flags);
            return (T)(property != null ? property.GetValue(Main) : typeof(VDMainController).GetField(member, flags).GetValue(Main));
        }
    }

    [CollectionDefinition("mac app", DisableParallelization = true)]
    public class MacAppCollection : ICollectionFixture<MacApp>
    {
    }

    [Collection("mac app")]
    public class MacAppStartTests : IDisposable
    {
        private readonly MacApp _app;
        private readonly ApplicationSettings _settings = ApplicationSettings.Instance;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _defaultDirectory = ApplicationSettings.Instance.DefaultDirectory;
        private readonly WebServer _server = new WebServer();

        public MacAppStartTests(MacApp app)
        {
            _app = app;
            Directory.CreateDirectory(_folder);
            _settings.DefaultDirectory = _folder;
            _settings.ShowSaveConfirmation = false;
            _server.UseAsProxy();
        }

        public void Dispose()
        {
            _server.Dispose();
            _settings.DefaultDirectory = _defaultDirectory;
            _settings.ShowSaveConfirmation = true;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StartsOnItsStoryboardOpensItsSettingsAndDownloadsFromItsDownloadTab()
        {
            var app = _app.App;
            Assert.Same(app.MainWindow, _app.Main.View.Window);
            Assert.Equal("MenuQuit".GetString(), app.MainMenu.ItemAt(0).Submenu.ItemAt(10).Title);
            Assert.Empty(_app.StartErrors);
            int logged = LogManager.Instance.Count;
            app.MainMenu.ItemAt(0).Submenu.PerformActionForItemAt(2);
            Assert.DoesNotContain(LogManager.Instance.Skip(logged), l => l.Type == LogItemType.Error);

            // A link typed into the Download tab and downloaded with its button, saved without the dialog.
            string pageUrl = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
            _server.Page(pageUrl, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat</a></div>"
                + "<script>var p = {\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>");
            _server.File("http://vk.example/720.mp4", new byte[1000]);
            _app.Get<VDTextBox>("txtTabDownload1").StringValue = pageUrl;

            app.SendAction(new Selector("MainDownloadAction_Download:"), _app.Main, _app.Main);

            DownloadTask task = null;
            MacJobsTests.WaitFor(() => (task = TaskManager.Instance.Tasks.OfType<DownloadTask>().FirstOrDefault(t => t.VideoPageUrl == pageUrl)) != null);
            MacJobsTests.WaitFor(() => task.ResultFile != null);
            Assert.Equal(1000, new FileInfo(task.ResultFile).Length);
            Assert.Equal(_folder, Path.GetDirectoryName(task.ResultFile));
        }

        [Fact]
        public void ADownloadPausedAndResumedFromItsRowEndsOnceCompleteAndRemovedLeavesTheList()
        {
            string pageUrl = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
            const string fileUrl = "http://vk.example/4mb.mp4";
            var data = new byte[4 * 1024 * 1024];
            new Random(1).NextBytes(data);
            // The first answer stops after half of the file and is dropped once the resumed one
            // is under way; the resumed answer stops after half of the rest until the last gate.
            var drop = new ManualResetEventSlim();
            var rest = new ManualResetEventSlim();
            _server.Page(pageUrl, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat</a></div>"
                + "<script>var p = {\"url720\":\"http:\\/\\/vk.example\\/4mb.mp4\"};</script>");
            _server.File(fileUrl, data, rest, drop);
            _app.Get<VDTextBox>("txtTabDownload1").StringValue = pageUrl;
            _app.App.SendAction(new Selector("MainDownloadAction_Download:"), _app.Main, _app.Main);
            DownloadTask task = null;
            MacJobsTests.WaitFor(() => (task = TaskManager.Instance.Tasks.OfType<DownloadTask>().FirstOrDefault(t => t.VideoPageUrl == pageUrl)) != null);
            int ended = 0;
            task.StatusChanged += (sender, e) => { if (task.Status == TaskStatus.Ended) Interlocked.Increment(ref ended); };
            MacJobsTests.WaitFor(() => task.TotalTransfered == data.Length / 2);
            var logic = _app.Get<VDDownloadTabLogic>("logicDownload");
            var menu = _app.Get<NSMenu>("menuDownload");

            RightClickRow(logic, task);
            menu.PerformActionForItemAt(2);
            MacJobsTests.WaitFor(() => task.Status == TaskStatus.Paused);
            menu.PerformActionForItemAt(3);
            MacJobsTests.WaitFor(() => task.TotalTransfered > data.Length / 2);
            drop.Set();
            Thread.Sleep(500);
            rest.Set();

            MacJobsTests.WaitFor(() => task.ResultFile != null || task.Status == TaskStatus.EndedWithError);
            Assert.Equal("bytes=" + data.Length / 2 + "-", _server.Requests.Last(r => r.Url == fileUrl).Headers["Range"]);
            Thread.Sleep(1000);
            Assert.Equal(1, ended);
            Assert.Equal(TaskStatus.Ended, task.Status);
            Assert.Equal(data, File.ReadAllBytes(task.ResultFile));

            RightClickRow(logic, task);
            menu.PerformActionForItemAt(13);
            Assert.DoesNotContain(logic.DownloadDatasource.Data, d => d.OriginalTask == task);
        }

        [Fact]
        public void TheMainAndStatusBarMenusRunTheirHandlers()
        {
            var app = _app.App;
            var view = app.MainMenu.ItemAt(3).Submenu;

            view.PerformActionForItemAt(3);

            Assert.Equal(2, _app.Main.SelectedTabIndex);
            Assert.Equal(NSCellStateValue.On, view.ItemAt(3).State);
            Assert.Equal(NSCellStateValue.Off, view.ItemAt(2).State);

            var statusBar = (NSMenu)typeof(AppDelegate).GetProperty("SystemBarMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.Delegate);
            statusBar.PerformActionForItemAt(4);
            Assert.True(_app.Main.View.Window.IsMiniaturized);
            statusBar.PerformActionForItemAt(4);
            Assert.False(_app.Main.View.Window.IsMiniaturized);
        }

        [Fact]
        public void TheCloseItemHidesTheAppAsSetOrClosesTheSettingsWindowInFront()
        {
            var app = _app.App;
            var window = app.MainMenu.ItemAt(6).Submenu;
            var action = _settings.DefaultCloseAction;
            try
            {
                _settings.DefaultCloseAction = ApplicationSettings.CloseActions.MinimizeToTray;
                window.PerformActionForItemAt(0);
                Assert.True(app.Hidden);

                NSWindow settings = null;
                bool? visibleAfterClose = null;
                app.WhileModal = shown =>
                {
                    settings = shown;
                    window.PerformActionForItemAt(0);
                    visibleAfterClose = shown.IsVisible;
                };
                app.MainMenu.ItemAt(0).Submenu.PerformActionForItemAt(2);
                Assert.IsType<VDSettingsWindow>(settings.WindowController);
                Assert.False(visibleAfterClose);
                Assert.Same(_app.Main.View.Window, app.MainWindow);
                Assert.True(_app.Main.View.Window.IsVisible);
            }
            finally
            {
                _settings.DefaultCloseAction = action;
            }
        }

        [Fact]
        public void TheConvertTabFlashConvertsAClickedTileWithTheProfilePickedInTheChooser()
        {
            string ffmpeg = MacJobsTests.FakeTool(_folder, "ffmpeg");
            File.WriteAllBytes(Path.Combine(_folder, "clip.mp4"), new byte[100]);
            string path = Environment.GetEnvironmentVariable("PATH");
            string profile = _settings.ConversionProfileIdentify;
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + path);
            try
            {
                var main = _app.Main;
                var convert = _app.Get<VDConvertTabLogic>("logicConvert");
                main.SelectTab(5);
                _app.App.SendAction(new Selector("GoHomeConvert_Command:"), main, main);
                int clip = convert.FileItemsDataSource.Data.FindIndex(f => f.FileName == "clip.mp4");
                convert.FilesList.ItemAtIndex(clip).MouseDown(new NSEvent { ClickCount = 1 });
                Assert.Equal("clip.mp4", convert.FileSelected.FileName);

                // "Other formats…" in the tab's format list opens the chooser: Audio, then MP3, then Select.
                var formats = _app.Get<VDProfilesCombo>("cmbFormatsConvert");
                formats.SelectItem(formats.Menu.Items.First(i => (string)(Foundation.NSString)i.RepresentedObject == formats.OtherProfileId));
                _app.App.SendAction(new Selector("FormatSelected_Convert:"), main, formats);
                var chooser = (ProfileChooserController)main.View.Window.AttachedSheet.ContentViewController;
                Click(chooser, "ListLeft", "Audio");
                Click(chooser, "ListMiddle", "MP3 audio");
                _app.App.SendAction(new Selector("SelectCommand:"), chooser, chooser);
                Assert.Null(main.View.Window.AttachedSheet);
                Assert.Equal("AudioMP3", _settings.ConversionProfileIdentify);

                _app.Get<NSMenu>("MenuConvert").PerformActionForItemAt(2);

                MacJobsTests.WaitFor(() => File.Exists(Path.Combine(_folder, "clip.mp3")));
                Assert.Contains("-vn", File.ReadAllLines(ffmpeg + ".args"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                _settings.ConversionProfileIdentify = profile;
            }
        }

        [Fact]
        public void AYouTubeDownloadAsksAboutCaptionsAndThenForTheirLanguage()
        {
            const string url = "http://www.youtube.com/watch?v=abcdefghijk";
            _server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&type=list", "<track id=\"0\" lang_code=\"en\" lang_original=\"English\"/>");
            var choice = _settings.DownloadClosedCaptions;
            string preferred = _settings.CCPreferredLanguage;
            var noPreferred = _settings.CCNoPreferredLanguage;
            _settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.ASK;
            _settings.CCPreferredLanguage = "de";
            _settings.CCNoPreferredLanguage = ApplicationSettings.NoPreferredLanguageOption.ShowSubtitleLanguages;
            int logged = LogManager.Instance.Count;
            try
            {
                // The question is answered Download; the language window that follows is closed unanswered.
                _app.App.StopModalWithCode((int)DialogResult.Ok);
                _app.Get<VDTextBox>("txtTabDownload1").StringValue = url;

                _app.App.SendAction(new Selector("MainDownloadAction_Download:"), _app.Main, _app.Main);

                MacJobsTests.WaitFor(() => TaskManager.Instance.Tasks.OfType<DownloadTask>().Any(t => t.VideoPageUrl == url));
                Assert.DoesNotContain(LogManager.Instance.Skip(logged), l => l.Description.Contains("missing from the storyboard"));
                Assert.Equal(ApplicationSettings.DownloadCCChoice.NEVER, _settings.DownloadClosedCaptionsImmediately);
                Assert.Equal(ApplicationSettings.DownloadCCChoice.ASK, _settings.DownloadClosedCaptions);
            }
            finally
            {
                foreach (var task in TaskManager.Instance.Tasks.OfType<DownloadTask>().Where(t => t.VideoPageUrl == url).ToList())
                    task.Cancel();
                _settings.DownloadClosedCaptions = choice;
                _settings.CCPreferredLanguage = preferred;
                _settings.CCNoPreferredLanguage = noPreferred;
            }
        }

        /// <summary>A right click on the task's row in the Download tab's list that shows.</summary>
        private void RightClickRow(VDDownloadTabLogic logic, DownloadTask task)
        {
            MacJobsTests.WaitFor(() => logic.DownloadDatasource.Data.Any(d => d.OriginalTask == task));
            var list = _settings.ViewModeDownload == ExplorerMode.Tiles ? logic.DownloadList : logic.DownloadListTable;
            list.ItemAtIndex(logic.DownloadDatasource.Data.FindIndex(d => d.OriginalTask == task)).RightMouseDown(new NSEvent());
        }

        /// <summary>A click on the item of the chooser's list that has that title.</summary>
        private static void Click(ProfileChooserController chooser, string list, string title)
        {
            var view = (NSCollectionView)typeof(ProfileChooserController).GetProperty(list, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chooser);
            for (int i = 0; i < view.GetNumberOfItems(0); i++)
            {
                var item = (VD.Mac.CollectionViews.Profiles.ProfileController)view.ItemAtIndex(i);
                if (item.ProfileItem.ProfileTitle == title)
                {
                    item.MouseDown(new NSEvent());
                    return;
                }
            }
            Assert.Fail(title + " is not in " + list);
        }
    }
}
