using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Mac;

namespace TelmeLin.Common
{
	/// <summary>
	/// The windows and dialogs the app opens. Each is a storyboard scene: a window controller
	/// whose window shows a content view controller, both made from the storyboard by their
	/// registered names. Dialogs run modally and return the code their controller ends them with;
	/// the save-as dialog and the profile chooser are sheets on the main window.
	/// </summary>
	public static partial class Helper
	{
		// Players are not modal: they are kept here until their window closes.
		static readonly List<NSWindowController> openWindows = new List<NSWindowController> ();

		#region Scenes

		/// <summary>
		/// Makes the scene: the window controller registered as windowControllerId, showing the
		/// controller registered as contentControllerId (or the one given), in the window given
		/// or a new one. The content is in the window before the window controller loads it, as a
		/// storyboard scene has it. Null when the storyboard has no such controllers.
		/// </summary>
		static T LoadScene<T> (NSStoryboard storyboard, string windowControllerId, string contentControllerId, NSViewController content = null, NSWindow window = null) where T : NSWindowController
		{
			storyboard = storyboard ?? MainController?.Storyboard ?? new NSStoryboard ();
			var windowController = storyboard.InstantiateControllerWithIdentifier (windowControllerId) as T;
			if (windowController == null) {
				LogError ("The window " + windowControllerId + " is missing from the storyboard.");
				return null;
			}
			content = content ?? storyboard.InstantiateControllerWithIdentifier (contentControllerId) as NSViewController;
			if (content == null) {
				LogError ("The view " + contentControllerId + " is missing from the storyboard.");
				return null;
			}
			window = window ?? new NSWindow ();
			window.ContentViewController = content;
			windowController.Window = window;
			windowController.WindowDidLoad ();
			return windowController;
		}

		/// <summary>
		/// Shows the scene's window modally (the modal session brings it up) and returns the code
		/// its controller stopped the session with; the window is closed then.
		/// </summary>
		static nint RunModal (NSWindowController windowController, NSWindow over = null)
		{
			var window = windowController.Window;
			var parent = over ?? MainController?.View?.Window;
			if (parent != null) {
				// Centred over the window it was opened from.
				var p = parent.Frame;
				var f = window.Frame;
				window.SetFrame (new CGRect (p.X + (p.Width - f.Width) / 2, p.Y + (p.Height - f.Height) / 2, f.Width, f.Height), true);
			}
			var result = NSApplication.SharedApplication.RunModalForWindow (window);
			windowController.Close ();
			return result;
		}

		/// <summary>
		/// Shows the scene's window as a sheet on parent; completion gets the code it ends with
		/// (EndSheet), after which the sheet is closed.
		/// </summary>
		static void RunSheet (NSWindow parent, NSWindowController sheet, Action<nint> completion)
		{
			parent.BeginSheet (sheet.Window, result => {
				try {
					completion (result);
				} finally {
					sheet.Close ();
				}
			});
		}

		/// <summary>
		/// Shows a window that is not modal and keeps its controller until the window closes.
		/// </summary>
		static void ShowNonModal (NSWindowController windowController)
		{
			lock (openWindows)
				openWindows.Add (windowController);
			windowController.Window.WillClose += (sender, e) => {
				lock (openWindows)
					openWindows.Remove (windowController);
			};
			windowController.ShowWindow (windowController);
		}

		#endregion

		#region Downloads

		/// <summary>
		/// Asks where and how to save the video at url (or the playlistVideos, saved in a folder
		/// named playlistName) in the save-as sheet on the main window; when the user saves, the
		/// download starts and the main controller is told. With the "show save dialog" setting
		/// off the download starts at once into the default folder, unless forceDialog.
		/// </summary>
		public static void LaunchSaveAsDialog (NSStoryboard storyboard, string url, VDMainController mainController, bool forceDialog = false, List<MovieInfo> playlistVideos = null, string playlistName = "")
		{
			mainController = mainController ?? MainController;
			if (mainController == null) {
				LogError ("The save dialog needs the main window.");
				return;
			}
			var profile = GetSilentConversionProfile ();
			if (playlistVideos == null || playlistVideos.Count == 0)
				SetClosedCaptionsChoice (storyboard, url, profile);
			if (!forceDialog && !ApplicationSettings.Instance.ShowSaveConfirmation) {
				if (playlistVideos != null && playlistVideos.Count > 0)
					QueueDownloads (playlistVideos, PlaylistFolder (ApplicationSettings.Instance.DefaultDirectory, playlistName), profile);
				else
					QueueDownload (url, ApplicationSettings.Instance.DefaultDirectory, profile, false);
				mainController.NotifySaveAsResult ();
				return;
			}
			var sheet = LoadScene<VDSaveAsWindowController> (storyboard, "VDSaveAsWindowController", "VDSaveAsController");
			if (sheet == null)
				return;
			var controller = sheet.ContentViewController as VDSaveAsController;
			sheet.SetData (profile, url, mainController, playlistVideos, playlistName ?? string.Empty);
			RunSheet (mainController.View.Window, sheet, result => {
				controller.SaveWindowState ();
				controller.DisposePlayer ();
				if (result != (nint)(long)NSModalResponse.OK)
					return;
				StartSavedDownload (controller);
				mainController.NotifySaveAsResult ();
			});
		}

		/// <summary>
		/// Asks where, in what profile and what part of the local file at filePath to convert, in
		/// the save-as sheet on the main window; when the user saves, the conversion is queued.
		/// </summary>
		public static void LaunchConvertDialog (VDMainController mainController, string filePath, VideoConversionProfile profile)
		{
			var sheet = LoadScene<VDSaveAsWindowController> (mainController.Storyboard, "VDSaveAsWindowController", "VDSaveAsController");
			if (sheet == null)
				return;
			var controller = sheet.ContentViewController as VDSaveAsController;
			sheet.SetDataForLocalFile (profile, filePath, mainController);
			RunSheet (mainController.View.Window, sheet, result => {
				controller.SaveWindowState ();
				controller.DisposePlayer ();
				if (result == (nint)(long)NSModalResponse.OK && controller.ConversionProfile != null)
					VD.Core.Tasks.TaskManager.Instance.AddConversionTask (filePath, controller.SaveLocation, controller.ConversionProfile, new VideoConverter (), false);
			});
		}

		/// <summary>
		/// Lets the user pick a conversion profile in the profile chooser, a sheet on the save-as
		/// dialog when one is given, else on the main window. The chosen profile goes to the
		/// save-as dialog, else to the main window's format list.
		/// </summary>
		public static void LaunchProfileChooser (VDMainController mainController, VDSaveAsController saveAsController)
		{
			mainController = mainController ?? saveAsController?.MainController ?? MainController;
			if (mainController == null && saveAsController == null) {
				LogError ("The profile chooser needs the main window or the save dialog.");
				return;
			}
			var storyboard = (saveAsController?.Storyboard) ?? mainController?.Storyboard;
			var sheet = LoadScene<ProfileChooserWindowController> (storyboard, "ProfileChooserWindowController", "ProfileChooserController");
			if (sheet == null)
				return;
			var chooser = sheet.ContentViewController as ProfileChooserController;
			sheet.MainController = saveAsController == null ? mainController : null;
			sheet.SaveAsController = saveAsController;
			var parent = saveAsController != null ? saveAsController.View.Window : mainController.View.Window;
			RunSheet (parent, sheet, result => {
				if (result != (nint)(long)NSModalResponse.OK)
					return;
				// The deepest column with a profile selected holds the choice.
				VideoConversionProfile profile = null;
				foreach (var chosen in new [] { chooser.ProfileSelectedRight, chooser.ProfileSelectedMiddle, chooser.ProfileSelectedLeft }) {
					profile = chosen == null ? null : ConversionProfileManager.Instance.FromProfileGroup (chosen.OriginalProfileGroup);
					if (profile != null)
						break;
				}
				if (profile == null)
					return;
				ApplicationSettings.Instance.ConversionProfileIdentify = profile.Identity;
				ApplicationSettings.Instance.Save ();
				if (saveAsController != null)
					saveAsController.ConversionProfile = profile;
				else
					mainController.ConversionProfile = profile;
			});
		}

		#endregion

		#region Players

		/// <summary>
		/// Plays the video of the page at url in the player window, or in the outside player
		/// when the settings ask for one.
		/// </summary>
		public static void LaunchPlayerWindow (NSStoryboard storyboard, string url)
		{
			if (string.IsNullOrEmpty (url))
				return;
			if (ApplicationSettings.Instance.IsExternalPlayer) {
				OpenWithDefaultApplication (url);
				return;
			}
			var player = LoadScene<VDPlayerWindow> (storyboard, "VDPlayerWindow", "VDPlayerController");
			if (player == null)
				return;
			player.SetData (url);
			ShowNonModal (player);
		}

		/// <summary>
		/// Opens the playlist player on the playlist at url (or on the pages in urls), titled with
		/// its title, source and icon; its videos can be downloaded from it.
		/// </summary>
		public static void LaunchPlaylistPlayerWindow (NSStoryboard storyboard, string url, string title, string source, NSImage icon, VDMainController mainController, List<string> urls = null)
		{
			if (string.IsNullOrEmpty (url) && (urls == null || urls.Count == 0))
				return;
			var player = LoadScene<VDPlaylistPlayerWindow> (storyboard, "VDPlaylistPlayerWindow", "VDPlaylistPlayerController");
			if (player == null)
				return;
			player.SetData (url, title, source, icon, mainController ?? MainController, urls);
			ShowNonModal (player);
		}

		#endregion

		#region Settings and profiles

		/// <summary>
		/// Opens the settings window on its menu page, modally. The main controller is told of
		/// changes that affect it (language, feed interval).
		/// </summary>
		public static void LaunchSettingsWindow (NSStoryboard storyboard, VDMainController mainController)
		{
			OpenSettings (storyboard, mainController, false);
		}

		/// <summary>
		/// Opens the settings window on the profiles page with a new custom profile started.
		/// </summary>
		public static void LaunchCreateCustomProfile (VDMainController mainController)
		{
			mainController = mainController ?? MainController;
			OpenSettings (mainController?.Storyboard, mainController, true);
		}

		static void OpenSettings (NSStoryboard storyboard, VDMainController mainController, bool forCustomProfile)
		{
			storyboard = storyboard ?? mainController?.Storyboard ?? new NSStoryboard ();
			var settings = storyboard.InstantiateControllerWithIdentifier ("VDSettingsWindow") as VDSettingsWindow;
			if (settings == null) {
				LogError ("The settings window is missing from the storyboard.");
				return;
			}
			settings.StoryBoard = storyboard;
			settings.MainWindowController = mainController ?? MainController;
			settings.ForCustomProfile = forCustomProfile;
			var window = new VDSettingsWnd (IntPtr.Zero);
			window.ContentViewController = settings.MainController;
			settings.Window = window;
			settings.WindowDidLoad ();
			RunModal (settings);
			ConversionProfileManager.Instance.CallFavoritesChanged ();
		}

		/// <summary>
		/// Opens the advanced settings of the conversion profile with the identity, modally; its
		/// changes are saved when the window closes.
		/// </summary>
		public static void LaunchProfileAdvanced (NSStoryboard storyboard, string profileIdentity)
		{
			var window = LoadScene<ProfileAdvancedWindow> (storyboard, "ProfileAdvancedWindow", "ProfileAdvancedController");
			if (window == null)
				return;
			window.ProfileIdentity = profileIdentity;
			RunModal (window);
			ConversionProfileManager.Instance.UpdateCustomAndFavoritesProfiles ();
			ConversionProfileManager.Instance.CallFavoritesChanged ();
		}

		#endregion

		#region Licence, updates and about

		/// <summary>
		/// Tells what the feature needs TelmeLin Plus for (numberOfItems is the limit it refers
		/// to, when it has one). Choosing Upgrade opens the licence window.
		/// </summary>
		public static void ShowPlusFeaturesRequired (NSStoryboard storyboard, PlusFeatureWarnings feature, int? numberOfItems = null)
		{
			var window = LoadScene<PlusFeaturesWindow> (storyboard, "PlusFeaturesWindow", "PlusFeaturesController");
			if (window == null)
				return;
			// Run modally: the controller stops the session with 1000 for Upgrade and 1001 for
			// Later when it has no main controller to end a sheet on.
			window.SetData (feature, numberOfItems, null);
			var result = RunModal (window);
			if (result != 1000)
				return;
			var upgraded = LaunchUpgradeWindow (storyboard);
			MainController?.ToggleUpgradeMenu (upgraded);
		}

		/// <summary>
		/// Opens the licence window, where a key is entered, bought or a trial asked for. True
		/// when a key was activated (the window ends with 100).
		/// </summary>
		public static bool LaunchUpgradeWindow (NSStoryboard storyboard)
		{
			var window = LoadScene<LicenseWindowController> (storyboard, "LicenseWindowController", "LicenseController");
			if (window == null)
				return false;
			return RunModal (window) == 100;
		}

		/// <summary>
		/// Shows the version and licence. When the user chooses to enter a licence there (the
		/// window ends with 100), the licence window opens.
		/// </summary>
		public static void LaunchAboutWindow (NSStoryboard storyboard)
		{
			var window = LoadScene<AboutWindowController> (storyboard, "AboutWindowController", "AboutViewController");
			if (window == null)
				return;
			if (RunModal (window) != 100)
				return;
			var upgraded = LaunchUpgradeWindow (storyboard);
			MainController?.ToggleUpgradeMenu (upgraded);
		}

		/// <summary>
		/// Downloads the installer of the new version at url with progress. When it is
		/// downloaded, the installer is opened and the app quits so that it can be replaced.
		/// </summary>
		public static void LaunchUpdateWindow (string url, NSStoryboard storyboard)
		{
			var window = LoadScene<UpdateWindowController> (storyboard, "UpdateWindowController", "UpdateController");
			if (window == null)
				return;
			var controller = window.ContentViewController as UpdateController;
			window.SetData (url);
			if (RunModal (window) != (int)DialogResult.OK)
				return;
			if (string.IsNullOrEmpty (controller.InstallerPath) || !File.Exists (controller.InstallerPath)) {
				ShowAlert (LocExtension.GetString ("UpdateError"), NSAlertStyle.Critical);
				return;
			}
			OpenWithDefaultApplication (controller.InstallerPath);
			NSApplication.SharedApplication.Terminate (NSApplication.SharedApplication);
		}

		/// <summary>
		/// Opens the problem report form, modally; it sends the report itself.
		/// </summary>
		public static void LaunchBugReportWindow (NSStoryboard storyboard)
		{
			var window = LoadScene<BugReportWindowController> (storyboard, "BugReportWindowController", "BugReportController");
			if (window == null)
				return;
			RunModal (window);
		}

		#endregion

		#region Sign-in and sharing

		/// <summary>
		/// Signs the user in to Facebook, Twitter or YouTube in the sign-in window (modal, over
		/// parent or the main window). Returns the Facebook access token, the Twitter callback
		/// address or the YouTube code; empty when the user cancelled or sign-in failed.
		/// </summary>
		public static string LaunchAuthWindow (NSStoryboard storyboard, WebAuthenticationType type, NSWindow parent = null)
		{
			var window = LoadScene<AuthWindowController> (storyboard, "AuthWindowController", "AuthController");
			if (window == null)
				return string.Empty;
			var controller = window.ContentViewController as AuthController;
			window.SetProviderType (type);
			var result = RunModal (window, parent);
			if (result != (nint)(long)NSAlertButtonReturn.Third)
				return string.Empty;
			return controller.ResponseData ?? string.Empty;
		}

		/// <summary>
		/// Shares the page at url on Facebook in the sign-in window's share page. True when it
		/// was posted.
		/// </summary>
		public static bool LaunchPostToFacebookWindow (NSStoryboard storyboard, string url)
		{
			var window = LoadScene<AuthWindowController> (storyboard, "AuthWindowController", "AuthController");
			if (window == null)
				return false;
			window.SetFacebookPost (url);
			return RunModal (window) == (nint)(long)NSAlertButtonReturn.Third;
		}

		/// <summary>
		/// Lets the user tweet about the video (or playlist) at url. True when it was tweeted.
		/// </summary>
		public static bool LaunchPostToTwitterWindow (NSStoryboard storyboard, string url, bool isPlaylist)
		{
			var window = LoadScene<TwitterPostWindowController> (storyboard, "TwitterPostWindowController", "TwitterPostController");
			if (window == null)
				return false;
			window.SetData (url, isPlaylist);
			return RunModal (window) == (int)DialogResult.Yes;
		}

		/// <summary>
		/// A site (websiteTitle) needs the user signed in to give the video: asks whether to open
		/// its page at url in the Web tab to sign in, unless the user chose to always do so. Returns
		/// 1000 when the page was opened, 1001 when not.
		/// </summary>
		public static nint LaunchAuthBrowserQuestion (NSStoryboard storyboard, string url, string websiteTitle)
		{
			nint result = 1000;
			if (!ApplicationSettings.Instance.DownloadPrivateVideosWithBrowser) {
				var window = LoadScene<BrowserAuthQuestionWindow> (storyboard, "BrowserAuthQuestionWindow", "BrowserAuthQuestionController");
				if (window == null)
					return 1001;
				window.WebSiteTitle = websiteTitle;
				result = RunModal (window);
			}
			if (result != 1000)
				return 1001;
			if (MainController == null || LogicBrowser == null) {
				OpenWithDefaultApplication (url);
				return result;
			}
			// The Web tab
			MainController.SelectTab (3);
			LogicBrowser.GoUrlForAuth (url);
			return result;
		}

		#endregion
	}
}
