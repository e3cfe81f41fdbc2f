using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using ObjCRuntime;
using TelmeLin;
using TelmeLin.CollectionViews.SearchSites;
using TelmeLin.TabControllers;
using TelmeLin.ViewControllers.Convert;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.TalviNia;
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
        public void StartsOnItsStoryboardAndOpensItsSettings()
        {
            var app = _app.App;
            Assert.Same(app.MainWindow, _app.Main.View.Window);
            Assert.Equal("MenuQuit".GetString(), app.MainMenu.ItemAt(0).Submenu.ItemAt(10).Title);
            Assert.Empty(_app.StartErrors);
            NSWindowController open = null;
            app.WhileModal = shown => open = shown.IsVisible ? shown.WindowController : null;

            app.MainMenu.ItemAt(0).Submenu.PerformActionForItem(2);

            Assert.IsType<VDSettingsWindow>(open);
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
            var task = Wait.ForDownload(t => t.VideoPageUrl == pageUrl);
            int ended = 0;
            task.StatusChanged += (sender, e) => { if (task.Status == TaskStatus.Ended) Interlocked.Increment(ref ended); };
            Wait.For(() => task.TotalTransfered == data.Length / 2);
            var logic = _app.Get<VDDownloadTabLogic>("logicDownload");
            var menu = _app.Get<NSMenu>("menuDownload");

            RightClickRow(logic, task);
            menu.PerformActionForItem(2);
            Wait.For(() => task.Status == TaskStatus.Paused);
            menu.PerformActionForItem(3);
            Wait.For(() => task.TotalTransfered > data.Length / 2);
            drop.Set();
            Thread.Sleep(500);
            rest.Set();

            Wait.For(() => task.ResultFile != null || task.Status == TaskStatus.EndedWithError);
            Assert.Equal("bytes=" + data.Length / 2 + "-", _server.Requests.Last(r => r.Url == fileUrl).Headers["Range"]);
            Thread.Sleep(1000);
            Assert.Equal(1, ended);
            Assert.Equal(TaskStatus.Ended, task.Status);
            Assert.Equal(data, File.ReadAllBytes(task.ResultFile));
            Assert.Equal(_folder, Path.GetDirectoryName(task.ResultFile));

            RightClickRow(logic, task);
            menu.PerformActionForItem(13);
            Assert.DoesNotContain(logic.DownloadDatasource.Data, d => d.OriginalTask == task);
        }

        [Fact]
        public void TheMainAndStatusBarMenusRunTheirHandlers()
        {
            var app = _app.App;
            var view = app.MainMenu.ItemAt(3).Submenu;

            view.PerformActionForItem(3);

            // The tab shown once the main thread's queue has run.
            Wait.For(() => _app.Main.SelectedTabIndex == 1);
            Assert.Equal(NSCellStateValue.On, view.ItemAt(3).State);
            Assert.Equal(NSCellStateValue.Off, view.ItemAt(2).State);

            var statusBar = (NSMenu)typeof(AppDelegate).GetProperty("SystemBarMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.Delegate);
            statusBar.PerformActionForItem(4);
            Assert.True(_app.Main.View.Window.IsMiniaturized);
            statusBar.PerformActionForItem(4);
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
                window.PerformActionForItem(0);
                Assert.True(app.Hidden);

                bool? visibleAfterClose = null;
                app.WhileModal = shown =>
                {
                    window.PerformActionForItem(0);
                    visibleAfterClose = shown.IsVisible;
                };
                app.MainMenu.ItemAt(0).Submenu.PerformActionForItem(2);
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
        public void RemovingTheSelectedOfTwoProfilesOfOneNameRemovesThatOne()
        {
            var profiles = ConversionProfileManager.Instance.Profiles;
            var kept = (VideoConversionProfile)ConversionProfileManager.Instance.FindById("VideoFHD").Clone();
            var removed = (VideoConversionProfile)kept.Clone();
            kept.IsPredefinedFormat = removed.IsPredefinedFormat = false;
            kept.Name = removed.Name = "Same name";
            kept.FileLocation = removed.FileLocation = _folder;
            kept.Identity = Guid.NewGuid().ToString("N");
            removed.Identity = Guid.NewGuid().ToString("N");
            profiles.Add(kept);
            profiles.Add(removed);
            try
            {
                var app = _app.App;
                app.WhileModal = shown =>
                {
                    var menu = ((VDSettingsWindow)shown.WindowController).MainController;
                    app.SendAction(new Selector("GoProfilesCommand:"), menu, menu);
                    var page = (SettingsProfilesController)shown.ContentViewController;
                    var list = (NSCollectionView)typeof(SettingsProfilesController).GetProperty("profilesList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                    list.ItemAtIndex(page.DataSource.Data.FindIndex(m => m.OriginalProfile == removed)).MouseDown(new NSEvent());
                    typeof(SettingsProfilesController).GetMethod("RemoveCustomProfile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
                };

                app.MainMenu.ItemAt(0).Submenu.PerformActionForItem(2);

                Assert.Contains(kept, profiles);
                Assert.DoesNotContain(removed, profiles);
            }
            finally
            {
                profiles.Remove(kept);
                profiles.Remove(removed);
                ConversionProfileManager.Instance.SaveProfiles();
            }
        }

        [Fact]
        public void TheConvertTabFlashConvertsAClickedTileWithTheProfilePickedInTheChooser()
        {
            MacJobsTests.FakeTool(_folder, "ffmpeg");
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

                _app.Get<NSMenu>("MenuConvert").PerformActionForItem(2);

                Wait.For(() => File.Exists(Path.Combine(_folder, "clip.mp3")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                _settings.ConversionProfileIdentify = profile;
            }
        }

        [Fact]
        public void TheConvertTabKeepsATileWhoseNewNameIsTakenOrWhoseFileIsGone()
        {
            string clipFile = Path.Combine(_folder, "clip.mp4");
            File.WriteAllBytes(clipFile, new byte[100]);
            File.WriteAllBytes(Path.Combine(_folder, "taken.mp4"), new byte[10]);
            var main = _app.Main;
            var convert = _app.Get<VDConvertTabLogic>("logicConvert");
            main.SelectTab(5);
            _app.App.SendAction(new Selector("GoHomeConvert_Command:"), main, main);
            int clip = convert.FileItemsDataSource.Data.FindIndex(f => f.FileName == "clip.mp4");
            var tile = (FileItemController)convert.FilesList.ItemAtIndex(clip);
            var name = (NSTextField)typeof(FileItemController).GetProperty("txtFileName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tile);

            name.StringValue = "taken.mp4";
            _app.App.SendAction(new Selector("OnEdit:"), tile, name);

            Assert.Equal(100, new FileInfo(clipFile).Length);
            Assert.Equal(clipFile, convert.FileItemsDataSource.Data[clip].FullPath);

            File.Delete(clipFile);
            tile.MouseDown(new NSEvent { ClickCount = 1 });

            Assert.Equal("clip.mp4", convert.FileSelected.FileName);
        }

        [Fact]
        public void AYouTubeDownloadAsksAboutCaptionsAndThenForTheirLanguage()
        {
            const string url = "http://www.youtube.com/watch?v=abcdefghijk";
            _server.Page(url, "<meta name=\"title\" content=\"Cat\"><script src=\"/s/player/p1/base.js\"></script><script>var ytInitialPlayerResponse = "
                + "{\"streamingData\":{\"formats\":[{\"itag\":18,\"url\":\"http://rr.example/v?itag=18&clen=1000\",\"mimeType\":\"video/mp4\",\"width\":640,\"height\":360}],"
                + "\"adaptiveFormats\":[{\"itag\":140,\"url\":\"http://rr.example/v?itag=140&clen=5\",\"mimeType\":\"audio/mp4\",\"bitrate\":128000}]}};</script>");
            _server.Page("https://www.youtube.com/s/player/p1/base.js", "var player;", "text/javascript");
            _server.File("http://rr.example/v?itag=18&clen=1000&ratebypass=yes", new byte[1000]);
            _server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&type=list",
                "<track id=\"0\" lang_code=\"en\" lang_original=\"English\"/><track id=\"1\" lang_code=\"fr\" lang_original=\"French\"/>");
            _server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&lang=fr", "<text start=\"1\" dur=\"2\">Salut</text><text start=\"3\" dur=\"1\">Fin</text>");
            var choice = _settings.DownloadClosedCaptions;
            var immediately = _settings.DownloadClosedCaptionsImmediately;
            string preferred = _settings.CCPreferredLanguage;
            var noPreferred = _settings.CCNoPreferredLanguage;
            _settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.ASK;
            _settings.CCPreferredLanguage = "de";
            _settings.CCNoPreferredLanguage = ApplicationSettings.NoPreferredLanguageOption.ShowSubtitleLanguages;
            try
            {
                // The question is answered Download; in the language window that follows, the second language is picked.
                var app = _app.App;
                app.WhileModal = question =>
                {
                    app.WhileModal = languages =>
                    {
                        var controller = languages.ContentViewController;
                        var list = (NSPopUpButton)controller.GetType().GetProperty("LanguagesList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
                        list.SelectItem(1);
                        app.SendAction(new Selector("OkClicked:"), controller, list);
                    };
                    app.SendAction(new Selector("OkClicked:"), question.ContentViewController, question.ContentViewController);
                };
                _app.Get<VDTextBox>("txtTabDownload1").StringValue = url;

                app.SendAction(new Selector("MainDownloadAction_Download:"), _app.Main, _app.Main);

                var task = Wait.ForDownload(t => t.VideoPageUrl == url);
                Wait.For(() => task.ResultFile != null || task.Status == TaskStatus.EndedWithError);
                Assert.True(task.ResultFile != null, task.Status + " " + task.LastError);
                Assert.Contains("Salut", File.ReadAllText(Path.ChangeExtension(task.ResultFile, ".srt")));
                Assert.Equal(ApplicationSettings.DownloadCCChoice.ASK, _settings.DownloadClosedCaptions);
            }
            finally
            {
                _settings.DownloadClosedCaptions = choice;
                _settings.DownloadClosedCaptionsImmediately = immediately;
                _settings.CCLanguageSelected = null;
                _settings.CCPreferredLanguage = preferred;
                _settings.CCNoPreferredLanguage = noPreferred;
            }
        }

        [Fact]
        public void TheDownloadsPageOpensOnADeletedFolderAndStoresTheAutomaticFolderPickedInItsList()
        {
            string automatic = _settings.AutomaticDirectory;
            _settings.AutomaticDirectory = Path.Combine(_folder, "deleted");
            try
            {
                var app = _app.App;
                app.WhileModal = shown =>
                {
                    var menu = ((VDSettingsWindow)shown.WindowController).MainController;
                    app.SendAction(new Selector("GoDownloadsCommand:"), menu, menu);
                    var page = (SettingsDownloadsController)shown.ContentViewController;
                    var flash = (NSPopUpButton)typeof(SettingsDownloadsController).GetProperty("cmbFlashFiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                    flash.SelectItem(flash.Items().First(i => i.RepresentedObject?.ToString() == "/"));
                    app.SendAction(new Selector("FolderSelectedInCombo_Command:"), page, flash);
                };

                app.MainMenu.ItemAt(0).Submenu.PerformActionForItem(2);

                Assert.Equal("/", _settings.AutomaticDirectory);
            }
            finally
            {
                _settings.AutomaticDirectory = automatic;
            }
        }

        [Fact]
        public void ALinkCopiedWhileImmediateDownloadIsSetIsDownloaded()
        {
            string pageUrl = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
            _server.Page(pageUrl, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat</a></div>"
                + "<script>var p = {\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>");
            _server.File("http://vk.example/720.mp4", new byte[1000]);
            string automatic = _settings.AutomaticDirectory;
            _settings.AutomaticDirectory = _folder;
            _settings.MonitorClipboard = _settings.DownloadURLImmediately = true;
            try
            {
                NSPasteboard.GeneralPasteboard.ClearContents();
                NSPasteboard.GeneralPasteboard.WriteObjects(new Foundation.NSObject[] { new Foundation.NSString(pageUrl) });

                var task = Wait.ForDownload(t => t.VideoPageUrl == pageUrl);
                Wait.For(() => task.ResultFile != null || task.Status == TaskStatus.EndedWithError);
            }
            finally
            {
                _settings.MonitorClipboard = _settings.DownloadURLImmediately = false;
                _settings.AutomaticDirectory = automatic;
            }
        }

        [Fact]
        public void ScrollingForMoreSearchResultsAsksForTheNextPageEachTime()
        {
            // Three pages of 40 results for "cat" on YouTube, starting at 0, 40 and 80.
            for (int start = 0; start <= 80; start += 40)
            {
                var items = Enumerable.Range(start, 40).Select(i => "{\"VideoName\":\"Cat " + i + "\",\"LinkUrl\":\"http://cats.example/" + i + "\"}");
                _server.Page(_server.Url("/api/search?site=youtube&type=Video&q=cat&start=" + start + "&max=40&pageToken=&token="),
                    "{\"items\":[" + string.Join(",", items) + "]}", "application/json");
            }
            SearchYouTubeAlone(logic =>
            {
                _app.Get<VDSearchBox>("txtTabSearch1").StringValue = "cat";
                logic.StartSearch();
                Wait.For(() => logic.SearchDatasource.Data.Count == 40);
                logic.StartSearch(true, false, true);
                Wait.For(() => logic.SearchDatasource.Data.Count == 80);

                logic.StartSearch(true, false, true);

                Wait.For(() => logic.SearchDatasource.Data.Count == 120);
            });
        }

        [Fact]
        public void PlayOnTheSearchTabPlaysTheResultClickedThere()
        {
            _server.Page(_server.Url("/api/search?site=youtube&type=Video&q=dog&start=0&max=40&pageToken=&token="),
                "{\"items\":[{\"VideoName\":\"Dog\",\"LinkUrl\":\"http://dogs.example/1\"}]}", "application/json");
            string open = MacJobsTests.FakeTool(_folder, "open");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + path);
            _settings.IsExternalPlayer = true;
            try
            {
                SearchYouTubeAlone(logic =>
                {
                    _app.Get<VDSearchBox>("txtTabSearch1").StringValue = "dog";
                    logic.StartSearch();
                    Wait.For(() => logic.SearchDatasource.Data.Count == 1);
                    logic.SearchList.ItemAtIndex(0).MouseDown(new NSEvent { ClickCount = 1 });

                    _app.App.SendAction(new Selector("PlayExpandedGroupSearchCommand:"), _app.Main, _app.Main);

                    Wait.For(() => File.Exists(open + ".args"));
                    Assert.Equal("http://dogs.example/1", File.ReadAllText(open + ".args").TrimEnd('\n'));
                });
            }
            finally
            {
                _settings.IsExternalPlayer = false;
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void DeleteFromListTakesTheSelectedRowOffTheHistoryList()
        {
            string url = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
            var logic = _app.Get<VDHistoryTabLogic>("logicHistory");
            _app.Main.CacheManager.AddCacheItem("Cat", url);
            Wait.For(() => logic.HistoryItemsDataSource.Data.Any(h => h.Url == url));
            var list = _settings.ViewModeHistory == ExplorerMode.Tiles ? logic.HistoryList : logic.HistoryListTable;
            list.ItemAtIndex(logic.HistoryItemsDataSource.Data.FindIndex(h => h.Url == url)).MouseDown(new NSEvent { ClickCount = 1 });

            _app.App.SendAction(new Selector("RemoveHistoryClicked:"), _app.Main, _app.Main);

            Assert.DoesNotContain(_app.Main.CacheManager.CachedItems, c => c.PageURL == url);
            Assert.DoesNotContain(logic.HistoryItemsDataSource.Data, h => h.Url == url);
        }

        [Fact]
        public void ImportingTheUploadsAgainWithARefreshedTokenAddsNoSecondFeed()
        {
            _server.Page("https://www.googleapis.com/youtube/v3/channels?part=contentDetails&mine=true",
                "{\"items\":[{\"contentDetails\":{\"relatedPlaylists\":{\"uploads\":\"UUmine\"}}}]}", "application/json");
            string token = _settings.GoogleAccessToken;
            var app = _app.App;
            try
            {
                app.WhileModal = shown =>
                {
                    var menu = ((VDSettingsWindow)shown.WindowController).MainController;
                    app.SendAction(new Selector("GoIntegrationCommand:"), menu, menu);
                    var page = (SettingsIntegrationController)shown.ContentViewController;
                    NSButton Button(string name) => (NSButton)typeof(SettingsIntegrationController).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                    Button("chkYouTubeUploads").State = NSCellStateValue.On;
                    foreach (string refreshed in new[] { "first", "second" })
                    {
                        _settings.GoogleAccessToken = refreshed;
                        app.SendAction(new Selector("ImportYouTubeCommand:"), page, page);
                        Wait.For(() => Button("btnYouTubeImport").Enabled);
                    }
                };

                app.MainMenu.ItemAt(0).Submenu.PerformActionForItem(2);

                Assert.Single(FeedsManager.Instance.FeedDescriptions, f => f.Url.Contains("playlistId=UUmine&"));
            }
            finally
            {
                _settings.GoogleAccessToken = token;
                foreach (var feed in FeedsManager.Instance.FeedDescriptions.Where(f => f.Url.Contains("playlistId=UUmine&")).ToList())
                    FeedsManager.Instance.FeedDescriptions.Remove(feed);
            }
        }

        /// <summary>Runs a search job with YouTube the only site chosen and the service at the test's server.</summary>
        private void SearchYouTubeAlone(Action<VDSearchTabLogic> job)
        {
            string serverUrl = TalviNiaAPI.ServerUrl;
            TalviNiaAPI.ServerUrl = _server.Url("");
            var logic = _app.Get<VDSearchTabLogic>("logicSearch");
            var sites = (SearchSiteDataSource)typeof(VDSearchTabLogic).GetField("searchSitesDatasource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logic);
            var listed = sites.Data;
            var youTube = new APISite { title = "YouTube", logos = new APISiteLogos() };
            sites.Data = new System.Collections.Generic.List<SearchSiteModel> { new SearchSiteModel { Site = youTube, SourceSite = youTube, Selected = true } };
            try
            {
                job(logic);
            }
            finally
            {
                sites.Data = listed;
                TalviNiaAPI.ServerUrl = serverUrl;
            }
        }

        /// <summary>A right click on the task's row in the Download tab's list that shows.</summary>
        private void RightClickRow(VDDownloadTabLogic logic, DownloadTask task)
        {
            Wait.For(() => logic.DownloadDatasource.Data.Any(d => d.OriginalTask == task));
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
