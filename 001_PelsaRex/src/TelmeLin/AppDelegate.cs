/*
 * Runs the macOS application lifecycle and routes menu and status-bar actions to the main
 * controller and to the helper windows. At launch it sets the tooltip delay, resets per-run
 * settings, finds the main controller inside the window's split view, localizes the status-bar
 * menu and attaches it, and starts an hourly update check. The mainController and mainWindow
 * fields are filled lazily by SetMainController, which many actions call first because the main
 * window may not exist yet. On termination it deletes cached images, may clear finished downloads,
 * and runs any configured exit command.
 */
using System;
using System.Diagnostics;
using System.IO;
using AppKit;
using Foundation;
using VD.Core.AutoUpdate;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Settings;
using TelmeLin.Common;

namespace TelmeLin
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Cached window and controller; assigned only in SetMainController and null until a main
		/// window has been found.
		/// </summary>
		VDMainController mainController;
		NSWindow mainWindow;
		NSStatusItem statusIcon;
		public VDMainController MainController {
			get {
				return mainController;
			}
		}

		[Outlet]
		NSMenu SystemBarMenu { get; set; }

		/// <summary>
		/// Returns at once when both fields are cached, and leaves them unchanged when there is no
		/// main window. It expects the window's content to be a VDSplitViewController whose first
		/// child is the VDMainController, and hands that controller back to the split view.
		/// </summary>
		void SetMainController ()
		{
			if (mainWindow != null && mainController != null)
				return;

			mainWindow = NSApplication.SharedApplication.MainWindow;
			if (mainWindow == null)
				return;
			VDSplitViewController splitController = NSApplication.SharedApplication.MainWindow.ContentViewController as VDSplitViewController;
			mainController = splitController.ChildViewControllers [0] as VDMainController;
			splitController.MainController = mainController;
		}

        public override void DidFinishLaunching (NSNotification notification)
		{ 
			// NSInitialToolTipDelay is in milliseconds, so tooltips appear after 2.1 seconds for
			// this app.
			NSUserDefaults.StandardUserDefaults.SetValueForKey (new NSNumber (2100), new NSString ("NSInitialToolTipDelay"));
			// Cleared at every launch so that WillTerminate only runs a command set during this
			// session.
			ApplicationSettings.RunOnExit = string.Empty;
            ApplicationSettings.Instance.RewindUpgradeShown = false;
			SetMainController ();
			LocalizeSystemBarMenu ();
			//Create the Statusbar item
			statusIcon = NSStatusBar.SystemStatusBar.CreateStatusItem (NSStatusItemLength.Square);
			statusIcon.Menu = this.SystemBarMenu;
			statusIcon.Button.Image = NSImage.ImageNamed ("Icon_16x16");
			// The callback reads CheckForUpdates on every hourly tick, so switching updates off in
			// settings takes effect without a restart.
			var updateTimer = new PclTimer (TimeSpan.FromHours (1), () => {
				if(ApplicationSettings.Instance.CheckForUpdates == 1) {
					Helper.RunUpdateCheck ();
				}
			}, false);
			updateTimer.Start ();
			// One check also runs right away, separate from the timer.
			if (ApplicationSettings.Instance.CheckForUpdates == 1) {
				Helper.RunUpdateCheck ();
			}
		}

		/// <summary>
		/// Titles are set by position, and indices 2 and 5 are skipped. Reordering the storyboard
		/// menu means updating these indices.
		/// </summary>
		private void LocalizeSystemBarMenu()
		{
			SystemBarMenu.ItemAt (0).Title = LocExtension.GetString ("CheckForUpdates");
			SystemBarMenu.ItemAt (1).Title = LocExtension.GetString ("VisitOurWebsite");
			SystemBarMenu.ItemAt (3).Title = LocExtension.GetString ("SettingsMac") + "...";
			SystemBarMenu.ItemAt (4).Title = LocExtension.GetString ("ShowHideWindow");
			SystemBarMenu.ItemAt (6).Title = LocExtension.GetString ("MenuQuit");
		}

		/// <summary>
		/// Thumbnails are removed first; finished downloads are cleared and saved only when the
		/// setting asks for it; then the exit command runs.
		/// </summary>
		public override void WillTerminate (NSNotification notification)
		{
			CleanThumbnails ();
			if (ApplicationSettings.Instance.ClearFinishedDownloadsOnRestart) {
				CompletedOperationsManager.Instance.CompletedOperations.Clear ();
				CompletedOperationsManager.Instance.Save ();
			}
			if (!String.IsNullOrEmpty (ApplicationSettings.RunOnExit)) {
				// A failing exit command is ignored so that quitting still completes.
				try {
					Process.Start (ApplicationSettings.RunOnExit);
				} catch {
				}
			}

		}

		/// <summary>
		/// Deletes .jpg, .jpeg and .png files at the top level of LocalAppData (the extension is
		/// lowercased first, so "Cover.JPG" goes and "notes.txt" stays), then every file in the
		/// Thumbnails subfolder whatever its type. Each failed delete is ignored.
		/// </summary>
		void CleanThumbnails ()
		{
			//In root
			var LfDir = ApplicationSettings.LocalAppData;
			var jpgs = Directory.GetFiles (LfDir);
			foreach (var file in jpgs) {
				var extension = Path.GetExtension (file);
				if (!String.IsNullOrEmpty (extension)) {
					extension = extension.ToLower ();
					if (extension == ".jpg" || extension == ".jpeg" || extension == ".png") {
						try {
							File.Delete (file);
						} catch {
						}
					}
				}
			}
			var thumbsDir = Path.Combine (ApplicationSettings.LocalAppData, "Thumbnails");
			if (Directory.Exists (thumbsDir)) {
				//In thumbnails folder
				var thumbs = Directory.GetFiles (thumbsDir);
				foreach (var item in thumbs) {
					try {
						File.Delete (item);
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Like most actions here, it does nothing when sender is null; internal callers pass this
		/// to get past the check.
		/// </summary>
		[Action ("showEventsList:")]
		public void showEventsList (NSObject sender)
		{
			if (sender == null)
				return;
			mainController.ToggleLogList ();
		}

		[Action ("changeTab:")]
		public void changeTab (NSObject sender)
		{
			var menuItem = sender as NSMenuItem;
			// Clears the check state on items 2 to 8 of the fourth top-level menu's submenu, then
			// checks the chosen item. Its Tag is passed on as the tab to select.
			for (int i = 2; i < 9; i++) {
				NSApplication.SharedApplication.MainMenu.ItemAt (3).Submenu.ItemAt (i).State = 0;
			}
			menuItem.State = NSCellStateValue.On;
			mainController.SelectTab (menuItem.Tag);
		}

		[Action ("openSettings:")]
		public void openSettings (NSObject sender)
		{
			if (sender == null)
				return;
			Helper.LaunchSettingsWindow (mainController.Storyboard, mainController);
		}

		[Action ("close:")]
		public void Close (NSObject sender)
		{

			if (NSApplication.SharedApplication.MainWindow == null)
				return;
			// When the main split view is showing, DefaultCloseAction decides between quitting,
			// hiding and asking. Any other main window is simply closed.
			if (NSApplication.SharedApplication.MainWindow.ContentViewController is VDSplitViewController) {
				if (ApplicationSettings.Instance.DefaultCloseAction == ApplicationSettings.CloseActions.Quit) {
					NSApplication.SharedApplication.Terminate (this);
				} else if (ApplicationSettings.Instance.DefaultCloseAction == ApplicationSettings.CloseActions.MinimizeToTray) {
					NSApplication.SharedApplication.Hide (this);
				} else {
					var result = Helper.ShowConfirmationAlert (LocExtension.GetString ("CloseApplicationWarning"), NSAlertStyle.Informational);
					// 1000 (NSAlertButtonReturn.First, Yes) quits; 1001 (NSAlertButtonReturn.Second, No) hides.
					if (result == 1001) {
						NSApplication.SharedApplication.Hide (this);
					    return;
					}
					// A result other than 1000 or 1001 leaves the app running.
					if (result == 1000)
						NSApplication.SharedApplication.Terminate (this);
				}
			} else {
				NSApplication.SharedApplication.MainWindow.Close ();
			}
		}

		[Action ("checkUpdates:")]
		public void checkUpdates (NSObject sender)
		{
			if (sender == null)
				return;
			// Short version plus build number, e.g. "2.1" and "45" give "2.1.45". A missing key
			// adds nothing, because a null string concatenates as empty.
			var currentVersion = NSBundle.MainBundle.InfoDictionary ["CFBundleShortVersionString"]?.ToString () + "." + NSBundle.MainBundle.InfoDictionary ["CFBundleVersion"]?.ToString ();
			var newVersion = string.Empty;
			var url = string.Empty;
			var urlTrial = String.Empty;
			if (!VD.Core.AutoUpdate.AutoUpdateUtility.UpdateAvailable (currentVersion, Platform.Mac, out newVersion, out urlTrial, out url)) {
				Helper.ShowAlert (VD.Core.Localization.LocExtension.GetString ("LatestVersionAlreadyInstalled"), NSAlertStyle.Informational);
				return;
			}
			var result = Helper.ShowConfirmationAlert(string.Format(VD.Core.Localization.LocExtension.GetString("UpdateQuestion"), currentVersion, newVersion), NSAlertStyle.Informational);
			if (result == 1001) {
				return;
			}
			// Trial builds are sent to the trial download URL, and all other builds to the regular
			// one.
			Helper.LaunchUpdateWindow (FunctionalityManagementCore.Instance.Version == FunctionalityManagementCore.ApplicationVersion.Trial ? urlTrial : url, mainController.Storyboard);
		}

		[Action ("upgradeToPlus:")]
		public void upgradeToPlus (NSObject sender)
		{
			if (sender == null)
				return;
			// mainController is null when no main window exists; the helper then finds the storyboard.
			SetMainController ();
			// mainController may be null here; ToggleUpgradeMenu is told whether the upgrade went
			// through only when a controller exists.
			var upgraded = Helper.LaunchUpgradeWindow (mainController?.Storyboard);
			if (mainController != null) {
				mainController.ToggleUpgradeMenu (upgraded);
			}
		}

		[Action ("downloadLatest:")]
		public void downloadLatest (NSObject sender)
		{
			if (sender == null)
				return;
			var currentVersion = NSBundle.MainBundle.InfoDictionary ["CFBundleShortVersionString"]?.ToString () + "." + NSBundle.MainBundle.InfoDictionary ["CFBundleVersion"]?.ToString ();
			var newVersion = string.Empty;
			var url = string.Empty;
			var urlTrial = string.Empty;
			// Only the out URLs are used here. The chosen one is opened whether or not a newer
			// version was reported.
			AutoUpdateUtility.UpdateAvailable (currentVersion, Platform.Mac, out newVersion, out urlTrial, out url);
			Helper.OpenWithDefaultApplication (FunctionalityManagementCore.Instance.Version == FunctionalityManagementCore.ApplicationVersion.Trial ? urlTrial : url);
		}

		/// <summary>
		/// Replace is case-sensitive, so only these three placeholder spellings are filled. With
		/// culture "de", "{lang}" becomes "de".
		/// </summary>
		string EmbedLang(string src)
		{
			return src.Replace ("{lang}", LocalizationManager.UICulture.TwoLetterISOLanguageName)
			          .Replace ("{LANG}", LocalizationManager.UICulture.TwoLetterISOLanguageName)
					  .Replace ("{LANGUAGE}", LocalizationManager.UICulture.TwoLetterISOLanguageName);
		}

		[Action("launchUrl:")]
		public  void launchUrl (NSObject sender)
		{
			var menuItem = sender as NSMenuItem;
			var url = String.Empty;
			// The menu item's Tag picks the link. Tags 5 and 7 use fixed addresses, the others get
			// the UI language inserted, and unknown tags fall back to the site root, so url is
			// never empty.
			switch (menuItem.Tag) {
				case 1:
					url = EmbedLang("http://videoapp.example/translate");
					break;
				case 2:
					url = EmbedLang("http://videoapp.example/newsletter");
					break;
				case 3:
					url = EmbedLang("http://videoapp.example/updates-twitter");
                    break;
				case 4:
					url = EmbedLang("http://videoapp.example/updates-facebook");
					break;
				case 5:
					url = "https://videoapp.example/whats-new/";
					break;
				case 6:
					url = EmbedLang("http://videoapp.example/documentation");
					break;
				case 7:
					url = "http://videoapp.example";
					break;
				default:
					url = "http://videoapp.example";
					break;
			}
			if (!String.IsNullOrEmpty (url)) {
				Helper.OpenWithDefaultApplication (url);
			}
		}

		[Action ("CheckForUpdates:")]
		void CheckForUpdates (NSObject sender)
		{
			if (sender == null)
				return;
			SetMainController ();
			// Passes this as the sender so that checkUpdates gets past its null check.
			checkUpdates (this);
		}

		[Action ("OpenAboutCommand:")]
		void OpenAboutCommand (NSObject sender)
		{
			if (sender == null)
				return;
			SetMainController ();
			// The About window needs the main controller's storyboard, so nothing opens when no
			// main window exists.
			if (mainController == null)
				return;
			Helper.LaunchAboutWindow (mainController.Storyboard);
		}

		[Action ("OpenBugReport:")]
		void OpenBugReport (NSObject sender)
		{
			// There is no sender check here; with no main controller a null storyboard is passed.
			SetMainController ();
			Helper.LaunchBugReportWindow (mainController?.Storyboard);
		}

		[Action ("QuitVDownloder:")]
		void QuitVDownloder (NSObject sender)
		{
			if (sender == null)
				return;
			NSApplication.SharedApplication.Terminate (this);
		}

		[Action ("ShowHideWindow:")]
		void ShowHideWindow (NSObject sender)
		{
			if (sender == null)
				return;
			SetMainController ();
			if (mainWindow == null)
				return;
			// Toggles between minimized and restored; the window is never hidden.
			if (mainWindow.IsMiniaturized) {
				mainWindow.Deminiaturize (this);
				return;
			}
			mainWindow.Miniaturize (this);
		}

		[Action ("ShowPreferences:")]
		void ShowPreferences (NSObject sender)
		{
			if (sender == null)
				return;
			SetMainController ();
			if (mainController == null)
				return;
			// The main window is restored and brought to the front before the settings window
			// opens.
			if (mainWindow.IsMiniaturized) {
				mainWindow.Deminiaturize (this);
			}
			mainWindow.MakeKeyAndOrderFront (this);
			openSettings (this);
		}

		[Action ("VisitOurWebsite:")]
		void VisitOurWebsite (NSObject sender)
		{
			if (sender == null)
				return;
			Helper.OpenWithDefaultApplication ("http://videoapp.example");
		}

		/// <summary>
		/// Disposes the menu outlet and clears it so it cannot be used again.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (SystemBarMenu != null) {
				SystemBarMenu.Dispose ();
				SystemBarMenu = null;
			}
		}
	}
}
