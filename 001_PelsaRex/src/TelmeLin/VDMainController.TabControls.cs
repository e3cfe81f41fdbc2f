/*
 * Sizes and positions the main window's tab controls, switches each tab between busy and idle
 * states, and queues a batch of URL downloads. Busy and idle switching runs on the main thread,
 * and the idle branch re-derives which buttons are enabled from the shared logic objects
 * (logicSearch, logicFeeds, logicHistory, logicConvert, logicClipboard). The batch download
 * resolves each URL on a background task, then queues the duplicate check and task creation back
 * onto the main thread. OnResize recenters the tab strip, repositions the broadcast box and passes
 * the new window width to each logic object that exists.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VD.Core;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using TelmeLin.Common;

namespace TelmeLin
{
	public partial class VDMainController : NSViewController
	{	

		/// <summary>
		/// Each group lays its headers out left to right: offset moves by each header's returned
		/// width plus a 5-point gap, and the container's width is the final offset plus the last
		/// header's width. For example, widths 40, 60, 70 and 50 give offsets 0, 45, 110 and 185,
		/// and a container 235 wide.
		/// </summary>
		private void SizeFilterTabHeaders() {
			// Search
			var offset = 0;
			var width = Helper.SizeTabHeaderByStringLength (this.boxFilterSearchAll, this.lblFilterSearchAll, this.btnFilterSearchAll, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterSearchVideos, this.lblFilterSearchVideos, this.btnFilterSearchVideos, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterSearchPlaylists, this.lblFilterSearchPlaylists, this.btnFilterSearchPlaylists, offset) + 5;
			offset += width;
			// The last header gets no trailing gap, so the container ends flush with its right
			// edge.
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterSearchChannels, this.lblFilterSearchChannels, this.btnFilterSearchChannels, offset);
			this.SetFilterContainerWidth (this.boxFilterContainerSearch, offset + width);
			// Downloads
			offset = 0;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterDownloadsAll, this.lblFilterDownloadsAll, this.btnFilterDownloadsAll, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterDownloadsActive, this.lblFilterDownloadsActive, this.btnFilterDownloadsActive, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterDownloadsCompleted, this.lblFilterDownloadsCompleted, this.btnFilterDownloadsCompleted, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterDownloadsCanceled, this.lblFilterDownloadsCanceled, this.btnFilterDownloadsCanceled, offset);
			this.SetFilterContainerWidth (this.boxFilterContainerDownload, offset + width);
			// Clipboard
			offset = 0;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterClipboardAll, this.lblFilterClipboardAll, this.btnFilterClipboardAll, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterClipboardVideos, this.lblFilterClipboardVideos, this.btnFilterClipboardVideos, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterClipboardPlaylists, this.lblFilterClipboardPlaylists, this.btnFilterClipboardPlaylists, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterClipboardChannels, this.lblFilterClipboardChannels, this.btnFilterClipboardChannels, offset);
			this.SetFilterContainerWidth (this.boxFilterContainerClipboard, offset + width);
			// History
			offset = 0;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterHistoryAll, this.lblFilterHistoryAll, this.btnFilterHistoryAll, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterHistoryVideos, this.lblFilterHistoryVideos, this.btnFilterHistoryVideos, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterHistoryPlaylists, this.lblFilterHistoryPlaylists, this.btnFilterHistoryPlaylists, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterHistoryChannels, this.lblFilterHistoryChannels, this.btnFilterHistoryChannels, offset);
			this.SetFilterContainerWidth (this.boxFilterContainerHistory, offset + width);
			// Feeds
			offset = 0;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterFeedsAll, this.lblFilterFeedsAll, this.btnFilterFeedsAll, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterFeedsPlaylists, this.lblFilterFeedsPlaylists, this.btnFilterFeedsPlaylists, offset) + 5;
			offset += width;
			width = Helper.SizeTabHeaderByStringLength (this.boxFilterFeedsChannels, this.lblFilterFeedsChannels, this.btnFilterFeedsChannels, offset);
			this.SetFilterContainerWidth (this.boxFilterContainerFeeds, offset + width);
		}

		/// <summary>
		/// Only the width changes; the height is copied from the current frame and the origin is
		/// not touched.
		/// </summary>
		private void SetFilterContainerWidth(NSView container, int width) {
			var size = container.Frame.Size;
			size.Width = width;
			container.SetFrameSize (size);
		}

		public void RestoreLogListFromSettings() {
			// The state applied is the inverse of the saved flag: true gives Off and false gives
			// On. The two calls run in this order with the same status action.
			var state = ApplicationSettings.Instance.DisplayEventsList ? NSCellStateValue.Off : NSCellStateValue.On;
			this.SetToggleLogButtons(state);
			this.ToggleEventsList(this.StatusActionShowLog);
		}

		public void ToggleLogList() {
			// Flips the action's state and then runs the same click handler a user click would, so
			// both paths share one code path.
			this.StatusActionShowLog.State = this.StatusActionShowLog.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			this.ShowHideLogClicked(this);
		}

		public void ToggleContentClearedMessage(bool hide, bool noResults = false) {
			// One label serves both messages; noResults picks the no-results text over the cleared
			// text.
			this.lblContentClearedInSearch.StringValue = noResults ? LocExtension.GetString("NoSearchResults") : LocExtension.GetString("ContentCleared");
			this.lblContentClearedInSearch.Hidden = hide;
		}

		public bool ExpandedSearchCleared() {
			// The cleared state is read back from the label's visibility, so it reflects the last
			// ToggleContentClearedMessage call.
			return !this.lblContentClearedInSearch.Hidden;
		}

		/// <summary>
		/// These setters only enable or disable one button each. SetStatusActivity also rewrites
		/// the search, feeds and clipboard back and forward buttons whenever that tab's busy state
		/// changes, so a value set here can be overwritten.
		/// </summary>
		public void ToggleSearchBackButton(bool enable) {
			this.btnSearchGoBack.Enabled = enable;
		}

		public void ToggleSearchForwardButton(bool enable) {
			this.btnSearchGoForward.Enabled = enable;
		}

		/// <summary>
		/// The download back and forward buttons are not touched by SetStatusActivity, so these
		/// setters alone control them.
		/// </summary>
		public void ToggleDownloadBackButton(bool enable) {
			this.btnBarDownloadBack.Enabled = enable;
		}

		public void ToggleDownloadForwardButton(bool enable) {
			this.btnBarDownloadForward.Enabled = enable;
		}

		public void ToggleFeedsBackButton(bool enable) {
			this.btnFeedsGoBack.Enabled = enable;
		}

		public void ToggleFeedsForwardButton(bool enable) {
			this.btnFeedsGoForward.Enabled = enable;
		}

		public void ToggleClipboardBackButton(bool enable) {
			this.btnClipsGoBack.Enabled = enable;
		}

		public void ToggleClipboardForwardButton(bool enable) {
			this.btnClipsGoForward.Enabled = enable;
		}

		public void SetFeedsGroupImage(string thumbnailUrl) {
			// A null or empty URL clears the image instead of attempting a fetch.
			if (string.IsNullOrEmpty(thumbnailUrl)) {
				this.imgGroupFeeds.Image = null;
			} else {
				this.imgGroupFeeds.Image = Helper.GetImageFromUrl(thumbnailUrl);
			}
		}

		public void SetClipboardGroupImage(string thumbnailUrl, NSImage thumbnail = null)
		{
			// A supplied thumbnail takes precedence; the URL is only fetched when thumbnail is
			// null. Unlike the feeds setter, there is no empty-URL check here.
			this.imgClipboardGroup.Image = (thumbnail == null) ? TelmeLin.Common.Helper.GetImageFromUrl(thumbnailUrl) : thumbnail;
		}

		public void SetSearchGroupImage(string thumbnailUrl, NSImage thumbnail = null)
		{
			this.imgSearchGroup.Image = (thumbnail == null) ? Helper.GetImageFromUrl(thumbnailUrl) : thumbnail;
		}

		public void SetHistoryGroupImage(string thumbnailUrl, NSImage thumbnail = null)
		{
			this.imgHistoryGroup.Image = (thumbnail == null) ? Helper.GetImageFromUrl(thumbnailUrl) : thumbnail;
		}

		public void ToggleUpgradeMenu(bool hide) {
			// Menus are addressed by zero-based position: this hides the fifth item of the fifth
			// top-level menu. Reordering either menu changes which item gets hidden.
			NSApplication.SharedApplication.MainMenu.ItemAt (4).Submenu.ItemAt (4).Hidden = hide;
		}

		/// <summary>
		/// Indices 1 to 7 select a tab. Any other value, including 0, falls back to the download
		/// tab and is stored as 1; for example, SelectTab(9) shows downloads and sets
		/// SelectedTabIndex to 1. This numbering differs from the tab numbers used by
		/// SetStatusActivity.
		/// </summary>
		public void SelectTab(nint index) {
			this.HideSearchSitesSelection = true;
			switch (index) {
			case 1:
				this.TabSelectedDownload (this);
				break;
			case 2:
				this.TabSelectedSearch (this);
				break;
			case 3:
				this.TabSelectedBrowse (this);
				break;
			case 4:
				this.TabSelectedFollow (this);
				break;
			case 5:
				this.TabSelectedConvert (this);
				break;
			case 6:
				this.TabSelectedHistory (this);
				break;
			case 7:
				this.TabSelectedClipboard (this);
				break;
			default:
				this.TabSelectedDownload (this);
				index = 1;
				break;
			}
			this.SelectedTabIndex = index;
		}
		
		public void DownloadPlaylistWithoutMerge(List<String> urls, string targetFolder, VideoConversionProfile profile) {
			// The whole loop runs on a thread-pool task. Each URL is handled on its own: a URL
			// with no handler, no resolver, no resource info or no mirrors, or one that throws, is
			// reported and skipped while the loop continues.
			System.Threading.Tasks.Task.Run (() => {
				var taskManager = TaskManager.Instance;
				var total = urls.Count;
				var progress = 0;
				foreach (var url in urls) {
					try {
					this.BeginInvokeOnMainThread(()=> {
						// progress is incremented inside the queued lambda, so it advances when
						// the main thread runs the lambda. The lambdas are queued in loop order,
						// so the status reads 1 of N, 2 of N and so on.
						this.StatusDownload = string.Format(LocExtension.GetString("BatchProcessState"), ++progress, total);
					});
					var handler = VideoDownloadExtension.GetHandlerByURL(url);
					if (handler == null) {
						this.ReportBatchUrlError(url);
						continue;
					}
					// The handler's type is instantiated by reflection. If that type is not a
					// BaseResolver, the cast throws and the catch below reports the URL.
					var resolver = (BaseResolver)Activator.CreateInstance(handler.Type);
					if (resolver == null) {
						this.ReportBatchUrlError(url);
						continue;
					}
					var videoInfo = resolver.GetInitialResourceInfo(new ResourceLocation(url), false, false);
					// Info without mirrors counts as a failure, just like missing info.
					if (videoInfo == null || videoInfo.Mirrors == null) {
						this.ReportBatchUrlError(url);
						continue;
					}
					var title = ToFileName(videoInfo.Title);
					if (string.IsNullOrEmpty(title)) {
						// Fallback name: a fixed prefix plus the first 8 hex digits of a new GUID
						// with hyphens removed, for example UnknownVideoTitle_3f2a9c1b. Two
						// untitled videos therefore do not collide.
						title = "UnknownVideoTitle_" + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8);
					}
					// The extension comes from the resolved info and the conversion profile and is
					// appended to the sanitized title.
					var targetFile = Path.Combine(targetFolder, title + Helper.GetDownloadExtension(videoInfo, profile));
					// The duplicate check and AddDownloadTask run on the main thread. targetFile
					// is declared inside the loop, so each queued lambda captures its own value.
					// The surrounding try covers only the background work, not these lambdas,
					// which run later.
					this.BeginInvokeOnMainThread(() => {
						string occurrncePath;
						Helper.CheckForDuplicateDownloadTasks(targetFile, url, true, out occurrncePath);
						if (!string.IsNullOrEmpty(occurrncePath)) {
							// When the duplicate check returns a path, the task is created with
							// that path instead of the computed one.
							targetFile = occurrncePath;
						}
						taskManager.AddDownloadTask(url,targetFile,DownloadTaskType.Video, profile,true,string.Empty,handler,string.Empty, null,new VideoConverter(),false,null,null,"","");
					});
					} catch (Exception) {
						this.ReportBatchUrlError(url);
					}
				}
			});
		}

		/// <summary>
		/// Replaces every character the platform forbids in file names, plus both directory
		/// separators and the backslash, with an underscore, then trims whitespace. For example, "
		/// Live/Mix\2 " becomes "Live_Mix_2".
		/// </summary>
		private static string ToFileName(string title) {
			if (string.IsNullOrEmpty(title)) { return string.Empty; }
			var invalid = Path.GetInvalidFileNameChars();
			var chars = title.ToCharArray();
			for (var i = 0; i < chars.Length; i++) {
				if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == Path.DirectorySeparatorChar || chars[i] == Path.AltDirectorySeparatorChar || chars[i] == '\\') {
					chars[i] = '_';
				}
			}
			var name = new string(chars).Trim();
			// A result made only of dots, such as "..", is returned as empty so the caller falls
			// back to a generated name. Otherwise the name keeps any leading or trailing dots.
			return name.Trim('.').Length == 0 ? string.Empty : name;
		}

		/// <summary>
		/// Tab numbers here are 0 download, 1 search, 2 browse, 3 feeds, 4 history, 5 convert and 6
		/// clipboard; any other value acts like 0. The work runs synchronously on the main thread.
		/// Going busy shows and starts the tab's spinner and disables its input controls. Going
		/// idle hides the spinner and re-derives each button from the tab's logic object instead of
		/// restoring earlier values.
		/// </summary>
		public void SetStatusActivity(uint tab, bool isActive) {
			this.InvokeOnMainThread (() => {
				switch (tab) {
					case 0:
						if (isActive) {
							this.progressTabDownload.Hidden = false;
							this.progressTabDownload.StartAnimation (this);
							this.txtTabDownload1.Enabled = false;
						} else {
							this.progressTabDownload.Hidden = true;
							this.progressTabDownload.StopAnimation (this);
							this.txtTabDownload1.Enabled = true;
						}
					break;
					case 1:
						if (isActive) {
							this.progressTabSearch.Hidden = false;
							this.progressTabSearch.StartAnimation (this);
							this.txtTabSearch1.Enabled = false;
							this.cmbSortSearch.Enabled = false;
							this.btnSearchExpandSites.Enabled = false;
							this.btnSearchGoBack.Enabled = false;
							this.btnSearchGoForward.Enabled = false;
							this.btnBarSearchReload.Enabled = false;
							this.btnBarSearchDownload.Enabled = false;
							this.btnBarSearchFlash.Enabled = false;
							this.btnFollowExpandedGroupSearch.Enabled = false;
							this.btnClearSearchRoot.Enabled = false;
						} else {
							this.progressTabSearch.Hidden = true;
							this.progressTabSearch.StopAnimation (this);
							this.txtTabSearch1.Enabled = true;
							this.cmbSortSearch.Enabled = true;
							this.btnSearchExpandSites.Enabled = true;
							// Back is enabled only inside an expanded group. Forward is enabled
							// only at the root when a forward group is remembered.
							this.btnSearchGoBack.Enabled = this.logicSearch.ExpandedGroup != null;
							this.btnSearchGoForward.Enabled = this.logicSearch.ExpandedGroup == null && this.logicSearch.ForwardGroup != null;
							this.btnBarSearchReload.Enabled = true;
							// Flash is enabled when a result is selected or the expanded group is
							// a playlist. Download copies flash's computed value, so the two
							// always match after idle.
							this.btnBarSearchFlash.Enabled = this.logicSearch.SearchResultSelected != null 
								|| (this.logicSearch.ExpandedGroup != null && this.logicSearch.ExpandedGroup.IsPlaylist);
							this.btnBarSearchDownload.Enabled = this.btnBarSearchFlash.Enabled;
							this.btnFollowExpandedGroupSearch.Enabled = true;
							// Clear is enabled only when the search datasource holds at least one
							// item.
							this.btnClearSearchRoot.Enabled = this.logicSearch.SearchDatasource.Data.Count > 0;
						}
					break;
					case 2:
					if (isActive) {
						this.progressTabBrowse.Hidden = false;
						this.progressTabBrowse.StartAnimation (this);
						this.txtBrowseUrl.Enabled = false;
					} else {
						this.progressTabBrowse.Hidden = true;
						this.progressTabBrowse.StopAnimation (this);
						this.txtBrowseUrl.Enabled = true;
					}
					break;
					case 3:
						if (isActive) {
							this.progressTabFeeds.Hidden = false;
							this.progressTabFeeds.StartAnimation (this);
							this.txtTabFeeds.Enabled = false;
							this.btnFeedsGoBack.Enabled = false;
							this.btnFeedsGoForward.Enabled = false;
							this.btnBarFeedsHome.Enabled = false;
							this.btnBarFeedsDownload.Enabled = false;
							this.btnBarFeedsPlay.Enabled = false;
							this.btnBarFeedsFollow.Enabled = false;
							this.btnFeedsReload.Enabled = false;
							this.cmbSortFeeds.Enabled = false;
							this.cmbFeedsExpandedFollowOptions.Enabled = false;
						} else {
							this.progressTabFeeds.Hidden = true;
							this.progressTabFeeds.StopAnimation (this);
							this.txtTabFeeds.Enabled = true;
							// Feeds use the same back and forward rule as search. Home is enabled
							// only while a group is expanded.
							this.btnFeedsGoBack.Enabled = this.logicFeeds.ExpandedGroup != null;
							this.btnFeedsGoForward.Enabled = this.logicFeeds.ForwardGroup != null && this.logicFeeds.ExpandedGroup == null;
							this.btnFeedsReload.Enabled = true;
							this.btnBarFeedsHome.Enabled = this.logicFeeds.ExpandedGroup != null;
							// Download and play share one value: a selected feed that is not a
							// channel, or an expanded playlist group.
							this.btnBarFeedsDownload.Enabled = this.btnBarFeedsPlay.Enabled =
								(this.logicFeeds.FeedSelected != null && !this.logicFeeds.FeedSelected.IsChannel) 
								|| (this.logicFeeds.ExpandedGroup != null && this.logicFeeds.ExpandedGroup.IsPlaylist);
							this.btnBarFeedsFollow.Enabled = true;
							this.cmbSortFeeds.Enabled = true;
							this.cmbFeedsExpandedFollowOptions.Enabled = true;
						}
					break;
					case 4:
						if (isActive) {
							this.progressTabHistory.Hidden = false;
							this.progressTabHistory.StartAnimation (this);
							// A chained assignment sets all six history toolbar buttons to false
							// in one statement.
							this.btnBarHistoryGoBack.Enabled = this.btnBarHistoryHome.Enabled = this.btnBarHistoryDownload.Enabled = this.btnBarHistoryGoForward.Enabled = 
								this.btnBarHistoryReload.Enabled = this.btnBarHistoryFlash.Enabled = false;
							this.txtTabHistory.Enabled = false;
							this.btnFollowExpandedGroupHistory.Enabled = false;
							this.cmbSortHistory.Enabled = false;
						} else {
							this.progressTabHistory.Hidden = true;
							this.progressTabHistory.StopAnimation (this);
							// Back and home share one value, true only while a history group is
							// expanded.
							this.btnBarHistoryGoBack.Enabled = this.btnBarHistoryHome.Enabled = this.logicHistory.ExpandedGroup != null;
							this.btnBarHistoryGoForward.Enabled = this.logicHistory.ExpandedGroup == null && this.logicHistory.ForwardGroup != null;
							// Download and flash need a selected non-channel history item or an
							// expanded playlist group.
							this.btnBarHistoryDownload.Enabled = this.btnBarHistoryFlash.Enabled = 
								(this.logicHistory.HistoryItemSelected != null && !this.logicHistory.HistoryItemSelected.IsChannel) 
								|| (this.logicHistory.ExpandedGroup != null && this.logicHistory.ExpandedGroup.IsPlaylist);
							this.txtTabHistory.Enabled = true;
							this.btnFollowExpandedGroupHistory.Enabled = true;
							this.cmbSortHistory.Enabled = true;
						}
					break;
					case 5:
						if (isActive) {
							this.progressTabConvert.Hidden = false;
							this.progressTabConvert.StartAnimation (this);
							// Convert navigation goes through the ConvertCanGoBack and
							// ConvertCanGoForward properties instead of the buttons.
							this.ConvertCanGoBack = this.ConvertCanGoForward = false;
							this.btnBarConvertHome.Enabled = this.btnRefreshConvert.Enabled = this.btnBarConvertConvert.Enabled = this.btnBarConvertFlash.Enabled = false;
							this.txtTabConvert.Enabled = false;
						} else {
							this.progressTabConvert.Hidden = true;
							this.progressTabConvert.StopAnimation (this);
							// Back and forward are enabled only when the convert logic reports a
							// non-empty previous or next location.
							this.ConvertCanGoBack = !string.IsNullOrEmpty(this.logicConvert.GetPreviousLocation());
							this.ConvertCanGoForward = !string.IsNullOrEmpty(this.logicConvert.GetNextLocation());
							// Home is enabled when the selected folder's path string differs from
							// the default directory setting. The check compares strings, so the
							// same folder spelled differently counts as different.
							this.btnBarConvertHome.Enabled = this.logicConvert.SelectedFolder.Path != ApplicationSettings.Instance.DefaultDirectory;
							this.btnRefreshConvert.Enabled = true;
							this.btnBarConvertConvert.Enabled = this.logicConvert.FileSelected != null;
							this.btnBarConvertFlash.Enabled = this.logicConvert.FileSelected != null;
							this.txtTabConvert.Enabled = true;
						}
					break;
					case 6:
						if (isActive) {
							this.progressTabClipboard.Hidden = false;
							this.progressTabClipboard.StartAnimation (this);
							this.txtTabClipboard.Enabled = false;
							this.cmbSortOptionsClipboard.Enabled = false;
							this.btnClipsGoBack.Enabled = this.btnClipsGoForward.Enabled = this.btnBarClipboardHome.Enabled = this.btnBarClipboardFlash.Enabled = 
								this.btnBarClipboardReload.Enabled = this.btnBarClipboardDownload.Enabled = false;
							this.btnFollowExpandedGroupClipboard.Enabled = false;
						} else {
							this.progressTabClipboard.Hidden = true;
							this.progressTabClipboard.StopAnimation (this);
							this.txtTabClipboard.Enabled = true;
							this.cmbSortOptionsClipboard.Enabled = true;
							// The clear button is updated only when going idle; the busy branch
							// leaves it as it was.
							this.btnClearClipboard.Enabled = this.logicClipboard.ClipsDatasource.Data.Count > 0;
							this.btnClipsGoBack.Enabled = this.logicClipboard.ExpandedGroup != null;
							this.btnClipsGoForward.Enabled = this.logicClipboard.ExpandedGroup == null && this.logicClipboard.ForwardGroup != null;
							this.btnBarClipboardHome.Enabled = this.logicClipboard.ExpandedGroup != null;
							// Unlike the other tabs, the clipboard accepts any expanded group that
							// is not a channel, not just a playlist. Reload is enabled only while
							// a group is expanded.
							this.btnBarClipboardFlash.Enabled = this.btnBarClipboardDownload.Enabled = (this.logicClipboard.ClipSelected != null && !this.logicClipboard.ClipSelected.IsChannel) 
								|| (this.logicClipboard.ExpandedGroup != null && !this.logicClipboard.ExpandedGroup.IsChannel);
							this.btnBarClipboardReload.Enabled = this.logicClipboard.ExpandedGroup != null;
							this.btnFollowExpandedGroupClipboard.Enabled = true;
						}
					break;
					// Unknown tab numbers get the same handling as tab 0.
					default:
						if (isActive) {
							this.progressTabDownload.Hidden = false;
							this.progressTabDownload.StartAnimation (this);
							this.txtTabDownload1.Enabled = false;
						} else {
							this.progressTabDownload.Hidden = true;
							this.progressTabDownload.StopAnimation (this);
							this.txtTabDownload1.Enabled = true;
						}
					break;
				}
			});
		}

		/// <summary>
		/// True from SetStatusActivity(5, true) until SetStatusActivity(5, false), because it reads
		/// the visibility of the convert spinner.
		/// </summary>
		public bool IsDriveActive { get { return !this.progressTabConvert.Hidden; } }

		public void ResetFeedsUpdateInterval() {
			this.logicFeeds.ResetFeedsUpdateInterval();
		}

		/// <summary>
		/// Layouts are applied through constraint heights: ListOnly collapses both areas,
		/// ListAndOptions shows the 48-point actions bar, and Expanded also shows the 80-point
		/// header. An unknown layout gets the ListAndOptions heights here.
		/// </summary>
		public void SetExpandedLayoutFeeds(ExpandedLayout layout) {
			switch (layout) {
			case ExpandedLayout.ListOnly:
				this.FeedsExpandedBoxHeight.Constant = 0;
				this.FeedsExpandedActionsHeight.Constant = 0;
				break;
			case ExpandedLayout.ListAndOptions:
				this.FeedsExpandedBoxHeight.Constant = 0;
				this.FeedsExpandedActionsHeight.Constant = 48;
				break;
			case ExpandedLayout.Expanded:
				this.FeedsExpandedBoxHeight.Constant = 80;
				this.FeedsExpandedActionsHeight.Constant = 48;
				break;
			default:
				this.FeedsExpandedBoxHeight.Constant = 0;
				this.FeedsExpandedActionsHeight.Constant = 48;
				break;
			}
		}

		/// <summary>
		/// Same heights as the feeds tab, but an unknown layout collapses both areas.
		/// </summary>
		public void SetExpandedLayoutClipboard(ExpandedLayout layout) {
			switch (layout) {
			case ExpandedLayout.ListOnly:
				this.constraintClipsHeaderHeight.Constant = 0;
				this.constraintClipsActionsHeight.Constant = 0;
					break;
				case ExpandedLayout.ListAndOptions:
				this.constraintClipsHeaderHeight.Constant = 0;
				this.constraintClipsActionsHeight.Constant = 48;
					break;
				case ExpandedLayout.Expanded:
				this.constraintClipsHeaderHeight.Constant = 80;
				this.constraintClipsActionsHeight.Constant = 48;
					break;
				default:
				this.constraintClipsHeaderHeight.Constant = 0;
				this.constraintClipsActionsHeight.Constant = 0;
				break;
			}
		}

		/// <summary>
		/// History has only a header constraint, so ListOnly and ListAndOptions both collapse it
		/// and only Expanded shows it at 80.
		/// </summary>
		public void SetExpandedLayoutHistory(ExpandedLayout layout) {
			switch (layout) {
				case ExpandedLayout.ListOnly:
				this.constraintHistoryHeaderHeight.Constant = 0;
					break;
				case ExpandedLayout.ListAndOptions:
				this.constraintHistoryHeaderHeight.Constant = 0;
					break;
				case ExpandedLayout.Expanded:
				this.constraintHistoryHeaderHeight.Constant = 80;
					break;
				default:
				this.constraintHistoryHeaderHeight.Constant = 0;
					break;
			}
		}

		/// <summary>
		/// Same mapping as the clipboard tab: an unknown layout collapses both the header and the
		/// options bar.
		/// </summary>
		public void SetExpandedLayoutSearch(ExpandedLayout layout) {
			switch (layout) {
				case ExpandedLayout.ListOnly:
				this.constraintHeaderHeightSearch.Constant  = 0;
				this.constraintOptionsHeightSearch.Constant = 0;
					break;
				case ExpandedLayout.ListAndOptions:
				this.constraintHeaderHeightSearch.Constant = 0;
				this.constraintOptionsHeightSearch.Constant = 48;
					break;
				case ExpandedLayout.Expanded:
				this.constraintHeaderHeightSearch.Constant = 80;
				this.constraintOptionsHeightSearch.Constant = 48;
					break;
				default:
				this.constraintHeaderHeightSearch.Constant = 0;
				this.constraintOptionsHeightSearch.Constant = 0;
					break;
			}
		}

		/// <summary>
		/// The window frame is written to the settings and saved before Terminate is called, so the
		/// geometry is persisted before the application quits.
		/// </summary>
		public void OnClose() {
			ApplicationSettings.Instance.LastWindowPosLeft = this.View.Window.Frame.Left;
			ApplicationSettings.Instance.LastWindowPosTop = this.View.Window.Frame.Top;
			ApplicationSettings.Instance.LastWindowWidth = this.View.Window.Frame.Size.Width;
			ApplicationSettings.Instance.LastWindowHeight = this.View.Window.Frame.Size.Height;
			ApplicationSettings.Instance.Save ();
		
			NSApplication.SharedApplication.Terminate (this);
		}

		/// <summary>
		/// Does nothing without a current message or while the box is hidden. It expects the view's
		/// grandparent to be an NSSplitView; otherwise the as-cast yields null and the next access
		/// throws.
		/// </summary>
		private void PositionBroadcast() {
			if (this.currentBroadcastMessage == null || this.boxBroadcast.Hidden) { return; }

			var editorHeight = (View.Superview.Superview as NSSplitView).Subviews[1].Frame.Height;

			// Keep notification within content area
			if (this.currentBroadcastMessage.Position == "top") {
				var winHeight = this.View.Window.Frame.Height;
				// For a top message the bottom constant is the window height minus 115, the box
				// height and the editor pane height. For example, 800 − 115 − 60 − 200 gives 425.
				// Any other position sits 34 points from the bottom.
				this.constraintBroadcastBottom.Constant = winHeight - 115 - this.constraintBroadcastHeight.Constant - editorHeight;
			} else {
				this.constraintBroadcastBottom.Constant = 34;
			}
		}

		/// <summary>
		/// Returns early until the view has a window. The window width is also stored in
		/// Helper.MainWindowWidth for use elsewhere.
		/// </summary>
		public void OnResize() {
			if (this.View.Window == null) { return; }
			Helper.MainWindowWidth = this.View.Window.Frame.Width;
			var centerBoxWidth = this.TopTabsContainer.Frame.Width;
			var winWidth = this.View.Window.Frame.Width;

			this.PositionBroadcast();

			// Centers the tab strip horizontally and keeps its Y. For example, a 1000-wide window
			// and a 400-wide strip give a left edge of 300.
			var centeredLeft = (winWidth / 2) - (centerBoxWidth / 2);
			var frameOrigin = new CoreGraphics.CGPoint(centeredLeft+0, this.TopTabsContainer.Frame.Y);
			this.TopTabsContainer.SetFrameOrigin(frameOrigin);

			this.PositionSearchSitesBox();
		
			// Update the various TableConfiguration classes to resize width based on the new window width
			if (this.logicDownload != null) { 
				this.logicDownload.ResizeTableLayout(winWidth); 
				this.logicDownload.ResizeSimpleLayout(winWidth);
			}
			if (this.logicSearch != null) { this.logicSearch.ResizeTableLayout(winWidth); }
			if (this.logicHistory != null) { this.logicHistory.ResizeTableLayout(winWidth); }
			if (this.logicClipboard != null) { this.logicClipboard.ResizeTableLayout(winWidth); }
			if (this.logicFeeds != null) { this.logicFeeds.ResizeTableLayout(winWidth); }
			// Update expanded group titlebar width since it's a label
			this.txtTitleGroup.SetFrameSize(new CoreGraphics.CGSize(winWidth - (this.txtTitleGroup.Frame.Left + 20), this.txtTitleGroup.Frame.Height));
		}
	}
}
