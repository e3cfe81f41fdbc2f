using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using TelmeLin;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Mac
{
    [CollectionDefinition("mac app", DisableParallelization = true)]
    public class MacAppCollection
    {
    }

    [Collection("mac app")]
    public class MacAppStartTests
    {
        [Fact]
        public void StartsOnItsStoryboardOpensItsSettingsAndDownloadsFromItsDownloadTab()
        {
            // No update server is asked; Terminate first, so that Main returns once the app has started.
            var settings = ApplicationSettings.Instance;
            settings.CheckForUpdates = 0;
            int logged = LogManager.Instance.Count;
            NSApplication.SharedApplication.Terminate(null);

            typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

            var app = NSApplication.SharedApplication;
            var appDelegate = (AppDelegate)app.Delegate;
            var main = appDelegate.MainController;
            Assert.Same(app.MainWindow, main.View.Window);
            Assert.Equal("MenuQuit".GetString(), app.MainMenu.ItemAt(0).Submenu.ItemAt(10).Title);
            appDelegate.openSettings(app);
            Assert.DoesNotContain(LogManager.Instance.Skip(logged), l => l.Type == LogItemType.Error);

            // A link typed into the Download tab and downloaded with its button, saved without the dialog.
            string pageUrl = "http://vk.com/video1_" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string defaultDirectory = settings.DefaultDirectory;
            Directory.CreateDirectory(folder);
            settings.DefaultDirectory = folder;
            settings.ShowSaveConfirmation = false;
            try
            {
                using (var server = new WebServer())
                {
                    server.Page(pageUrl, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat</a></div>"
                        + "<script>var p = {\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>");
                    server.File("http://vk.example/720.mp4", new byte[1000]);
                    server.UseAsProxy();
                    var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                    ((VDTextBox)typeof(VDMainController).GetProperty("txtTabDownload1", flags).GetValue(main)).StringValue = pageUrl;

                    typeof(VDMainController).GetMethod("MainDownloadAction_Download", flags).Invoke(main, new object[] { main });

                    DownloadTask task = null;
                    MacJobsTests.WaitFor(() => (task = TaskManager.Instance.Tasks.OfType<DownloadTask>().FirstOrDefault(t => t.VideoPageUrl == pageUrl)) != null);
                    MacJobsTests.WaitFor(() => task.Status == TaskStatus.Ended);
                    Assert.Equal(1000, new FileInfo(task.ResultFile).Length);
                    Assert.Equal(folder, Path.GetDirectoryName(task.ResultFile));
                }
            }
            finally
            {
                settings.DefaultDirectory = defaultDirectory;
                settings.ShowSaveConfirmation = true;
                settings.CheckForUpdates = 1;
                Directory.Delete(folder, true);
            }
        }
    }
}
