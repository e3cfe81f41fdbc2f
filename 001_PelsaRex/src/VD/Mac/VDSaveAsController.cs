/*
 * Runs a sheet that asks where and how to save a web download, a playlist download or a local-file
 * conversion. It covers the conversion profile, file name or name pattern, destination folder,
 * Finder tags, an optional trim range and, for playlists, which videos to include. For a URL,
 * setting PageUrl and ConversionProfile in either order calls StartResolving, which resolves
 * resource info on a background task and then fills the controls in LoadInfo on the main thread. A
 * local file goes through SetConversionData, and a playlist goes through PlaylistVideos plus the
 * pattern-editing branch of StartResolving. The folder popup cmbWhere, a sidebar outline and three
 * Finder-style columns are kept in step through SelectFolderInWhere and FolderSelected.
 * ConfirmDialog validates the choices, writes trim timelines into the profile, records the folder
 * as a favourite and ends the sheet with OK, after which callers read SaveLocation, FileTags,
 * ManualResourceInfo and SelectedPlaylistVideos.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppKit;
using AVFoundation;
using AVKit;
using CoreGraphics;
using CoreMedia;
using Foundation;
using VD.Core;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using VD.Mac;
using VD.Mac.CollectionViews;
using VD.Mac.CollectionViews.FinderFolders;
using VD.Mac.CollectionViews.SavePlaylistVideo;
using VD.Mac.CollectionViews.Tags;
using VD.Mac.Common;
using VD.Mac.SubclassedControls;
using TelmeLin;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Convert;
using Helper = TelmeLin.Common.Helper;
using Utils = VD.Core.Helpers.Utils;

namespace VD.Mac {
	/// <summary>
	/// Registered under this name so a storyboard can create the controller through the IntPtr
	/// constructor. All control setup therefore waits for ViewDidLoad, when the outlets are
	/// connected.
	/// </summary>
	[Register("VDSaveAsController")]
	public class VDSaveAsController : NSViewController {
		/// <summary>
		/// Backing store for ConversionProfile; its setter has side effects, so assign through the
		/// property and not through this field.
		/// </summary>
		private VideoConversionProfile conversionProfile;
		/// <summary>
		/// Only ever OR-ed with true in the ConversionProfile setter, so once an audio profile has
		/// been set it stays true for the controller's lifetime.
		/// </summary>
		bool targetIsAudio;
		/// <summary>
		/// Handler found by ResolveURL for PageUrl; GetFileName reads its Name for the %source
		/// token.
		/// </summary>
		VideoDownloadHandler resolvedHandler;
		/// <summary>
		/// True only after ResolveURL obtained info with a MappedUrl; LoadInfo shows the error view
		/// while it is false.
		/// </summary>
		bool resolved;
		/// <summary>
		/// Result of resolving PageUrl. Staying null is what lets the ConversionProfile setter
		/// start resolving, and ConfirmDialog may narrow its Mirrors to one entry.
		/// </summary>
		InitialResourceInfo resourceInfo;
		string pageUrl;
		string videoTitle;
		/// <summary>
		/// Message of the last resolver exception; LoadInfo shows it in place of the generic
		/// "unable to obtain info" text.
		/// </summary>
		string lastError;
		AVPlayer videoPlayer;
		bool viewLoaded;
		string playlistName;
		bool playlistVideosLoaded;
		List<MovieInfo> playlistVideos;
		/// <summary>
		/// Format popup item to fall back to when a choice is rejected (the Other entry or a locked
		/// premium profile); it is updated only when a selection is accepted.
		/// </summary>
		NSMenuItem previouslySelectedFormatItem;
		/// <summary>
		/// Raised while the format popup is being reverted in code, so that a
		/// FormatSelected_Command arriving meanwhile is consumed, and the flag cleared, instead of
		/// being processed.
		/// </summary>
		bool overrideFormatSelection;
		SavePlaylistVideoDataSource playlistVideosDatasource;
		List<OSLocation> systemFavorites;
		TagsDataSource tagsDatasource;
		List<TagView> tagColorViews = new List<TagView>();
		/// <summary>
		/// Window frames snapshot in ViewDidAppear; SetPlayerUrl resizes back to one of them when
		/// the preview player is installed.
		/// </summary>
		CGRect fileFrame;
		CGRect trimFrame;
		/// <summary>
		/// Last known slider knob positions, compared in the slider handler to tell whether the
		/// start or the end knob moved.
		/// </summary>
		int currentTrimStart;
		int currentTrimEnd;
		/// <summary>
		/// True while the AVPlayerView trimming UI is open; MainTabView_DidSelect keeps the trim
		/// button hidden during that time.
		/// </summary>
		bool isInTrimMode;
		/// <summary>
		/// One-second timer that calls CheckLoop; InitTrimLoopTimer replaces it each time a player
		/// is created.
		/// </summary>
		PclTimer loopTimer;
		/// <summary>
		/// Menu items kept so ViewWillLayout can swap their icons between light and dark variants;
		/// FillWhere sets them.
		/// </summary>
		NSMenuItem folderDisk;
		NSMenuItem folderDesktop;
		NSMenuItem folderHome;
		NSMenuItem folderDownloads;
		/// <summary>
		/// Tracks whether ExpandCollapseWindow has grown the window; the tab switch handler
		/// collapses first so the fixed size changes apply to the base frame.
		/// </summary>
		bool windowExpanded;
		FoldersDataSource foldersDataSource;
		FinderFolderDataSource foldersLeftDataSource;
		FinderFolderDataSource foldersMiddleDataSource;
		FinderFolderDataSource foldersRightDataSource;
		/// <summary>
		/// Set while FolderSelected shifts the columns left, so that selection callbacks raised by
		/// the SelectionIndexes assignments do not trigger another cascade.
		/// </summary>
		bool manuallySelecting;
		/// <summary>
		/// Random 32-character hex string stored as the RepresentedObject of the Other folder menu
		/// item. It marks that entry, because a real folder path contains "/" and cannot equal it.
		/// </summary>
		string otherGuid = Guid.NewGuid().ToString().Replace("-", string.Empty);
		/// <summary>
		/// Last real folder chosen in cmbWhere, used to restore the popup when the Other entry is
		/// picked.
		/// </summary>
		string previousFolder;
		#region Properties
		public NSImageView SideBarDesktopImage { get; set; }
		public NSImageView SideBarDiskImage { get; set; }
		public NSImageView SideBarDownloadsImage { get; set; }
		public NSImageView SideBarHomeImage { get; set; }
		public NSImageView SideBarFolderImage { get; set; }
		public VDMainController MainController { get; set; }
		public string OriginalFile { get; set; }
		public InitialResourceInfo ManualResourceInfo { get; private set; }
		// trim duration
		public int Duration { get; private set; }
		// thumnail url
		public string ThumbnailUrl { get; private set; }
		// selected by user trim start
		public int TimeRangeStart { get; private set; }
		// selected by user trim end
		public int TimeRangeEnd { get; private set; }

		/// <summary>
		/// An explicitly set title wins; otherwise the resolved resource title is used, and an
		/// empty string when nothing has been resolved yet.
		/// </summary>
		public string VideoTitle {
			get {
				if (string.IsNullOrEmpty(videoTitle)) {
					if (resourceInfo != null) {
						return resourceInfo.Title;
					} else {
						return string.Empty;
					}
				} else {
					return videoTitle;
				}
			}
			set {
				videoTitle = value;
			}
		}
		/// <summary>
		/// Joins the selected folder and the file name with "/", for example folder "/tmp/a" and
		/// name "clip.mp4" give "/tmp/a/clip.mp4". It assumes cmbWhere has a selected item.
		/// </summary>
		public string SaveLocation {
			get {
				return cmbWhere.SelectedItem.RepresentedObject + "/" + txtFileName.StringValue;
			}
		}
		/// <summary>
		/// Null-safe reader of the selected folder path. It returns the sentinel otherGuid while
		/// the Other entry is selected.
		/// </summary>
		public string CurrentlySelectedFolder {
			get {
				if (cmbWhere == null || cmbWhere.SelectedItem == null || cmbWhere.SelectedItem.RepresentedObject == null) {
					return string.Empty;
				} else {
					return cmbWhere.SelectedItem.RepresentedObject.ToString();
				}
			}
		}
		/// <summary>
		/// Resolving starts here only when a profile is already present; otherwise the
		/// ConversionProfile setter starts it, so the two properties can be set in either order.
		/// </summary>
		public string PageUrl {
			get {
				return pageUrl;
			}
			set {
				pageUrl = value;
				if (ConversionProfile != null) {
					StartResolving();
				}
			}
		}
		public VideoConversionProfile ConversionProfile {
			get {
				return conversionProfile;
			}
			set {
				// Clears any trim timeline left from an earlier choice; ConfirmDialog writes fresh
				// values only when the range has been narrowed.
				conversionProfile = value;
				conversionProfile.InitTimeline = string.Empty;
				conversionProfile.DurationTimeline = string.Empty;
				targetIsAudio |= conversionProfile.Identity.Contains("Audio") || conversionProfile.FileFormat == ".mp3";
				(cmbFormats as VDProfilesCombo).ConversionProfile = conversionProfile;
				previouslySelectedFormatItem = cmbFormats.SelectedItem;
				// Resolves for a URL that has no local file and no info yet, or for any playlist.
				// After a successful resolve resourceInfo is non-null, so later profile changes
				// from the format popup do not resolve the URL again.
				if ((!string.IsNullOrEmpty(PageUrl) && string.IsNullOrEmpty(OriginalFile) && resourceInfo == null) || PlaylistVideos != null) {
					StartResolving();
				}
			}
		}
		#endregion

		public VDSaveAsController(IntPtr handle)
			: base(handle) {

		}

		/// <summary>
		/// Persists the expanded state; LoadInfo and StartResolving read it to reopen the dialog
		/// expanded next time.
		/// </summary>
		public void SaveWindowState() {
			ApplicationSettings.Instance.MacSaveDialogExpanded = windowExpanded;
			ApplicationSettings.Instance.Save();
		}
		/// <summary>
		/// Read tags from tags textfield
		/// </summary>
		/// <value>The file tags.</value>
		public List<string> FileTags {
			// Converts the token field's NSArray of NSString into plain strings, keeping token
			// order; an empty field gives an empty list.
			get {
				NSArray array = txtTags.ObjectValue as NSArray;
				List<String> retVal = new List<string>();
				nuint count = array.Count;
				if ( count == 0 ) {
					return retVal;
				}
				for (nuint i = 0; i < count; i++) {
					var newString = array.GetItem<NSString>(i);
					retVal.Add(newString.ToString());
				}
				return retVal;
			}
		}
		/// <summary>
		/// Tear down
		/// </summary>
		public void DisposePlayer() {
			// Nothing to tear down when no player was created.
			if (videoPlayer == null) {
				return;
			}
			// Errors from Pause are swallowed, and the finally block still disposes the player and
			// clears the field, so CheckLoop and SetPlayerPosition return early afterwards.
			try {
				videoPlayer.Pause();
			} catch (Exception) {
				// omit
			} finally {
				videoPlayer.Dispose();
				videoPlayer = null;
			}
		}

		/// <summary>
		/// Configures the dialog for converting a local file
		/// </summary>
		public void SetConversionData(VDMainController mainController, VideoConversionProfile profile, string filePath) {
			OriginalFile = filePath;
			MainController = mainController;
			ConversionProfile = profile;
			// Uses the profile's format, falling back to the source extension when the profile has
			// none. TrimStart prevents a double dot, for example "/x/clip.avi" with ".mp4" becomes
			// "clip.mp4".
			string extension = ConversionProfile.FileFormat ?? Path.GetExtension(filePath);
			string newFileName = Path.GetFileNameWithoutExtension(filePath) + "." + extension.TrimStart('.');
			txtFileName.StringValue = Path.GetFileName(newFileName);
			VideoTitle = Path.GetFileNameWithoutExtension(OriginalFile);
			LoadWhereFolders();
			VideoConverter converter = new VideoConverter();
			string videoLength = converter.GetVideoLength(OriginalFile);
			SetPlayerLocalUrl(OriginalFile);
			// Pads a short length so TimeSpan reads it as hours:minutes:seconds. "05:30" alone
			// would parse as 5 hours 30 minutes; padded to "00:05:30" it is 330 seconds.
			if (videoLength.Length < 6) {
				videoLength = "00:" + videoLength;
			}
			TimeSpan parsedLength = TimeSpan.FromSeconds(1);
			// When the text does not parse, Duration ends up 0 and the label reads Unknown.
			TimeSpan.TryParse(videoLength, out parsedLength);
			Duration = (int)parsedLength.TotalSeconds;
			TimeRangeStart = 0;
			// The trim range defaults to the whole file, so ConfirmDialog writes no timelines
			// unless the user narrows it.
			TimeRangeEnd = Duration;
			lblDuration.StringValue = Duration == 0 ? "Unknown" : Converters.ConvertDuration(Duration);
			boxLoading.Hidden = true;
			btnCancelLoading.Hidden = true;
			tabView.Hidden = false;
			btnCancelFile.Hidden = false;
			btnSaveFile.Hidden = false;
		}

		#region Playlist
		/// <summary>
		/// Videos from playlist
		/// </summary>
		/// <value>The playlist videos.</value>
		public List<MovieInfo> PlaylistVideos {
			get {
				return playlistVideos;
			}
			set {
				playlistVideos = value;
				// is it really playlist?
				if (playlistVideos == null || playlistVideos.Count == 0) {
					// A null or empty list just stores the value and leaves the dialog in
					// single-video layout.
					return;
				}
				// trim is not available for playlists
				MainTabView.Remove(tvItemTrim);
				lblSaveAs.StringValue = LocExtension.GetString("FilenameFormat");
				// gotta fix UI as well
				btnExpandFormats.SetFrameOrigin(new CGPoint(btnOpenFileDialog.Frame.X, btnExpandFormats.Frame.Y));
				// The file name field is shrunk to end 2 points before the moved expand button,
				// for example button at x 400 and field at x 100 give a width of 298.
				txtFileName.SetFrameSize(new CGSize(btnExpandFormats.Frame.X - 2 - txtFileName.Frame.X, txtFileName.Frame.Height));
				// initialize videos
				Task.Run(() => {
					LoadPlaylistVideos();
				});
			}
		}

		/// <summary>
		/// Builds one model per playlist video on a background thread and queues each add onto the
		/// main thread. The final block is queued last, so it reloads the collection and enables
		/// PlaylistVideoClicked after every model has been added. Every video starts selected.
		/// </summary>
		void LoadPlaylistVideos() {
			// start progress indicator animation
			BeginInvokeOnMainThread(() => {
				progressLoadingVideos.StartAnimation(this);
			});
			foreach (MovieInfo video in playlistVideos) {
				SavePlaylistVideoModel model = new SavePlaylistVideoModel {
					OriginalMovieInfo = video,
					VideoTitle = video.VideoName,
					Duration = (int)video.Duration.TotalSeconds,
					Thumbnail = Helper.GetImageFromUrl(video.ThumnailUrl),
					VideoPageUrl = video.LinkUrl,
					IsSelected = true
				};
				// Dates in or before the year 2000 are left out, which covers an unset DateTime
				// whose year is 1.
				if (video.Published.Year > 2000) {
					model.VideoInfo = "Published: " + video.Published.ToString ("dd-MMM-yyyy", new CultureInfo (ApplicationSettings.Instance.Language));
				}
				if (video.IsHD) {
					// Adds a separator only when a published date is already present, giving
					// either "HD" or "Published: ... . HD".
					model.VideoInfo += string.IsNullOrEmpty(model.VideoInfo) ? "HD" : ". HD";
				}
				BeginInvokeOnMainThread(() => {
					playlistVideosDatasource.Data.Add(model);
				});
			}
			BeginInvokeOnMainThread(() => {
				collectionViewVideos.ReloadData();
				// stop progress indicator animation
				progressLoadingVideos.StopAnimation(this);
				// hide progress and show results
				boxPlaylistVideosLoading.Hidden = true;
				chkSelectVideos.Hidden = false;
				containerPlaylistVideos.Hidden = false;
				// mark select all checkbox as checked
				chkSelectVideos.State = NSCellStateValue.On;
				// make all entries checked
				collectionViewVideos.SelectAll(this);
				// Must be set before PlaylistVideoClicked, which otherwise returns without
				// updating the checkbox.
				playlistVideosLoaded = true;
				PlaylistVideoClicked();
			});
		}

		/// <summary>
		/// Playlist name
		/// </summary>
		/// <value>The name of the playlist.</value>
		public string PlaylistName {
			get {
				return playlistName;
			}
			set {
				// An empty name with no playlist videos means a single download, so the Videos tab
				// is removed; a non-empty name changes nothing else.
				playlistName = value;
				if (string.IsNullOrEmpty(playlistName)) {
					if (PlaylistVideos == null || PlaylistVideos.Count == 0) {
						MainTabView.Remove(tvItemVideos);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Updates select all checkbox according to selected videos
		/// </summary>
		public void PlaylistVideoClicked(SavePlaylistVideoModel model = null) {
			if (!playlistVideosLoaded) {
				return;
			}
			var totalCount = playlistVideosDatasource.Data.Count;
			var selectedCount = playlistVideosDatasource.Data.Where(v => v.IsSelected).ToList().Count;
			if (totalCount == selectedCount) {
				chkSelectVideos.State = NSCellStateValue.On;
				return;
			}
			if (selectedCount == 0) {
				chkSelectVideos.State = NSCellStateValue.Off;
				return;
			}
			chkSelectVideos.State = NSCellStateValue.Mixed;
		}
		#endregion

		/// <summary>
		/// Checks run in order and each failure returns with the sheet still open: name validity,
		/// duplicate tasks, an empty playlist selection, then branch-specific checks. The sheet
		/// ends with OK only after favourites and the recent profile have been saved.
		/// </summary>
		public void ConfirmDialog() {
			// validate name
			if (!IsValidFileName()) {
				return;
			}
			// checking duplicate files
			string newFilename;
			// A false result stops the save. A non-empty newFilename means a new name was
			// supplied, and it replaces the text in the field below.
			if (!Helper.CheckForDuplicateDownloadTasks(SaveLocation, PageUrl, false, out newFilename)) {
				return;
			}
			if (playlistVideosDatasource.Data.Count > 0 && SelectedPlaylistVideos.Count == 0) {
				Helper.ShowAlert("No videos are selected for download in Videos tab", NSAlertStyle.Critical);
				return;
			}
			// rename file if necessary
			if (!string.IsNullOrEmpty(newFilename)) {
				txtFileName.StringValue = Path.GetFileName(newFilename);
			}
			// local file?
			if (!string.IsNullOrEmpty(OriginalFile)) {
				// check if profile is selected
				if (ConversionProfile.Identity == "VideoOptionOriginal") {
					Helper.ShowAlert(LocExtension.GetString("NoProfileSelectedForConversion"), NSAlertStyle.Critical);
					return;
				}
				// check wheter it's possible to convert the file
				if (!SupportedFormats.CanConvert(txtFileName.StringValue, ConversionProfile)) {
					Helper.ShowAlert("Selected file(s) can not be converted in the selected output profile", NSAlertStyle.Critical);
					return;
				}
				// trim
				if (TimeRangeStart > 0 || TimeRangeEnd < Duration) {
					ConversionProfile.InitTimeline = Converters.ConvertDuration(TimeRangeStart);
					ConversionProfile.DurationTimeline = Converters.ConvertDuration(TimeRangeEnd - TimeRangeStart);
				}
				SaveFavorites();
				// adding profile to recent profiles
				ConversionProfileManager.Instance.AddFavoritesProfiles(ConversionProfile);
				MainController.View.Window.EndSheet(View.Window, NSModalResponse.OK);

				return;
			}
			// file name format check
			if (cmbFormats.SelectedItem.RepresentedObject != null) {
				if (!cmbFormats.SelectedItem.RepresentedObject.ToString().StartsWith("profile_", StringComparison.CurrentCulture)) {
					string url = cmbFormats.SelectedItem.RepresentedObject.ToString();
					ResourceLocation mirror = resourceInfo.Mirrors.FirstOrDefault(m => m.URL == url);
					if (mirror.VideoHeight > 1080
						&& !FunctionalityManagementCore.Instance.CheckAvailability(
							FunctionalityManagementCore.LimitedFunctions.HighResolutionDownload, false)) {
						Helper.ShowPlusFeaturesRequired(
							MainController.Storyboard, PlusFeatureWarnings.DownloadHighResolution);
						return;
					}
					resourceInfo.Mirrors = new [] { mirror }.ToList();
					ManualResourceInfo = resourceInfo;
				}
			}
			// trim
			if (PlaylistVideos == null) {
				if (TimeRangeStart > 0 || TimeRangeEnd < Duration) {
					ConversionProfile.InitTimeline = Converters.ConvertDuration(TimeRangeStart);
					ConversionProfile.DurationTimeline = Converters.ConvertDuration(TimeRangeEnd - TimeRangeStart);
				}
			}
			// Moves the chosen folder to the end of the favourites list, where LoadWhereFolders
			// picks it next time.
			SaveFavorites();
			// adding profile to recent profiles
			ConversionProfileManager.Instance.AddFavoritesProfiles(ConversionProfile);
			MainController.View.Window.EndSheet(View.Window, NSModalResponse.OK);
		}

		/// <summary>
		/// Makes the button the window's default, so Return triggers it.
		/// </summary>
		void MakeDefaultButton(NSButton btn) {
			btn.BezelStyle = NSBezelStyle.Rounded;
			View.Window.DefaultButtonCell = btn.Cell;
		}

		void Localize () {
			lblLoading.StringValue = LocExtension.GetString("WaitFetchingInfo");
			// buttons in main window
			btnCancelFile.Title = LocExtension.GetString("Cancel");
			btnCancelLoading.Title = LocExtension.GetString("Cancel");
			// Each button width is its localized title's pixel width plus 30 points of padding;
			// the file-view cancel button reuses the width measured for the loading cancel button.
			var cancelButtonWidth = Helper.GetStringLengthInPixels(btnCancelLoading.Title, btnCancelLoading.Font) + 30;
			btnCancelLoadingWidthConstraint.Constant = cancelButtonWidth;
			btnCancelFileWidthConstraint.Constant = cancelButtonWidth;
			btnSaveFile.Title = LocExtension.GetString("Save");
			var saveButtonWidth = Helper.GetStringLengthInPixels(btnSaveFile.Title, btnSaveFile.Font) + 30;
			btnSaveFileWidthConstraint.Constant = saveButtonWidth;
			btnStartTrimming.Title = LocExtension.GetString("StartTrimming");
			var trimBtnWidth = Helper.GetStringLengthInPixels(btnStartTrimming.Title, btnStartTrimming.Font) + 30;
			btnStartTrimmingWidthConstraint.Constant = trimBtnWidth;
			// section labels
			lblFormats.StringValue = LocExtension.GetString("Format");
			lblSaveAs.StringValue = LocExtension.GetString("SaveAs");
			lblTags.StringValue = LocExtension.GetString("Tags");
			lblWhere.StringValue = LocExtension.GetString("Where");
		}

		void LoadInfo() {
			// Failure view: the tabs and spinner are hidden and the loading label shows lastError
			// or the generic message, leaving only the loading cancel button to close the sheet.
			if (resourceInfo == null || !resolved) {
				string text = string.IsNullOrEmpty(lastError) ? LocExtension.GetString("UnableToObtainInitialInfo") : lastError;
				tabView.Hidden = true;
				progressLoading.Hidden = true;
				lblLoading.StringValue = text;
				lblLoading.Hidden = false;
				return;
			}
			(cmbFormats as VDProfilesCombo).ResourceInfo = resourceInfo;
			// set file name
			txtFileName.StringValue = GetFileName(resolvedHandler);
			// enable text field
			txtFileName.RefusesFirstResponder = false;
			txtFileName.BecomeFirstResponder();
			LoadWhereFolders();
			// preview
			SetVideoThumbnail(resourceInfo.MappedUrl.ThumbnailUrl);
			lblDuration.StringValue = resourceInfo.DurationInSeconds == 0 ? "Unknown" : Converters.ConvertDuration(resourceInfo.DurationInSeconds);
			// Without a known duration there is nothing to trim, so the trim tab is removed.
			if (resourceInfo.DurationInSeconds == 0) {
				 MainTabView.Remove(tvItemTrim);
			}
			// The duration box is sized to the label text plus 10 points.
			var newBoxWidth = Helper.GetStringLengthInPixels(lblDuration.StringValue, lblDuration.Font) + 10;
			boxDurationWidthConstraint.Constant = newBoxWidth;
			lblDuration.SetFrameSize(new CGSize(newBoxWidth, boxDuration.Frame.Height));
			// trim range
			Duration = resourceInfo.DurationInSeconds;
			TimeRangeStart = 0;
			TimeRangeEnd = resourceInfo.DurationInSeconds;
			// start and default
			boxLoading.Hidden = true;
			btnCancelLoading.Hidden = true;
			tabView.Hidden = false;
			btnCancelFile.Hidden = false;
			btnSaveFile.Hidden = false;
			// Previews the highest-quality mirror that carries both audio and video, falling back
			// to MappedUrl when every mirror is audio-only or video-only.
			ResourceLocation sample = resourceInfo.Mirrors.Where(m => !m.AudioOnly && !m.VideoOnly).OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
			if (sample == null) {
				sample = resourceInfo.MappedUrl;
			}
			SetPlayerUrl(sample.URL);
			// override window state
			if (ApplicationSettings.Instance.MacSaveDialogExpanded) {
				ExpandCollapseWindow();
				btnOpenFileDialog.State = NSCellStateValue.On;
			}
		}

		#region Resolving helpers

		/// <summary>
		/// Runs on a background task started by StartResolving. Every early return leaves resolved
		/// false, which LoadInfo reports as an error. The handler's Type is created with Activator
		/// and must be a BaseResolver with a parameterless constructor.
		/// </summary>
		void ResolveURL() {
			resolved = false;
			if (string.IsNullOrEmpty(PageUrl)) {
				return;
			}
			VideoDownloadHandler handler = VideoDownloadExtension.GetHandlerByURL(PageUrl);
			if (handler == null) {
				return;
			}
			resolvedHandler = handler;
			BaseResolver resolver = Activator.CreateInstance(handler.Type) as BaseResolver;
			if (resolver == null) {
				return;
			}
			InitialResourceInfo info = null;
			// A resolver exception is not rethrown; its message is kept for LoadInfo and info
			// stays null.
			try {
				info = resolver.GetInitialResourceInfo(new ResourceLocation(PageUrl), false, true);
			} catch (Exception err) {
				// silently omit errors, load info anyway
				lastError = err.Message;
			}
			if (info == null || info.MappedUrl == null) {
				return;
			}
			resourceInfo = info;
			// InvokeOnMainThread waits for the field update, so the name is set before resolved
			// becomes true and before LoadInfo runs.
			InvokeOnMainThread(() => {
				txtFileName.StringValue = GetFileName(resolvedHandler);
			});
			resolved = true;
		}
		/// <summary>
		/// Evaluates filename based on template from settings
		/// </summary>
		/// <returns>The file name.</returns>
		/// <param name="handler">Handler.</param>
		string GetFileName(VideoDownloadHandler handler) {
			if (resourceInfo == null) {
				return string.Empty;
			}
			string fileName = string.Empty;
			var fnTemplate = ApplicationSettings.Instance.OutputFileFormat.Trim();
			if ( string.IsNullOrEmpty(fnTemplate) ) {
				fnTemplate = "%title% %brand%";
			}
			if ( !string.IsNullOrWhiteSpace(fnTemplate) ) {
				fileName = fnTemplate;
				if (fileName.Contains("title")) {
					// Only the leading "%" plus the key is replaced, and the trailing "%" is
					// stripped by the final Replace. For example, "%title% %brand%" with title
					// "Clip" becomes "Clip% TelmeLin%" and then "Clip TelmeLin".
					fileName = fileName.Replace("%title", resourceInfo.Title);
				}
				if (fileName.Contains("brand")) {
					 fileName = fileName.Replace("%brand", "TelmeLin");
				}
				if (fileName.Contains("length") && resourceInfo.Duration != null ) {
					// covert 03:30 to 03m30s or 02:05:15 to 02h05m15s or 00:15 to 15s
					var tokens = resourceInfo.Duration.Split(Convert.ToChar(":"), System.StringSplitOptions.None);
					var humanizedDuration = string.Empty;
					if ( tokens.Length == 3 ) {
						humanizedDuration = tokens[0] + "h" + tokens[1] + "m" + tokens[2] + "s";
					} else {
						humanizedDuration = tokens[0] + "m" + tokens[1] + "s";
					}
					humanizedDuration = humanizedDuration.Replace("00h", string.Empty);
					fileName = fileName.Replace("%length", humanizedDuration);
				}
				if (fileName.Contains("download-date")) {
					fileName = fileName.Replace("%download-date", DateTime.Now.ToString("yyyy-MM-dd"));
				}
				if (fileName.Contains("%download-time")) {
					// covert 15:30:55 to 15h30m55s or 00:15:10 to 15m10s
					var tokens = DateTime.Now.ToString("HH:mm:ss").Split(Convert.ToChar(":"), System.StringSplitOptions.None);
					var humanizedTime = string.Empty;
					if ( tokens.Length == 3 ) {
						humanizedTime = tokens[0] + "h" + tokens[1] + "m" + tokens[2] + "s";
					} else {
						humanizedTime = tokens[0] + "m" + tokens[1] + "s";
					}
					humanizedTime = humanizedTime.Replace("00h", string.Empty);
					fileName = fileName.Replace("%download-time", humanizedTime);
				}
				if (fileName.Contains("upload-date")) {
					// Falls back to today's date when the resource has no upload date.
					fileName = fileName.Replace("%upload-date",  resourceInfo.UploadDate.HasValue ? resourceInfo.UploadDate.Value.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd"));
				}
				if (fileName.Contains("upload-time")) {
					// covert 15:30:55 to 15h30m55s or 00:15:10 to 15m10s
					var tokens = (resourceInfo.UploadDate.HasValue ? resourceInfo.UploadDate.Value.ToString("HH:mm:ss") : DateTime.Now.ToString("HH:mm:ss"))
							.Split(Convert.ToChar(":"), System.StringSplitOptions.None);
					var humanizedTime = string.Empty;
					if ( tokens.Length == 3 ) {
						humanizedTime = tokens[0] + "h" + tokens[1] + "m" + tokens[2] + "s";
					} else {
						humanizedTime = tokens[0] + "m" + tokens[1] + "s";
					}
					humanizedTime = humanizedTime.Replace("00h", string.Empty);
					fileName = fileName.Replace("%upload-time", humanizedTime);
				}
				if (fileName.Contains("source")) {
					// Needs a non-null handler whenever the template mentions source.
					fileName = fileName.Replace("%source", handler.Name);
				}
				if (fileName.Contains("cat")) {
					fileName = fileName.Replace("%cat", "unknown");
				}
				if (fileName.Contains("format")) {
					fileName = fileName.Replace("%format", ConversionProfile.FileFormat);
				}
				if (fileName.Contains("res")) {
					var resolution = string.Empty;
					// A profile with a positive height gives, for example, "720p"; otherwise the
					// token becomes empty.
					if (ConversionProfile.Height > 0 ) {
						resolution = ConversionProfile.Height.ToString() + "p";
					}
					fileName = fileName.Replace("%res", resolution);
				}
				if (fileName.Contains("size")) {
					fileName = fileName.Replace("%size", string.Empty);
				}
				// Removes every remaining "%", including the trailing ones left by the "%key"
				// replacements, before Utils.FormatFileName runs.
				fileName = fileName.Replace("%", string.Empty);
				fileName = Utils.FormatFileName(fileName);
			}
			// If the pattern reduced to whitespace, the name falls back to "<title>
			// [TelmeLin]".
			if ( string.IsNullOrWhiteSpace(fileName) ) {
				fileName = Utils.FormatFileName(string.Format("{0} [TelmeLin]", resourceInfo.Title));
			}
			var sample = ConversionProfileManager.FindSuitableMirror(resourceInfo.Mirrors, ConversionProfile, false);
			// The resolver's extension for the best-suited mirror is the default. It is replaced
			// by the profile's format whenever the profile can convert to it, with a dot added
			// when missing, for example "mp3" becomes ".mp3".
			string extension = BaseResolver.GetFileFormat(resourceInfo.MappedUrl, sample.ToArray());
			var sampleFilename = fileName + extension;
			if (!string.IsNullOrEmpty(ConversionProfile.FileFormat) && SupportedFormats.CanConvert(sampleFilename, ConversionProfile)) {
				extension = ConversionProfile.FileFormat.StartsWith(".", StringComparison.InvariantCulture) ? ConversionProfile.FileFormat : "." + ConversionProfile.FileFormat;
			}
			return fileName + extension;
		}
		#endregion

		#region Actions

		/// <summary>
		/// The null-sender guard means the sheet ends only on a call that carries a sender. Three
		/// identical cancel actions exist so that the loading, file and trim buttons can each
		/// connect to one.
		/// </summary>
		[Action("CancelCommand:")]
		void CancelCommand(NSObject sender) {
			if (sender == null) {
				return;
			}
			MainController.View.Window.EndSheet(View.Window, NSModalResponse.Cancel);
		}

		[Action("CancelCommandLoading:")]
		void CancelCommandLoading (NSObject sender) {
			if (sender == null) {
				return;
			}
			MainController.View.Window.EndSheet(View.Window, NSModalResponse.Cancel);
		}

		[Action("CancelCommandTrim:")]
		void CancelCommandTrim (NSObject sender) {
			if (sender == null) {
				return;
			}
			MainController.View.Window.EndSheet(View.Window, NSModalResponse.Cancel);
		}
		/// <summary>
		/// Some folder is selected, save and restore
		/// </summary>
		/// <param name="sender">Sender.</param>
		[Action("FolderSelectedInDropDown_Command:")]
		void FolderSelectedInDropDown_Command(NSObject sender) {
			if (sender == null) {
				return;
			}
			if (CurrentlySelectedFolder == otherGuid) {
				// more...
				// back to previously selected row
				if (!string.IsNullOrEmpty(previousFolder)) {
					SelectFolderInWhere(previousFolder);
				}
				OpenSystemFolderChooseDialog();
				return;
			}
			// remember previous folder
			previousFolder = CurrentlySelectedFolder;
			// look for selected folder in sidebar folders
			var treeFolder = foldersDataSource.Folders.FirstOrDefault(f => f.Path == CurrentlySelectedFolder);
			if (treeFolder != null) {
				var treeRow = foldersTree.RowForItem(treeFolder);
				if (treeRow != -1) {
					foldersTree.SelectRow(treeRow, false);
					return;
				}
			}
			// lets look for selected item in finder list
			var finderFolder = SelectFolderItemInCollectionView(foldersListLeft, CurrentlySelectedFolder);
			if (finderFolder != null) {
				FolderSelected(foldersListLeft, finderFolder);
				return;
			}
			// lets look for selected item in finder list
			finderFolder = SelectFolderItemInCollectionView(folderListMiddle, CurrentlySelectedFolder);
			if (finderFolder != null) {
				FolderSelected(folderListMiddle, finderFolder);
				return;
			}
			// lets look for selected item in finder list
			finderFolder = SelectFolderItemInCollectionView(foldersListRight, CurrentlySelectedFolder);
			if (finderFolder != null) {
				FolderSelected(foldersListRight, finderFolder);
				return;
			}
		}

		/// <summary>
		/// Linear scan of section 0 that skips items not yet created, marks the matching item
		/// selected and returns its model, or null when no item has that path.
		/// </summary>
		private FinderFolderModel SelectFolderItemInCollectionView(NSCollectionView cv, string path) {
			var numberOfItems = cv.GetNumberOfItems(0);
			for (var indexPath = 0; indexPath < numberOfItems; indexPath++) {
				var item = cv.ItemAtIndex(indexPath);
				if (item != null) {
					var currentController = (FinderFolderItemController)((NSCollectionViewItem)item);
					if (currentController.Folder.FolderPath == path) {
						currentController.Selected = true;
						return currentController.Folder;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Handles the format popup: the Other entry reverts and opens the profile chooser, and
		/// locked premium profiles revert and show the upgrade prompt. An accepted "profile_"
		/// choice becomes the new profile, is saved as the default and changes the single-file
		/// extension.
		/// </summary>
		[Action("FormatSelected_Command:")]
		void FormatSelected_Command(NSObject sender) {
			var cmb = sender as NSPopUpButton;
			if (cmb == null) {
				return;
			}
			if (overrideFormatSelection) {
				overrideFormatSelection = false;
				return;
			}
			if (cmb.SelectedItem.RepresentedObject == null) {
				return;
			}
			string identity = (string)(NSString)(NSObject)(cmb.SelectedItem.RepresentedObject);
			if (identity == (cmbFormats as VDProfilesCombo).OtherProfileId) {
				if (previouslySelectedFormatItem != null) {
					overrideFormatSelection = true;
					cmbFormats.SelectItem(previouslySelectedFormatItem);
					overrideFormatSelection = false;
				}
				Helper.LaunchProfileChooser(MainController, this);
				return;
			} else if (identity.StartsWith("profile_", StringComparison.CurrentCulture)) {
				// Takes the segment after the first underscore, for example "profile_42" gives
				// "42".
				var profileId = Regex.Split(identity, "_")[1];
				var profile = ConversionProfileManager.Instance.FindById(profileId);
				if (profile != null) {
					if (profile.IsPremium) {
						if (!FunctionalityManagementCore.Instance.CheckAvailability(
								FunctionalityManagementCore.LimitedFunctions.HighResolutionDownload, false)) {
							if (previouslySelectedFormatItem != null) {
								overrideFormatSelection = true;
								cmbFormats.SelectItem(previouslySelectedFormatItem);
								overrideFormatSelection = false;
							}
							Helper.ShowPlusFeaturesRequired(
								MainController.Storyboard, PlusFeatureWarnings.DownloadHighResolution);
							return;
						}
					}
				}
			}
			// Only an accepted choice becomes the revert target.
			previouslySelectedFormatItem = cmbFormats.SelectedItem;
			if (identity.StartsWith("profile_", StringComparison.CurrentCulture)) {
				identity = Regex.Split(identity, "_")[1];
				VideoConversionProfile selectedProfile = ConversionProfileManager.Instance.FindById(identity);
				if (selectedProfile == null) {
					return;
				}
				ConversionProfile = selectedProfile;
				ApplicationSettings.Instance.ConversionProfileIdentify = selectedProfile.Identity;
				ApplicationSettings.Instance.Save();
				// A profile without a format falls back to ".mp4". The file name keeps its stem,
				// for example "clip.webm" with ".MP3" becomes "clip.mp3"; playlists keep their
				// pattern text unchanged.
				string newExtension = string.IsNullOrEmpty(selectedProfile.FileFormat) ? ".mp4" : selectedProfile.FileFormat.ToLower();
				// change extension
				if (!string.IsNullOrEmpty(txtFileName.StringValue) && PlaylistVideos == null) {
					txtFileName.StringValue = System.IO.Path.GetFileNameWithoutExtension(txtFileName.StringValue) + "." + newExtension.TrimStart('.');
				}
				// check if we're converting to higher resolution
				if (resourceInfo != null && resourceInfo.Mirrors != null && resourceInfo.Mirrors.Any ()) {
					var bestResolutionMirror = resourceInfo.Mirrors.OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
					if (ConversionProfile.Height > 0 && bestResolutionMirror != null &&
					    bestResolutionMirror.VideoHeight > 0 && ConversionProfile.Height > bestResolutionMirror.VideoHeight) {
						Helper.ShowAlert(
							string.Format(LocExtension.GetString("ConversionNotSuggested"), 
								bestResolutionMirror.VideoHeight .ToString () + "p", 
								ConversionProfile.Height.ToString () + "p"), 
							NSAlertStyle.Warning);
					}
				}
			}
		}

		/// <summary>
		/// Toggles the expanded folder browser; the button's on/off state is left to AppKit.
		/// </summary>
		[Action("OpenDialogCommand:")]
		void OpenDialogCommand (NSObject sender) {
			if (sender == null) {
				return;
			}
			ExpandCollapseWindow();
		}

		/// <summary>
		/// The file and trim save buttons both route to the same ConfirmDialog checks.
		/// </summary>
		[Action("SaveCommand:")]
		void SaveCommand(NSObject sender) {
			if (sender == null) {
				return;
			}
			ConfirmDialog();
		}

		[Action("SaveCommandTrim:")]
		void SaveCommandTrim(NSObject sender) {
			if (sender == null) {
				return;
			}
			ConfirmDialog();
		}
		#endregion
		#region View lifecycle and UI
		/// <summary>
		/// The viewLoaded guard keeps setup from running twice. Data sources and collection views
		/// are created before the event handlers that use them, and Localize and LoadInitialFolders
		/// run last, after the controls are configured.
		/// </summary>
		public override void ViewDidLoad() {
			if (viewLoaded) {
				return;
			}
			viewLoaded = true;
			/* setup UI */
			// playlist videos section
			playlistVideosDatasource = new SavePlaylistVideoDataSource(collectionViewVideos);
			ConfigurePlaylistVideosCollectionView();
			chkSelectVideos.AllowsMixedState = true;
			chkSelectVideos.State = NSCellStateValue.On;
			// Applies the checkbox state to every model and to each created item controller,
			// keeping data and visuals in step.
			chkSelectVideos.Activated += (sender, e) => {
				if (chkSelectVideos.State == NSCellStateValue.Mixed) { // state change from CheckedState to MixedState when using collectionView.SelectAll
					return;
				}
				var newState = chkSelectVideos.State == NSCellStateValue.On;
				foreach (var current in playlistVideosDatasource.Data) {
					current.IsSelected = newState;
				}
				for (var indexPath = 0; indexPath < collectionViewVideos.GetNumberOfItems(0); indexPath++) {
					((SavePlaylistVideoController)collectionViewVideos.ItemAtIndex(indexPath)).Selected = newState;
				}
			};
			// prepare video trim
			OverlayBox.Hidden = true;
			CutSlider.Hidden = true;
			btnStartTrimming.Enabled = false;
			MainTabView.DidSelect += MainTabView_DidSelect;
			btnStartTrimming.Activated += BtnStartTrimming_Activated;

			// get favorite system folders
			systemFavorites = Helper.ListSystemLocations(OSLocationTypes.Favorites, View);
			// make drop down (NSMenu) appear on click
			btnCreateTag.ActAsMenu = true;
			ToggleTagCreation(false);
			CreateTagViews();
			RegisterTagsEvents();
			boxTags.Hidden = true;
			btnExpandTags.State = NSCellStateValue.Off;
			tagsList.Selectable = true;
			tagsList.AllowsMultipleSelection = false;
			tagsDatasource = new TagsDataSource(tagsList);
			ConfigureTagsCollectionView();
			LoadTags();
			btnExpandFormats.Activated += (sender, e) => {
				boxFormat.Hidden = !boxFormat.Hidden;
			};
			txtFileName.RefusesFirstResponder = true;
			splitViewFile.Delegate = new VDSplitViewDelegate(this);
			boxFileSplitViewContainer.Hidden = true;
			// Three dividers at 111, 316 and 521 give the sidebar tree 111 points and each folder
			// column 205 points.
			splitViewFile.SetPositionOfDivider((nfloat)111, 0);
			splitViewFile.SetPositionOfDivider((nfloat)316, 1);
			splitViewFile.SetPositionOfDivider((nfloat)521, 2);
			foldersLeftDataSource = new FinderFolderDataSource(foldersListLeft);
			foldersMiddleDataSource = new FinderFolderDataSource(folderListMiddle);
			foldersRightDataSource = new FinderFolderDataSource(foldersListRight);
			ConfigureCollectionViews(foldersListLeft);
			ConfigureCollectionViews(folderListMiddle);
			ConfigureCollectionViews(foldersListRight);
			// setup tabView switch event
			tabView.DidSelect += (sender, e) => {
				if (windowExpanded) {
					// collapse window if it's extended
					btnOpenFileDialog.State = NSCellStateValue.Off;
					ExpandCollapseWindow();
				}
				var frame = View.Window.Frame;
				if (tabView.Selected == tvItemTrim) {
					frame.Height += 145;
					frame.Y -= 145;
				} else if (tabView.Selected == tvItemVideos) {
					frame.Height += 295;
					frame.Y -= 295;
					// Set selected videos
					for (var indexPath = 0; indexPath < collectionViewVideos.GetNumberOfItems(0); indexPath++) {
						var currentController = collectionViewVideos.ItemAtIndex(indexPath) as SavePlaylistVideoController;
						if (currentController != null) {
							currentController.Selected = currentController.Video.IsSelected;
						}
					}
				} else {
					// For example a 400-point window gives fDiff 145: the height becomes 255 and Y
					// rises by 145.
					var fText = 255;
					var fDiff = frame.Height - fText;
					frame.Height -= fDiff;
					frame.Y += fDiff;
					// keep window width at 520
					if (frame.Width > 520) {
						var wDiff = frame.Width - 520;
						frame.Width -= wDiff;
						frame.X -= wDiff / 2;
					}
				}
				View.Window.SetFrame(frame, true, true);
			};
			Localize();
			LoadInitialFolders();
			progressLoading.StartAnimation(this);
			/* call base presented UI stuff */
			base.ViewDidLoad();
		}

		/// <summary>
		/// Opens the player's built-in trimming UI. On OK, the reverse and forward playback end
		/// times become the trim range using integer division of Value by TimeScale, for example
		/// 12500/1000 gives 12 seconds.
		/// </summary>
		void BtnStartTrimming_Activated(object sender, EventArgs e) {
			if (videoPlayer == null || videoPlayer.CurrentItem == null) {
				Helper.ShowAlert("Media can not be trimmed at this time. Please, try again several seconds later", NSAlertStyle.Critical);
				return;
			}
			if (PlayerView.CanBeginTrimming) {
				PlayerView.BeginTrimming((result) => {
					if (result == AVPlayerViewTrimResult.OKButton) {
						var startTime = videoPlayer.CurrentItem.ReversePlaybackEndTime;
						var endTime = videoPlayer.CurrentItem.ForwardPlaybackEndTime;

						TimeRangeStart = (int)(startTime.Value / startTime.TimeScale);
						TimeRangeEnd = (int)(endTime.Value / endTime.TimeScale);
					}
					btnStartTrimming.Hidden = false;
					isInTrimMode = false;
				});
				isInTrimMode = true;
				btnStartTrimming.Hidden = true;

			} else {
				Helper.ShowAlert("Media can not be trimmed at this time. Please, try again several seconds later", NSAlertStyle.Critical);
			}
		}

		/// <summary>
		/// The trim button shows only on the trim tab and stays hidden while trimming is in
		/// progress.
		/// </summary>
		void MainTabView_DidSelect(object sender, NSTabViewItemEventArgs e) {
			btnStartTrimming.Hidden = (e.Item != tvItemTrim || isInTrimMode);
		}

		/// <summary>
		/// On 10.x releases before minor version 14, layout continues without restyling. Otherwise
		/// each pass re-applies the theme colours: disabled cmbWhere items get the header style,
		/// enabled ones the normal style, and sidebar icons switch between white and normal
		/// variants.
		/// </summary>
		public override void ViewWillLayout() {
			// dark mode is only available from 10.14 on
			if (NSProcessInfo.ProcessInfo.OperatingSystemVersion.Major == 10 && NSProcessInfo.ProcessInfo.OperatingSystemVersion.Minor < 14) {
				base.ViewWillLayout();
				return;
			}
			var darkMode = Helper.IsViewInDarkMode(View);
			boxFileSplitViewContainer.BorderColor = darkMode ? NSColor.White.ColorWithAlphaComponent(0.12f) : NSColor.Black.ColorWithAlphaComponent(0.12f);
			var it = cmbWhere.Menu.Count;
			for (nint i = 0; i < it; i++) {
				var item = cmbWhere.Menu.ItemAt(i);
				if (!item.Enabled) {
					Helper.SetMenuHeaderStyle(item, item.Title, lblTags.Font);
				} else {
					Helper.SetMenuNormalStyle(item, item.Title, lblTags.Font);
				}
			}
			if (folderDisk != null) {
				folderDisk.Image = (darkMode) ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
				folderDisk.Image.Size = new CGSize(16, 16);
			}

			if (folderDesktop != null) {
				folderDesktop.Image = (darkMode) ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
				folderDesktop.Image.Size = new CGSize(16, 16);
			}

			if (folderHome != null) {
				folderHome.Image = (darkMode) ? NSImage.ImageNamed("sidebar_home_white") : NSImage.ImageNamed("sidebar_home");
				folderHome.Image.Size = new CGSize(16, 16);
			}

			if (folderDownloads != null) {
				folderDownloads.Image = (darkMode) ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
				folderDownloads.Image.Size = new CGSize(16, 16);
			}
			if ( SideBarDiskImage != null ) {
				SideBarDiskImage.Image = (darkMode) ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
			}
			if ( SideBarHomeImage != null ) {
				SideBarHomeImage.Image = (darkMode) ? NSImage.ImageNamed("sidebar_home_white") : NSImage.ImageNamed("sidebar_home");
			}
			if ( SideBarFolderImage != null ) {
				SideBarFolderImage.Image = (darkMode) ? NSImage.ImageNamed("sidebar_folder_white") : NSImage.ImageNamed("sidebar_folder");
			}
			if ( SideBarDesktopImage != null ) {
				SideBarDesktopImage.Image = (darkMode) ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
			}
			if ( SideBarDownloadsImage != null ) {
				SideBarDownloadsImage.Image = (darkMode) ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
			}
			(cmbFormats as VDProfilesCombo).RedrawOnThemeChange(null);
			base.ViewWillLayout();
		}
		#endregion

		#region Initial folder combo

		/// <summary>
		/// Rebuilds the Where popup: a favourites header, the selected folder, system favourites,
		/// saved favourites that still exist, a locations header, the disk root, then home, desktop
		/// and downloads, then the Other entry. Each later entry is skipped when its path is
		/// already listed. selectedPath must exist, because File.GetAttributes reads it.
		/// </summary>
		void FillWhere(string selectedPath = null) {
			var darkMode = Helper.IsViewInDarkMode(View);
			selectedPath = string.IsNullOrEmpty(selectedPath) ?  ApplicationSettings.Instance.DefaultDirectory : selectedPath;
			cmbWhere.AutoEnablesItems = false;
			cmbWhere.Menu.RemoveAllItems();
			// favorites header
			NSMenuItem favoritesTitle = new NSMenuItem();
			Helper.SetMenuHeaderStyle(favoritesTitle, LocExtension.GetString("OutputType_Favorites"), lblTags.Font);
			cmbWhere.Menu.AddItem(favoritesTitle);
			// selected folder
			NSMenuItem nameFolderHome = new NSMenuItem();
			// A directory shows its own name, for example "/a/b" is named "b". A file shows its
			// parent folder, for example "/a/b/c.mp4" is named "b" with path "/a/b".
			var selectedFolderName = Path.GetFileName(Path.GetDirectoryName(selectedPath));
			var selectedFolderPath = selectedPath;
			FileAttributes fileAttributes = File.GetAttributes(selectedPath);
			if (fileAttributes.HasFlag(FileAttributes.Directory)) {
				selectedFolderName = Path.GetFileName(selectedPath);
			} else {
				selectedFolderPath = Path.GetDirectoryName(selectedPath);
			}
			Helper.SetMenuNormalStyle(nameFolderHome, selectedFolderName, lblTags.Font);
			nameFolderHome.Image = NSWorkspace.SharedWorkspace.IconForFile(selectedFolderPath);
			nameFolderHome.Image.Size = new CGSize(16, 16);
			nameFolderHome.RepresentedObject = (NSString)selectedFolderPath;
			cmbWhere.Menu.AddItem(nameFolderHome);

			// well-known folders
			foreach (var item in systemFavorites) {
				// The fixed Recents entry is not a real folder, so it is skipped.
				if (item.LocationPath == "Recents" && item.LocationIsFixed) {
					continue;
				}
				if (Helper.FolderExistsInList(cmbWhere, item.LocationPath)) {
					continue;
				}
				NSMenuItem wellKnownFolder = new NSMenuItem();
				Helper.SetMenuNormalStyle(wellKnownFolder, item.LocationName, lblTags.Font);
				wellKnownFolder.Image = item.LocationImage;
				wellKnownFolder.Image.Size = new CGSize(16, 16);
				wellKnownFolder.RepresentedObject = (NSString)item.LocationPath;
				cmbWhere.Menu.AddItem(wellKnownFolder);
			}

			foreach (string path in ApplicationSettings.Instance.FavoriteDiskLocations) {
				if (Helper.FolderExistsInList(cmbWhere, path)) {
					continue;
				}
				if (!Directory.Exists(path)) {
					continue;
				}
				NSMenuItem diskLocation = new NSMenuItem();
				Helper.SetMenuNormalStyle(diskLocation, Path.GetFileName(path), lblTags.Font);
				diskLocation.Image = NSWorkspace.SharedWorkspace.IconForFile(path);
				diskLocation.Image.Size = new CGSize(16, 16);
				diskLocation.RepresentedObject = (NSString)path;
				cmbWhere.Menu.AddItem(diskLocation);
			}
			cmbWhere.Menu.AddItem(NSMenuItem.SeparatorItem);
			// section header
			NSMenuItem finderTitle = new NSMenuItem();
			Helper.SetMenuHeaderStyle(finderTitle, LocExtension.GetString("FinderLocations"), lblTags.Font);
			cmbWhere.Menu.AddItem(finderTitle);
			// disk
			NSMenuItem folderDisk = new NSMenuItem();
			Helper.SetMenuNormalStyle(folderDisk, "Macintosh HD", lblTags.Font);
			folderDisk.Image = darkMode ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
			folderDisk.Image.Size = new CGSize(16, 16);
			folderDisk.RepresentedObject = (NSString)"/";
			// The local variable shadows the field, so it is copied into the field here for
			// ViewWillLayout's icon swap.
			this.folderDisk = folderDisk;
			cmbWhere.Menu.AddItem(folderDisk);
			// user folder
			var userFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			if (!Helper.FolderExistsInList(cmbWhere, userFolder)) {
				NSMenuItem userFolderItem = new NSMenuItem();
				Helper.SetMenuNormalStyle(userFolderItem, Path.GetFileName(userFolder), lblTags.Font);
				userFolderItem.Image = darkMode ? NSImage.ImageNamed("sidebar_home_white") : NSImage.ImageNamed("sidebar_home");
				userFolderItem.Image.Size = new CGSize(16, 16);
				userFolderItem.RepresentedObject = (NSString)userFolder;
				folderHome = userFolderItem;
				cmbWhere.Menu.AddItem(userFolderItem);
			}
			// desktop folder
			var desktopFolder = (NSProcessInfo.ProcessInfo.Environment["HOME"]) + "/Desktop";
			if (!Helper.FolderExistsInList(cmbWhere, desktopFolder)) {
				NSMenuItem nameFolderDesktop = new NSMenuItem();
				Helper.SetMenuNormalStyle(nameFolderDesktop, Path.GetFileName(desktopFolder), lblTags.Font);
				nameFolderDesktop.Image = darkMode ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
				nameFolderDesktop.Image.Size = new CGSize(16, 16);
				nameFolderDesktop.RepresentedObject = (NSString)desktopFolder;
				folderDesktop = nameFolderDesktop;
				cmbWhere.Menu.AddItem(nameFolderDesktop);
			}
			// downloads folder
			var downloadsFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads";
			if (!Helper.FolderExistsInList(cmbWhere, downloadsFolder)) {
				NSMenuItem nameFolderDownloads = new NSMenuItem();
				Helper.SetMenuNormalStyle(nameFolderDownloads, Path.GetFileName(downloadsFolder), this.lblTags.Font);
				nameFolderDownloads.Image = darkMode ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
				nameFolderDownloads.Image.Size = new CGSize(16, 16);
				nameFolderDownloads.RepresentedObject = (NSString)downloadsFolder;
				folderDownloads = nameFolderDownloads;
				cmbWhere.Menu.AddItem(nameFolderDownloads);
			}
			cmbWhere.Menu.AddItem(NSMenuItem.SeparatorItem);
			// other...
			NSMenuItem otherFolder = new NSMenuItem();
			Helper.SetMenuNormalStyle(otherFolder, LocExtension.GetString("OtherFolder"), lblTags.Font);
			otherFolder.RepresentedObject = (NSString)otherGuid;
			cmbWhere.Menu.AddItem(otherFolder);
			// Index 1 is the selected-folder item, because index 0 is the favourites header.
			cmbWhere.SelectItem(1);
			previousFolder = CurrentlySelectedFolder;
		}

		/// <summary>
		/// Keeps the URL for callers and, when an image loads, stretches it to 484 by 280 ignoring
		/// aspect ratio. A null image leaves the previous thumbnail.
		/// </summary>
		void SetVideoThumbnail(string url) {
			ThumbnailUrl = url;

			var image = Helper.GetImageFromUrl(url);
			if (image != null) {
				image.Size = new CGSize(484, 280);
				imgTrimThumbnail.Image = image;
				imgTrimThumbnail.ImageScaling = NSImageScale.AxesIndependently;
			}
		}

		/// <summary>
		/// Shows a player for a local file. A missing file leaves the thumbnail visible and the
		/// trim button disabled.
		/// </summary>
		void SetPlayerLocalUrl(string filePath) {
			// check file
			if (!File.Exists(filePath)) {
				return;
			}
			NSUrl url = NSUrl.FromFilename(filePath);
			// url to control
			imgTrimThumbnail.Hidden = true;
			PlayerView.Hidden = false;
			PlayerView.ControlsStyle = AVPlayerViewControlsStyle.Inline;
			PlayerView.ShowsFullScreenToggleButton = false;
			// do the magic
			AVPlayerItem ni = new AVPlayerItem(AVAsset.FromUrl(url));
			videoPlayer = new AVPlayer(ni);
			PlayerView.Player = videoPlayer;
			btnStartTrimming.Enabled = true;
			// handle loop
			InitTrimLoopTimer();
		}

		/// <summary>
		/// Stops any running timer before replacing it, so only one one-second CheckLoop timer is
		/// active at a time.
		/// </summary>
		void InitTrimLoopTimer() {
			if (loopTimer != null) {
				try {
					loopTimer.Stop();
					loopTimer = null;
				} catch {
					// no-op
				}
			}
			loopTimer = new PclTimer(TimeSpan.FromSeconds(1), () => CheckLoop(), false);
			loopTimer.Start();
		}

		/// <summary>
		/// Probes the URL off the main thread and installs a player only when the asset reports at
		/// least one whole second. The window is then resized to the trim or file frame captured in
		/// ViewDidAppear. Any exception during the UI update is swallowed.
		/// </summary>
		void SetPlayerUrl(string url) {
			Task.Run(() => {
				var urlNs = Helper.NSUrlFromUrlString(url);
				if (urlNs == null) {
					return;
				}
				AVAsset av = AVAsset.FromUrl(urlNs);
				// The cast truncates, so a Value of 900 at TimeScale 1000 gives 0.9, then 0, and
				// no player is created.
				if ((int)((float)av.Duration.Value / (float)av.Duration.TimeScale) > 0) {
					// update UI stuff
					InvokeOnMainThread(() => {
						try {
							imgTrimThumbnail.Hidden = true;
							PlayerView.Hidden = false;
							PlayerView.ControlsStyle = AVPlayerViewControlsStyle.Inline;
							PlayerView.ShowsFullScreenToggleButton = false;
							// do the magic
							videoPlayer = new AVPlayer(urlNs);
							PlayerView.Player = videoPlayer;
							var r = (tabView.Selected == tvItemTrim) ? trimFrame : fileFrame;
							if (View.Window == null) {
								return;
							}
							View.Window.SetFrame(r, true, false);
							btnStartTrimming.Enabled = true;
							// handle loop
							InitTrimLoopTimer();
						} catch {
							// nop
						}
					});
				}
			});
		}

		/// <summary>
		/// Seeks to a whole second using a timescale of 1; it is ignored when no player exists.
		/// </summary>
		void SetPlayerPosition(int seconds) {
			if (videoPlayer == null) {
				return;
			}
			CMTime time = CMTime.FromSeconds(seconds, 1);
			videoPlayer.Seek(time);
		}

		/// <summary>
		/// Expanding adds 260 points of width and 200 of height, shifting X by 130 to stay centred
		/// and Y by 200 to keep the top edge; collapsing reverses the same amounts. Only the expand
		/// branch turns the scrollers off first, and both branches end with them on.
		/// </summary>
		void ExpandCollapseWindow() {
			var sourceFrame = View.Window.Frame;
			if (!windowExpanded) {
				foldersTreeContainer.HasVerticalScroller = false;
				foldersListLeftContainer.HasVerticalRuler = false;
				boxFileSplitViewContainer.Hidden = false;
				sourceFrame.Width += 260;
				sourceFrame.Height += 200;
				sourceFrame.X -= 130;
				sourceFrame.Y -= 200;
				windowExpanded = true;
			} else {
				boxFileSplitViewContainer.Hidden = true;
				sourceFrame.Width -= 260;
				sourceFrame.Height -= 200;
				sourceFrame.X += 130;
				sourceFrame.Y += 200;
				windowExpanded = false;
			}
			View.Window.SetFrame(sourceFrame, true, true);
			foldersTreeContainer.HasVerticalScroller = true;
			foldersListLeftContainer.HasVerticalRuler = true;
		}

		/// <summary>
		/// Selects folder located at passed path in cmbWhere, adding it if it's not there
		/// </summary>
		/// <param name="path">Path.</param>
		void SelectFolderInWhere(string path) {
			if (!path.Contains ("/")) {
				// avoid drives
				return;
			}
			bool found = false;
			foreach (NSMenuItem item in cmbWhere.Items()) {
				if (item.RepresentedObject != null && item.RepresentedObject.ToString() == path) {
					found = true;
					cmbWhere.SelectItem(item);
					break;
				}
			}
			if (!found) {
				var dirInfo = new DirectoryInfo(path);
				NSMenuItem newItem = new NSMenuItem();
				Helper.SetMenuNormalStyle(newItem, dirInfo.Name, lblTags.Font);
				newItem.Image = NSWorkspace.SharedWorkspace.IconForFile(path);
				newItem.Image.Size = new CGSize(16, 16);
				newItem.RepresentedObject = (NSString)path;
				cmbWhere.Menu.InsertItem(newItem, 0);
				// finally select item
				cmbWhere.SelectItem(0);
			}
			previousFolder = CurrentlySelectedFolder;
		}

		/// <summary>
		/// Shows the panel on the main thread, starting at the current popup folder, which the
		/// caller has already reset from the sentinel. A return code of 1 is OK; the chosen
		/// directory is then added to or selected in cmbWhere.
		/// </summary>
		void OpenSystemFolderChooseDialog() {
			Task.Run(() => {
				MainController.InvokeOnMainThread(() => {
					// configure
					NSOpenPanel openPanel = new NSOpenPanel();
					openPanel.CanChooseFiles = false;
					openPanel.CanChooseDirectories = true;
					openPanel.CanCreateDirectories = true;
					openPanel.AllowsMultipleSelection = false;
					openPanel.DirectoryUrl = NSUrl.FromFilename(cmbWhere.SelectedItem.RepresentedObject.ToString());
					// show
					var dialog = openPanel as NSOpenPanel;
					dialog.BeginSheet(View.Window, (returnCode) => {
						if (returnCode != 1) {
							dialog.Close();
							return;
						}
						var path = dialog.Url.Path;
						SelectFolderInWhere(path);
						dialog.Close();
					});
				});
			});
		}

		/// <summary>
		/// fileFrame is the window frame when the sheet appears; trimFrame is the same frame at a
		/// fixed 400-point height, moved down 145 points.
		/// </summary>
		public override void ViewDidAppear() {
			MakeDefaultButton(btnSaveFile);
			fileFrame = trimFrame = View.Window.Frame;
			trimFrame.Height = 400;
			trimFrame.Y -= 145;
			base.ViewDidAppear();
		}

		/// <summary>
		/// The favourites list runs oldest to newest. A folder already present is removed and
		/// appended so it becomes the newest, which LoadWhereFolders reads as the default.
		/// </summary>
		void SaveFavorites() {
			var alreadyFav = ApplicationSettings.Instance.FavoriteDiskLocations.FirstOrDefault(f => f == CurrentlySelectedFolder);
			if (alreadyFav == null) {
				ApplicationSettings.Instance.FavoriteDiskLocations.Add(CurrentlySelectedFolder);
				ApplicationSettings.Instance.Save();
			} else {
				// remove and add to top
				ApplicationSettings.Instance.FavoriteDiskLocations.Remove(alreadyFav);
				ApplicationSettings.Instance.FavoriteDiskLocations.Add(alreadyFav);
				ApplicationSettings.Instance.Save();
			}
		}

		/// <summary>
		/// Showing the creation box shrinks the tag list from 155 to 95 points high; the origin
		/// stays at (10, 0).
		/// </summary>
		void ToggleTagCreation(bool display) {
			if (display) {
				tagsListContainer.SetFrameSize(new CGSize(228, 95));
				tagsListContainer.SetFrameOrigin(new CGPoint(10, 0));
				boxCreateTag.Hidden = false;
			} else {
				boxCreateTag.Hidden = true;
				tagsListContainer.SetFrameSize(new CGSize(228, 155));
				tagsListContainer.SetFrameOrigin(new CGPoint(10, 0));
			}
		}

		/// <summary>
		/// The clear view from the storyboard gets index 0. Each Finder label colour except pure
		/// black gets a new view with the next index, starting at 1, added to the creation box.
		/// </summary>
		void CreateTagViews() {
			// clear
			var current = tagViewClear;
			current.ParentViewController = this;
			current.Configure(NSColor.Clear, 0);
			tagColorViews.Add(current);
			var tagsCounter = 1;
			foreach (var color in NSWorkspace.SharedWorkspace.FileLabelColors) {
				if (color.RedComponent == 0 && color.GreenComponent == 0 && color.BlueComponent == 0) {
					continue;
				}
				current = new TagView();
				boxCreateTag.AddSubview(current);
				current.ParentViewController = this;
				current.Configure(color, tagsCounter);
				tagColorViews.Add(current);
				tagsCounter++;
			}
		}

		/// <summary>
		/// Wires the tag field (it must be a VDTokenField) and the expand button. Typing filters
		/// the tag list by the token being edited and preselects the first match.
		/// </summary>
		void RegisterTagsEvents() {
			VDTokenField txt = txtTags as VDTokenField;
			txt.EscPressed += (sender, e) => {
				DefocusTags();
			};
			txt.Focused += (sender, e) => {
				boxTags.Hidden = false;
				btnExpandTags.State = NSCellStateValue.On;
				LoadTags();
			};
			txtFileName.Focused += (sender, e) => {
				DefocusTags();
			};
			btnExpandTags.Activated += (sender, e) => {
				if (btnExpandTags.State == NSCellStateValue.On) {
					LoadTags();
				}
				boxTags.Hidden = btnExpandTags.State == NSCellStateValue.Off;
			};
			txt.TextChanged += (sender, e) => {
				var txtData = GetTagsEditString();
				LoadTags(txtData);
				btnCreateTag.Title = "Create tag for " + txtData;
				if (tagsList.GetNumberOfItems(0) > 0) {
					var controller = tagsList.ItemAtIndex(0) as TagController;
					if (controller != null) {
						controller.Selected = true;
					}
				}
			};
		}

		/// <summary>
		/// Sorts tags when token field loses focus and formats token string according to file system requirements
		/// </summary>
		void FormatTagsString() {
			NSArray array = txtTags.ObjectValue as NSArray;
			if (array.Count == 0) {
				return;
			}
			List<SystemTag> systemTags = Helper.GetSystemTags();
			nuint count = array.Count;
			List<string> filteredTags = new List<string>();
			for (nuint i = 0; i < count; i++) {
				var currentText = array.GetItem<NSString>(i);
				var givenString = currentText.ToString();
				// Ignore case, OS tags are always with uppercase first letter
				var found = systemTags.FirstOrDefault(t => t.TagName.ToLower() == givenString.ToLower());
				if (found != null) {
					filteredTags.Add(found.TagName);
				}
			}
			var i1 = filteredTags.ToArray();
			NSArray newArray = NSArray.FromObjects(i1);
			txtTags.ObjectValue = newArray;
		}

		/// <summary>
		/// Treats the last token as text still being typed unless it exactly equals a system tag
		/// name, in which case nothing is being edited and an empty string is returned.
		/// </summary>
		string GetTagsEditString() {
			List<SystemTag> systemTags = Helper.GetSystemTags();
			var currentTags = GetCurrentTags();
			if (currentTags.Count == 0) {
				return string.Empty;
			}
			var found = systemTags.FirstOrDefault(t => t.TagName == currentTags[currentTags.Count - 1]);
			// element in edit
			if (found != null) {
				return string.Empty;
			} else {
				return currentTags[currentTags.Count - 1];
			}
		}

		void DefocusTags() {
			boxTags.Hidden = true;
			btnExpandTags.State = NSCellStateValue.Off;
			// parse token field items and sort them if needed
			FormatTagsString();
		}

		/// <summary>
		/// Playlist rows are 401 by 74 points and allow multiple selection, which the select-all
		/// checkbox relies on.
		/// </summary>
		void ConfigurePlaylistVideosCollectionView() {
			collectionViewVideos.RegisterClassForItem(typeof(SavePlaylistVideoController), "SavePlaylistVideo");
			LeftFlowLayout flow = new LeftFlowLayout(true) {
				ItemSize = new CGSize(401, 74),
				SectionInset = new NSEdgeInsets(0, 0, 0, 0),
				MinimumInteritemSpacing = 15,
				MinimumLineSpacing = 4
			};
			collectionViewVideos.WantsLayer = true;
			collectionViewVideos.Selectable = true;
			collectionViewVideos.AllowsMultipleSelection = true;
			collectionViewVideos.CollectionViewLayout = flow;
			collectionViewVideos.Delegate = new SavePlaylistVideoDelegate(this);
		}

		/// <summary>
		/// With filtering on, only tokens that exactly match a system tag name (case-sensitive) are
		/// kept.
		/// </summary>
		List<string> GetCurrentTags(bool filterExistingInSystem = false) {
			NSArray array = txtTags.ObjectValue as NSArray;
			nuint count = array.Count;
			List<string> filteredTags = new List<string>();
			List<SystemTag> systemTags = Helper.GetSystemTags();
			for (nuint i = 0; i < count; i++) {
				var currentText = array.GetItem<NSString>(i);
				var tagName = currentText.ToString();
				if (filterExistingInSystem) {
					var found = systemTags.FirstOrDefault(t => t.TagName == tagName);
					if (found != null) {
						filteredTags.Add(tagName);
					}
				} else {
					filteredTags.Add(tagName);
				}	
			}
			return filteredTags;
		}

		/// <summary>
		/// Rebuilds the field from system-matching tokens plus the clicked tag, so free text in the
		/// field is dropped. Clicking a tag already present changes nothing.
		/// </summary>
		public void TagClicked(TagModel model) {
			// add tag and fetch followers
			var currentTags = GetCurrentTags(filterExistingInSystem: true);
			var alreadyPresent = currentTags.Count == 0 ? null : currentTags.FirstOrDefault(t => t == model.TagName);
			if (alreadyPresent == null) {
				currentTags.Add(model.TagName);
				var i = currentTags.ToArray();
				NSArray newArray = NSArray.FromObjects(i);
				txtTags.ObjectValue = newArray;
				LoadTags();
			}
		}

		public bool IsTrimSelected {
			get {
				return (MainTabView.Selected == tvItemTrim);
			}
		}
			

		/// <summary>
		/// Returns the original MovieInfo of each selected row, skipping rows that have none.
		/// </summary>
		public List<MovieInfo> SelectedPlaylistVideos {
			get {
				List<MovieInfo> movies = new List<MovieInfo>();
				foreach (var videoModel in playlistVideosDatasource.Data.Where(v => v.IsSelected).ToList()) {
					if (videoModel.OriginalMovieInfo != null) {
						movies.Add(videoModel.OriginalMovieInfo);
					}
				}
				return movies;
			}
		}

		/// <summary>
		/// Marks exactly the views whose colour equals the chosen one as selected, clearing the
		/// rest.
		/// </summary>
		public void NewTagColorSelected(NSColor color) {
			foreach (var current in tagColorViews) {
				current.IsSelected = color == current.TagColor;
			}
		}

		/// <summary>
		/// Tag rows are 228 by 20 points, matching the list container width used by
		/// ToggleTagCreation.
		/// </summary>
		void ConfigureTagsCollectionView() {
			tagsList.RegisterClassForItem(typeof(TagController), "TagItem");
			LeftFlowLayout flow = new LeftFlowLayout(false)
			{
				ItemSize = new CGSize(228, 20),
				SectionInset = new NSEdgeInsets(0, 0, 0, 0),
				MinimumInteritemSpacing = 5,
				MinimumLineSpacing = 5
			};
			tagsList.WantsLayer = true;
			tagsList.Delegate = new TagsViewDelegate(this);
			tagsList.CollectionViewLayout = flow;
		}

		/// <summary>
		/// Loads system tags into tags list, optionally filtered
		/// </summary>
		/// <param name="filter">Filter.</param>
		void LoadTags(string filter = "") {
			tagsDatasource.Data.Clear();
			tagsList.ReloadData();
			var currentTags = GetCurrentTags();
			List<SystemTag> systemTags = Helper.GetSystemTags();
			if (!string.IsNullOrEmpty(filter)) {
				systemTags = systemTags.Where(t => t.TagName.ToLower().Contains(filter.ToLower())).ToList();
			}
			foreach (var tag in systemTags) {
				var alreadyPresent = currentTags.FirstOrDefault(t => t == tag.TagName);
				// Add if Current tags don't contain this one, or contain, but there is no filtering (it's location-restore, we reload all system tags because of that)
				if (alreadyPresent == null || (!string.IsNullOrEmpty(filter) && filter.ToLower() == alreadyPresent.ToLower())) {
					var newItem = new TagModel(tag.TagName, tag.TagColor);
					tagsDatasource.Data.Add(newItem);
				}
			}
			tagsList.ReloadData();
		}
		#endregion

		#region Folder views

		/// <summary>
		/// Prefers the newest saved favourite that still exists, otherwise the default directory
		/// from settings.
		/// </summary>
		void LoadWhereFolders() {
			var selectedFolder = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().FirstOrDefault();
			if (string.IsNullOrEmpty(selectedFolder) || !Directory.Exists(selectedFolder)) {
				selectedFolder = ApplicationSettings.Instance.DefaultDirectory;
			}
			FillWhere(selectedFolder);
		}

		/// <summary>
		/// Clears all three columns before loading the chosen folder into the left one and
		/// mirroring it in cmbWhere.
		/// </summary>
		public void SidebarFolderSelected(TreeFolder folder) {
			// cleanup collection views
			foldersLeftDataSource.Data.Clear();
			foldersMiddleDataSource.Data.Clear();
			foldersRightDataSource.Data.Clear();
			foldersListLeft.ReloadData();
			folderListMiddle.ReloadData();
			foldersListRight.ReloadData();
			
			// reload
			LoadFolderContents(folder.Path, foldersListLeft, foldersLeftDataSource);
			SelectFolderInWhere(folder.Path);
		}

		/// <summary>
		/// Lists subfolders on a background task and adds them to the data source, then reloads the
		/// view on the main thread and sizes every item to the column width. The continuation runs
		/// whether or not listing succeeded.
		/// </summary>
		void LoadFolderContents (string path, NSCollectionView cv, FinderFolderDataSource ds) {
			Task.Run (() => {
				var folders = Helper.GetFolderContents (path, true);
				foreach (NSUrl folder in folders) {
					var newItm = new FinderFolderModel (folder.Path);
					ds.Data.Add (newItm);
				}
			}).ContinueWith (obj => {
				InvokeOnMainThread (() => {
					cv.ReloadData();
					for (var indexPath = 0; indexPath < cv.GetNumberOfItems(0); indexPath++) {
						((FinderFolderItemController)cv.ItemAtIndex(indexPath)).Resize(cv.Frame.Width);
					}
				});
			});
		}

		/// <summary>
		/// Resizes every created item in all three columns to its column's current width.
		/// </summary>
		public void FileSlitviewResized () {
			ResizeItemsInCollectionView(foldersListLeft);
			ResizeItemsInCollectionView(folderListMiddle);
			ResizeItemsInCollectionView(foldersListRight);
		}

		void ResizeItemsInCollectionView(NSCollectionView cv) {
			for (var indexPath = 0; indexPath < cv.GetNumberOfItems(0); indexPath++) {
				var currentController = cv.ItemAtIndex(indexPath) as FinderFolderItemController;
				if (currentController != null) {
					currentController.Resize(cv.Frame.Width);
				}
			}
		}

		/// <summary>
		/// Builds a flat outline list with group rows: a favourites group, the default directory,
		/// favourite folders, system favourites, a locations group, the disk root, home, desktop
		/// and downloads. Entries with a path already present are skipped. Row 1, the default
		/// directory, starts selected.
		/// </summary>
		void LoadInitialFolders() {
			int i = 0;
			var darkMode = Helper.IsViewInDarkMode(View);
			foldersTree.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.SourceList;
			foldersDataSource = new FoldersDataSource();
			// favorites
			var foldersGroup = new TreeFolder(LocExtension.GetString("OutputType_Favorites"), string.Empty, null) { IsGroup = true };
			// finder groups
			var locationsGroup = new TreeFolder(LocExtension.GetString("FinderLocations"), string.Empty, null) { IsGroup = true };
			List<TreeFolder> favoriteSubfolders = new List<TreeFolder>();
			var favFolders = Helper.GetFavoriteFolders();
			foreach (var path in favFolders) {
				var folderName = Path.GetFileName(path);
				var imgFolder = (darkMode) ? NSImage.ImageNamed("sidebar_folder_white") : NSImage.ImageNamed("sidebar_folder");
				TreeFolder fvFolder = new TreeFolder(folderName, path, imgFolder) { DefaultFolderType = SidebarDefaultFolders.Videos };
				favoriteSubfolders.Add(fvFolder);
			}
			List<TreeFolder> finderLocationsSubfolders = new List<TreeFolder>();
			foreach (var item in systemFavorites) {
				if (item.LocationName == "Recents" && item.LocationIsFixed) {
					continue;
				}
				var img = item.LocationImage;
				var folderType = i == 0 ? SidebarDefaultFolders.Videos : SidebarDefaultFolders.Custom;
				if (item.LocationPath == "/AirDrop") {
					img = (darkMode) ? NSImage.ImageNamed("sidebar_airdrop_white") : NSImage.ImageNamed("sidebar_airdrop");
					folderType = SidebarDefaultFolders.AirDrop;
				}
				if (i != 0) {
					img = (darkMode) ? NSImage.ImageNamed("sidebar_folder_white") : NSImage.ImageNamed("sidebar_folder");
				}
				TreeFolder fvFolder = new TreeFolder(item.LocationName, item.LocationPath, img) {
					IsFixed = item.LocationIsFixed,
					IsSystem = true,
					DefaultFolderType = folderType
				};
				finderLocationsSubfolders.Add(fvFolder);
			}
			var imgDisk = (darkMode) ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
			TreeFolder defaultDisk = new TreeFolder("Macintosh HD", "/", imgDisk) { DefaultFolderType = SidebarDefaultFolders.Disk };
			// default folder
			string pathDefaultFolder = ApplicationSettings.Instance.DefaultDirectory;
			var defFolderDirInfo = new TreeFolder(Path.GetFileName(pathDefaultFolder), pathDefaultFolder, (darkMode) ? NSImage.ImageNamed("sidebar_folder_white") : NSImage.ImageNamed("sidebar_folder")) { DefaultFolderType = SidebarDefaultFolders.Videos };
			// home folder
			var homePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			TreeFolder homeFolder = new TreeFolder(Path.GetFileName(homePath), homePath, (darkMode) ? NSImage.ImageNamed("sidebar_home_home") : NSImage.ImageNamed("sidebar_home")) { DefaultFolderType = SidebarDefaultFolders.Home };
			// desktop
			var desktopPath = (NSProcessInfo.ProcessInfo.Environment["HOME"]) + "/Desktop";
			var imgDesktop = (darkMode) ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
			TreeFolder desktopFolder = new TreeFolder(Path.GetFileName(desktopPath), desktopPath, imgDesktop) { DefaultFolderType = SidebarDefaultFolders.Desktop };
			// downloads
			var imgDownloads = (darkMode) ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
			var downloadsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads";
			TreeFolder downloadsFolder = new TreeFolder(Path.GetFileName(downloadsPath), downloadsPath, imgDownloads) { DefaultFolderType = SidebarDefaultFolders.Downloads };
			foldersDataSource.Folders.Add(foldersGroup);
			foldersDataSource.Folders.Add(defFolderDirInfo);
			foreach (var item in favoriteSubfolders) {
				if (!FolderAlreadyInTree(item.Path)) {
					foldersDataSource.Folders.Add(item);
				}
			}
			foreach (var item in finderLocationsSubfolders) {
				if (!FolderAlreadyInTree(item.Path)) {
					foldersDataSource.Folders.Add(item);
				}
			}
			foldersDataSource.Folders.Add(locationsGroup);
			foldersDataSource.Folders.Add(defaultDisk);
			if (!FolderAlreadyInTree(homeFolder.Path)) {
				foldersDataSource.Folders.Add(homeFolder);
			}
			if (!FolderAlreadyInTree(desktopFolder.Path)) {
				foldersDataSource.Folders.Add(desktopFolder);
			}
			if (!FolderAlreadyInTree(downloadsFolder.Path)) {
				foldersDataSource.Folders.Add(downloadsFolder);
			}
			foldersTree.DataSource = (NSOutlineViewDataSource)foldersDataSource;
			foldersTree.Delegate = new FoldersViewDelegate(foldersDataSource, this);
			foldersTree.SelectRow(1, true);
			foldersTree.Highlighted = true;
		}

		/// <summary>
		/// Exact string comparison, so paths that differ only by a trailing "/" count as different.
		/// </summary>
		bool FolderAlreadyInTree(string path) {
			return (foldersDataSource.Folders.FirstOrDefault(f => f.Path == path) != null);
		}

		/// <summary>
		/// Cascades Finder-style columns. A left pick reloads the middle column, and a middle pick
		/// reloads the right. A right pick shifts the middle column to the left and the right
		/// column to the middle, keeping their selections, and loads the clicked folder into the
		/// right column. Every pick is then mirrored in cmbWhere.
		/// </summary>
		public void FolderSelected(NSCollectionView collectionView, FinderFolderModel folder) {
			if (manuallySelecting) {
				return;
			}
			switch (collectionView.Identifier) {
				case "FoldersListLeft":
					foldersRightDataSource.Data.Clear();
					foldersMiddleDataSource.Data.Clear();
					folderListMiddle.ReloadData();
					foldersListRight.ReloadData();
					LoadFolderContents(folder.FolderPath, folderListMiddle, foldersMiddleDataSource);
					break;
				case "FoldersListMiddle":
					foldersRightDataSource.Data.Clear();
					foldersListRight.ReloadData();
					LoadFolderContents(folder.FolderPath, foldersListRight, foldersRightDataSource);
					break;
				case "FoldersListRight":
					manuallySelecting = true;
					// shift columns to left, means Middle => Left, Right => Middle
					var j1 = folderListMiddle.SelectionIndexes;
					foldersLeftDataSource.Data.Clear();
					foldersLeftDataSource.Data.AddRange(foldersMiddleDataSource.Data);
					foldersListLeft.ReloadData();
					foldersListLeft.SelectionIndexes = j1;
					var j2 = foldersListRight.SelectionIndexes;
					foldersMiddleDataSource.Data.Clear();
					foldersMiddleDataSource.Data.AddRange(foldersRightDataSource.Data);
					folderListMiddle.ReloadData();
					folderListMiddle.SelectionIndexes = j2;
					foldersRightDataSource.Data.Clear();
					foldersListRight.ReloadData();
					LoadFolderContents(folder.FolderPath, foldersListRight, foldersRightDataSource);
					manuallySelecting = false;
					break;
			}
			SelectFolderInWhere(folder.FolderPath);
		}

		/// <summary>
		/// Folder column items are 150 by 20 points with single selection; FinderFolderDelegate
		/// reports picks back to FolderSelected.
		/// </summary>
		void ConfigureCollectionViews(NSCollectionView cv) {
			cv.RegisterClassForItem(typeof(FinderFolderItemController), "FinderFolderItem");
			LeftFlowLayout flow = new LeftFlowLayout(false) {
				ItemSize = new CGSize(150, 20),
				SectionInset = new NSEdgeInsets(2, 2, 2, 2),
				MinimumInteritemSpacing = 15,
				MinimumLineSpacing = 3
			};
			cv.WantsLayer = true;
			cv.Selectable = true;
			cv.AllowsMultipleSelection = false;
			cv.CollectionViewLayout = flow;
			cv.Delegate = new FinderFolderDelegate (this);
		}
		#endregion

		#region Trimming

		/// <summary>
		/// Sets the slider to cover 0 through the video length in whole seconds. A zero length gets
		/// a disabled slider with maximum 1 and no change handler.
		/// </summary>
		void InitializeRangeSlider(int videoLength) {
			CutSlider.MinValue = 0;
			CutSlider.MaxValue = videoLength;
			CutSlider.SnapsToIntegers = true;
			CutSlider.Start = 0;
			CutSlider.InclusiveLengthForSnapTo = true;
			CutSlider.KnobStyle = RangeSlider.RangeSliderKnobStyle.circular;
			CutSlider.End = CutSlider.MaxValue;
			currentTrimStart = (int)CutSlider.Start;
			currentTrimEnd = (int)CutSlider.End;
			if (videoLength == 0) {
				CutSlider.MaxValue = 1;
				CutSlider.End = 1;
				CutSlider.Enabled = false;
				return;
			}
			// Shows the selected length and seeks the preview to whichever knob moved, for example
			// moving the end knob from 120 to 70 with the start at 10 shows 60 seconds and seeks
			// to 70.
			CutSlider.OnControlChanged += (sender, e) => {
				int startTime = (int)CutSlider.Start;
				int endTime = (int)CutSlider.End;
				var formattedString = Converters.ConvertDuration(endTime - startTime);
				lblDuration.StringValue = formattedString;
				var newBoxWidth = Helper.GetStringLengthInPixels(lblDuration.StringValue, lblDuration.Font) + 10;
				boxDurationWidthConstraint.Constant = newBoxWidth;
				lblDuration.SetFrameSize(new CGSize(newBoxWidth, boxDuration.Frame.Height));
				int newPlayerPosition = startTime;
				if (currentTrimStart != startTime) {
					currentTrimStart = startTime;
				} else if (currentTrimEnd != endTime) {
					currentTrimEnd = endTime;
					newPlayerPosition = endTime;
				}
				SetPlayerPosition(newPlayerPosition);
			};
		}

		/// <summary>
		/// Called by the timer each second. While playing, reaching the slider's end seeks back to
		/// its start, for example end 70 and start 10 send position 70 back to 10. Read errors are
		/// ignored.
		/// </summary>
		void CheckLoop() {
			// protect from cases when player is not initialized (url is invalid)
			if (videoPlayer == null) {
				return;
			}
			if (videoPlayer.TimeControlStatus != AVPlayerTimeControlStatus.Playing) {
				return;
			}
			try {
				int currentPositionOfPlayer = (int)(videoPlayer.CurrentTime.Value / videoPlayer.CurrentTime.TimeScale);
				int trimRangeStart = (int)CutSlider.Start;
				int trimRangeEnd = (int)CutSlider.End;
				if (currentPositionOfPlayer >= trimRangeEnd) {
					SetPlayerPosition(trimRangeStart);
				}
			} catch {
				// ignore occasional invalid duration errors
			}
		}
		#endregion
		#region Validation helpers
		/// <summary>
		/// A playlist puts the raw naming pattern in the file name field, shows the format options
		/// and wires checkboxes that edit and persist the pattern. Any other URL is resolved on a
		/// background task, after which LoadInfo runs on the main thread.
		/// </summary>
		void StartResolving() {
			// playlist
			if (PlaylistVideos != null) {
				txtFileName.StringValue = ApplicationSettings.Instance.OutputFileFormat;
				LoadWhereFolders();
				boxLoading.Hidden = true;
				tabView.Hidden = false;
				if (ApplicationSettings.Instance.MacSaveDialogExpanded) {
					ExpandCollapseWindow();
					btnOpenFileDialog.State = NSCellStateValue.On;
				}
				// add field action
				txtFileName.Focused += (sender, e) => {
					// show formatting options
					boxFormat.Hidden = false;
					btnExpandFormats.State = NSCellStateValue.On;
				};
				// hide on focus lose
				txtFileName.LostFocus += (sender, e) => {
					boxFormat.Hidden = true;
					btnExpandFormats.State = NSCellStateValue.Off;
				};
				// update sample label
				txtFileName.TextChanged += (sender, e) => {
					lblSampleFormat.StringValue = GetFileNameExample();
				};
				// hide on cancel btn clic
				btnCloseFormat.Activated += (sender, e) => {
					boxFormat.Hidden = true;
					btnExpandFormats.State = NSCellStateValue.Off;
				};
				// show options btn and hide options box
				btnExpandFormats.Hidden = false;
				// Each checkbox starts on when the pattern contains its title. Checking appends "
				// " plus the title, and unchecking removes it, for example "%title%" plus
				// "%brand%" gives "%title% %brand%". An emptied pattern falls back to the default,
				// and every change is saved to settings.
				foreach (var btn in GetFormatCheckboxes()) {
					// put settings
					if (txtFileName.StringValue.Contains(btn.Title)) {
						btn.State = NSCellStateValue.On;
					} else {
						btn.State = NSCellStateValue.Off;
					}
					// on clic, edit field
					btn.Activated += (sender, e) => {
						NSButton currentButton = sender as NSButton;
						if (currentButton.State == NSCellStateValue.On) {
							if (!txtFileName.StringValue.Contains (currentButton.Title)) {
								txtFileName.StringValue = txtFileName.StringValue + " " + currentButton.Title;
							}
						} else if (currentButton.State == NSCellStateValue.Off) {
							txtFileName.StringValue = txtFileName.StringValue.Replace (" " + currentButton.Title, string.Empty);
							txtFileName.StringValue = txtFileName.StringValue.Replace (currentButton.Title, string.Empty);
						}
						if (string.IsNullOrEmpty (txtFileName.StringValue)) {
							// fall back to default pattern
							txtFileName.StringValue = "%brand% %title%";
						}
						lblSampleFormat.StringValue = GetFileNameExample();
						ApplicationSettings.Instance.OutputFileFormat = txtFileName.StringValue;
						ApplicationSettings.Instance.Save();
					};
				}
				btnCancelLoading.Hidden = true;
				btnSaveFile.Hidden = false;
				btnCancelFile.Hidden = false;
				return;
			}
			// The continuation runs even if ResolveURL faults, so LoadInfo always replaces the
			// loading view.
			Task.Factory.StartNew(ResolveURL).ContinueWith(obj => {
				// pass InitialResourceInfo pOut here if success
				MainController.InvokeOnMainThread(() => LoadInfo());
			});
		}

		/// <summary>
		/// Collects buttons under the first subview of boxFormatOptions whose title contains "%";
		/// each title is the token it inserts.
		/// </summary>
		List<NSButton> GetFormatCheckboxes() {
			List<NSButton> retVal = new List<NSButton>();
			foreach (var subView in boxFormatOptions.Subviews[0].Subviews) {
				if (subView is NSButton && (subView as NSButton).Title.Contains("%")) {
					retVal.Add(subView as NSButton);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Replaces whole %token% occurrences with fixed sample values, trims leading spaces and
		/// appends ".mp4" to preview the pattern.
		/// </summary>
		string GetFileNameExample() {
			return txtFileName.StringValue
				.Replace ("%brand%", "TelmeLin")
				.Replace ("%title%", "The Beatles")
				.Replace ("%download-date%", DateTime.Now.ToString ("yyyy-MM-dd"))
				.Replace ("%cat%", "unknown")
				.Replace ("%res%", "1920x1080")
				.Replace ("%source%", "YouTube")
				.Replace ("%download-time%", DateTime.Now.ToString ("HH:mm:ss"))
				.Replace ("%size%", "40MB")
				.Replace ("%length%", "04h05m00s")
				.Replace ("%format%", "mp4")
				.Replace ("%upload-date%", DateTime.Now.ToString ("yyyy-MM-dd"))
				.Replace ("%upload-time%", DateTime.Now.ToString ("HH:mm:ss")).TrimStart() + ".mp4";
		}

		/// <summary>
		/// An empty name fails for both modes with a mode-specific alert. Playlists accept any
		/// non-empty pattern. Single files are checked as folder plus "/" (added when missing) plus
		/// name through Helper.IsFilePathValid.
		/// </summary>
		bool IsValidFileName() {
			if (string.IsNullOrEmpty(txtFileName.StringValue)) {
				if (PlaylistVideos == null) {
					Helper.ShowAlert("File name is invalid or empty.", NSAlertStyle.Critical);
				} else {
					Helper.ShowAlert("File name pattern is invalid or empty.", NSAlertStyle.Critical);
				}
				return false;
			}
			if (PlaylistVideos != null) {
				return true;
			}
			var path = cmbWhere.SelectedItem.RepresentedObject.ToString();
			if (!path.EndsWith("/", StringComparison.InvariantCulture)) {
				path += "/";
			}
			var sampleFolderName = path + txtFileName.StringValue;
			if (!Helper.IsFilePathValid(sampleFolderName)) {
				Helper.ShowAlert("File name is invalid.", NSAlertStyle.Critical);
				return false;
			}
			return true;
		}
		#endregion

		#region Outlets
		/// <summary>
		/// Outlets are connected by the runtime when the storyboard loads; each is null before
		/// then, which is why setup starts in ViewDidLoad.
		/// </summary>
		[Outlet]
		AppKit.NSBox boxCreateTag { get; set; }

		[Outlet]
		AppKit.NSBox boxDuration { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint boxDurationWidthConstraint { get; set; }

		[Outlet]
		AppKit.NSBox boxFileSplitViewContainer { get; set; }

		[Outlet]
		AppKit.NSBox boxFileTagsContainer { get; set; }

		[Outlet]
		AppKit.NSBox boxFormat { get; set; }

		[Outlet]
		AppKit.NSBox boxFormatOptions { get; set; }

		[Outlet]
		AppKit.NSBox boxLoading { get; set; }

		[Outlet]
		AppKit.NSBox boxPlaylistVideosLoading { get; set; }

		[Outlet]
		AppKit.NSBox boxTags { get; set; }

		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnCancelFile { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint btnCancelFileWidthConstraint { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint btnStartTrimmingWidthConstraint { get; set; }

		[Outlet]
		AppKit.NSButton btnCancelLoading { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint btnCancelLoadingWidthConstraint { get; set; }

		[Outlet]
		AppKit.NSButton btnCloseFormat { get; set; }

		[Outlet]
		VDBlueButton btnCreateTag { get; set; }

		[Outlet]
		AppKit.NSButton btnExpandFormats { get; set; }

		[Outlet]
		AppKit.NSButton btnExpandTags { get; set; }

		[Outlet]
		AppKit.NSButton btnFileGoBack { get; set; }

		[Outlet]
		AppKit.NSButton btnFileGoForward { get; set; }

		[Outlet]
		AppKit.NSButton btnOpenFileDialog { get; set; }

		[Outlet]
		AppKit.NSButton btnSave { get; set; }

		[Outlet]
		AppKit.NSButton btnSaveFile { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint btnSaveFileWidthConstraint { get; set; }

		[Outlet]
		AppKit.NSButton btnStartTrimming { get; set; }

		[Outlet]
		AppKit.NSButton chkSelectVideos { get; set; }

		[Outlet]
		VDPopupButton cmbFormats { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbWhere { get; set; }

		[Outlet]
		AppKit.NSCollectionView collectionViewVideos { get; set; }

		[Outlet]
		AppKit.NSScrollView containerPlaylistVideos { get; set; }

		[Outlet]
		RangeSlider CutSlider { get; set; }

		[Outlet]
		AppKit.NSCollectionView folderListMiddle { get; set; }

		[Outlet]
		AppKit.NSCollectionView foldersListLeft { get; set; }

		[Outlet]
		AppKit.NSScrollView foldersListLeftContainer { get; set; }

		[Outlet]
		AppKit.NSCollectionView foldersListRight { get; set; }

		[Outlet]
		AppKit.NSOutlineView foldersTree { get; set; }

		[Outlet]
		AppKit.NSScrollView foldersTreeContainer { get; set; }

		[Outlet]
		AppKit.NSImageView imgTrimThumbnail { get; set; }

		[Outlet]
		AppKit.NSTextField lblDuration { get; set; }

		[Outlet]
		AppKit.NSTextField lblDurationTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblFormats { get; set; }

		[Outlet]
		AppKit.NSTextField lblLoading { get; set; }

		[Outlet]
		AppKit.NSTextField lblSampleFormat { get; set; }

		[Outlet]
		AppKit.NSTextField lblSaveAs { get; set; }

		[Outlet]
		AppKit.NSTextField lblTags { get; set; }

		[Outlet]
		AppKit.NSTextField lblWhere { get; set; }

		[Outlet]
		AppKit.NSTabView MainTabView { get; set; }

		[Outlet]
		AppKit.NSBox OverlayBox { get; set; }

		[Outlet]
		AVKit.AVPlayerView PlayerView { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressLoading { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressLoadingVideos { get; set; }

		[Outlet]
		AppKit.NSSplitView splitViewFile { get; set; }

		[Outlet]
		AppKit.NSTabView tabView { get; set; }

		[Outlet]
		AppKit.NSCollectionView tagsList { get; set; }

		[Outlet]
		AppKit.NSScrollView tagsListContainer { get; set; }

		[Outlet]
		TagView tagViewClear { get; set; }

		[Outlet]
		AppKit.NSTabViewItem tvItemFile { get; set; }

		[Outlet]
		AppKit.NSTabViewItem tvItemTrim { get; set; }

		[Outlet]
		AppKit.NSTabViewItem tvItemVideos { get; set; }

		[Outlet]
		VDTextBox txtFileName { get; set; }

		[Outlet]
		AppKit.NSTokenField txtTags { get; set; }

		/// <summary>
		/// Disposes each connected outlet and nulls it; afterwards none of the controls can be used
		/// by this controller.
		/// </summary>
		void ReleaseDesignerOutlets() {
			if (boxCreateTag != null) {
				boxCreateTag.Dispose();
				boxCreateTag = null;
			}
			if (boxDuration != null) {
				boxDuration.Dispose();
				boxDuration = null;
			}
			if (boxDurationWidthConstraint != null) {
				boxDurationWidthConstraint.Dispose();
				boxDurationWidthConstraint = null;
			}
			if (boxFileSplitViewContainer != null) {
				boxFileSplitViewContainer.Dispose();
				boxFileSplitViewContainer = null;
			}
			if (boxFileTagsContainer != null) {
				boxFileTagsContainer.Dispose();
				boxFileTagsContainer = null;
			}
			if (boxFormat != null) {
				boxFormat.Dispose();
				boxFormat = null;
			}
			if (boxFormatOptions != null) {
				boxFormatOptions.Dispose();
				boxFormatOptions = null;
			}
			if (boxLoading != null) {
				boxLoading.Dispose();
				boxLoading = null;
			}
			if (boxPlaylistVideosLoading != null) {
				boxPlaylistVideosLoading.Dispose();
				boxPlaylistVideosLoading = null;
			}
			if (boxTags != null) {
				boxTags.Dispose();
				boxTags = null;
			}
			if (btnCancel != null) {
				btnCancel.Dispose();
				btnCancel = null;
			}
			if (btnCancelFile != null) {
				btnCancelFile.Dispose();
				btnCancelFile = null;
			}
			if (btnCancelFileWidthConstraint != null) {
				btnCancelFileWidthConstraint.Dispose();
				btnCancelFileWidthConstraint = null;
			}
			if (btnCancelLoading != null) {
				btnCancelLoading.Dispose();
				btnCancelLoading = null;
			}
			if (btnCancelLoadingWidthConstraint != null) {
				btnCancelLoadingWidthConstraint.Dispose();
				btnCancelLoadingWidthConstraint = null;
			}
			if (btnCloseFormat != null) {
				btnCloseFormat.Dispose();
				btnCloseFormat = null;
			}
			if (btnCreateTag != null) {
				btnCreateTag.Dispose();
				btnCreateTag = null;
			}
			if (btnExpandFormats != null) {
				btnExpandFormats.Dispose();
				btnExpandFormats = null;
			}
			if (btnExpandTags != null) {
				btnExpandTags.Dispose();
				btnExpandTags = null;
			}
			if (btnFileGoBack != null) {
				btnFileGoBack.Dispose();
				btnFileGoBack = null;
			}
			if (btnFileGoForward != null) {
				btnFileGoForward.Dispose();
				btnFileGoForward = null;
			}
			if (btnOpenFileDialog != null) {
				btnOpenFileDialog.Dispose();
				btnOpenFileDialog = null;
			}
			if (btnSave != null) {
				btnSave.Dispose();
				btnSave = null;
			}
			if (btnSaveFile != null) {
				btnSaveFile.Dispose();
				btnSaveFile = null;
			}
			if (btnSaveFileWidthConstraint != null) {
				btnSaveFileWidthConstraint.Dispose();
				btnSaveFileWidthConstraint = null;
			}
			if (btnStartTrimming != null) {
				btnStartTrimming.Dispose();
				btnStartTrimming = null;
			}
			if (btnStartTrimmingWidthConstraint != null) {
				btnStartTrimmingWidthConstraint.Dispose();
				btnStartTrimmingWidthConstraint = null;
			}
			if (chkSelectVideos != null) {
				chkSelectVideos.Dispose();
				chkSelectVideos = null;
			}
			if (cmbFormats != null) {
				cmbFormats.Dispose();
				cmbFormats = null;
			}
			if (cmbWhere != null) {
				cmbWhere.Dispose();
				cmbWhere = null;
			}
			if (collectionViewVideos != null) {
				collectionViewVideos.Dispose();
				collectionViewVideos = null;
			}
			if (containerPlaylistVideos != null) {
				containerPlaylistVideos.Dispose();
				containerPlaylistVideos = null;
			}
			if (CutSlider != null) {
				CutSlider.Dispose();
				CutSlider = null;
			}
			if (folderListMiddle != null) {
				folderListMiddle.Dispose();
				folderListMiddle = null;
			}
			if (foldersListLeft != null) {
				foldersListLeft.Dispose();
				foldersListLeft = null;
			}
			if (foldersListLeftContainer != null) {
				foldersListLeftContainer.Dispose();
				foldersListLeftContainer = null;
			}
			if (foldersListRight != null) {
				foldersListRight.Dispose();
				foldersListRight = null;
			}
			if (foldersTree != null) {
				foldersTree.Dispose();
				foldersTree = null;
			}
			if (foldersTreeContainer != null) {
				foldersTreeContainer.Dispose();
				foldersTreeContainer = null;
			}
			if (imgTrimThumbnail != null) {
				imgTrimThumbnail.Dispose();
				imgTrimThumbnail = null;
			}
			if (lblDuration != null) {
				lblDuration.Dispose();
				lblDuration = null;
			}
			if (lblDurationTitle != null) {
				lblDurationTitle.Dispose();
				lblDurationTitle = null;
			}
			if (lblFormats != null) {
				lblFormats.Dispose();
				lblFormats = null;
			}
			if (lblLoading != null) {
				lblLoading.Dispose();
				lblLoading = null;
			}
			if (lblSampleFormat != null) {
				lblSampleFormat.Dispose();
				lblSampleFormat = null;
			}
			if (lblSaveAs != null) {
				lblSaveAs.Dispose();
				lblSaveAs = null;
			}
			if (lblTags != null) {
				lblTags.Dispose();
				lblTags = null;
			}
			if (lblWhere != null) {
				lblWhere.Dispose();
				lblWhere = null;
			}
			if (MainTabView != null) {
				MainTabView.Dispose();
				MainTabView = null;
			}
			if (OverlayBox != null) {
				OverlayBox.Dispose();
				OverlayBox = null;
			}
			if (PlayerView != null) {
				PlayerView.Dispose();
				PlayerView = null;
			}
			if (progressLoading != null) {
				progressLoading.Dispose();
				progressLoading = null;
			}
			if (progressLoadingVideos != null) {
				progressLoadingVideos.Dispose();
				progressLoadingVideos = null;
			}
			if (splitViewFile != null) {
				splitViewFile.Dispose();
				splitViewFile = null;
			}
			if (tabView != null) {
				tabView.Dispose();
				tabView = null;
			}
			if (tagsList != null) {
				tagsList.Dispose();
				tagsList = null;
			}
			if (tagsListContainer != null) {
				tagsListContainer.Dispose();
				tagsListContainer = null;
			}
			if (tagViewClear != null) {
				tagViewClear.Dispose();
				tagViewClear = null;
			}
			if (tvItemFile != null) {
				tvItemFile.Dispose();
				tvItemFile = null;
			}
			if (tvItemTrim != null) {
				tvItemTrim.Dispose();
				tvItemTrim = null;
			}
			if (tvItemVideos != null) {
				tvItemVideos.Dispose();
				tvItemVideos = null;
			}
			if (txtFileName != null) {
				txtFileName.Dispose();
				txtFileName = null;
			}
			if (txtTags != null) {
				txtTags.Dispose();
				txtTags = null;
			}
		}
		#endregion
	}
}
