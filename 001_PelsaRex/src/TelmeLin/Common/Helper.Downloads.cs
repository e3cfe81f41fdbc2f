using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.AutoUpdate;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.TalviNia;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using VD.Mac;

namespace TelmeLin.Common
{
	/// <summary>
	/// Downloads started without the save-as dialog (flash and batch downloads), the download the
	/// save-as dialog asked for, the output profiles, history and update checks.
	/// </summary>
	public static partial class Helper
	{
		// The number of connections a download uses.
		const int DownloadSegments = 2;

		#region Profiles

		/// <summary>
		/// A copy of the conversion profile used without asking: the one chosen last, else the
		/// default (the original format).
		/// </summary>
		public static VideoConversionProfile GetSilentConversionProfile ()
		{
			var manager = ConversionProfileManager.Instance;
			var profile = manager.FindById (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID)
				?? manager.FindById (ConversionProfileManager.DEFAULT_PROFILE_ID)
				?? manager.Profiles.FirstOrDefault ();
			return profile == null ? null : (VideoConversionProfile)profile.Clone ();
		}

		/// <summary>
		/// Fills the format list: a Video header with the video profiles used last, an Audio header
		/// with the audio ones, and the item that opens the profile chooser (represented by
		/// otherProfileId). With keepSelection the profile selected before (or, the first time,
		/// the one chosen last) is selected again.
		/// </summary>
		public static void LoadOutputProfiles (NSPopUpButton combo, NSFont font, string otherProfileId, bool keepSelection)
		{
			if (combo == null)
				return;
			var previous = combo.ItemCount > 0 && combo.SelectedItem?.RepresentedObject != null ? combo.SelectedItem.RepresentedObject.ToString () : null;
			var manager = ConversionProfileManager.Instance;
			var profiles = manager.FavoritesProfiles.ToList ();
			var current = manager.FindById (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID);
			if (current != null && !profiles.Any (p => p.Identity == current.Identity))
				profiles.Insert (0, current);

			// Disabled header rows stay disabled only with this off.
			combo.AutoEnablesItems = false;
			combo.Menu.RemoveAllItems ();
			var dark = IsInDarkMode;
			AddProfileSection (combo, LocExtension.GetString ("Video"), profiles.Where (p => !IsAudioProfile (p)), dark ? "video_dark" : "video_light", font);
			AddProfileSection (combo, LocExtension.GetString ("Audio"), profiles.Where (IsAudioProfile), dark ? "audio_dark" : "audio_light", font);
			combo.Menu.AddItem (NSMenuItem.SeparatorItem);
			var other = new NSMenuItem ();
			SetMenuNormalStyle (other, LocExtension.GetString ("OtherFormat"), font);
			other.RepresentedObject = (NSString)otherProfileId;
			combo.Menu.AddItem (other);

			if (!keepSelection)
				return;
			var wanted = previous ?? (current == null ? null : "profile_" + current.Identity);
			for (var i = 0; i < combo.ItemCount; i++) {
				var item = combo.ItemAtIndex (i);
				if (item.Enabled && item.RepresentedObject != null && item.RepresentedObject.ToString () == wanted) {
					combo.SelectItem (i);
					return;
				}
			}
		}

		static bool IsAudioProfile (VideoConversionProfile profile)
		{
			return profile.Identity.Contains ("Audio");
		}

		static void AddProfileSection (NSPopUpButton combo, string header, IEnumerable<VideoConversionProfile> profiles, string imageName, NSFont font)
		{
			var list = profiles.ToList ();
			if (list.Count == 0)
				return;
			var headerItem = new NSMenuItem ();
			SetMenuHeaderStyle (headerItem, header, font);
			combo.Menu.AddItem (headerItem);
			foreach (var profile in list) {
				var item = new NSMenuItem ();
				SetMenuNormalStyle (item, profile.Name, font);
				var image = NSImage.ImageNamed (imageName);
				image.Size = new CGSize (16, 16);
				item.Image = image;
				item.RepresentedObject = (NSString)("profile_" + profile.Identity);
				combo.Menu.AddItem (item);
			}
		}

		#endregion

		#region Downloads without a dialog

		/// <summary>
		/// The folder of one-click (flash) downloads.
		/// </summary>
		static string FlashFolder {
			get {
				var settings = ApplicationSettings.Instance;
				return !string.IsNullOrEmpty (settings.AutomaticDirectory) ? settings.AutomaticDirectory : settings.DefaultDirectory;
			}
		}

		/// <summary>
		/// Downloads the video of the page at url at once, with the profile chosen last, into the
		/// flash downloads folder.
		/// </summary>
		public static void FlashDownloadSingleItem (string url)
		{
			QueueDownload (url, FlashFolder, GetSilentConversionProfile (), true);
		}

		/// <summary>
		/// Downloads the videos at once, with the profile chosen last, into the flash downloads
		/// folder; with a playlistName, into a folder of that name there.
		/// </summary>
		public static void AddMultipleDownloads (IEnumerable<MovieInfo> videos, string playlistName = "")
		{
			if (videos == null)
				return;
			QueueDownloads (videos.ToList (), PlaylistFolder (FlashFolder, playlistName), GetSilentConversionProfile ());
		}

		static string PlaylistFolder (string folder, string playlistName)
		{
			if (string.IsNullOrEmpty (playlistName))
				return folder;
			var name = CleanFileName (playlistName);
			return string.IsNullOrEmpty (name) ? folder : Path.Combine (folder, name);
		}

		/// <summary>
		/// Queues a download of each video into the folder. The main controller does it when
		/// there is one, so the batch progress shows in its status bar.
		/// </summary>
		static void QueueDownloads (List<MovieInfo> videos, string folder, VideoConversionProfile profile)
		{
			var urls = videos.Where (v => v != null && !string.IsNullOrEmpty (v.LinkUrl)).Select (v => v.LinkUrl).ToList ();
			if (urls.Count == 0)
				return;
			Directory.CreateDirectory (folder);
			if (MainController != null) {
				MainController.DownloadPlaylistWithoutMerge (urls, folder, profile);
				return;
			}
			foreach (var url in urls)
				QueueDownload (url, folder, profile, true);
		}

		/// <summary>
		/// Resolves the page at url off the main thread for the video's title, then queues its
		/// download as folder/title with the profile. A page no resolver knows is logged.
		/// </summary>
		static void QueueDownload (string url, string folder, VideoConversionProfile profile, bool isAutomaticTask)
		{
			if (string.IsNullOrEmpty (url))
				return;
			System.Threading.Tasks.Task.Run (() => {
				var handler = url.GetHandlerByURL ();
				if (handler == null) {
					LogError (LocExtension.GetString ("UnableToObtainInitialInfo") + ": " + url);
					return;
				}
				string title = null;
				string extension = null;
				try {
					var resolver = (BaseResolver)Activator.CreateInstance (handler.Type);
					var info = resolver.GetInitialResourceInfo (new ResourceLocation (url), false, false);
					title = info?.Title;
					extension = GetDownloadExtension (info, profile);
				} catch (Exception ex) {
					LogError (LocExtension.GetString ("UnableToObtainInitialInfo") + ": " + url, ex);
					return;
				}
				var name = CleanFileName (title);
				if (string.IsNullOrEmpty (name))
					name = "UnknownVideoTitle_" + Guid.NewGuid ().ToString ("N").Substring (0, 8);
				Directory.CreateDirectory (folder);
				var target = Path.Combine (folder, name + extension);
				NSApplication.SharedApplication.BeginInvokeOnMainThread (() => {
					string unique;
					CheckForDuplicateDownloadTasks (target, url, true, out unique);
					TaskManager.Instance.AddDownloadTask (url, string.IsNullOrEmpty (unique) ? target : unique, DownloadSegments, profile,
						isAutomaticTask, string.Empty, handler, title ?? string.Empty);
				});
			});
		}

		/// <summary>
		/// Queues the download the save-as dialog was confirmed with: the chosen playlist videos
		/// into the chosen folder, else the page (or the one format picked) into the chosen file,
		/// with the chosen tags.
		/// </summary>
		static void StartSavedDownload (VDSaveAsController dialog)
		{
			var profile = dialog.ConversionProfile ?? GetSilentConversionProfile ();
			if (dialog.PlaylistVideos != null && dialog.PlaylistVideos.Count > 0) {
				QueueDownloads (dialog.SelectedPlaylistVideos, PlaylistFolder (dialog.CurrentlySelectedFolder, dialog.PlaylistName), profile);
				return;
			}
			var target = dialog.SaveLocation;
			Directory.CreateDirectory (Path.GetDirectoryName (target));
			Guid id;
			var info = dialog.ManualResourceInfo;
			if (info != null && info.Mirrors != null && info.Mirrors.Count > 0)
				id = TaskManager.Instance.AddDownloadTask (info.Mirrors [0].URL, dialog.VideoTitle, dialog.PageUrl, target, DownloadSegments, profile, false);
			else
				id = TaskManager.Instance.AddDownloadTask (dialog.PageUrl, target, DownloadSegments, profile, false, string.Empty, dialog.PageUrl.GetHandlerByURL (), dialog.VideoTitle);
			var tags = dialog.FileTags;
			var task = TaskManager.Instance.Tasks.OfType<DownloadTask> ().FirstOrDefault (t => t.Guid == id);
			if (task != null && tags.Count > 0)
				task.FileTags = tags;
		}

		/// <summary>
		/// Settles the closed captions of the YouTube video at url for the download being added,
		/// as the settings page chose. With "ask" the question window asks (Remember keeps the
		/// answer as the setting); when they are taken and the video has none in the preferred
		/// language, the language window lets the user pick one, unless the settings say to go on
		/// without. Audio profiles take none.
		/// </summary>
		static void SetClosedCaptionsChoice (NSStoryboard storyboard, string url, VideoConversionProfile profile)
		{
			var settings = ApplicationSettings.Instance;
			settings.DownloadClosedCaptionsImmediately = settings.DownloadClosedCaptions;
			settings.CCLanguageSelected = null;
			if (settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.NEVER || IsAudioProfile (profile) || url.GetHandlerByURL ()?.Name != "YouTube")
				return;
			var languages = new YouTubeResolver ().GetAvailableSubtitleLanguages (url);
			if (languages == null || languages.Count == 0)
				return;
			if (settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.ASK) {
				var question = LoadScene<SubtitlesQuestionWindow> (storyboard, "SubtitlesQuestionWindow", "SubtitlesQuestionController");
				if (question == null)
					return;
				var answer = RunModal (question) == (int)DialogResult.Ok ? ApplicationSettings.DownloadCCChoice.Yes : ApplicationSettings.DownloadCCChoice.NEVER;
				settings.DownloadClosedCaptionsImmediately = answer;
				if (((SubtitlesQuestionController)question.ContentViewController).Remember)
					settings.DownloadClosedCaptions = answer;
			}
			if (settings.DownloadClosedCaptionsImmediately == ApplicationSettings.DownloadCCChoice.Yes && settings.CCNoPreferredLanguage == ApplicationSettings.NoPreferredLanguageOption.ShowSubtitleLanguages
				&& !languages.Any (l => l.Code.TwoLetterISOLanguageName == settings.CCPreferredLanguage)) {
				var chooser = LoadScene<SubtitlesWindowController> (storyboard, "SubtitlesWindowController", "SubtitlesController");
				if (chooser == null)
					return;
				var controller = (SubtitlesController)chooser.ContentViewController;
				chooser.SetData (languages);
				if (RunModal (chooser) == 1000) {
					settings.CCLanguageSelected = controller.SelectedLanguage;
					if (controller.RememberLanguage)
						settings.CCPreferredLanguage = controller.SelectedLanguage;
				} else {
					settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
				}
			}
			settings.Save ();
		}

		/// <summary>
		/// The extension of the download of info with the profile, as the save-as dialog gives it:
		/// the best mirror's, or the profile's format when the profile converts to it.
		/// </summary>
		public static string GetDownloadExtension (InitialResourceInfo info, VideoConversionProfile profile)
		{
			var extension = BaseResolver.GetFileFormat (info?.MappedUrl, ConversionProfileManager.FindSuitableMirror (info?.Mirrors, profile, false).ToArray ());
			if (SupportedFormats.CanConvert (extension, profile))
				extension = "." + profile.FileFormat.TrimStart ('.');
			return extension;
		}

		/// <summary>
		/// The title as a file name: characters that can't be in one become '_'; empty when
		/// nothing but dots and spaces is left.
		/// </summary>
		static string CleanFileName (string title)
		{
			if (string.IsNullOrEmpty (title))
				return string.Empty;
			var invalid = Path.GetInvalidFileNameChars ();
			var chars = title.ToCharArray ();
			for (var i = 0; i < chars.Length; i++) {
				if (Array.IndexOf (invalid, chars [i]) >= 0 || chars [i] == '/' || chars [i] == '\\' || chars [i] == ':')
					chars [i] = '_';
			}
			var name = new string (chars).Trim ();
			return name.Trim ('.').Length == 0 ? string.Empty : name;
		}

		#endregion

		#region Duplicates

		/// <summary>
		/// Checks whether targetFile is taken: the file exists, or a
		/// download that has not failed writes to it or downloads url there. When it is taken,
		/// newFileName is a free name ("name (1).ext", ...) and: if silent, that name is used;
		/// else the user keeps both (the new name), replaces the file (empty newFileName) or
		/// cancels. Returns false when the download should not go on.
		/// </summary>
		public static bool CheckForDuplicateDownloadTasks (string targetFile, string url, bool silent, out string newFileName)
		{
			newFileName = string.Empty;
			if (string.IsNullOrEmpty (targetFile))
				return true;
			var tasks = TaskManager.Instance.Tasks.OfType<DownloadTask> ()
				.Where (t => t.Status != TaskStatus.Canceled && t.Status != TaskStatus.EndedWithError).ToList ();
			Func<string, bool> taken = file => {
				var folder = Path.GetDirectoryName (file);
				var name = Path.GetFileName (file);
				if (File.Exists (file))
					return true;
				return tasks.Any (t => !string.IsNullOrEmpty (t.SpecifiedTargetFile)
					&& string.Equals (Path.GetDirectoryName (t.SpecifiedTargetFile), folder, StringComparison.OrdinalIgnoreCase)
					&& (string.Equals (Path.GetFileName (t.SpecifiedTargetFile), name, StringComparison.OrdinalIgnoreCase)
						|| (!string.IsNullOrEmpty (url) && t.VideoPageUrl == url && t.Status != TaskStatus.Ended)));
			};
			if (!taken (targetFile))
				return true;

			var directory = Path.GetDirectoryName (targetFile) ?? string.Empty;
			var baseName = Path.GetFileNameWithoutExtension (targetFile);
			var extension = Path.GetExtension (targetFile);
			string unique;
			var copy = 1;
			do {
				unique = Path.Combine (directory, baseName + " (" + copy + ")" + extension);
				copy++;
			} while (taken (unique));

			if (silent) {
				newFileName = unique;
				return true;
			}
			var buttons = new List<string> { "Keep both", "Replace", LocExtension.GetString ("Cancel") };
			var answer = ShowConfirmationAlert (string.Format ("\"{0}\" already exists or is being downloaded. Keep both files (the new one as \"{1}\"), or replace it?",
				Path.GetFileName (targetFile), Path.GetFileName (unique)), NSAlertStyle.Warning, true, buttons);
			if (answer == 1000) {
				newFileName = unique;
				return true;
			}
			return answer == 1001;
		}

		#endregion

		#region History, feeds and updates

		/// <summary>
		/// Whether visited and downloaded videos may be added to the history: always in the first
		/// three days after the history started (or while it is empty), later only with the
		/// history feature of Plus.
		/// </summary>
		public static bool CanSaveHistory (VDMainController mainController)
		{
			var settings = ApplicationSettings.Instance;
			var cache = (mainController ?? MainController)?.CacheManager as TelmeLinCache;
			if (settings.LHDT == null || cache == null || cache.CachedItems == null || cache.CachedItems.Count == 0)
				return true;
			if ((DateTime.Now - settings.LHDT.Value).TotalDays < 3)
				return true;
			// Plus (or its trial) has the history feature.
			return FunctionalityManagementCore.Instance.Version != FunctionalityManagementCore.ApplicationVersion.Free;
		}

		/// <summary>
		/// The name of the site a feed comes from ("YouTube", "Vimeo", ...): the service's name
		/// for the site, else the feed's host without "www." and the top-level domain, capitalised.
		/// </summary>
		public static string GetSourceFromFeedUrl (string feedUrl)
		{
			if (string.IsNullOrEmpty (feedUrl))
				return string.Empty;
			try {
				var name = new TalviNiaAPI ().GetSiteNameByUrl (feedUrl);
				if (!string.IsNullOrEmpty (name))
					return name;
			} catch (Exception) {
				// The service could not be asked; the host names the site.
			}
			Uri uri;
			if (!Uri.TryCreate (feedUrl, UriKind.Absolute, out uri))
				return string.Empty;
			var host = uri.Host.StartsWith ("www.", StringComparison.OrdinalIgnoreCase) ? uri.Host.Substring (4) : uri.Host;
			if (host.IndexOf ("youtube", StringComparison.OrdinalIgnoreCase) >= 0)
				return "YouTube";
			var parts = host.Split ('.');
			var site = parts.Length >= 2 ? parts [parts.Length - 2] : host;
			return site.Length == 0 ? string.Empty : char.ToUpperInvariant (site [0]) + site.Substring (1);
		}

		static readonly object updateLock = new object ();
		static bool updateCheckRunning;

		/// <summary>
		/// Looks for a newer version of the app, on any thread and without telling when there is
		/// none. When there is one, the user is asked on the main thread whether to install it,
		/// and the update window downloads it.
		/// </summary>
		public static void RunUpdateCheck ()
		{
			lock (updateLock) {
				if (updateCheckRunning)
					return;
				updateCheckRunning = true;
			}
			System.Threading.Tasks.Task.Run (() => {
				try {
					var info = NSBundle.MainBundle.InfoDictionary;
					var currentVersion = info ["CFBundleShortVersionString"]?.ToString () + "." + info ["CFBundleVersion"]?.ToString ();
					string newVersion, urlTrial, url;
					if (!AutoUpdateUtility.UpdateAvailable (currentVersion, Platform.Mac, out newVersion, out urlTrial, out url))
						return;
					var downloadUrl = FunctionalityManagementCore.Instance.Version == FunctionalityManagementCore.ApplicationVersion.Trial ? urlTrial : url;
					NSApplication.SharedApplication.InvokeOnMainThread (() => {
						var answer = ShowConfirmationAlert (string.Format (LocExtension.GetString ("UpdateQuestion"), currentVersion, newVersion), NSAlertStyle.Informational, false);
						if (answer == 1001)
							return;
						LaunchUpdateWindow (downloadUrl, MainController?.Storyboard);
					});
				} catch (Exception ex) {
					LogError (LocExtension.GetString ("UpdateError"), ex);
				} finally {
					lock (updateLock)
						updateCheckRunning = false;
				}
			});
		}

		#endregion
	}
}
