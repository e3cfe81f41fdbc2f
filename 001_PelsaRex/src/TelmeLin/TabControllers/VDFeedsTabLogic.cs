/*
 * Drives the feeds tab: it turns the stored feed subscriptions into FeedModel tiles and rows,
 * refreshes them from the network, and lets the user open one feed to list its videos.
 * PreloadFeeds first builds placeholder models from FeedsManager.Instance.FeedDescriptions.
 * RefreshAllFeeds then runs RefreshFeed for each enabled description on worker tasks; GetFeedItems
 * downloads and merges the items, and ReloadSingleFeed updates the models on the main thread.
 * unfilteredData holds every model of the current level, FeedsDataSource.Data is what both
 * collection views show, and filteredData snapshots the list while a top-level search runs. While
 * a group is expanded, bufferedData keeps the top-level list until GoBackFromExpandedGroup
 * restores it. A repeating timer and the FeedDescriptions change event start refreshes, and
 * settings changes are written back through FeedsManager.Instance.Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using GAMeasurement;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Mac.TableViews.Feeds;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Feeds;

namespace TelmeLin.TabControllers
{
	/// <summary>
	/// Tab controller for Feed functionality 
	/// </summary>
	public class VDFeedsTabLogic
	{
		/// <summary>
		/// delegate for selection changed 
		/// </summary>
		public delegate void SelectionChangedDelegate();
		/// <summary>
		/// Owner of every visible element; all status text, buttons, menus and counters are changed
		/// through it.
		/// </summary>
		private readonly VDMainController mainController;
		/// <summary>
		/// Models of the current level (all followed feeds at top level, or the loaded videos of
		/// the expanded group), before any search or type filter; counts and the empty message are
		/// based on it.
		/// </summary>
		private readonly List<FeedModel> unfilteredData = new List<FeedModel>();
		/// <summary>
		/// Backing field for FeedSelected; assign through the property so the controller and
		/// subscribers are notified.
		/// </summary>
		private FeedModel feedSelected;
		/// <summary>
		/// Copy of unfilteredData taken when a top-level keyword search starts; FilterFeeds uses it
		/// as its base whenever it is not empty.
		/// </summary>
		private readonly List<FeedModel> filteredData = new List<FeedModel>();
		/// <summary>
		/// Repeating timer that re-runs the full refresh; configured by InitFeedsCheckingTimer and
		/// ResetFeedsUpdateInterval.
		/// </summary>
		private System.Timers.Timer feedsCheckingTimer;
		/// <summary>
		/// Top-level list saved by ExpandGroup and put back by GoBackFromExpandedGroup; null while
		/// no group is expanded, and PreloadFeeds adds new models here instead of to the view while
		/// a group is open.
		/// </summary>
		private List<FeedModel> bufferedData;
		/// <summary>
		/// Number of RefreshFeed calls currently running; changed only under the lock on
		/// feedsIdsInProgress and shown in the status bar.
		/// </summary>
		private int feedsInProgress;
		/// <summary>
		/// Number of items already loaded into the expanded group; 0 makes PrepareFeedItems clear
		/// the view first.
		/// </summary>
		private int pageStartingIndex;
		/// <summary>
		/// Snapshot of the expanded group's view after its last load, restored by StartSearch when
		/// the keywords are cleared inside a group.
		/// </summary>
		private List<FeedModel> unsearchedContent = new List<FeedModel>();
		/// <summary>
		/// Last vertical scroller value of the tile view, used so reaching the bottom loads only
		/// once per visit.
		/// </summary>
		private float lastScrollPosition;
		/// <summary>
		/// Same as lastScrollPosition, for the table view.
		/// </summary>
		private float lastTableScrollPosition;
		/// <summary>
		/// Ids of descriptions being refreshed; this list is also the lock object that guards
		/// feedsInProgress.
		/// </summary>
		private readonly List<string> feedsIdsInProgress = new List<string>();

		/// <summary>
		/// Gets or sets the feeds data source.
		/// </summary>
		/// <value>The feeds data source.</value>
		public FeedDataSource FeedsDataSource { get; set; }
		/// <inheritdoc />
		public event SelectionChangedDelegate SelectionChanged;
		/// <summary>
		/// Gets current expanded group.
		/// </summary>
		/// <value>The expanded group.</value>
		public FeedModel ExpandedGroup { get; private set; }
		/// <summary>
		/// Gets forward group.
		/// </summary>
		/// <value>The forward group.</value>
		public FeedModel ForwardGroup { get; private set; }

		/// <summary>
		/// Gets or sets the feed selected.
		/// </summary>
		/// <value>The feed selected.</value>
		public FeedModel FeedSelected
		{
			get => feedSelected;
			set
			{
				feedSelected = value;
				// The field is stored before notifying, so both the controller and
				// SelectionChanged handlers read the new value.
				mainController.OnFeedsSelectionChange();
				RaiseSelectionChanged();
			}
		}

		/// <inheritdoc/>
		internal void RaiseSelectionChanged()
		{
			// With no subscribers the event is null and nothing is invoked.
			SelectionChanged?.Invoke();
		}

		/// <summary>
		/// Gets the feeds list.
		/// </summary>
		/// <value>The feeds list.</value>
		public NSCollectionView FeedsList { get; private set; }

		/// <summary>
		/// Gets the feeds list.
		/// </summary>
		/// <value>The feeds list.</value>
		public NSCollectionView FeedsListTable { get; private set; }

		/// <summary>
		/// Marks all videos of all loaded feeds as read.
		/// </summary>
		public void MarkAllFeedsAsRead()
		{
			// Models without OriginalFeed are skipped; each call saves and recomputes the new-item
			// total, so Save runs once per feed.
			foreach (var feed in unfilteredData)
			{
				if (feed.OriginalFeed != null)
					MarkAllVideosAsRead(feed.OriginalFeed);
			}
		}

		/// <summary>
		/// All feeds selected
		/// </summary>
		/// <value>The all feeds selected.</value>
		public System.Collections.ObjectModel.ObservableCollection<FeedModel> AllFeedsSelected { get; set; } = new System.Collections.ObjectModel.ObservableCollection<FeedModel>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TelmeLin.TabControllers.VDFeedsTabLogic"/> class.
		/// </summary>
		/// <param name="controller">Controller.</param>
		/// <param name="tilesList">Tiles list with feeds</param>
		/// <param name="tableList">Table list with feeds</param>
		public VDFeedsTabLogic(VDMainController controller, NSCollectionView tilesList, NSCollectionView tableList)
		{
			mainController = controller;
			FeedsList = tilesList;
			FeedsListTable = tableList;
			// The data source needs both views, and the views are configured before PreloadFeeds
			// fills the data.
			FeedsDataSource = new FeedDataSource(FeedsList, FeedsListTable);
			FillOutputProfilesMenu();
			ConfigureCollectionView();
			ConfigureTableCollectionView();
			AllFeedsSelected.CollectionChanged += AllFeedsSelected_CollectionChanged;
			// Runs before the FeedDescriptions handler is attached, so the stored feeds are loaded
			// once here and not again through the Add branch of
			// FeedDescriptions_CollectionChanged.
			PreloadFeeds(); //preload stored feeds
			FeedsManager.Instance.FeedDescriptions.CollectionChanged += FeedDescriptions_CollectionChanged;
			InitFeedsCheckingTimer();
			// Starts the first network refresh of every enabled feed right after construction.
			PrepareFeedDescriptions();
		}

		/// <summary>
		/// Copies the AllFeedsSelected membership into each realized cell's Selected flag; cells
		/// that are not realized or not of the expected controller type are skipped.
		/// </summary>
		private void AllFeedsSelected_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			var count = nint.Zero;
			// With ViewModeFollow equal to ExplorerMode.List the FeedsList view is walked,
			// otherwise FeedsListTable.
			if (ApplicationSettings.Instance.ViewModeFollow == ExplorerMode.List)
			{
				count = FeedsList.GetNumberOfItems(0);
				for (var i = 0; i < count; i++)
				{
					var cell = FeedsList.ItemAtIndex(i);
					if (cell is FeedItemController item)
					{
						// A cell counts as selected when its Feed matches an entry with ==.
						var s = AllFeedsSelected.FirstOrDefault(r => r == item.Feed);
						item.Selected = s != null;
					}
				}
			}
			else
			{
				count = FeedsListTable.GetNumberOfItems(0);
				for (var i = 0; i < count; i++)
				{
					var cell = FeedsListTable.ItemAtIndex(i);
					if (cell is FeedItemTableController item)
					{
						var s = AllFeedsSelected.FirstOrDefault(r => r == item.Feed);
						item.Selected = s != null;
					}
				}
			}
		}

		/// <summary>
		/// Manuals the refresh feeds.
		/// </summary>
		public void ManualRefreshCurrentContents()
		{
			// At top level every feed is refreshed; inside a group the paging restarts at 0, so
			// the group's view is cleared and reloaded.
			if (ExpandedGroup == null)
				PrepareFeedDescriptions();
			else
			{
				pageStartingIndex = 0;
				PrepareFeedItems(ExpandedGroup);
			}
		}

		/// <summary>
		/// Manuals the refresh feeds.
		/// </summary>
		public void ManualRefreshFeeds()
		{
			// An empty selection does nothing; selected models whose FeedDescriptionId has no
			// stored description are left out, and the refresh runs only if at least one matched.
			if (AllFeedsSelected.Count == 0)
				return;

			var list = new SerializableList<FeedDescription>();
			foreach (var feedInfo in AllFeedsSelected)
			{
				var feed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == feedInfo.FeedDescriptionId);
				if (feed != null)
					list.Add(feed);
			}

			if (list.Count > 0)
				RefreshAllFeeds(list);
		}

		/// <summary>
		/// Unfollows the expanded group.
		/// </summary>
		public void UnfollowExpandedGroup()
		{
			if (ExpandedGroup == null || ExpandedGroup.OriginalFeed == null)
				return;

			// Descriptions are matched by OriginalUrl; removing one raises
			// FeedDescriptions_CollectionChanged, which drops its model from the lists and views.
			var feed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedGroup.OriginalFeed.Feed.OriginalUrl);
			if (feed == null)
				return;

			FeedsManager.Instance.FeedDescriptions.Remove(feed);
			FeedsManager.Instance.Save();
			UpdateNewItemsNumber();
		}

		/// <summary>
		/// Follows the expanded group.
		/// </summary>
		public void FollowExpandedGroup()
		{
			if (ExpandedGroup == null || ExpandedGroup.OriginalFeed == null)
				return;

			IList<FeedInfo> infos = new List<FeedInfo>();
			var subType = SubscriptionType.Playlist;
			var info = ExpandedGroup.OriginalFeed;
			// Channel groups subscribe as Channel, everything else as Playlist.
			if (info.IsChannel)
				subType = SubscriptionType.Channel;

			// Nothing is added when a description with the same OriginalUrl is already followed.
			var cFeed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == info.Feed.OriginalUrl);
			if (cFeed != null)
				return;

			infos.Add(new FeedInfo { Url = info.Feed.Location.URL, Caption = info.VideoName, ChannelThumbnail = info.Feed.ChannelThumbnail, OriginalUrl = info.Feed.OriginalUrl });

			if (infos.Count > 0)
			{
				var args = new AddFeedsEventArgs { FeedInfos = infos, FeedType = subType, AutoDownload = false, Disabled = false };
				// The actual subscription is created by the main controller from these arguments.
				mainController.AddFeeds(this, args);
			}
		}

		/// <summary>
		/// Clears the feeds.
		/// </summary>
		public void ClearFeeds()
		{
			// Resets the tab to an empty top level: stored descriptions, view data, selection,
			// navigation buttons and counters.
			FeedsManager.Instance.FeedDescriptions.Clear();
			FeedsManager.Instance.Save();
			FeedsDataSource.Data.Clear();
			unfilteredData.Clear();
			ExpandedGroup = null;
			AllFeedsSelected.Clear();
			FeedSelected = null;
			mainController.ToggleFeedsBackButton(false);
			mainController.ToggleFeedsForwardButton(false);
			FeedsList.ReloadData();
			FeedsListTable.ReloadData();
			mainController.FeedsEmptyMessage.Hidden = false;
			mainController.NotifyFeedItems(0);
			mainController.StatusFeeds = SetStatusBar();
			UpdateNewItemsNumber();

		}

		/// <summary>
		/// Expands the group.
		/// </summary>
		/// <param name="item">Item.</param>
		public void ExpandGroup(FeedModel item)
		{
			// RefreshFeed sets Loaded to false while it fetches, so a feed cannot be opened during
			// its refresh.
			if (!item.Loaded)
			{
				Helper.ShowAlert(LocExtension.GetString("WaitForFeedToLoad"), NSAlertStyle.Informational);
				return;
			}

			mainController.FeedsKeywords = string.Empty;
			mainController.SetStatusActivity(3, true);
			// The top-level list is copied before unfilteredData is cleared, so
			// GoBackFromExpandedGroup can restore it.
			bufferedData = new List<FeedModel>(unfilteredData);
			AllFeedsSelected.Clear();
			FeedSelected = null;
			ExpandedGroup = item;
			unfilteredData.Clear();
			filteredData.Clear();
			mainController.ExpandedFeedGroupTitle = ExpandedGroup.Title;
			mainController.ExpandedFeedGroupDateAdd = ExpandedGroup.DateAdded;
			mainController.ExpandedFeedGroupSize = (int)ExpandedGroup.GroupSize;
			mainController.SetFeedsGroupImage(item.ThumbnailUrl);
			mainController.SetExpandedLayoutFeeds(ExpandedLayout.Expanded);
			mainController.ToggleFeedsBackButton(true);
			mainController.ToggleFeedsForwardButton(false);
			mainController.ToggleFeedsOptions(false);

			// Disabled takes precedence over AutoDownload; a feed that is neither shows the
			// auto-refresh option.
			if (item.Disabled)
				mainController.SelectExpandedFeedSubscriptionOption(SubscriptionAutomationOption.Disabled);
			else
			{
				if (item.AutoDownload)
					mainController.SelectExpandedFeedSubscriptionOption(SubscriptionAutomationOption.AutomaticallyDownload);
				else
					mainController.SelectExpandedFeedSubscriptionOption(SubscriptionAutomationOption.AutomaticallyRefresh);
			}
			
			mainController.FeedsGroupExpanded();
			// Starting at 0 makes PrepareFeedItems clear the previous contents before loading.
			pageStartingIndex = 0;
			PrepareFeedItems(item);
			// Opening a group marks all of its stored videos as read.
			MarkAllVideosAsRead(item.OriginalFeed);

		}

		/// <summary>
		/// Downloads the expanded group.
		/// </summary>
		public void DownloadExpandedGroup()
		{
			DownloadGroup(ExpandedGroup);
		}

		/// <summary>
		/// Loads more items when the tile view's scroller moves past 0.99 from below; for example
		/// 0.5 then 1.0 loads once, but 1.0 then 1.0 does not until the user scrolls back under
		/// 0.99.
		/// </summary>
		private void ScrollChanged(Foundation.NSNotification notification)
		{
			if (ExpandedGroup == null)
				return;

			// No more loading once the loaded count reaches the group size shown in the header.
			if (pageStartingIndex >= mainController.ExpandedFeedGroupSize)
				return;

			if (FeedsList.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
			{
				if (lastScrollPosition > 0.99)
				{
					lastScrollPosition = FeedsList.EnclosingScrollView.VerticalScroller.FloatValue;
					return;
				}

				lastScrollPosition = FeedsList.EnclosingScrollView.VerticalScroller.FloatValue;
				PrepareFeedItems(ExpandedGroup);
			}
			else
				lastScrollPosition = FeedsList.EnclosingScrollView.VerticalScroller.FloatValue;
		}

		/// <summary>
		/// Table-view twin of ScrollChanged, tracked with its own last position.
		/// </summary>
		private void ScrollChangedTable(Foundation.NSNotification notification)
		{
			if (ExpandedGroup == null)
				return;

			if (pageStartingIndex >= mainController.ExpandedFeedGroupSize)
				return;

			if (FeedsListTable.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
			{
				if (lastTableScrollPosition > 0.99)
				{
					lastTableScrollPosition = FeedsListTable.EnclosingScrollView.VerticalScroller.FloatValue;
					return;
				}

				lastTableScrollPosition = FeedsListTable.EnclosingScrollView.VerticalScroller.FloatValue;
				PrepareFeedItems(ExpandedGroup);
			}
			else
				lastTableScrollPosition = FeedsListTable.EnclosingScrollView.VerticalScroller.FloatValue;
		}

		/// <summary>
		/// Goes the forward.
		/// </summary>
		public void GoForward()
		{
			// ForwardGroup is the group left by the last GoBackFromExpandedGroup; without one, the
			// forward button is just disabled.
			if (ForwardGroup == null)
			{
				mainController.ToggleFeedsForwardButton(false);
				return;
			}

			ExpandGroup(ForwardGroup);
		}

		/// <summary>
		/// Goes back from expanded group.
		/// </summary>
		public void GoBackFromExpandedGroup()
		{
			// Leaves the expanded group: clears its items and selection, restores the buffered
			// top-level list and remembers the group for GoForward.
			unfilteredData.Clear();
			filteredData.Clear();
			AllFeedsSelected.Clear();
			FeedSelected = null;
			mainController.ToggleFeedsBackButton(false);
			// The group was viewed, so its badge drops to zero.
			ExpandedGroup.NewItems = 0;

			// If the group is no longer followed (for example after UnfollowExpandedGroup), its
			// entry must not come back into the top-level list.
			var sDesc = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedGroup.OriginalFeed.Feed.OriginalUrl);
			if (sDesc == null)
			{
				//restore filtered lists
				var item = bufferedData.FirstOrDefault(f => f.OriginalFeed.Feed == null);
				if (item != null) //it was a search, remove fake item
					bufferedData.Remove(item);
				else
				{
					// Otherwise the buffered entry with the same OriginalUrl is dropped.
					item = bufferedData.FirstOrDefault(f => f.OriginalFeed.Feed.OriginalUrl == ExpandedGroup.OriginalFeed.Feed.OriginalUrl);
					if (item != null)
						bufferedData.Remove(item);
				}
			}

			if (bufferedData != null)
			{
				unfilteredData.AddRange(bufferedData);
				// The buffered list becomes the data source itself, and its models are also copied
				// into unfilteredData.
				FeedsDataSource.Data = bufferedData;
				FeedsList.ReloadData();
				FeedsListTable.ReloadData();
				bufferedData = null;
			}

			// Remembered so the forward button can reopen the same group.
			ForwardGroup = ExpandedGroup;
			ExpandedGroup = null;
			mainController.SetExpandedLayoutFeeds(ExpandedLayout.ListAndOptions);
			mainController.ToggleFeedsBackButton(false);
			mainController.ToggleFeedsForwardButton(true);
			mainController.ToggleFeedsOptions(true);
			mainController.FeedsKeywords = string.Empty;
			mainController.FeedsEmptyMessage.Hidden = unfilteredData.Count > 0;
			mainController.NotifyFeedItems(unfilteredData.Count);
			mainController.StatusFeeds = SetStatusBar();
			mainController.SetStatusActivity(3, false);
		}

		/// <summary>
		/// Downloads the single item.
		/// </summary>
		/// <param name="item">Item.</param>
		public void DownloadSingleItem(FeedModel item)
		{
			// A single video is marked read and opens the save dialog for its link.
			if (!item.IsGroup)
			{
				MarkVideoAsRead(item.OriginalFeed);
				Helper.LaunchSaveAsDialog(mainController.Storyboard, item.OriginalFeed.LinkUrl, mainController);
				return;
			}

			// For a group all videos are marked read, but only playlists start a playlist
			// download.
			MarkAllVideosAsRead(item.OriginalFeed);
			if (item.IsPlaylist)
				mainController.DownloadPlaylist(item.OriginalFeed.LinkUrl, item.Title);
		}

		/// <summary>
		/// Clears IsNew on every stored entry whose Url equals the item's link, refreshes its
		/// badge, saves, and recomputes the total; any exception ends the method quietly.
		/// </summary>
		private void MarkVideoAsRead(FeedItemInfo item)
		{
			try
			{
				var downFeeds = item.Feed.FeedItems.Where(i => i.Url == item.LinkUrl).ToList();
				foreach (var downFeed in downFeeds)
					downFeed.IsNew = false;

				var origFeed = unfilteredData.FirstOrDefault(f => f.OriginalFeed.LinkUrl == item.LinkUrl);
				item.UpdateNewItemsUI();

				FeedsManager.Instance.Save();
				UpdateNewItemsNumber();
			}
			catch { }
		}

		/// <summary>
		/// Clears IsNew on every stored entry of the feed, then refreshes the badge, saves and
		/// recomputes the total; exceptions end the method quietly.
		/// </summary>
		private void MarkAllVideosAsRead(FeedItemInfo info)
		{
			try
			{
				foreach (var fInfo in info.Feed.FeedItems)
				{
					var origFeed = unfilteredData.FirstOrDefault(f => f.OriginalFeed.LinkUrl == info.LinkUrl);
					fInfo.IsNew = false;
				}

				info.UpdateNewItemsUI();
				FeedsManager.Instance.Save();
				UpdateNewItemsNumber();
			}
			catch { }
		}

		/// <summary>
		/// Plays the single item.
		/// </summary>
		/// <param name="item">Item.</param>
		public void PlayItem(FeedModel item)
		{
			// A video opens the player for its link; a group opens the playlist player with a
			// source label taken from its lowercased OriginalUrl.
			if (!item.IsGroup)
				Helper.LaunchPlayerWindow(mainController.Storyboard, item.OriginalFeed.LinkUrl);
			else
			{
				string source = string.Empty;
				var url = item.OriginalFeed.Feed.OriginalUrl.ToLower();
				// For example an OriginalUrl containing "Vimeo.com/" is lowercased, so it matches
				// the vimeo test and gets "Vimeo"; unmatched hosts give an empty label.
				if (url.Contains("youtube.com/"))
					source = "YouTube";
				else if (url.Contains("dailymotion.com/"))
					source = "DailyMotion";
				else if (url.Contains("vimeo.com/"))
					source = "Vimeo";
				else if (url.Contains("soundcloud.com"))
					source = "SoundCloud";

				Helper.LaunchPlaylistPlayerWindow(mainController.Storyboard, item.OriginalFeed.Feed.OriginalUrl, item.Title, source, item.Icon, mainController, null);
			}
		}

		/// <summary>
		/// Changes the type of the feed automation.
		/// </summary>
		/// <param name="autoType">Auto type.</param>
		public void ChangeFeedAutomationType(string autoType)
		{
			// Applies one automation mode to the expanded group, its stored description (found by
			// GroupId) and the same model in bufferedData, so the top-level list shows the new
			// state after going back.
			if (ExpandedGroup == null)
				return;

			var desc = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == ExpandedGroup.GroupId);
			if (desc == null)
				return;

			FeedModel orig = null;
			if (bufferedData != null)
				orig = bufferedData.FirstOrDefault(f => f == ExpandedGroup);

			switch (autoType)
			{
				// Only the disabled flags change; the stored AutoUpdate and AutoDownload values
				// stay as they were, and RefreshAllFeeds skips disabled descriptions.
				case "disabled":
					ExpandedGroup.IsDisabled = true;
					desc.Disabled = true;

					if (orig != null)
					{
						orig.IsDisabled = true;
						orig.Disabled = true;
					}

					break;

				case "autorefresh":
					ExpandedGroup.AutoDownload = false;
					desc.AutoUpdate = true;
					desc.AutoDownload = false;
					desc.Disabled = false;

					if (orig != null)
					{
						orig.AutoDownload = false;
						orig.Disabled = false;
						orig.IsDisabled = false;
					}

					break;

				case "autodownload":
					// Quota check: count is 3 minus the number of auto-download descriptions, e.g.
					// two existing gives 1 and the change goes on, three gives 0 and the method
					// returns; the warning appears whenever the function is unavailable.
					if (!FunctionalityManagementCore.Instance
						.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3Feeds, false))
					{
						var autoCount = FeedsManager.Instance.FeedDescriptions.Where(f => f.AutoDownload).ToList();
						var count = autoCount == null || autoCount.Count == 0 ? 3 : 3 - autoCount.Count;
						Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.PlusFeatureWarningMessage_MoreThan3Feeds, count);
						if (count <= 0)
							return;
					}
					ExpandedGroup.AutoDownload = true;
					desc.AutoUpdate = true;
					desc.AutoDownload = true;
					desc.Disabled = false;

					if (orig != null)
					{
						orig.AutoDownload = true;
						orig.Disabled = false;
						orig.IsDisabled = false;
					}

					try
					{
						// Refreshes the feed at once in the background so the auto-download pass
						// runs on its current items.
						Task.Run(() => RefreshFeed(ExpandedGroup.OriginalFeed.Feed));
					}
					catch { }

					break;

				// Any other value acts like autorefresh but leaves the description's Disabled flag
				// unchanged.
				default:
					ExpandedGroup.AutoDownload = false;
					desc.AutoUpdate = true;
					desc.AutoDownload = false;

					if (orig != null)
					{
						orig.AutoDownload = false;
						orig.Disabled = false;
						orig.IsDisabled = false;
					}

					break;
			}

			try
			{
				FeedsManager.Instance.Save();
			}
			catch { }
		}


		/// <summary>
		/// Automations the disabled menu clicked.
		/// </summary>
		public void AutomationDisabledMenuClicked()
		{
			// Marks every selected feed disabled in its model and description, dims its tile, then
			// saves once.
			for (var i = 0; i < AllFeedsSelected.Count(); i++)
			{
				var feed = AllFeedsSelected[i];
				feed.IsDisabled = true;
				var fDesc = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == feed.GroupId);
				if (fDesc != null)
					fDesc.Disabled = true;

				// The index comes from FeedsDataSource.Data by GroupId; feeds not currently shown
				// give -1 and have no cell to dim.
				var ind = FindFeedIndex(feed);
				var cell = ind != -1 ? FeedsList.ItemAtIndex(ind) : null;
				if (cell != null)
					cell.View.Layer.Opacity = 0.4f;
			}

			FeedsManager.Instance.Save();
		}

		/// <summary>
		/// Automations the auto refresh menu clicked.
		/// </summary>
		public void AutomationAutoRefreshMenuClicked()
		{
			// Switches every selected feed to auto-refresh only, restores full tile opacity, then
			// saves once.
			for (var i = 0; i < AllFeedsSelected.Count(); i++)
			{
				var feed = AllFeedsSelected[i];
				feed.IsDisabled = false;
				var fDesc = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == feed.GroupId);
				if (fDesc != null)
				{
					fDesc.AutoUpdate = true;
					fDesc.AutoDownload = false;
					fDesc.Disabled = false;
				}

				var ind = FindFeedIndex(feed);
				var cell = ind != -1 ? FeedsList.ItemAtIndex(ind) : null;
				if (cell != null)
					cell.View.Layer.Opacity = 1;
			}

			FeedsManager.Instance.Save();
		}

		/// <summary>
		/// Automations the auto download menu clicked.
		/// </summary>
		public void AutomationAutoDownloadMenuClicked()
		{
			// Same three-feed quota as in ChangeFeedAutomationType: the warning shows with the
			// remaining count, and the method stops only when none remain.
			if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3Feeds, false))
			{
				var autoCount = FeedsManager.Instance.FeedDescriptions.Where(f => f.AutoDownload).ToList();
				var count = autoCount == null || autoCount.Count == 0 ? 3 : 3 - autoCount.Count;
				Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.PlusFeatureWarningMessage_MoreThan3Feeds, count);
				if (count <= 0)
					return;
			}

			for (var i = 0; i < AllFeedsSelected.Count(); i++)
			{
				var feed = AllFeedsSelected[i];
				feed.IsDisabled = false;
				var desc = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == feed.GroupId);
				if (desc != null)
				{
					desc.AutoUpdate = true;
					desc.AutoDownload = true;
					desc.Disabled = false;
				}

				var ind = FindFeedIndex(feed);
				var cell = ind != -1 ? FeedsList.ItemAtIndex(ind) : null;
				if (cell != null)
					cell.View.Layer.Opacity = 1;

				// desc is declared inside the loop, so each worker task refreshes its own
				// description, concurrently with the others.
				Task.Run(() => RefreshFeed(desc));
			}

			FeedsManager.Instance.Save();
		}

		/// <summary>
		/// Browses the menu clicked.
		/// </summary>
		public void BrowseMenuClicked()
		{
			// Needs at least one selected feed that has OriginalFeed; the panel opens at the first
			// one's download folder.
			var defaultUrlLocation = AllFeedsSelected[0].OriginalFeed.Feed.DefaultLocation;

			var openDlg = NSOpenPanel.OpenPanel;
			openDlg.Prompt = "Select Directory";
			openDlg.CanChooseDirectories = true;
			openDlg.CanChooseFiles = false;
			openDlg.Title = "Choose when feed downloads will be saved";
			openDlg.AllowsMultipleSelection = false;
			openDlg.CanCreateDirectories = true;
			openDlg.ReleasedWhenClosed = true;

			try
			{
				// If the stored location cannot be turned into a file URL, the user's home folder
				// is used.
				openDlg.DirectoryUrl = NSUrl.FromFilename(defaultUrlLocation);
			}
			catch
			{
				openDlg.DirectoryUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			}

			openDlg.Begin(delegate (nint result)
			{
				var pth = openDlg.Url;

				// A result of 1 is the panel's OK response; the chosen folder is then written to
				// every selected model and its description.
				if (result == 1)
				{
					foreach (var feedModel in AllFeedsSelected)
					{
						feedModel.OriginalFeed.DefaultDownloadLocation = pth.Path;
						feedModel.SaveLocation = pth.Path;
						feedModel.OriginalFeed.Feed.DefaultLocation = pth.Path;

					}

					FeedsManager.Instance.Save();
				}
			});
		}

		/// <summary>
		/// Builds the output-format menu: first the current profile's name with an empty handler
		/// plus a separator, then one entry or submenu per profile group.
		/// </summary>
		private void FillOutputProfilesMenu()
		{
			var groups = ConversionProfileManager.Instance.Groups.ToList();
			mainController.FeedsOutputFormatMenu.RemoveAllItems();

			var selected = ConversionProfileManager.Instance.FindById(ApplicationSettings.Instance.ConversionProfileIdentify);
			if (selected != null)
			{
				var titem = new NSMenuItem
				{
					Title = selected.Name
				};

				titem.Activated += (sender, e) =>
				{

				};

				mainController.FeedsOutputFormatMenu.AddItem(titem);


				titem = NSMenuItem.SeparatorItem;
				mainController.FeedsOutputFormatMenu.AddItem(titem);
			}

			foreach (var group in groups)
			{
				FillProfilesMenu(mainController.FeedsOutputFormatMenu, group);
			}
		}

		/// <summary>
		/// Recursive: groups with children become submenus; a leaf becomes a clickable item only if
		/// IsSelectable, and other leaves get no action.
		/// </summary>
		private void FillProfilesMenu(NSMenu menu, ProfileGroup mainGroup)
		{
			var id = mainGroup.Identity;
			var cItem = new NSMenuItem
			{
				Title = mainGroup.Caption
			};

			menu.AddItem(cItem);
			if (!mainGroup.HasGroups)
			{
				if (mainGroup.IsSelectable)
				{
					var identity = mainGroup.Identity;
					cItem.RepresentedObject = new NSString(identity);
					cItem.Activated += (sender, e) =>
					{
						// The identity is read back from the clicked item's RepresentedObject
						// rather than from the captured variable.
						var identify = (sender as NSMenuItem).RepresentedObject as NSString;
						var profileIdentity = (string)identify;

						foreach (var selectedItem in AllFeedsSelected)
						{
							var feedDescr = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == selectedItem.GroupId);
							if (feedDescr != null)
								feedDescr.ConversionProfileIdentity = profileIdentity;

							if (selectedItem.OriginalFeed != null)
							{
								var profile = ConversionProfileManager.Instance.FindById(profileIdentity);
								if (profile != null)
								{
									// Item 0 of the menu is relabeled to show the chosen profile,
									// but only when a selected model has OriginalFeed.
									mainController.FeedsOutputFormatMenu.ItemAt(0).Title = profile.Name;
									mainController.FeedsOutputFormatMenu.ItemAt(0).RepresentedObject = new NSString(profile.Identity);
								}

								selectedItem.OriginalFeed.PreferedConversionProfileIdentity = profileIdentity;
							}
						}

						FeedsManager.Instance.Save();
					};
				}
				else
					cItem.Action = null;

				return;
			}

			cItem.Submenu = new NSMenu();
			foreach (var group in mainGroup.Groups)
			{
				FillProfilesMenu(cItem.Submenu, group);
			}
		}

		/// <summary>
		/// Linear search of the visible list by GroupId; returns -1 when the feed is not shown.
		/// </summary>
		private int FindFeedIndex(FeedModel feed)
		{
			for (var i = 0; i < FeedsDataSource.Data.Count; i++)
			{
				if (FeedsDataSource.Data[i].GroupId == feed.GroupId)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Starts the search.
		/// </summary>
		public void StartSearch()
		{
			// Searches are case-insensitive substring matches on Title; "News" finds "Daily news"
			// because both sides are lowercased.
			AllFeedsSelected.Clear();
			FeedSelected = null;
			var searchedFeeds = new List<FeedModel>();
			if (ExpandedGroup != null)
			{
				var source = new List<FeedModel>();
				// Inside a group the search runs over the group's Contents, turned into fresh
				// models, not over the loaded page.
				if (ExpandedGroup.OriginalFeed.Feed.Contents != null)
				{
					foreach (var item in ExpandedGroup.OriginalFeed.Feed.Contents)
					{
						source.Add(FeedItemInfoToFeedModel(item));
					}
				}

				if (!string.IsNullOrEmpty(mainController.FeedsKeywords))
				{
					searchedFeeds = source.Where(i => i.Title.ToLower().Contains(mainController.FeedsKeywords.ToLower()))
						.ToList();
				}
				else
					searchedFeeds = new List<FeedModel>(unsearchedContent);
			}
			else
			{
				// Empty keywords at top level reload the full list and reapply the
				// playlist/channel filter through FilterFeeds.
				if (string.IsNullOrEmpty(mainController.FeedsKeywords))
				{
					var tempList = new List<FeedModel>();
					filteredData.Clear();
					tempList.AddRange(unfilteredData);
					ReloadListDatasource(tempList);
					FilterFeeds();

					return;
				}

				searchedFeeds = new List<FeedModel>(unfilteredData);
				// The unfiltered snapshot is kept in filteredData so later FilterFeeds calls work
				// on the same base.
				filteredData.Clear();
				filteredData.AddRange(searchedFeeds);
				searchedFeeds = GetListFilteredByType(searchedFeeds);
				searchedFeeds = searchedFeeds.Where(i => i.Title.ToLower().Contains(mainController.FeedsKeywords.ToLower())).ToList();
			}

			ReloadListDatasource(searchedFeeds);
			mainController.StatusFeeds = SetStatusBar();
		}

		/// <summary>
		/// Sort the specified option.
		/// </summary>
		/// <param name="option">Option.</param>
		public void Sort(SortOption option)
		{
			// Sorts a copy of the visible list and swaps it in; SortOption values not listed keep
			// the current order.
			var array = new List<FeedModel>(FeedsDataSource.Data);
			switch (option)
			{

				case SortOption.TitleAZ:
					array = array.OrderBy(s => s.Title).ToList();
					break;
				case SortOption.TitleZA:
					array = array.OrderByDescending(s => s.Title).ToList();
					break;
				case SortOption.DateAddedOldestFirst:
					array = array.OrderBy(s => s.DateAdded).ToList();
					break;
				case SortOption.DateAddedNewestFirst:
					array = array.OrderByDescending(s => s.DateAdded).ToList();
					break;
			}
			FeedsDataSource.Data = array;

			FeedsList.ReloadData();
			FeedsListTable.ReloadData();
			// The empty message and counter follow unfilteredData, not the sorted visible list.
			mainController.FeedsEmptyMessage.Hidden = unfilteredData.Count > 0;
			mainController.NotifyFeedItems(unfilteredData.Count);
		}

		/// <summary>
		/// Filters the feeds.
		/// </summary>
		public void FilterFeeds()
		{
			// Uses the search snapshot when one exists, otherwise all models, then applies the
			// type filter.
			var myArr = new List<FeedModel>();
			if (filteredData.Count == 0)
				myArr.AddRange(unfilteredData);
			else
				myArr.AddRange(filteredData);

			var myList = GetListFilteredByType(myArr);

			ReloadListDatasource(myList);
		}

		/// <summary>
		/// Callers in this class always pass a newly built list, so clearing the old Data does not
		/// empty the new one; an identical instance is ignored.
		/// </summary>
		private void ReloadListDatasource(List<FeedModel> data)
		{
			if (FeedsDataSource.Data == data)
				return;

			AllFeedsSelected.Clear();
			FeedSelected = null;
			FeedsDataSource.Data.Clear();
			FeedsDataSource.Data = data;

			// Sort copies the list again and reloads both views.
			Sort(ApplicationSettings.Instance.FeedsSortOption);
		}


		/// <summary>
		/// Playlists-only wins over channels-only; with neither option the same list instance is
		/// returned unfiltered.
		/// </summary>
		private List<FeedModel> GetListFilteredByType(List<FeedModel> inputList)
		{
			var myList = inputList;
			if (mainController.IncludePlaylistsInFeeds)
				myList = myList.Where(c => c.IsPlaylist).ToList();
			else if ((mainController.IncludeChannelsInFeeds))
				myList = myList.Where(c => c.IsChannel).ToList();

			return myList;
		}

		/// <summary>
		/// Removes clicked.
		/// </summary>
		public void RemoveMenuClicked()
		{
			var alertArray = new List<string>();
			alertArray.Add(LocExtension.GetString("Delete"));
			alertArray.Add(LocExtension.GetString("OptionNo"));

			var num = Helper.ShowConfirmationAlert(LocExtension.GetString("DeleteFeedConfirmation"), NSAlertStyle.Informational, false, alertArray);
			// 1001 is the second button's response, here the "OptionNo" choice, so the removal is
			// cancelled.
			if (num == 1001)
				return;

			foreach (var feed in AllFeedsSelected)
			{
				var desc = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == feed.GroupId);
				if (desc != null)
				{
					// Each removal raises FeedDescriptions_CollectionChanged, which takes the
					// model out of the view and lists.
					FeedsManager.Instance.FeedDescriptions.Remove(desc);
					Task.Delay(200);
				}
			}

			FeedsManager.Instance.Save();
			AllFeedsSelected.Clear();
			FeedSelected = null;
			UpdateNewItemsNumber();
		}

		/// <summary>
		/// Resizes the table layout.
		/// </summary>
		/// <param name="w">The width.</param>
		public void ResizeTableLayout(nfloat w)
		{
			// Only realized table cells are resized, each to the given width minus 20.
			var count = FeedsListTable.GetNumberOfItems(0);
			for (var i = 0; i < count; i++)
			{
				if (FeedsListTable.ItemAtIndex(i) is FeedItemTableController cell)
					cell.Resize(w - 20);
			}
		}

		/// <summary>
		/// Facebooks the menu clicked.
		/// </summary>
		public void FacebookMenuClicked()
		{
			// Without a stored token the auth window is shown; an empty answer is logged as an
			// error and nothing is posted.
			if (String.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
			{
				var value = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Facebook);
				if (string.IsNullOrEmpty(value))
				{
					LogManager.Instance.Add(new LogItem
					{
						Description =
							"Authorization error. The video could not be shared on Facebook.",
						Occured = DateTime.Now,
						Type = LogItemType.Error,
						TaskEventType = TaskEventType.Unknown
					});

					return;
				}

				FacebookIntegrationHelper.ProcessToken(value);
			}

			// Token processing may still leave no token, so it is checked again before posting,
			// which uses FeedSelected's link.
			if (String.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
				return;

			PostToFacebook();
		}

		/// <summary>
		/// Twitters the menu clicked.
		/// </summary>
		public void TwitterMenuClicked()
		{
			// Same flow as Facebook, but the auth response is exchanged for a token and secret
			// that are stored in the settings and saved.
			if (String.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
			{
				var response = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Twitter);
				if (string.IsNullOrEmpty(response))
				{
					LogManager.Instance.Add(new LogItem
					{
						Description =
							"Authorization error. The video could not be shared on Twitter.",
						Occured = DateTime.Now,
						Type = LogItemType.Error,
						TaskEventType = TaskEventType.Unknown
					});

					return;
				}

				var helper = new TwitterIntegrationHelper(new HMACryptor());
				var secret = string.Empty;
				var token = helper.GetAccessToken(response, out secret);

				ApplicationSettings.Instance.TwitterAccessToken = token;
				ApplicationSettings.Instance.TwitterTokenSecret = secret;
				ApplicationSettings.Instance.Save();
			}

			if (String.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
				return;

			PostToTwitter();
		}

		/// <summary>
		/// Downloads the menu clicked.
		/// </summary>
		public void DownloadMenuClicked()
		{
			// Nothing selected downloads the expanded group if it is a playlist; one selection
			// goes through DownloadSingleItem.
			if (AllFeedsSelected.Count == 0)
			{
				if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
					DownloadSingleItem(ExpandedGroup);

				return;
			}

			if (AllFeedsSelected.Count == 1)
			{
				DownloadSingleItem(AllFeedsSelected[0]);
				return;
			}

			var urls = new List<MovieInfo>();

			// With several selected and the first one a playlist, only that first playlist is
			// downloaded.
			if (AllFeedsSelected[0].IsPlaylist)
			{
				mainController.DownloadPlaylist(AllFeedsSelected[0].OriginalFeed.LinkUrl, AllFeedsSelected[0].Title);
				return;
			}

			// Otherwise every selected non-playlist video with feed data is marked read and all of
			// them go to one save dialog.
			foreach (var f in AllFeedsSelected)
			{
				if (!f.IsPlaylist && f.OriginalFeed != null)
				{
					MarkVideoAsRead(f.OriginalFeed);
					urls.Add(f.OriginalFeed);
				}
			}

			if (urls.Count > 0)
			{
				Helper.LaunchSaveAsDialog(mainController.Storyboard, string.Empty, mainController, false, urls);
			}
		}

		/// <summary>
		/// Flashes the download menu clicked.
		/// </summary>
		public void FlashDownloadMenuClicked()
		{
			// Groups in the selection are each flash-downloaded at once; single videos are
			// collected and handled together afterwards.
			if (AllFeedsSelected.Count == 0)
			{
				if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
					FlashDownloadGroup(ExpandedGroup);

				return;
			}

			var urls = new List<MovieInfo>();
			FeedModel singleItem = null;
			foreach (var f in AllFeedsSelected)
			{
				if (f.IsGroup)
					FlashDownloadGroup(f);
				else
				{
					singleItem = f;
					urls.Add(f.OriginalFeed);
				}
			}

			if (urls.Count > 0)
			{
				// singleItem is the last video seen, so with exactly one URL it is that video.
				if (urls.Count == 1 && singleItem != null)
				{
					FlashDownloadSingleItem(singleItem);
					return;
				}

				// More than three videos need the batch-download function; e.g. four without it
				// shows the warning and adds nothing.
				if (urls.Count > 3 && !FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3BatchDownloads,
					false))
				{
					Helper.ShowPlusFeaturesRequired(mainController.Storyboard,
						PlusFeatureWarnings.PlusFeatureWarningMessage_MoreThan3BatchDownload);
					return;
				}

				Helper.AddMultipleDownloads(urls);
			}
		}

		/// <summary>
		/// Flashes the download single item.
		/// </summary>
		/// <param name="item">Item.</param>
		public void FlashDownloadSingleItem(FeedModel item)
		{
			Helper.FlashDownloadSingleItem(item.OriginalFeed.LinkUrl);
		}

		/// <summary>
		/// Downloads the group.
		/// </summary>
		/// <param name="item">Item.</param>
		public void DownloadGroup(FeedModel item)
		{
			// The feature check comes before the null check, so the warning can appear even for a
			// feed that has not loaded.
			if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.PlaylistDownload,
				false))
			{
				Helper.ShowPlusFeaturesRequired(mainController.Storyboard,
					PlusFeatureWarnings.PlusFeatureWarningMessage_PlaylistDownload);
				return;
			}

			if (item.OriginalFeed == null)
				return;

			mainController.DownloadPlaylist(item.OriginalFeed.LinkUrl, item.Title);
		}

		/// <summary>
		/// Flashes the download group.
		/// </summary>
		/// <param name="item">Item.</param>
		public void FlashDownloadGroup(FeedModel item)
		{
			if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.PlaylistDownload,
				false))
			{
				Helper.ShowPlusFeaturesRequired(mainController.Storyboard,
					PlusFeatureWarnings.PlusFeatureWarningMessage_PlaylistDownload);
				return;
			}

			// Unlike DownloadGroup, a missing OriginalFeed tells the user to wait for the feed to
			// load.
			if (item.OriginalFeed == null)
			{
				Helper.ShowAlert(LocExtension.GetString("WaitForFeedToLoad"), NSAlertStyle.Informational);
				return;
			}

			mainController.DownloadPlaylist(item.OriginalFeed.LinkUrl, item.Title, true);
		}

		/// <summary>
		/// Deselects all in tiles.
		/// </summary>
		public void DeselectAllInTiles()
		{
			// Clears Selected on realized tile cells only; AllFeedsSelected itself is left
			// unchanged.
			var count = FeedsList.GetNumberOfItems(0);
			for (var i = 0; i < count; i++)
			{
				var tile = FeedsList.ItemAtIndex(i);
				if (tile is FeedItemController feedControl)
					feedControl.Selected = false;
			}
		}

		/// <summary>
		/// Deselects all in table.
		/// </summary>
		public void DeselectAllInTable()
		{
			var count = FeedsListTable.GetNumberOfItems(0);
			for (var i = 0; i < count; i++)
			{
				var tile = FeedsListTable.ItemAtIndex(i);
				if (tile is FeedItemTableController feedControl)
					feedControl.Selected = false;
			}
		}

		/// <summary>
		/// Runs on a timer thread; PrepareFeedDescriptions posts its own UI changes to the main
		/// thread.
		/// </summary>
		private void FeedsCheckerTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			PrepareFeedDescriptions();
		}

		/// <summary>
		/// Ons the validate menu item.
		/// </summary>
		/// <returns>The validate menu item.</returns>
		/// <param name="item">Item.</param>
		public bool ValidateMenuItem(NSMenuItem item)
		{
			// Depends on a fixed menu layout: item 2 holds the automation submenu (0 disabled, 1
			// auto-refresh, 2 auto-download) and item 4's submenu shows the save location.
			var sel = AllFeedsSelected.Any();

			item.Menu.ItemAt(2).Hidden = ExpandedGroup != null || !sel;
			item.Menu.ItemAt(3).Hidden = ExpandedGroup != null || !sel;
			item.Menu.ItemAt(4).Hidden = ExpandedGroup != null || !sel;
			item.Menu.ItemAt(5).Hidden = ExpandedGroup != null;
			item.Menu.ItemAt(6).Hidden = ExpandedGroup != null;
			item.Menu.ItemAt(7).Hidden = ExpandedGroup == null;
			item.Menu.ItemAt(8).Hidden = ExpandedGroup == null;
			item.Menu.ItemAt(10).Hidden = ExpandedGroup == null;
			item.Menu.ItemAt(11).Hidden = true;

			// All three automation marks are cleared first so only one can end up On.
			item.Menu.ItemAt(2).Submenu.ItemAt(0).State = NSCellStateValue.Off;
			item.Menu.ItemAt(2).Submenu.ItemAt(1).State = NSCellStateValue.Off;
			item.Menu.ItemAt(2).Submenu.ItemAt(2).State = NSCellStateValue.Off;

			if (sel)
			{
				// At top level, item 8 is also hidden when the first selected feed is a channel.
				item.Menu.ItemAt(8).Hidden = ExpandedGroup == null && AllFeedsSelected[0].IsChannel;

				// Marks and location come from the first selected feed only, taken from its
				// description when loaded and from the model otherwise.
				var id = AllFeedsSelected[0].OriginalFeed == null
					? AllFeedsSelected[0].ConversionProfileId
					: AllFeedsSelected[0].OriginalFeed.Feed.ConversionProfileIdentity;

				var profile = ConversionProfileManager.Instance.FindById(id);
				// If the profile id is not found, no automation mark is set.
				if (profile != null)
				{
					if (AllFeedsSelected[0].OriginalFeed != null)
					{
						if (AllFeedsSelected[0].OriginalFeed.Feed.Disabled)
							item.Menu.ItemAt(2).Submenu.ItemAt(0).State = NSCellStateValue.On;
						else if (AllFeedsSelected[0].OriginalFeed.Feed.AutoDownload)
							item.Menu.ItemAt(2).Submenu.ItemAt(2).State = NSCellStateValue.On;
						else
							item.Menu.ItemAt(2).Submenu.ItemAt(1).State = NSCellStateValue.On;

						item.Menu.ItemAt(4).Submenu.ItemAt(0).Title = AllFeedsSelected[0].OriginalFeed.Feed.DefaultLocation;
					}
					else
					{
						if (AllFeedsSelected[0].Disabled)
							item.Menu.ItemAt(2).Submenu.ItemAt(0).State = NSCellStateValue.On;
						else if (AllFeedsSelected[0].AutoDownload)
							item.Menu.ItemAt(2).Submenu.ItemAt(2).State = NSCellStateValue.On;
						else
							item.Menu.ItemAt(2).Submenu.ItemAt(1).State = NSCellStateValue.On;

						item.Menu.ItemAt(4).Submenu.ItemAt(0).Title = AllFeedsSelected[0].SaveLocation;
					}
				}
			}

			// The menu item is enabled only when something is selected.
			return sel;
		}

		/// <summary>
		/// Fetches the group's items on a worker task, then applies them on the main thread.
		/// </summary>
		private void PrepareFeedItems(FeedModel feed)
		{
			mainController.StatusFeeds = LocExtension.GetString("UpdatingFeeds");
			mainController.SetStatusActivity(3, true);
			if (pageStartingIndex == 0)
			{
				FeedsDataSource.Data.Clear();
				FeedsList.ReloadData();
				FeedsListTable.ReloadData();
			}

			Task.Run(() =>
			{
				var feeds = GetFeedItems(feed.OriginalFeed);
				mainController.BeginInvokeOnMainThread(new Action(() =>
				{
					// The user may have gone back while loading; then the results are dropped and
					// only the status is reset.
					if (ExpandedGroup != null)
					{
						ReloadFeeds(feeds);
						// The next bottom scroll goes on after these, and none goes on once the
						// group size is reached.
						pageStartingIndex += feeds.Count;
						unsearchedContent = new List<FeedModel>(FeedsDataSource.Data);
						mainController.FeedsKeywords = string.Empty;
					}

					mainController.FeedsEmptyMessage.Hidden = unfilteredData.Count > 0;
					mainController.SetStatusActivity(3, false);
					mainController.StatusFeeds = SetStatusBar();
				}));
			});
		}


		/// <summary>
		/// Looks up the stored description whose Location.URL equals the feed link; without one, an
		/// empty list is returned.
		/// </summary>
		private List<FeedItemInfo> GetFeedItems(FeedItemInfo feed, bool onlyNew = false)
		{
			var sdFeed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Location.URL == feed.LinkUrl);
			if (sdFeed == null)
				return new List<FeedItemInfo>();

			try
			{
				var apiMsg = string.Empty;
				var results = RetrieveAllFeedItems(sdFeed, out var wasApiError);

				// With an API error and no results the problem is logged and nothing is shown; an
				// API error that still returned items goes on normally.
				if (wasApiError == true)
				{
					if (results == null || results.Count == 0)
					{
						LogManager.Instance.Add(new LogItem
						{
							Description =
								"There seems to be a problem with your feed or it's empty. Please try again later",
							Occured = DateTime.Now,
							Type = LogItemType.Error,
							TaskEventType = TaskEventType.Unknown
						});

						return new List<FeedItemInfo>();
					}
				}

				var newVideosNumber = 0;
				var hasNew = false;
				// Computed before merging, so the very first fetch of a feed does not raise a "new
				// videos" notification.
				var firstTime = (sdFeed.FeedItems == null || sdFeed.FeedItems.Count == 0);
				foreach (var feedItem in results)
				{
					// Results whose link is not stored yet are added as new entries dated today
					// and counted as new.
					var exist = sdFeed.FeedItems.FirstOrDefault(f => f.Url == feedItem.LinkUrl);
					if (exist == null)
					{
						hasNew = true;
						var n = new DownloadedFeedItems()
						{
							Url = feedItem.LinkUrl,
							IsNew = true,
							VideoName = feedItem.VideoName,
							Created = DateTime.Now.Date
						};

						feedItem.IsNew = true;
						sdFeed.FeedItems.Add(n);

						newVideosNumber++;
					}
				}

				// Results are newest first, so a playlist takes the newest video's thumbnail.
				if (results.Count > 0 && feed.FeedType == SubscriptionType.Playlist)
					feed.ThumnailUrl = feed.Feed.Thumbnail = results[0].ThumnailUrl;

				var pub = results.OrderByDescending(i => i.Published).FirstOrDefault();
				if (pub != null)
					feed.Published = pub.Published;


				var list = sdFeed.FeedItems.OrderByDescending(f => f.Created).ToList();

				//limit to last videos
				var upperLimit = 0;
				// Keeps only the newest stored entries by Created: 15 for googleapis.com URLs, 25
				// for vimeo.com, no limit otherwise; e.g. 20 stored googleapis entries are cut to
				// 15 and saved.
				if (sdFeed.Url.Contains("googleapis.com"))
					upperLimit = 15;
				else if (sdFeed.Url.Contains("vimeo.com"))
					upperLimit = 25;

				if (upperLimit > 0 && sdFeed.FeedItems.Count > upperLimit)
				{
					list = list.Take(upperLimit).ToList();
					sdFeed.FeedItems = new SerializableList<DownloadedFeedItems>(list);
					FeedsManager.Instance.Save();
				}

				// The description keeps the full count of IsNew entries, but the model's badge is
				// capped at the number of results, e.g. 7 new entries with 5 results shows 5.
				feed.NewItemsNumber = sdFeed.NewItemsNumber = sdFeed.FeedItems.Count(f => f.IsNew);
				if (feed.NewItemsNumber > results.Count)
					feed.NewItemsNumber = results.Count;

				sdFeed.ItemsNumber = sdFeed.FeedItems.Count;
				if (newVideosNumber > 0)
				{
					// results[0] is the newest item because RetrieveAllFeedItems sorts descending
					// by Published.
					sdFeed.LastUpdated = results[0].Published;
					FeedsManager.Instance.Save();
				}

				if (hasNew && !firstTime && ApplicationSettings.Instance.ShowNotificationNewVideosInFeed)
				{
					mainController.BeginInvokeOnMainThread(new Action(() =>
					{
						Helper.PostNotification(LocExtension.GetString("ApplicationName"),
							LocExtension.GetString("NewRSSItemsNotification"));
					}));
				}

				return results;
			}
			finally
			{
				// Runs on every exit, including early returns and exceptions, so the check time is
				// always stamped.
				sdFeed.LastChecked = DateTime.Now;
				feed.LastChecked = DateTime.Now;
			}
		}

		/// <summary>
		/// Converts FeedsUpdateRegularity minutes to milliseconds, e.g. 10 becomes 600000; 0 falls
		/// back to five minutes, and AutoReset makes the timer repeat.
		/// </summary>
		private void InitFeedsCheckingTimer()
		{
			feedsCheckingTimer = new System.Timers.Timer();
			feedsCheckingTimer.Elapsed += new System.Timers.ElapsedEventHandler(FeedsCheckerTimer_Elapsed);
			var dInt = ApplicationSettings.Instance.FeedsUpdateRegularity * 60 * 1000;
			if (dInt == 0)
				dInt = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
			feedsCheckingTimer.Interval = dInt;
			feedsCheckingTimer.AutoReset = true;
			feedsCheckingTimer.Start();
		}

		/// <summary>
		/// Resets the feeds update interval.
		/// </summary>
		public void ResetFeedsUpdateInterval()
		{
			// Same conversion as at startup, but a zero setting is also written back as 5 and
			// saved.
			feedsCheckingTimer.Stop();
			var dInt = ApplicationSettings.Instance.FeedsUpdateRegularity * 60 * 1000;
			if (dInt == 0)
			{
				dInt = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
				ApplicationSettings.Instance.FeedsUpdateRegularity = 5;
				ApplicationSettings.Instance.Save();
			}
			feedsCheckingTimer.Interval = dInt;
			feedsCheckingTimer.Start();
		}

		/// <summary>
		/// Table mode: one 40-point-high item per row, multiple selection, and a FeedViewDelegate
		/// bound to this logic object.
		/// </summary>
		private void ConfigureTableCollectionView()
		{
			FeedsListTable.RegisterClassForItem(typeof(FeedItemTableController), "FeedItemTable");
			var flowLayout = new LeftFlowLayout(false)
			{
				ItemSize = new CGSize(3610, 40),
				SectionInset = new NSEdgeInsets(60, 10, 34, 2),
				MinimumInteritemSpacing = 5,
				MinimumLineSpacing = 5
			};

			FeedsListTable.WantsLayer = true;
			FeedsListTable.Selectable = true;
			FeedsListTable.AllowsMultipleSelection = true;
			FeedsListTable.CollectionViewLayout = flowLayout;
			FeedsListTable.Delegate = new FeedViewDelegate(this);
		}

		/// <summary>
		/// Tile mode: 162 by 152 items with 15-point spacing, sharing the same delegate type as the
		/// table.
		/// </summary>
		private void ConfigureCollectionView()
		{
			FeedsList.RegisterClassForItem(typeof(FeedItemController), "FeedItem");
			var flowLayout = new LeftFlowLayout(true)
			{
				ItemSize = new CGSize(162, 152),
				SectionInset = new NSEdgeInsets(60, 7, 34, 7),
				MinimumInteritemSpacing = 15,
				MinimumLineSpacing = 15
			};
			FeedsList.WantsLayer = true;
			FeedsList.Selectable = true;
			FeedsList.AllowsMultipleSelection = true;
			FeedsList.CollectionViewLayout = flowLayout;
			FeedsList.Delegate = new FeedViewDelegate(this);
		}

		/// <summary>
		/// Keeps the views in step with the stored descriptions: new ones are preloaded and
		/// refreshed, removed ones are dropped from the lists.
		/// </summary>
		private void FeedDescriptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Only a Remove action carries a removed item, and only the first of OldItems is used.
			var removed = e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ? (FeedDescription)e.OldItems[0] : null;
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				// Only the added descriptions are preloaded and refreshed, not the whole list.
				var manualList = new SerializableList<FeedDescription>();
				foreach (var desc in e.NewItems)
				{
					manualList.Add(desc as FeedDescription);
				}

				ApplicationTrackManager.Instance.LogEvent("ActivityFeeds", "Added", "Feed added successfully");
				PreloadFeeds(manualList.ToList());
				RefreshAllFeeds(manualList);
			}
			else
			{
				try
				{
					// The id leaves the in-progress list so the spinner can stop when no refresh
					// is still pending.
					lock (feedsIdsInProgress)
					{
						if (feedsIdsInProgress.Contains(removed.Id))
							feedsIdsInProgress.Remove(removed.Id);
					}

					if (feedsIdsInProgress.Count == 0)
						mainController.SetStatusActivity(3, false);

					RemoveFeed(removed);
				}
				catch
				{
				}
			}

			mainController.StatusFeeds = SetStatusBar();
			mainController.NotifyFeedItems(unfilteredData.Count);
			mainController.FeedsEmptyMessage.Hidden = unfilteredData.Count > 0;
		}

		/// <summary>
		/// Works only when the model is in the visible list; it is then also taken out of
		/// unfilteredData and filteredData by GroupId.
		/// </summary>
		private void RemoveFeed(FeedDescription feed)
		{
			try
			{
				var item = FeedsDataSource.Data.FirstOrDefault(m => m.GroupId == feed.Id);
				if (item != null)
				{
					FeedsDataSource.Data.Remove(item);
					FeedsList.ReloadData();
					FeedsListTable.ReloadData();
					var uItem = unfilteredData.FirstOrDefault(f => f.GroupId == feed.Id);
					if (uItem != null)
						unfilteredData.Remove(uItem);

					var fItem = filteredData.FirstOrDefault(f => f.GroupId == feed.Id);
					if (fItem != null)
						filteredData.Remove(fItem);

					UpdateNewItemsNumber();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Posts the FeedSelected link and logs the outcome; FeedSelected must be set and have feed
		/// data.
		/// </summary>
		private void PostToFacebook()
		{
			var ret = Helper.LaunchPostToFacebookWindow(mainController.Storyboard, FeedSelected.OriginalFeed.LinkUrl);
			if (ret)
				LogManager.Instance.Add(new LogItem
				{
					Description = LocExtension.GetString("FacebookMessagePostedNotification"),
					Occured = DateTime.Now,
					Type = LogItemType.Information,
					TaskEventType = TaskEventType.Unknown
				});
			else
			{
				LogManager.Instance.Add(new LogItem
				{
					Description =
						"Item was not posted on Facebook.",
					Occured = DateTime.Now,
					Type = LogItemType.Error,
					TaskEventType = TaskEventType.Unknown
				});
			}
		}

		/// <summary>
		/// Posts the FeedSelected link; unlike Facebook, only a successful post is logged.
		/// </summary>
		private void PostToTwitter()
		{
			var ret = Helper.LaunchPostToTwitterWindow(mainController.Storyboard, FeedSelected.OriginalFeed.LinkUrl, FeedSelected.IsGroup);
			if (ret)
				LogManager.Instance.Add(new LogItem
				{
					Description = LocExtension.GetString("TwitterMessagePostedNotification"),
					Occured = DateTime.Now,
					Type = LogItemType.Information,
					TaskEventType = TaskEventType.Unknown
				});
		}

		/// <summary>
		/// Prepares the feed descriptions.
		/// </summary>
		private void PrepareFeedDescriptions()
		{
			// May run from the timer thread, so the status change is posted to the main thread;
			// RefreshAllFeeds starts its own tasks.
			mainController.BeginInvokeOnMainThread(new Action(() =>
			{
				mainController.StatusFeeds = LocExtension.GetString("UpdatingFeeds");
				mainController.SetStatusActivity(3, true);
			}));
			RefreshAllFeeds();
		}

		private void ReloadFeeds(List<FeedItemInfo> feeds)
		{
			foreach (var feed in feeds)
			{
				ReloadSingleFeed(feed);
			}
		}

		/// <summary>
		/// Finds the model first by GroupId against the feed's description id, then by link; a
		/// refresh of an existing top-level feed updates it in place without sorting.
		/// </summary>
		private void ReloadSingleFeed(FeedItemInfo feed)
		{
			var refresh = false;
			var cur = FeedsDataSource.Data.FirstOrDefault(m => m.GroupId == feed.Feed.Id);
			var cur2 = FeedsDataSource.Data.FirstOrDefault(m => m.OriginalFeed != null && m.OriginalFeed.LinkUrl == feed.LinkUrl);
			// try find existing
			if (cur == null && cur2 == null)
			{
				refresh = true;
				cur = new FeedModel();
			}

			if (cur == null && cur2 != null)
				cur = cur2;

			cur.FeedType = feed.FeedTypeLabel.ToLower();
			cur.OriginalFeed = feed;
			cur.GroupSize = (uint)feed.Feed.FeedItems.Count;
			cur.Source = Helper.GetSourceFromFeedUrl(feed.Feed.Location.URL);
			cur.IsDisabled = feed.Feed.Disabled;
			cur.Title = feed.VideoName;
			// Channels prefer the channel thumbnail; other feeds use the item's thumbnail URL.
			cur.ThumbnailUrl = feed.IsChannel && !string.IsNullOrEmpty(feed.Feed.ChannelThumbnail)
				? feed.Feed.ChannelThumbnail
				: feed.ThumnailUrl;

			if (!string.IsNullOrEmpty(cur.ThumbnailUrl))
				cur.Thumbnail = NSImage.ImageNamed(cur.ThumbnailUrl);


			cur.DurationFormatted = feed.DurationFormatted;
			cur.DateUpdated = feed.LastChecked.ToString("yyyy-MM-dd HH:mm");
			cur.DateAdded = feed.PublishedFormatted;
			cur.GroupId = feed.GroupID;
			cur.NewItems = feed.NewItemsNumber;
			cur.IsPlaylist = feed.FeedType == SubscriptionType.Playlist;
			cur.IsChannel = feed.FeedType == SubscriptionType.Channel;
			cur.SiteIconUrl = GetFeedIconByURL(feed.LinkUrl);
			if (refresh)
			{
				// New models go into the view only if they match the level: groups at top level,
				// single videos inside an expanded group.
				if ((cur.IsGroup && ExpandedGroup == null) ||
					(ExpandedGroup != null && !cur.IsGroup))
				{
					FeedsDataSource.Data.Add(cur);
					Sort(ApplicationSettings.Instance.FeedsSortOption);
				}
			}

			// unfilteredData gets each model once, even when the same model is refreshed again.
			if (!unfilteredData.Contains(cur))
			{
				unfilteredData.Add(cur);
			}
			mainController.FeedsEmptyMessage.Hidden = true;
			mainController.NotifyFeedItems(unfilteredData.Count);
			UpdateNewItemsNumber();
		}

		/// <summary>
		/// Builds a standalone model for search results; it is not added anywhere, has no Thumbnail
		/// image, and always uses the item's thumbnail URL.
		/// </summary>
		private FeedModel FeedItemInfoToFeedModel(FeedItemInfo feed)
		{
			var fm = new FeedModel()
			{
				FeedType = feed.FeedTypeLabel.ToLower(),
				OriginalFeed = feed,
				GroupSize = (uint)feed.Feed.FeedItems.Count,
				Source = Helper.GetSourceFromFeedUrl(feed.Feed.Location.URL),
				IsDisabled = feed.Feed.Disabled,
				Title = feed.VideoName,
				ThumbnailUrl = feed.ThumnailUrl,
				DurationFormatted = feed.DurationFormatted,
				DateUpdated = feed.LastChecked.ToString("yyyy-MM-dd HH:mm"),
				DateAdded = feed.PublishedFormatted,
				GroupId = feed.GroupID,
				NewItems = feed.NewItemsNumber,
				IsPlaylist = feed.FeedType == SubscriptionType.Playlist,
				IsChannel = feed.FeedType == SubscriptionType.Channel,
				SiteIconUrl = GetFeedIconByURL(feed.LinkUrl)
			};

			return fm;
		}

		/// <summary>
		/// Sums NewItemsNumber over all stored descriptions, e.g. 3 and 2 give a badge of 5.
		/// </summary>
		private void UpdateNewItemsNumber()
		{
			var count = 0;
			var feeds = FeedsManager.Instance.FeedDescriptions.Where(f => f.NewItemsNumber > 0).ToList();
			foreach (var feed in feeds)
				count += feed.NewItemsNumber;

			mainController.NewFeedItemsCount = count;
		}

		/// <summary>
		/// Gives a preloaded model an OriginalFeed before any download; LinkUrl is the
		/// description's URL, which GetFeedItems later uses to find the description again.
		/// </summary>
		private void CreateFeedItemInfo(FeedDescription feedDescription, FeedModel model)
		{
			var thumb = string.Empty;
			if (feedDescription.Location.URL.Contains("googleapis.com"))
			{
				thumb = "/youtube.png";
			}
			else if (feedDescription.Location.URL.Contains("dailymotion.com"))
			{
				thumb = "/Dailymotion.png";
			}
			else if (feedDescription.Location.URL.Contains("vimeo.com"))
			{
				thumb = "/Vimeo.png";
			}
			else if (feedDescription.Location.URL.Contains("soundcloud.com"))
			{
				thumb = "/SoundCloud.png";
			}

			// A host-based icon is only a fallback; a channel thumbnail, then a feed thumbnail,
			// replace it.
			if (!string.IsNullOrEmpty(feedDescription.ChannelThumbnail))
				thumb = feedDescription.ChannelThumbnail;
			else if (!string.IsNullOrEmpty(feedDescription.Thumbnail))
				thumb = feedDescription.Thumbnail;

			var item = new FeedItemInfo
			{
				Feed = feedDescription,
				GroupID = feedDescription.Id,
				GroupSize = feedDescription.ItemsNumber,
				IsUser = feedDescription.FeedType == SubscriptionType.Channel,
				NewItemsNumber = feedDescription.NewItemsNumber,
				VideoName = feedDescription.Name,
				LinkUrl = feedDescription.Location.URL,
				ThumnailUrl = thumb,
				FeedType = feedDescription.FeedType,
				LastChecked = feedDescription.LastChecked,
				Published = feedDescription.LastUpdated
			};

			model.OriginalFeed = item;
		}

		/// <summary>
		/// Refreshes one feed on a worker thread: registers it as in progress, fetches items if
		/// AutoUpdate or AutoDownload is set, then updates its model on the main thread.
		/// </summary>
		private void RefreshFeed(FeedDescription feedDescription)
		{
			lock (feedsIdsInProgress)
			{
				feedsInProgress++;
				feedsIdsInProgress.Add(feedDescription.Id);
			}
			mainController.BeginInvokeOnMainThread(new Action(() => { mainController.StatusFeeds = SetStatusBar(feedsInProgress); }));

			var modelInit = unfilteredData.FirstOrDefault(f => f.GroupId == feedDescription.Id);
			List<FeedItemInfo> results = new List<FeedItemInfo>();

			try
			{
				if (feedDescription.AutoUpdate || feedDescription.AutoDownload)
				{
					// Feeds with no model in unfilteredData are counted as in progress but not
					// fetched.
					if (modelInit != null)
					{
						modelInit.Loaded = false;
						modelInit.Loading = true;
						results = GetFeedItems(modelInit.OriginalFeed);

						// Auto-download feeds queue their new videos right after the fetch.
						if (feedDescription.AutoDownload)
							ProcessNewVideosResults(results);
					}
				}
			}
			catch (Exception)
			{
				// On an exception the loading flags are restored so the feed can be opened again.
				if (modelInit != null)
				{
					modelInit.Loaded = true;
					modelInit.Loading = false;
				}
				return;
			}

			if (modelInit != null)
			{
				modelInit.Loaded = true;
				modelInit.Loading = false;
			}

			lock (feedsIdsInProgress)
			{
				// The counter never goes below zero.
				if (feedsInProgress > 0)
					feedsInProgress--;

				try
				{
					feedsIdsInProgress.Remove(feedDescription.Id);
				}
				catch { }
			}
			
			// InvokeOnMainThread waits until the UI update has run, so the model is refreshed
			// before this worker ends.
			mainController.InvokeOnMainThread(new Action(() =>
			{
				if (modelInit != null)
					ReloadSingleFeed(modelInit.OriginalFeed);
				mainController.StatusFeeds = SetStatusBar(feedsInProgress);
				if (feedsInProgress == 0)
					mainController.SetStatusActivity(3, false);
			}));
		}

		/// <summary>
		/// With no argument every stored description is refreshed; disabled ones are skipped,
		/// though the status count includes them.
		/// </summary>
		private void RefreshAllFeeds(SerializableList<FeedDescription> feedDescriptions = null)
		{
			var source = feedDescriptions ?? FeedsManager.Instance.FeedDescriptions;
			mainController.BeginInvokeOnMainThread(new Action(() =>
			{
				mainController.StatusFeeds = SetStatusBar(source.Count);
			}));

			var tasks = new List<Task>();
			foreach (var feedDescription in source)
			{
				if (feedDescription.Disabled)
					continue;
				tasks.Add(Task.Run(() => RefreshFeed(feedDescription)));
			}

			// After all refresh tasks end, whether they failed or not, the data is saved once and
			// the status and badge are reset.
			Task.WhenAll(tasks).ContinueWith(obj =>
			{
				try
				{
					FeedsManager.Instance.Save();
				}
				catch (Exception)
				{

				}
			
				mainController.BeginInvokeOnMainThread(new Action(() =>
				{
					mainController.FeedsKeywords = string.Empty;
					mainController.SetStatusActivity(3, false);
					mainController.StatusFeeds = SetStatusBar();
					UpdateNewItemsNumber();
				}));
			});
		}

		/// <summary>
		/// Downloads a description's items with an empty tab value, drops the message text, and
		/// returns them newest first, the order GetFeedItems depends on.
		/// </summary>
		private List<FeedItemInfo> RetrieveAllFeedItems(FeedDescription sFeed, out bool apiError)
		{
			var tab = string.Empty;
			var strMessage = string.Empty;

			return FeedsManager.DownloadFeedItemData(sFeed, tab, out strMessage, out apiError).ToList().OrderByDescending(video => video.Published).ToList();
		}

		/// <summary>
		/// Queues videos for download: unknown links are stored and queued, and a stored entry is
		/// queued only if it is not Downloaded and still IsNew.
		/// </summary>
		private void ProcessNewVideosResults(List<FeedItemInfo> results)
		{
			var feedTitle = results.Count > 0 ? results[0].Feed.Name : string.Empty;
			var newItems = new List<MovieInfo>();
			foreach (var movie in results)
			{
				DownloadedFeedItems downFeed = null;
				var isInList = movie.Feed.FeedItems.FirstOrDefault(f => f.Url == movie.LinkUrl);
				// Example: IsNew true and Downloaded false is queued; IsNew false and Downloaded
				// false is skipped; Downloaded true finds no entry and is skipped.
				var downloaded = false;
				if (isInList == null)
				{
					var downloadedItem = new DownloadedFeedItems
					{
						Url = movie.LinkUrl,
						VideoName = movie.VideoName,
						Created = DateTime.Now.Date,
						IsNew = true
					};

					movie.Feed.FeedItems.Add(downloadedItem);
					downFeed = downloadedItem;
				}
				else
				{
					downFeed = movie.Feed.FeedItems.FirstOrDefault(f => f.Url == movie.LinkUrl && !f.Downloaded);
					downloaded = downFeed != null && !downFeed.IsNew;
				}

				if (!downloaded && downFeed != null)
				{
					// Queued entries are marked Downloaded and no longer new, so later refreshes
					// do not queue them again.
					downFeed.Downloaded = true;
					downFeed.IsNew = false;

					newItems.Add(movie);
				}
			}

			FeedsManager.Instance.Save();
			if (newItems.Count > 0)
			{
				// More than three videos need the batch-download function; otherwise only the
				// warning is shown.
				if (newItems.Count > 3 && !FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3BatchDownloads, false))
				{
					Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.PlusFeatureWarningMessage_MoreThan3BatchDownload);
					return;
				}

				Helper.AddMultipleDownloads(newItems, feedTitle);
			}
		}

		/// <summary>
		/// Top level shows the stored feed count plus inProgress active refreshes; inside a group
		/// it shows the number of visible videos.
		/// </summary>
		private string SetStatusBar(int inProgress = 0)
		{
			var isFeeds = LocExtension.GetString("FeedsInList");
			var feeds = string.Format(isFeeds, FeedsManager.Instance.FeedDescriptions.Count().ToString());
			string ret;
			if (ExpandedGroup == null)
			{
				var isActive = LocExtension.GetString("FeedsActive");
				var active = string.Format(isActive, inProgress.ToString());
				ret = feeds + " " + active;
			}
			else
			{
				var isVideos = LocExtension.GetString("VideosInFeed");
				var videos = string.Format(isVideos, FeedsDataSource.Data.Count.ToString());
				ret = feeds + " " + videos;
			}

			return ret;
		}

		/// <summary>
		/// Builds models from stored descriptions without any network access; with no argument all
		/// stored descriptions are used.
		/// </summary>
		private void PreloadFeeds(List<FeedDescription> feedDescriptions = null)
		{
			foreach (var feedDescription in feedDescriptions ?? FeedsManager.Instance.FeedDescriptions.ToList())
			{
				var model = new FeedModel();
				model.FeedDescriptionId = feedDescription.Id;
				// Unknown subscription types are labeled like searches.
				switch (feedDescription.FeedType)
				{
					case SubscriptionType.Search:
						model.FeedType = "SEARCH";
						break;
					case SubscriptionType.Playlist:
						model.FeedType = "PLAYLIST";
						break;
					case SubscriptionType.Channel:
						model.FeedType = "CHANNEL";
						break;
					default:
						model.FeedType = "SEARCH";
						break;
				}

				model.Title = feedDescription.Name;
				model.Source = Helper.GetSourceFromFeedUrl(feedDescription.Location.URL);
				if (!string.IsNullOrEmpty(feedDescription.ChannelThumbnail))
					model.ThumbnailUrl = feedDescription.ChannelThumbnail;
				else
				{
					string resName = string.Empty;
					if (feedDescription.Location.URL.Contains("googleapis.com"))
					{
						resName = "youtube-color.png";
					}
					else if (feedDescription.Location.URL.Contains("dailymotion.com"))
					{
						resName = "dailymotion-color.png";
					}
					else if (feedDescription.Location.URL.Contains("vimeo.com"))
					{
						resName = "vimeo-color.png";
					}
					else if (feedDescription.Location.URL.Contains("soundcloud.com"))
					{
						resName = "soundcloud-color.png";
					}

					if (!string.IsNullOrEmpty(resName))
						model.Thumbnail = NSImage.ImageNamed(resName);
				}

				model.DateUpdated = feedDescription.LastChecked.ToString("yyyy-MM-dd HH:mm");
				model.DateAdded = feedDescription.LastUpdated.ToString("yyyy-MM-dd HH:mm");
				model.GroupId = feedDescription.Id;
				model.NewItems = feedDescription.NewItemsNumber;
				model.FeedDescriptionId = feedDescription.Id;
				if (feedDescription.FeedType == SubscriptionType.Channel)
					model.IsChannel = true;
				else
					model.IsPlaylist |= feedDescription.FeedType == SubscriptionType.Playlist;

				model.SiteIconUrl = GetFeedIconByURL(feedDescription.Location.URL);

				model.ConversionProfileId = feedDescription.ConversionProfileIdentity;
				model.Disabled = feedDescription.Disabled;
				model.AutoDownload = feedDescription.AutoDownload;
				model.SaveLocation = feedDescription.DefaultLocation;

				CreateFeedItemInfo(feedDescription, model);
				// While a group is expanded, new models go into bufferedData and appear after
				// going back.
				if (ExpandedGroup == null)
					FeedsDataSource.Data.Add(model);
				else
				{
					if (!bufferedData.Contains(model))
						bufferedData.Add(model);
				}

				unfilteredData.Add(model);
			}

			// Sorting only matters for the visible top-level list.
			if (ExpandedGroup == null)
				Sort(ApplicationSettings.Instance.FeedsSortOption);

			mainController.FeedsEmptyMessage.Hidden = unfilteredData.Count > 0;
			mainController.NotifyFeedItems(unfilteredData.Count);
			mainController.StatusFeeds = SetStatusBar();
			UpdateNewItemsNumber();
		}

		/// <summary>
		/// Maps the feed host to a 16-pixel site icon address; unknown hosts give an empty string.
		/// </summary>
		private string GetFeedIconByURL(string url)
		{
			if (url.Contains("googleapis.com") || url.Contains("youtube.com/"))
				return "https://api.logos.example/logos/16x16/youtube.png";
			
			if (url.Contains("dailymotion.com"))
				return "https://api.logos.example/logos/16x16/dailymotion.png";

			if (url.Contains("vimeo.com"))
				return "https://api.logos.example/logos/16x16/vimeo.png";

			if (url.Contains("soundcloud.com"))
				return "https://api.logos.example/logos/16x16/soundcloud.png";

			return string.Empty;
		}
	}
}
