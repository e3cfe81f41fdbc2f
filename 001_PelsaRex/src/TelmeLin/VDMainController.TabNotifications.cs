/*
 * Keeps the main window's controls in step with state reported by the tab logic. List-count
 * callbacks enable or disable the Clear buttons. Group-expansion callbacks retitle Follow buttons
 * by looking the group's URL up in the shared FeedsManager feed list. Starting a search rebuilds
 * the search filter bar from what logicSearch allows. Other methods keep the split-view event log
 * in step with ApplicationSettings, turn incoming feed info into saved feed descriptions, and
 * apply localized strings to labels, buttons and menus by fixed item position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;

using TelmeLin.Common;
using TelmeLin.ViewControllers;
using TelmeLin.ViewControllers.Download;
using TelmeLin.ViewControllers.Feeds;
using TelmeLin.ViewControllers.History;
using TelmeLin.ViewControllers.Search;

using VD.Core.ErrorManagement;
using VD.Core.Enums;
using VD.Core.Feeds;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;

namespace TelmeLin
{
	/* Main Interface View Controller */
	public partial class VDMainController : NSViewController
	{
		#region Tab: Download

		#region Button[Clear]

		/// <summary>
		/// Called with a list's item count. The Clear button is enabled only for a positive count,
		/// so zero or any negative value disables it. NotifyFeedItems, NotifyHistoryItems and
		/// NotifySearchItems follow the same rule.
		/// </summary>
		public void NotifyDownloadItems(int itemsCount)
		{
			btnClearDownloads.Enabled = itemsCount > 0;
		}

		#endregion

		#endregion

		#region Tab: Follow

		#region Button [Clear]

		public void NotifyFeedItems(int itemsCount)
		{
			btnClearFeeds.Enabled = itemsCount > 0;
		}

		#endregion 

		#region lbox[Filter]

		/// <summary>
		/// Selects by position in the combo box list, so index must match the order of its items.
		/// </summary>
		public void SelectExpandedFeedSubscriptionOption(int index)
		{
			cmbFeedsExpandedFollowOptions.SelectItem(index);
		}

		#endregion

		#endregion

		#region Tab: History

		#region Button[Clear]

		public void NotifyHistoryItems(int itemsCount)
		{
			btnClearHistory.Enabled = itemsCount > 0;
		}

		#endregion

		#region Filter

		public void ShowAllInHistory()
		{
			// Passes true for all three flags of ToggleFilterForced, the same combination
			// OnSearchStarted uses to force the Videos filter on.
			ToggleFilterForced(boxFilterHistoryAll, lblFilterHistoryAll, btnFilterHistoryAll, true, true, true);
		}

		#endregion

		#endregion

		#region Tab Browse

		/// <summary>
		/// One flag drives both the Download and Play buttons of the browse bar, so they are always
		/// enabled or disabled together.
		/// </summary>
		public void ToggleCanBrowserDownload(bool enable)
		{
			btnBarBrowseDownload.Enabled = enable;
			btnBarBrowsePlay.Enabled = enable;
		}

		#endregion

		#region Tab: Feeds & Search

		/// <summary>
		/// A filter's current highlight is read back from its box fill: the second argument is true
		/// only when FillColor equals filterHighlightColor, so an allowed filter keeps whatever
		/// state it had. For example, with channels allowed and playlists not, Playlists gets
		/// false, false, true, Channels keeps its state, and All keeps its state because the last
		/// condition holds.
		/// </summary>
		public void OnSearchStarted()
		{
			if (!logicSearch.MaySearchPlaylists)
			{
				ToggleFilterForced(boxFilterSearchPlaylists, lblFilterSearchPlaylists, btnFilterSearchPlaylists, false, false, true);
			}
			else
			{
				ToggleFilterForced(boxFilterSearchPlaylists, lblFilterSearchPlaylists, btnFilterSearchPlaylists, boxFilterSearchPlaylists.FillColor == filterHighlightColor, true, true);
			}

			if (!logicSearch.MaySearchChannels)
			{
				ToggleFilterForced(boxFilterSearchChannels, lblFilterSearchChannels, btnFilterSearchChannels, false, false, true);
			}
			else
			{
				ToggleFilterForced(boxFilterSearchChannels, lblFilterSearchChannels, btnFilterSearchChannels, boxFilterSearchChannels.FillColor == filterHighlightColor, true, true);
			}

			// When neither playlists nor channels may be searched, All is switched off and Videos
			// is forced on. This block and the next have opposite conditions, so exactly one of
			// them runs.
			if (!logicSearch.MaySearchChannels && !logicSearch.MaySearchPlaylists)
			{
				ToggleFilterForced(boxFilterSearchAll, lblFilterSearchAll, btnFilterSearchAll, false, false, true);
				ToggleFilterForced(boxFilterSearchVideos, lblFilterSearchVideos, btnFilterSearchVideos, true, true, true);
			}

			if (logicSearch.MaySearchChannels || logicSearch.MaySearchPlaylists)
			{
				ToggleFilterForced(boxFilterSearchAll, lblFilterSearchAll, btnFilterSearchAll, boxFilterSearchAll.FillColor == filterHighlightColor, true, true);
			}
		}

		public void FeedsGroupExpanded()
		{
			// The title is always Unsubscribe here, unlike the search, history and clipboard
			// variants, which look the group up first.
			btnBarFeedsFollow.Title = LocExtension.GetString("Unsubscribe");
		}

		public void SearchGroupExpanded(TelmeLin.ViewControllers.Search.SearchResultModel expandedGroup)
		{
			if (expandedGroup == null)
			{
				return;
			}

			// A group counts as followed when some FeedDescription's OriginalUrl equals the
			// group's PageUrl. The == comparison is ordinal string equality, so URLs differing in
			// case or in a trailing slash do not match.
			VD.Core.Feeds.FeedDescription currentFeed = VD.Core.Feeds.FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == expandedGroup.PageUrl);
			bool isAlreadyFollowing = currentFeed != null;
			btnFollowExpandedGroupSearch.Title = isAlreadyFollowing ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");

			// Flash and Download on the search bar are enabled only when the expanded group is a
			// playlist. The chained assignment gives both buttons the same value.
			btnBarSearchFlash.Enabled = btnBarSearchDownload.Enabled = expandedGroup.IsPlaylist;
		}

		#region Action

		public void ViewPlaylist(string playlistUrl)
		{
			// The tab highlight is drawn only once tabsLoaded is set. The fill is 10% white in
			// dark mode and 10% black otherwise.
			if (tabsLoaded)
			{
				ClearTabsSelection();
				TabContainerClipboard.FillColor = TelmeLin.Common.Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
			}

			// MainTabView's selection and SelectedTabIndex are set together, so code reading
			// SelectedTabIndex agrees with the visible tab.
			MainTabView.SelectAt(6);
			SelectedTabIndex = 6;

			// Check Clipboard menu item on main menu
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(8).State = NSCellStateValue.On;

			// Called last, after the tab and menu state are updated.
			logicClipboard.ViewPlaylist(playlistUrl);
		}

		#endregion

		#endregion

		#region Tab: Clipboard

		#region NSBox [TabContainerClipboard]

		public void HistoryGroupExpanded(TelmeLin.ViewControllers.History.HistoryItemModel expandedGroup)
		{
			if (expandedGroup == null)
			{
				return;
			}

			// History items are matched on their Url, while search and clipboard groups are
			// matched on PageUrl. In every case the match is against OriginalUrl.
			VD.Core.Feeds.FeedDescription currentFeed = VD.Core.Feeds.FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == expandedGroup.Url);
			bool isAlreadyFollowing = currentFeed != null;
			btnFollowExpandedGroupHistory.Title = isAlreadyFollowing ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
		}

		public void ClipboardGroupExpanded(TelmeLin.ViewControllers.Search.SearchResultModel expandedGroup)
		{
			if (expandedGroup == null)
			{
				return;
			}

			VD.Core.Feeds.FeedDescription currentFeed = VD.Core.Feeds.FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == expandedGroup.PageUrl);
			bool isAlreadyFollowing = currentFeed != null;
			btnFollowExpandedGroupClipboard.Title = isAlreadyFollowing ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
		}

		#endregion

		#region Button [Clear]

		public void NotifySearchItems(int itemsCount)
		{
			btnClearSearchRoot.Enabled = itemsCount > 0;
		}

		#endregion

		#endregion

		#region Navigation

		/// <summary>
		/// With force set, Back and Forward both take the given value, whatever the browser history
		/// holds. Otherwise each button mirrors WebBrowser.CanGoBack or CanGoForward.
		/// </summary>
		public void ToggleNavigationButtons(bool force, bool enable)
		{
			if (force)
			{
				btnBrowseGoBack.Enabled = enable;
				btnBrowseGoForward.Enabled = enable;
				return;
			}

			btnBrowseGoBack.Enabled = WebBrowser.CanGoBack;
			btnBrowseGoForward.Enabled = WebBrowser.CanGoForward;
		}
		#endregion

		public void OnManualSplitViewResize()
		{
			// Returns early unless both ancestors exist. The split view is looked for two levels
			// above this view.
			if (View.Superview == null)
			{
				return;
			}

			if (View.Superview.Superview == null)
			{
				return;
			}

			// The event list counts as showing when the split view's second subview is at least 15
			// points tall.
			bool isEventListDisplaying = (View.Superview.Superview as NSSplitView).Subviews[1].Frame.Height >= 15;
			NSCellStateValue state = isEventListDisplaying ? NSCellStateValue.Off : NSCellStateValue.On;
			// The show-log buttons and the status action get the inverse state: Off while the list
			// shows and On when it is collapsed.
			StatusActionShowLog.State = btnShowLogClips.State = btnShowLogFeeds.State = btnShowLogBrowser.State = btnShowLogConvert.State = btnShowLogHistory.State = btnShowLogSearchTab.State = state;
			// The main-menu entry is addressed by position, as in ViewPlaylist. It is On while the
			// list shows.
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(13).State = isEventListDisplaying ? NSCellStateValue.On : NSCellStateValue.Off;
			
			if (isEventListDisplaying)
			{
				// Stores this view's height as a truncated percentage of the window height. For
				// example, 450 of 600 points gives (int)75.0 = 75.
				nfloat mark = View.Frame.Height;
				nfloat actual = View.Window.Frame.Height;
				int percent = (int)((mark / actual) * 100);

				ApplicationSettings.Instance.EventListPositionMac = percent;
				ApplicationSettings.Instance.Save();
			}

			ApplicationSettings.Instance.DisplayEventsList = isEventListDisplaying;
			// Settings are saved on every call, so they are written twice when the list is
			// showing.
			ApplicationSettings.Instance.Save();

			// Runs last, once the settings and button states are updated.
			PositionBroadcast();
		}

		/// <summary>
		/// Adds one FeedDescription to the shared FeedsManager list for each valid, new entry in
		/// e.FeedInfos. Nothing happens when sender, ConversionProfile or e.FeedInfos is null.
		/// Every added feed uses the same profile identity and the DefaultDirectory read before the
		/// loop.
		/// </summary>
		public void AddFeeds(object sender, AddFeedsEventArgs e)
		{
			if (sender == null)
			{
				return;
			}

			VD.Core.Models.VideoConversionProfile profile = ConversionProfile;
			if ((profile == null) || (e.FeedInfos == null))
			{
				return;
			}

			VD.Core.Feeds.FeedDescription newFeed = new VD.Core.Feeds.FeedDescription();
			string targetSaveLocation = ApplicationSettings.Instance.DefaultDirectory;
			foreach (var feed in e.FeedInfos)
			{
				// Check Url and Description
				if ((string.IsNullOrEmpty(feed.Caption)) || (string.IsNullOrEmpty(feed.Url)))
				{
					// An entry missing its caption or URL is logged as an error and skipped. The
					// rest of the batch still runs.
					LogManager.Instance.Add(new LogItem()
					{
						Type = LogItemType.Error,
						Occured = DateTime.Now,
						TaskEventType = TaskEventType.None,
						Description = string.Format(LocExtension.GetString("FeedInvalid"), feed.Caption)
					});

					continue;
				}

				string caption = null;
				// Only search subscriptions can be renamed. A non-empty e.SearchName replaces the
				// caption, so a search named "cats" stores "cats" instead of the feed caption.
				// Every other type keeps feed.Caption.
				switch (e.FeedType)
				{
					case SubscriptionType.Search:
						caption = (!string.IsNullOrEmpty(e.SearchName)) ? e.SearchName : feed.Caption;
						break;

					case SubscriptionType.Playlist:
						caption = feed.Caption;
						break;

					case SubscriptionType.Channel:
						caption = feed.Caption;
						break;

					default:
						caption = feed.Caption;
						break;
				}
				// SingleOrDefault throws InvalidOperationException if two existing descriptions
				// share this Url. A feed is added only when neither this lookup nor
				// FeedsManager.FeedExists finds it.
				VD.Core.Feeds.FeedDescription alreadyExists = VD.Core.Feeds.FeedsManager.Instance.FeedDescriptions.SingleOrDefault(f => f.Url == feed.Url);
				if (((!VD.Core.Feeds.FeedsManager.FeedExists(feed.Url) && (alreadyExists == null))))
				{
					// AutoUpdate is the inverse of e.Disabled, so a disabled subscription is still
					// stored but is not auto-updated.
					VD.Core.Feeds.FeedsManager.Instance.FeedDescriptions.Add(new VD.Core.Feeds.FeedDescription()
					{
						Name = caption,
						Location = new ResourceLocation(feed.Url),
						ConversionProfileIdentity = profile.Identity,
						AutoUpdate = !e.Disabled,
						AutoDownload = e.AutoDownload,
						DownloadSince = new DateTime(1970, 1, 1),
						DefaultLocation = targetSaveLocation,
						FeedType = e.FeedType,
						ChannelThumbnail = feed.ChannelThumbnail,
						OriginalUrl = feed.OriginalUrl
					});
				}
				else
				{
					// A duplicate is only logged as a warning, named by the computed caption.
					LogManager.Instance.Add(new LogItem()
					{
						Type = LogItemType.Warning,
						Occured = DateTime.Now,
						TaskEventType = TaskEventType.None,
						Description = string.Format(LocExtension.GetString("FeedAlreadyExists"), caption)
					});
				}
			}

			// The list is saved once after the loop, even when every entry was skipped.
			VD.Core.Feeds.FeedsManager.Instance.Save();
		}

		/// <summary>
		/// Pushes localized text into labelled outlets and menus. Menu items are addressed by
		/// position, so reordering a menu shifts which item receives which title. Indexes not set
		/// here, such as 5 in MenuConvert, keep their existing titles.
		/// </summary>
		public void Localize()
		{
			// Broadcast
			btnBroadcastClose.Title = LocExtension.GetString("Close");

			// Tabs
			lblSelectSearchSite.StringValue = LocExtension.GetString("SelectSearchSource");
			lblContentClearedInSearch.StringValue = LocExtension.GetString("ContentCleared");
			lblTabHeaderDownload.StringValue = LocExtension.GetString("Activity");
			lblTabHeaderSearch.StringValue = LocExtension.GetString("Search");
			lblTabHeaderBrowse.StringValue = LocExtension.GetString("Web");
			lblTabHeaderFollow.StringValue = LocExtension.GetString("FollowTab");
			lblTabHeaderConvert.StringValue = LocExtension.GetString("Drive");
			lblTabHeaderHistory.StringValue = LocExtension.GetString("SearchOptionMyHistory");
			lblTabHeaderClipboard.StringValue = LocExtension.GetString("Clipboard");

			// Empty List Message
			EmptyMessage.StringValue = LocExtension.GetString("ActivityEmptyWarning");
			EmptyMessageFeeds.StringValue = LocExtension.GetString("RSSNotDefinedWarning");
			EmptyMessageHistory.StringValue = LocExtension.GetString("HistoryEmptyHeader");
			EmptyMessageConvert.StringValue = LocExtension.GetString("FolderEmptyWarning");
			EmptyMessageClipboard.StringValue = LocExtension.GetString("ClipboardEmptyWarning");

			// Placeholder watermarks
			txtBrowseUrl.PlaceholderString = LocExtension.GetString("BrowseWatermark");
			txtTabConvert.PlaceholderString = LocExtension.GetString("ConvertWatermark");
			txtTabDownload1.PlaceholderString = LocExtension.GetString("DownloadWatermark");
			txtTabHistory.PlaceholderString = LocExtension.GetString("ConvertWatermark");
			txtTabFeeds.PlaceholderString = LocExtension.GetString("ConvertWatermark");
			txtTabClipboard.PlaceholderString = LocExtension.GetString("ConvertWatermark");

			// Convert tab
			lblConvertSelectedFileCreatedLabel.StringValue = LocExtension.GetString("Created");
			lblConvertSelectedFileModifiedLabel.StringValue = LocExtension.GetString("Modified");
			lblConvertAction.StringValue = LocExtension.GetString("Convert");

			// Search Box
			btnSearchBoxGo.Title = LocExtension.GetString("Search");
			btnSearchBoxCancel.Title = LocExtension.GetString("Cancel");

			// Download Filter bar
			lblFilterDownloadsAll.StringValue = LocExtension.GetString("FilterAll");
			lblFilterDownloadsActive.StringValue = LocExtension.GetString("DownloadsFilterActive");
			lblFilterDownloadsCompleted.StringValue = LocExtension.GetString("DownloadsFilterCompleted");
			lblFilterDownloadsCanceled.StringValue = LocExtension.GetString("DownloadsFilterCanceled");
			lblFilterDownloadsFailed.StringValue = LocExtension.GetString("DownloadsFilterError");

			// Feeds Filter bar
			lblFilterSearchAll.StringValue = lblFilterClipboardAll.StringValue = lblFilterFeedsAll.StringValue = LocExtension.GetString("FilterAll");
			lblFilterSearchVideos.StringValue = lblFilterClipboardVideos.StringValue = LocExtension.GetString("FilterVideos");
			lblFilterSearchPlaylists.StringValue = lblFilterClipboardPlaylists.StringValue = lblFilterFeedsPlaylists.StringValue = LocExtension.GetString("FilterPlaylists");
			lblFilterSearchChannels.StringValue = lblFilterClipboardChannels.StringValue = lblFilterFeedsChannels.StringValue = LocExtension.GetString("FilterChannels");

			// Group Option buttons
			btnBarFeedsFollow.Title = LocExtension.GetString("Unsubscribe");

			// Buttons
			btnBarSearchDownload.ToolTip = btnBarDownloadDownload.ToolTip = btnBarClipboardDownload.ToolTip = btnBarFeedsDownload.ToolTip = btnBarHistoryDownload.ToolTip = LocExtension.GetString("Download");
			btnBarSearchReload.ToolTip = btnBarClipboardReload.ToolTip = btnBarHistoryReload.ToolTip = LocExtension.GetString("RefreshButton");
			btnBarSearchFlash.ToolTip = btnBarDownloadFlash.ToolTip = btnBarClipboardFlash.ToolTip = btnBarHistoryFlash.ToolTip = LocExtension.GetString("FlashDownload");
			btnClearClipboard.Title = LocExtension.GetString("ClearCommand");
			btnClearDownloads.Title = LocExtension.GetString("ClearCommand");
			btnClearFeeds.Title = LocExtension.GetString("ClearCommand");
			btnClearHistory.Title = LocExtension.GetString("ClearCommand");
			// The search Clear button uses the same string with any "..." removed.
			btnClearSearchRoot.Title = LocExtension.GetString("ClearCommand").Replace("...", string.Empty);

			// Main Menu
			ConfigureMainMenu();

			// Menu Convert
			MenuConvert.ItemAt(0).Title = LocExtension.GetString("Play");
			MenuConvert.ItemAt(1).Title = LocExtension.GetString("ConvertFile");
			MenuConvert.ItemAt(2).Title = LocExtension.GetString("FlashConvert");
			MenuConvert.ItemAt(3).Title = LocExtension.GetString("Rename");
			MenuConvert.ItemAt(4).Title = LocExtension.GetString("Delete");
			MenuConvert.ItemAt(6).Title = LocExtension.GetString("ShowInFinder");

			// Menu History
			MenuHistory.ItemAt(0).Title = LocExtension.GetString("Download");
			MenuHistory.ItemAt(1).Title = LocExtension.GetString("FlashDownload");
			MenuHistory.ItemAt(2).Title = LocExtension.GetString("FollowButton");
			MenuHistory.ItemAt(3).Title = LocExtension.GetString("CopyURLToClipboard");
			MenuHistory.ItemAt(4).Title = LocExtension.GetString("Play");
			MenuHistory.ItemAt(6).Title = LocExtension.GetString("DeleteFromList");
			MenuHistory.ItemAt(7).Title = LocExtension.GetString("RemoveIgnore");
			MenuHistory.ItemAt(9).Title = LocExtension.GetString("ShareOnFacebook");
			MenuHistory.ItemAt(10).Title = LocExtension.GetString("ShareOnTwitter");

			// Menu Feeds
			MenuFeeds.ItemAt(0).Title = LocExtension.GetString("Download");
			MenuFeeds.ItemAt(1).Title = LocExtension.GetString("FlashDownload");
			MenuFeeds.ItemAt(2).Title = LocExtension.GetString("FeedAutomation");
			// The Automation item's submenu entries are titled by position 0 to 2.
			MenuFeeds.ItemAt(2).Submenu.ItemAt(0).Title = LocExtension.GetString("FeedDisable");
			MenuFeeds.ItemAt(2).Submenu.ItemAt(1).Title = LocExtension.GetString("FeedAutoRefresh");
			MenuFeeds.ItemAt(2).Submenu.ItemAt(2).Title = LocExtension.GetString("FeedAutoDownload");
			MenuFeeds.ItemAt(3).Title = LocExtension.GetString("OutputFormat");
			MenuFeeds.ItemAt(4).Title = LocExtension.GetString("FileLocation");
			// The Browse entry is reached through its own outlet rather than by position.
			menuFeedsFileBrowse.Title = LocExtension.GetString("Browse");
			MenuFeeds.ItemAt(5).Title = LocExtension.GetString("FeedRefresh");
			MenuFeeds.ItemAt(6).Title = LocExtension.GetString("FeedRemove");
			MenuFeeds.ItemAt(7).Title = LocExtension.GetString("CopyURLToClipboard");
			MenuFeeds.ItemAt(8).Title = LocExtension.GetString("Play");
			MenuFeeds.ItemAt(10).Title = LocExtension.GetString("ShareOnFacebook");
			MenuFeeds.ItemAt(11).Title = LocExtension.GetString("ShareOnTwitter");

			// Context menu Search
			menuSearch.ItemAt(0).Title = LocExtension.GetString("Download");
			menuSearch.ItemAt(1).Title = LocExtension.GetString("FlashDownload");
			menuSearch.ItemAt(2).Title = LocExtension.GetString("FollowButton");
			menuSearch.ItemAt(3).Title = LocExtension.GetString("CopyURLToClipboard");
			menuSearch.ItemAt(4).Title = LocExtension.GetString("Play");
			menuSearch.ItemAt(5).Title = LocExtension.GetString("DeleteFromList");
			menuSearch.ItemAt(6).Title = LocExtension.GetString("RemoveIgnore");
			menuSearch.ItemAt(8).Title = LocExtension.GetString("ShareOnFacebook");
			menuSearch.ItemAt(9).Title = LocExtension.GetString("ShareOnTwitter");

			// Context menu Download
			menuDownload.ItemAt(0).Title = LocExtension.GetString("Play");
			menuDownload.ItemAt(1).Title = LocExtension.GetString("DownloadAgain");
			menuDownload.ItemAt(2).Title = LocExtension.GetString("Pause");
			menuDownload.ItemAt(3).Title = LocExtension.GetString("Resume");
			menuDownload.ItemAt(4).Title = LocExtension.GetString("Cancel");
			menuDownload.ItemAt(5).Title = LocExtension.GetString("StopRecording");
			menuDownload.ItemAt(7).Title = LocExtension.GetString("ShowInFinder");
			menuDownload.ItemAt(9).Title = LocExtension.GetString("ShareOnFacebook");
			menuDownload.ItemAt(10).Title = LocExtension.GetString("ShareOnTwitter");
			menuDownload.ItemAt(12).Title = LocExtension.GetString("CopyURLToClipboard");
			menuDownload.ItemAt(13).Title = LocExtension.GetString("DeleteFromList");
			menuDownload.ItemAt(14).Title = LocExtension.GetString("DeleteFromDisk");

			// Filters
			lblFilterSearchAll.StringValue = lblFilterFeedsAll.StringValue = lblFilterClipboardAll.StringValue = lblFilterDownloadsAll.StringValue = LocExtension.GetString("All");
			lblFilterSearchVideos.StringValue = lblFilterClipboardVideos.StringValue = LocExtension.GetString("Videos");
			lblFilterSearchPlaylists.StringValue = lblFilterFeedsPlaylists.StringValue = lblFilterClipboardPlaylists.StringValue = LocExtension.GetString("Playlists");
			lblFilterSearchChannels.StringValue = lblFilterFeedsChannels.StringValue = lblFilterClipboardChannels.StringValue = LocExtension.GetString("Channels");
			lblFilterDownloadsActive.StringValue = LocExtension.GetString("Active");
			lblFilterDownloadsCanceled.StringValue = LocExtension.GetString("Canceled");
			lblFilterDownloadsCompleted.StringValue = LocExtension.GetString("Completed");

			// Runs after all filter label text is set, so header sizing works on the final
			// strings.
			SizeFilterTabHeaders();
		}
	}
}
