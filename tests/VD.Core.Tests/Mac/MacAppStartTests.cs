using System.Linq;
using AppKit;
using TelmeLin;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Settings;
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
        public void StartsOnItsStoryboardAndOpensTheSettingsFromItsMenu()
        {
            // No update server is asked; Terminate first, so that Main returns once the app has started.
            ApplicationSettings.Instance.CheckForUpdates = 0;
            int logged = LogManager.Instance.Count;
            NSApplication.SharedApplication.Terminate(null);

            typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

            var app = NSApplication.SharedApplication;
            var appDelegate = (AppDelegate)app.Delegate;
            Assert.Same(app.MainWindow, appDelegate.MainController.View.Window);
            Assert.Equal("MenuQuit".GetString(), app.MainMenu.ItemAt(0).Submenu.ItemAt(10).Title);
            appDelegate.openSettings(app);
            Assert.DoesNotContain(LogManager.Instance.Skip(logged), l => l.Type == LogItemType.Error);
            ApplicationSettings.Instance.CheckForUpdates = 1;
        }
    }
}
