/*
 * Drives the clipboard tab: stored clipboard items become SearchResultModel entries shown in two
 * collection views at once, a tile grid and a table, which share one data source. Top-level clips
 * load in pages of 20 from ClipboardManager and can be narrowed by type flags and keywords.
 * Expanding a group replaces the list with that group's contents, fetched page by page through
 * TalviNiaAPI; the top-level list is kept in bufferedData for Back, and the group list in
 * forwardGroupCache for Forward. Scrolling either view to its bottom loads the next page of
 * whichever list is showing. Background loads post their data source changes and reloads to the
 * main thread through mainController, which also receives status, layout and button updates.
 */
using System;
using TelmeLin.ViewControllers.Search;
using System.Collections.Generic;
using VD.Core.TalviNia;
using System.Threading.Tasks;
using AppKit;
using TelmeLin.Common;
using VD.Core.Models;
using System.Linq;
using VD.Core.Clipboard;
using VD.Core.Enums;
using System.Text.RegularExpressions;
using VD.Core.Feeds;
using Foundation;
using System.Collections.ObjectModel;
using VD.Core.ErrorManagement;
using TelmeLin.CollectionViews.Clipboard;
using VD.Core.Settings;
using VD.Core.Common;
using VD.Mac.TableViews.Search;
using VD.Core.YouTubeAPIv3;
using VD.Core.Localization;

namespace TelmeLin.TabControllers
{
	public partial class VDClipboardTabLogic
	{
		/// <summary>
		/// Receives every status, layout, button and count update from this class, and is also used
		/// to run work on the main thread.
		/// </summary>
		readonly VDMainController mainController;

		/// <summary>
		/// Every model built by AddItemToDatasource, whatever the type filter says. Clearing the
		/// keywords rebuilds the view from this list, and its count is what NotifyClipboardItems
		/// reports for the top level.
		/// </summary>
		readonly List<SearchResultModel> unfilteredData = new List<SearchResultModel>();
		/// <summary>
		/// Models from the last keyword search over the whole clipboard. When it is empty,
		/// FilterClips falls back to unfilteredData.
		/// </summary>
		readonly List<SearchResultModel> filteredData = new List<SearchResultModel>();
		/// <summary>
		/// Holds every result of an expanded group whose first link contains "youtube.com/". Only
		/// the first 50 are shown at first, and later continuation calls copy further slices of up
		/// to 50 from here.
		/// </summary>
		List<SearchResultModel> expandedPool = new List<SearchResultModel>();
		/// <summary>
		/// Snapshot of the top-level list taken by ExpandGroup and put back by BackClicked. It is
		/// null while no group is expanded.
		/// </summary>
		List<SearchResultModel> bufferedData;
		/// <summary>
		/// Position in the deduplicated, newest-first clipboard cache where the next
		/// LoadInitialData page starts.
		/// </summary>
		int currentIndex;
		readonly int SearchPageSize = 20;
		/// <summary>
		/// Last scroller value for each view. A load fires only when the value crosses above 0.99,
		/// so staying at the bottom does not fire again.
		/// </summary>
		float lastScrollPosition = 0f;
		float lastScrollPositionTable = 0f;
		/// <summary>
		/// Models from the most recent page fetched by PerformSearch. It is cleared on each fetch,
		/// and SearchByKeywords filters it while a group is expanded.
		/// </summary>
		readonly List<SearchResultModel> fullList = new List<SearchResultModel>();
		/// <summary>
		/// Contents of the group left by BackClicked, so ForwardClicked can show them again without
		/// a new search.
		/// </summary>
		List<TelmeLin.ViewControllers.Search.SearchResultModel> forwardGroupCache = new List<TelmeLin.ViewControllers.Search.SearchResultModel>();
		List<APISite> talviNiaSites;
		/// <summary>
		/// Paging state passed to TalviNiaAPI.Search. A fresh search or BackClicked resets it to 0
		/// and an empty token.
		/// </summary>
		int startSearchIndex = 0;
		string nextPageToken;
		VD.Core.Common.PclTimer timeUpdater;
		SearchResultModel clipSelected;


		public SearchResultDataSource ClipsDatasource { get; set; }

		public ObservableCollection<SearchResultModel> AllClipsSelected { get; } = new ObservableCollection<SearchResultModel>();

		/// <summary>
		/// The setter notifies mainController on every assignment, including null and the same
		/// value, so the reset paths that set null also refresh dependent UI.
		/// </summary>
		public SearchResultModel ClipSelected
		{
			get
			{
				return clipSelected;
			}

			set
			{
				clipSelected = value;
				mainController.OnClipboardSelectionChange();
			}
		}

		public SearchResultModel ExpandedGroup { get; private set; }
		public SearchResultModel ForwardGroup { get; private set; }
		public NSCollectionView ClipsList { get; private set; }
		public NSCollectionView ClipsListTable { get; private set; }

		public void ReloadData()
		{
			ClipsList.ReloadData();
			ClipsListTable.ReloadData();
		}

		/// <summary>
		/// Once a minute every model's Published is assigned to itself. This runs the property
		/// setter without changing the value, and then both views are reloaded.
		/// </summary>
		void InitializeUpdateTimer()
		{
			timeUpdater = new PclTimer(TimeSpan.FromMinutes(1), () =>
			{
				foreach (var item in unfilteredData)
				{
					item.Published = item.Published;
				}

				// ClipsDatasource.Data is walked as well as unfilteredData, because inside an
				// expanded group the shown items are search results that are not in
				// unfilteredData.
				foreach (var item in ClipsDatasource.Data)
				{
					item.Published = item.Published;
				}

				ClipsList.ReloadData();
				ClipsListTable.ReloadData();

			}, false).Start();
		}


		/// <summary>
		/// Both views are set up before the clipboard store is subscribed to, and the first page is
		/// then loaded off the main thread. LoadInitialData posts its own UI work back through
		/// mainController.
		/// </summary>
		public VDClipboardTabLogic(VDMainController controller, NSCollectionView clipsList, NSCollectionView clipsListTable)
		{
			mainController = controller;
			ClipsList = clipsList;
			ClipsListTable = clipsListTable;

			// One data source feeds both views, so every change to Data must be followed by a
			// reload of both views.
			ClipsDatasource = new SearchResultDataSource(ClipsList, ClipsListTable);

			ConfigureCollectionView();
			ConfigureTableCollectionView();

			ClipboardManager.Instance.Items.CollectionChanged += Items_CollectionChanged;
			AllClipsSelected.CollectionChanged += AllClipsSelected_CollectionChanged;
			mainController.SetExpandedLayoutClipboard(ExpandedLayout.ListAndOptions);

			// The continuation runs once LoadInitialData has queued its main-thread work. It
			// switches activity 6 off and publishes the status text and item count.
			Task.Run(() =>
			{
				LoadInitialData();

			}).ContinueWith(_ =>
			{
				mainController.SetStatusActivity(6, false);
				mainController.StatusClipboard = SetStatusBar();
				mainController.NotifyClipboardItems(ClipsDatasource.Data.Count);
			});

			InitializeUpdateTimer();
		}

		/// <summary>
		/// Empties and saves the persistent clipboard, then resets every list, the selection and
		/// the back/forward buttons, so the tab shows its empty message at the top level.
		/// </summary>
		public void ClearClipboard()
		{
			ClipboardManager.Instance.Items.Clear();
			ClipboardManager.Instance.Save();
			ClipsDatasource.Data.Clear();
			unfilteredData.Clear();
			bufferedData = null;
			ExpandedGroup = null;
			AllClipsSelected.Clear();
			ClipSelected = null;

			mainController.ToggleClipboardBackButton(false);
			mainController.ToggleClipboardForwardButton(false);

			ClipsList.ReloadData();
			ClipsListTable.ReloadData();
			mainController.SetExpandedLayoutClipboard(ExpandedLayout.ListAndOptions);
			mainController.ClipboardEmptyMessage.Hidden = false;
			mainController.NotifyClipboardItems(0);
			mainController.StatusClipboard = SetStatusBar();
		}

		public void PlayPlaylist(SearchResultModel model)
		{
			Helper.LaunchPlaylistPlayerWindow(mainController.Storyboard, model.PageUrl, model.Title, model.Source, model.Icon, mainController);
		}

		public void PlayExpandedGroup()
		{
			// Does nothing unless an expanded group exists and is a playlist.
			if (ExpandedGroup == null)
				return;

			if (!ExpandedGroup.IsPlaylist)
				return;

			PlayPlaylist(ExpandedGroup);
		}

		/// <summary>
		/// Each table item is resized to the given width less 20; for a width of 800, items get
		/// 780.
		/// </summary>
		public void ResizeTableLayout(nfloat w)
		{
			var howMany = ClipsListTable.GetNumberOfItems(0);
			for (nint i = 0; i < howMany; i++)
			{
				var current = ClipsListTable.ItemAtIndex(i);
				var success = current as SearchItemTableController;
				if (success != null)
					success.Resize((w - 20));
			}
		}

		/// <summary>
		/// Mirrors AllClipsSelected onto the item controllers of whichever view ViewModeClipboard
		/// selects. An item is marked selected when its Search model is found in the collection,
		/// and every other item is cleared.
		/// </summary>
		void AllClipsSelected_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (ApplicationSettings.Instance.ViewModeClipboard == VD.Core.Enums.ExplorerMode.Tiles)
			{
				var howMany = ClipsList.GetNumberOfItems(0);
				for (nint i = 0; i < howMany; i++)
				{
					var current = ClipsList.ItemAtIndex(i);
					var success = current as SearchItemController;
					if (success == null)
						continue;
					
					var seleacted = AllClipsSelected.FirstOrDefault(r => r == success.Search);
					success.Selected = seleacted == null ? false : true;
				}
			}
			else
			{
				var howMany = ClipsListTable.GetNumberOfItems(0);
				for (nint i = 0; i < howMany; i++)
				{
					var current = ClipsListTable.ItemAtIndex(i);
					var success = current as SearchItemTableController;
					if (success == null)
						continue;
					
					var seleacted = AllClipsSelected.FirstOrDefault(r => r == success.Search);
					success.Selected = seleacted == null ? false : true;
				}
			}
		}

		void LoadTalviNiaSites()
		{
			var vp = new TalviNiaAPI();
			talviNiaSites = vp.GetSupportedSites();
		}

		/// <summary>
		/// With no group remembered, Forward only disables its button. Otherwise the remembered
		/// group is reopened from forwardGroupCache.
		/// </summary>
		public void ForwardClicked()
		{
			if (ForwardGroup == null)
			{
				mainController.ToggleClipboardForwardButton(false);
				return;
			}

			ExpandGroup(ForwardGroup, true);
		}

		/// <summary>
		/// Leaves the expanded group: it remembers the group and its shown items for Forward,
		/// restores the top-level list from bufferedData and resets the selection and paging state.
		/// ExpandedGroup must be set on entry, since its PageUrl is read.
		/// </summary>
		public void BackClicked()
		{
			expandedPool.Clear();
			ForwardGroup = ExpandedGroup;
			forwardGroupCache = new List<SearchResultModel>(ClipsDatasource.Data);

			// The feed is looked up while ExpandedGroup is still set, because it is cleared just
			// below.
			var followedGroup = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedGroup.PageUrl);
			ExpandedGroup = null;
			mainController.ToggleClipboardBackButton(false);
			mainController.ToggleClipboardForwardButton(true);
			ClipsDatasource.Data.Clear();
			AllClipsSelected.Clear();
			ClipSelected = null;
			startSearchIndex = 0;
			nextPageToken = string.Empty;
			mainController.SetExpandedLayoutClipboard(ExpandedLayout.ListAndOptions);

			mainController.ToggleClipboardOptions(true);

			if (bufferedData != null)
			{
				if (followedGroup != null)
				{
					// Restored groups are matched on the feed's Url, while the lookup above used
					// OriginalUrl. Only the matching group's tile and table controllers get their
					// channel action updated.
					var theGroup = bufferedData.FirstOrDefault(g => g.PageUrl == followedGroup.Url);
					if (theGroup != null)
					{
						theGroup.ParentTilesController.SetChannelAction(followedGroup != null);
						theGroup.ParentTableController.SetChannelAction(followedGroup != null);
					}
				}

				foreach (var item in bufferedData)
				{
					ClipsDatasource.Data.Add(item);
				}

				ClipsList.ReloadData();
				ClipsListTable.ReloadData();
			}

			// Cleared so that a later ExpandGroup takes a fresh snapshot.
			bufferedData = null;

			mainController.ClipboardEmptyMessage.Hidden = unfilteredData.Count > 0;
			mainController.NotifyClipboardItems(unfilteredData.Count);
			mainController.StatusClipboard = SetStatusBar();
		}

		/// <summary>
		/// Only the currently shown items are searched. With no item matching playlistUrl, nothing
		/// happens.
		/// </summary>
		public void ViewPlaylist(string playlistUrl)
		{
			var data = ClipsDatasource.Data.FirstOrDefault(m => m.PageUrl == playlistUrl);

			if (data != null)
				ExpandGroup(data);
		}

		/// <summary>
		/// Saves the shown list in bufferedData, fills the group header and switches to the
		/// expanded layout. The contents come from forwardGroupCache when fromCache is true and the
		/// cache is not empty, and otherwise from a new search.
		/// </summary>
		public void ExpandGroup(SearchResultModel item, bool fromCache = false)
		{
			expandedPool.Clear();
			AllClipsSelected.Clear();
			ClipSelected = null;
			bufferedData = new List<SearchResultModel>(ClipsDatasource.Data);

			ExpandedGroup = item;

			mainController.SetClipboardGroupImage(item.ThumbnailUrl, item.Thumbnail);
			mainController.ClipboardGroupTitle = item.Title;
			mainController.ClipboardGroupSize = (int)item.GroupSize;
			mainController.ClipboardGroupDateAdd = item.Age;
			mainController.SetExpandedLayoutClipboard(ExpandedLayout.Expanded);
			mainController.ToggleClipboardOptions(false);
			mainController.ClipboardGroupExpanded(ExpandedGroup);
			mainController.ClipboardEmptyMessage.Hidden = true;
			mainController.NotifyClipboardItems(0);

			// The cached items are sorted by the tab's current option, the same way a fresh first
			// page is sorted.
			if (fromCache && forwardGroupCache.Count > 0)
			{
				ClipsDatasource.Data.Clear();
				VD.Core.Helpers.Utils.Add(ClipsDatasource.Data, forwardGroupCache);
				ClipsList.ReloadData();
				ClipsListTable.ReloadData();
				Sort(mainController.ClipboardSortOption);
			}
			else
			{
				StartSearch(item);
			}
		}

		public void PlayVideo(SearchResultModel item)
		{
			Helper.LaunchPlayerWindow(mainController.Storyboard, item.PageUrl);
		}

		/// <summary>
		/// Only items that are both a group and a playlist go to playlist download. Every other
		/// item, channels included, opens the save-as dialog for its PageUrl.
		/// </summary>
		public void DownloadSingleItem(SearchResultModel item)
		{
			if (item.IsGroup && item.IsPlaylist)
			{
				// download playlist
				mainController.DownloadPlaylist(item.PageUrl, item.Title);
			}
			else
			{
				Helper.LaunchSaveAsDialog(mainController.Storyboard, item.PageUrl, mainController);
			}
		}

		/// <summary>
		/// A current selection takes priority over the expanded group. The group itself is
		/// downloaded only when nothing is selected and it is a playlist.
		/// </summary>
		public void DownloadExpandedGroup()
		{
			if (AllClipsSelected.Count > 0)
			{
				MenuDownloadClicked();
				return;
			}

			if (ExpandedGroup == null)
				return;

			if (!ExpandedGroup.IsPlaylist)
				return;

			DownloadSingleItem(ExpandedGroup);
		}

		/// <summary>
		/// OriginalMovieInfo, which is set on search results, supplies the link when present.
		/// Clipboard-built models fall back to PageUrl.
		/// </summary>
		public void FlashDownloadSingleGroup(SearchResultModel g)
		{
			string linkUrl = g.OriginalMovieInfo == null ? g.PageUrl : g.OriginalMovieInfo.LinkUrl;
			mainController.DownloadPlaylist(linkUrl, g.Title, true);
		}

		public void FlashDownloadSingleItem(SearchResultModel item)
		{
			var linkUrl = item.OriginalMovieInfo == null ? item.PageUrl : item.OriginalMovieInfo.LinkUrl;
			Helper.FlashDownloadSingleItem(linkUrl);
		}

		/// <summary>
		/// Sorts a copy and then replaces Data with it, so Data becomes a new list instead of being
		/// reordered in place. An option without a case keeps the current order but still reloads
		/// both views. OrderBy is stable, so equal titles or dates keep their previous order.
		/// </summary>
		public void Sort(VD.Core.Enums.SortOption option)
		{
			var temp = new List<SearchResultModel>(ClipsDatasource.Data);

			switch (option)
			{
				case VD.Core.Enums.SortOption.TitleAZ:
					temp = temp.OrderBy(s => s.Title).ToList();
					break;
				case VD.Core.Enums.SortOption.TitleZA:
					temp = temp.OrderByDescending(s => s.Title).ToList();
					break;
				case VD.Core.Enums.SortOption.DateAddedAsc:
					temp = temp.OrderBy(s => s.Published).ToList();
					break;
				case VD.Core.Enums.SortOption.DateAddedDesc:
					temp = temp.OrderByDescending(s => s.Published).ToList();
					break;
				default:
					break;
			}

			ClipsDatasource.Data = temp;

			ClipsList.ReloadData();
			ClipsListTable.ReloadData();

			// The count reported is unfilteredData's, even when an expanded group is showing.
			mainController.NotifyClipboardItems(unfilteredData.Count);
		}

		/// <summary>
		/// Without a stored token, an auth window is shown and the returned token is processed. The
		/// second check stops the post if processing still left no stored token.
		/// </summary>
		public void ShareFacebookClicked()
		{
			if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
			{
				var token = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Facebook);

				if (string.IsNullOrEmpty(token))
				{
					LogManager.Instance.Add(new LogItem
					{
						Description = "Authorization error. The video could not be shared on Facebook.",
						Occured = DateTime.Now,
						Type = VD.Core.ErrorManagement.LogItemType.Error
					});

					return;
				}

				VD.Core.Helpers.FacebookIntegrationHelper.ProcessToken(token);
			}

			if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
				return;

			PostToFacebook();
		}

		/// <summary>
		/// Posts ClipSelected's PageUrl, so a clip must be selected before this runs. Failure is
		/// logged as an error.
		/// </summary>
		void PostToFacebook()
		{
			var success = Helper.LaunchPostToFacebookWindow(mainController.Storyboard, ClipSelected.PageUrl);
			if (success)
			{
				LogManager.Instance.Add(new LogItem
				{
					Description = "FacebookMessagePostedNotification".GetString(),
					Occured = DateTime.Now,
					Type = VD.Core.ErrorManagement.LogItemType.Notification
				});
			}
			else
			{
				LogManager.Instance.Add(new LogItem
				{
					Description = "Item was not posted on Facebook.",
					Occured = DateTime.Now,
					Type = VD.Core.ErrorManagement.LogItemType.Error
				});
			}
		}

		/// <summary>
		/// Without a stored token, the auth window's token is exchanged for an access token and
		/// secret. Both are saved to settings before posting.
		/// </summary>
		public void ShareTwitterClicked()
		{
			if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
			{
				var token = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Twitter);

				if (string.IsNullOrEmpty(token))
				{
					LogManager.Instance.Add(new LogItem
					{
						Description = "Authorization error. The video could not be shared on Twitter.",
						Occured = DateTime.Now,
						Type = VD.Core.ErrorManagement.LogItemType.Error
					});

					return;
				}

				var twitterHelper = new VD.Core.Helpers.TwitterIntegrationHelper(new HMACryptor());

				string secret = string.Empty;
				var authToken = twitterHelper.GetAccessToken(token, out secret);

				ApplicationSettings.Instance.TwitterAccessToken = authToken;
				ApplicationSettings.Instance.TwitterTokenSecret = secret;
				ApplicationSettings.Instance.Save();
			}

			if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
				return;

			PostToTwitter();
		}

		/// <summary>
		/// Only success is logged; a failed post leaves no log entry.
		/// </summary>
		void PostToTwitter()
		{
			var success = Helper.LaunchPostToTwitterWindow(mainController.Storyboard, ClipSelected.PageUrl, ClipSelected.IsGroup);

			if (success)
			{
				LogManager.Instance.Add(new LogItem
				{
					Description = "TwitterMessagePostedNotification".GetString(),
					Occured = DateTime.Now,
					Type = VD.Core.ErrorManagement.LogItemType.Notification
				});
			}
		}

		/// <summary>
		/// Each selected URL is written as its own pasteboard object with a trailing newline.
		/// Clearing first replaces whatever the pasteboard held.
		/// </summary>
		public void MenuCopyURLClicked()
		{
			var list = new List<NSString>();

			foreach (var item in AllClipsSelected)
			{
				list.Add(new NSString(item.PageUrl + "\n"));
			}

			NSPasteboard.GeneralPasteboard.ClearContents();
			NSPasteboard.GeneralPasteboard.WriteObjects(list.ToArray());
		}

		/// <summary>
		/// With nothing selected, only an expanded playlist is downloaded. One selection goes
		/// through DownloadSingleItem. For several, the first item decides the path: when it is a
		/// playlist, every selected item is sent as a playlist download; otherwise only
		/// non-playlists are gathered into one save-as dialog.
		/// </summary>
		public void MenuDownloadClicked()
		{
			if (AllClipsSelected.Count == 0)
			{
				if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
				{
					// download playlist
					DownloadSingleItem(ExpandedGroup);
				}

				return;
			}

			if (AllClipsSelected.Count == 1)
			{
				DownloadSingleItem(AllClipsSelected[0]);
			}
			else
			{
				if (AllClipsSelected[0].IsPlaylist)
				{
					foreach (var item in AllClipsSelected)
					{
						mainController.DownloadPlaylist(item.PageUrl, item.Title, true);
					}
				}
				else
				{
					var infos = new List<MovieInfo>();

					foreach (var item in AllClipsSelected)
					{
						// Clipboard-built models lack OriginalMovieInfo, so one is synthesized
						// from the model.
						var info = item.OriginalMovieInfo == null ? SearchResultToMovieInfo(item) : item.OriginalMovieInfo;
						if (!item.IsPlaylist)
						{
							infos.Add(info);
						}
					}

					if (infos.Count > 0)
					{
						Helper.LaunchSaveAsDialog(mainController.Storyboard, string.Empty, mainController, false, infos);
					}
				}
			}
		}

		/// <summary>
		/// Playlists in a multiple selection start flash downloads at once, and the rest are
		/// gathered into one batch.
		/// </summary>
		public void MenuFlashDownloadClicked()
		{
			if (AllClipsSelected.Count == 0)
			{
				if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
				{
					mainController.DownloadPlaylist(ExpandedGroup.PageUrl, ExpandedGroup.Title, true);
				}

				return;
			}

			if (AllClipsSelected.Count == 1)
			{
				if (AllClipsSelected[0].IsPlaylist)
				{
					FlashDownloadSingleGroup(AllClipsSelected[0]);
				}
				else
				{
					FlashDownloadSingleItem(AllClipsSelected[0]);
				}
			}
			else
			{
				var items = new List<MovieInfo>();

				foreach (var item in AllClipsSelected)
				{
					var info = item.OriginalMovieInfo == null ? SearchResultToMovieInfo(item) : item.OriginalMovieInfo;

					if (item.IsPlaylist)
					{
						FlashDownloadSingleGroup(item);
					}
					else
					{
						items.Add(info);
					}
				}

				if (items.Count > 0)
				{
					// Batches over three items need the Over3BatchDownloads function. For example,
					// with 5 videos and 1 playlist, the playlist has already started when the
					// batch of 5 is refused. A batch of 3 passes without the check.
					if (items.Count > 3  && !FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3BatchDownloads))
					{
						Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3AddedAtOnce);
						return;
					}
					
					Helper.AddMultipleDownloads(items);
				}
			}
		}

		/// <summary>
		/// Removes selected clips from the store by matching PageUrl to ItemURL; clips with no
		/// match are skipped. With ignore set, each removed URL is also added to
		/// IgnoredClipboardUrls, and settings are saved once after the loop.
		/// </summary>
		public void MenuRemoveClicked(bool ignore = false)
		{
			if (AllClipsSelected.Count == 0)
				return;

			foreach (var clip in AllClipsSelected)
			{
				var success = ClipboardManager.Instance.Items.FirstOrDefault(i => i.ItemURL == clip.PageUrl);
				if (success != null)
				{
					if (ignore)
						ApplicationSettings.Instance.IgnoredClipboardUrls.Add(success.ItemURL);

					ClipboardManager.Instance.Items.Remove(success);
				}
			}

			if (ignore)
				ApplicationSettings.Instance.Save();
			
			AllClipsSelected.Clear();
			ClipboardManager.Instance.Save();
		}

		/// <summary>
		/// Menu items at positions 5 and 6 are shown only while no group is expanded. Every item is
		/// disabled with an empty selection. Play and flash download are disabled when the first
		/// selected item is a channel, and Follow needs at least one group in the selection.
		/// </summary>
		public bool ValidateMenuItem(NSMenuItem item)
		{
			item.Menu.ItemAt(5).Hidden = ExpandedGroup == null ? false : true;
			item.Menu.ItemAt(6).Hidden = ExpandedGroup == null ? false : true;

			if (AllClipsSelected.Count == 0)
				return false;

			switch (item.Identifier)
			{
				case "mnuSearchPlay":
					return AllClipsSelected[0].IsChannel ? false : true;
				case "mnuSearchFollow":
					return AllClipsSelected.Any(s => s.IsGroup);
				case "mnuSearchFlashDownload":
					return AllClipsSelected[0].IsChannel ? false : true;
			}

			return true;
		}

		/// <summary>
		/// Removes the feed whose OriginalUrl equals the expanded group's PageUrl; without such a
		/// feed nothing changes.
		/// </summary>
		public void UnfollowExpandedGroup()
		{
			if (ExpandedGroup == null)
				return;

			var success = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedGroup.PageUrl);
			if (success == null)
				return;

			FeedsManager.Instance.FeedDescriptions.Remove(success);
			FeedsManager.Instance.Save();
		}

		public void FollowExpandedGroup()
		{
			// With 3 or more feeds, following needs the Over3Feeds function. The same check is
			// repeated in FollowGroups.
			if (FeedsManager.Instance.FeedDescriptions.Count >= 3 && !FunctionalityManagementCore.Instance.CheckAvailability(TelmeLin.Common.FunctionalityManagementCore.LimitedFunctions.Over3Feeds))
			{
				Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3Feeds);
				return;
			}
			
			if (ExpandedGroup == null)
				return;

			var items = new List<SearchResultModel>
			{
				ExpandedGroup
			};

			FollowGroups(items);
		}

		public void FollowGroup(SearchResultModel item)
		{
			if (FeedsManager.Instance.FeedDescriptions.Count >= 3 && !FunctionalityManagementCore.Instance.CheckAvailability(TelmeLin.Common.FunctionalityManagementCore.LimitedFunctions.Over3Feeds))
			{
				Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3Feeds);
				return;
			}
			
			var items = new List<SearchResultModel>
			{
				item
			};

			FollowGroups(items);
		}

		public void UnfollowGroup(SearchResultModel item)
		{
			if (item == null)
				return;

			var success = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == item.PageUrl);
			if (success == null)
				return;

			FeedsManager.Instance.FeedDescriptions.Remove(success);
			FeedsManager.Instance.Save();
		}

		/// <summary>
		/// Builds one FeedInfo per group item, choosing a feed URL by the host found in PageUrl.
		/// Non-group items are skipped. A group whose host matches no branch still gets a FeedInfo,
		/// with an empty Url.
		/// </summary>
		public void FollowGroups(List<SearchResultModel> items)
		{
			if (FeedsManager.Instance.FeedDescriptions.Count >= 3 && !FunctionalityManagementCore.Instance.CheckAvailability(TelmeLin.Common.FunctionalityManagementCore.LimitedFunctions.Over3Feeds))
			{
				Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3Feeds);
				return;
			}

			IList<FeedInfo> feedInfos = new List<FeedInfo>();
			// A single subscription type is sent for the whole batch, taken from the last group
			// item in the list.
			var feedType = SubscriptionType.Playlists;

			foreach (var item in items)
			{
				// Check if group (channel or playlist)
				if (item.IsGroup)
				{
					// Set subscription type (channel or playlist)
					feedType = item.IsChannel ? SubscriptionType.Channels : SubscriptionType.Playlists;

					// Figure out feed link url based on origin
					var feedUrl = string.Empty;
					// For channels, an id starting with "UC" is prefixed with "UU" in place of
					// "UC", the same rewrite StartSearch uses.
					if (item.PageUrl.Contains("youtube.com"))
					{
						var id = item.GroupId;

						if (item.IsChannel && id.StartsWith("UC", StringComparison.CurrentCulture))
						{
							id = "UU" + VD.Core.Helpers.StringHelper.JustAfter(id, "UC");
						}

						// Playlists use their own GroupId. Channels use the rewritten id, which is
						// also passed as channelID. Both request 50 items per page.
						feedUrl = item.IsPlaylist
							? YouTubeAPIv3.GetPlayListUrl(item.GroupId, 50, false, string.Empty)
							: YouTubeAPIv3.GetPlayListUrl(id, 50, false, string.Empty, channelID: id);

						// An empty URL returns from the whole method, so no feeds from this call
						// are added, including ones already built.
						if (string.IsNullOrEmpty(feedUrl)) return;

						// Any page token is cut off so the feed URL always points at the first
						// page.
						if (feedUrl.IndexOf("&pageToken=", StringComparison.CurrentCulture) != -1)
						{
							feedUrl = VD.Core.Helpers.StringHelper.JustBefore(feedUrl, "&pageToken=");
						}
					}
					else if (item.PageUrl.Contains("coub.com"))
					{
						// The user name is the second part of GroupId split on five underscores;
						// "user_____abc" gives "abc". A GroupId without that separator makes index
						// 1 throw.
						var userName = Regex.Split(item.GroupId, "_____")[1];
						feedUrl = string.Format("http://coub.com/api/v2/timeline/channel/{0}?per_page=25&order_by=newestcoubs_type=simples", userName);
					}
					else if (item.PageUrl.Contains("vimeo.com"))
					{
						var userName = Regex.Split(item.GroupId, "_____")[1];
						// Only GroupIds starting with "user" or "playlist" get a URL; any other
						// prefix leaves it empty.
						if (item.GroupId.StartsWith("user", StringComparison.CurrentCulture))
						{
							feedUrl = string.Format("https://vimeo.com/{0}/videos/rss", userName);
						}
						else if (item.GroupId.StartsWith("playlist", StringComparison.CurrentCulture))
						{
							feedUrl = string.Format("https://vimeo.com/channels/{0}/videos/rss", userName);
						}
					}
					else if (item.PageUrl.Contains("soundcloud.com"))
					{
						// This GroupId is split on a single underscore, so "x_123" gives "123".
						var userName = Regex.Split(item.GroupId, "_")[1];
						feedUrl = string.Format("http://feeds.soundcloud.com/users/soundcloud:users:{0}/sounds.rss", userName);
					}
					else if (item.PageUrl.Contains("dailymotion.com"))
					{
						var userName = Regex.Split(item.GroupId, "_____")[1];
						feedUrl = string.Format("http://www.dailymotion.com/rss/user/{0}", userName);
					}

					// Only channels carry a thumbnail into the feed.
					var _thumbailUrl = item.IsChannel ? item.ThumbnailUrl : string.Empty;
					feedInfos.Add(new FeedInfo(){Url = feedUrl, Caption = item.Title, ChannelThumbnail = _thumbailUrl, OriginalUrl = item.PageUrl});
				}
			}

			if (feedInfos.Count > 0)
			{
				mainController.AddFeeds(this, new AddFeedsEventArgs
				                        {
					                        FeedInfos = feedInfos, FeedType = feedType, AutoDownload = false, Disabled = false
				});
			}
		}

		/// <summary>
		/// Sets up the table view with a fixed row size and multiple selection, and observes bounds
		/// changes of its clip view to detect scrolling to the bottom.
		/// </summary>
		void ConfigureTableCollectionView()
		{
			ClipsListTable.RegisterClassForItem(typeof(SearchItemTableController), "SearchResultTableItem");
			NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSViewBoundsDidChangeNotification"), ScrollChangedTable, ClipsListTable.EnclosingScrollView.ContentView);

			var flowLayout = new LeftFlowLayout(false)
			{
				ItemSize = new CoreGraphics.CGSize(3610, 40),
				SectionInset = new NSEdgeInsets(60, 10, 34, 2),
				MinimumInteritemSpacing = 5,
				MinimumLineSpacing = 5
			};

			ClipsListTable.WantsLayer = true;
			ClipsListTable.Selectable = true;
			ClipsListTable.AllowsMultipleSelection = true;
			ClipsListTable.CollectionViewLayout = flowLayout;

			ClipsListTable.Delegate = new ClipboardViewDelegate(this);
		}

		/// <summary>
		/// Sets up the tile grid with 162 by 152 tiles, 15-point spacing and multiple selection.
		/// Its clip view is observed for scrolling the same way as the table's.
		/// </summary>
		void ConfigureCollectionView()
		{
			ClipsList.RegisterClassForItem(typeof(SearchItemController), "SearchResultItem");
			NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSViewBoundsDidChangeNotification"), ScrollChanged, ClipsList.EnclosingScrollView.ContentView);

			var flowLayout = new LeftFlowLayout(true)
			{
				ItemSize = new CoreGraphics.CGSize(162, 152),
				SectionInset = new NSEdgeInsets(60, 7, 34, 7),
				MinimumInteritemSpacing = 15,
				MinimumLineSpacing = 15
			};

			ClipsList.WantsLayer = true;
			ClipsList.Selectable = true;
			ClipsList.AllowsMultipleSelection = true;
			ClipsList.CollectionViewLayout = flowLayout; 

			ClipsList.Delegate = new ClipboardViewDelegate(this);
		}

		/// <summary>
		/// Restarts the expanded group's search from its first page, clearing the shown items.
		/// </summary>
		public void RefreshExpandedGroup()
		{
			if (ExpandedGroup == null)
				return;

			StartSearch(ExpandedGroup);
		}

		/// <summary>
		/// Turns activity 6 on and then runs PerformSearch on a new task. A fresh search clears the
		/// shown items, the selection and the paging state first, while a continuation keeps them
		/// and appends.
		/// </summary>
		void StartSearch(SearchResultModel model, bool doContinue = false)
		{
			mainController.SetStatusActivity(6, true);

			var keywords = model.GroupId;
			// A channel id beginning "UC" is searched with the "UU" prefix in its place.
			if (model.IsChannel && keywords.StartsWith("UC", StringComparison.CurrentCulture))
			{
				keywords = "UU" + VD.Core.Helpers.StringHelper.JustAfter(keywords, "UC");
			}

			var tasks = new List<Task>();

			if (!doContinue)
			{
				ClipsDatasource.Data.Clear();
				ClipsList.ReloadData();
				ClipsListTable.ReloadData();

				AllClipsSelected.Clear();
				ClipSelected = null;
				startSearchIndex = 0;
				nextPageToken = string.Empty;
			}

			// The search runs for ExpandedGroup, not for the model argument. Every caller passes
			// ExpandedGroup or has just assigned it.
			var searchTask = new Task(() => { PerformSearch(ExpandedGroup, keywords, doContinue); });
			searchTask.Start();
			tasks.Add(searchTask);

			// Once the search task finishes, activity 6 is turned off and the expanded layout
			// reapplied on the main thread.
			var f = Task.WhenAll(tasks).ContinueWith(_ =>
			{
				mainController.BeginInvokeOnMainThread(() =>
				{
					mainController.SetStatusActivity(6, false);
					mainController.SetExpandedLayoutClipboard(ExpandedLayout.Expanded);
				});
			});
		}

		public void DeselectAllInTiles()
		{
			var howMany = ClipsList.GetNumberOfItems(0);
			for (nint i = 0; i < howMany; i++)
			{
				var current = ClipsList.ItemAtIndex(i);
				var success = current as SearchItemController;
				if (success != null)
					success.Selected = false;
			}
		}

		public void DeselectAllInTable()
		{
			var howMany = ClipsListTable.GetNumberOfItems(0);
			for (nint i = 0; i < howMany; i++)
			{
				var current = ClipsListTable.ItemAtIndex(i);
				var success = current as SearchItemTableController;
				if (success != null)
					success.Selected = false;
			}
		}

		/// <summary>
		/// Runs off the main thread and posts each UI change through InvokeOnMainThread. A
		/// continuation over a filled expandedPool pages from the pool without any service call.
		/// Otherwise one page is requested from TalviNiaAPI, each result is turned into a model,
		/// and the paging state is advanced.
		/// </summary>
		void PerformSearch(SearchResultModel hostModel, string groupId, bool doContinue = false)
		{
			mainController.InvokeOnMainThread(() =>
			{
				mainController.StatusClipboard = SetStatusBar(true);
			});

			if (ExpandedGroup != null && expandedPool.Count > 0 && doContinue == true)
			{
				// Takes up to 50 more pool items after those already shown. For a pool of 120:
				// with 50 shown, items 50 to 99 are added; with 100 shown, items 100 to 119; then
				// the range is 0 and nothing is added.
				var range = ClipsDatasource.Data.Count + 50 <= expandedPool.Count ? 50 : expandedPool.Count - ClipsDatasource.Data.Count;
				if (range > 0)
				{
					var subPool = expandedPool.GetRange(ClipsDatasource.Data.Count, range);
					foreach (var item in subPool)
					{
						mainController.InvokeOnMainThread(() => ClipsDatasource.Data.Add(item));
					}

					mainController.InvokeOnMainThread(() =>
					{
						ClipsList.ReloadData();
						ClipsListTable.ReloadData();
					});
				}
				mainController.InvokeOnMainThread(() =>
				{
					mainController.StatusClipboard = SetStatusBar();
				});
				return;
			}

			var vp = new TalviNiaAPI();
			var nextLink = string.Empty;
			var nextToken = string.Empty;
			var list = new List<MovieInfo>();
			var site = hostModel.Site;
			var sitename = hostModel.Site.title.ToLower();
			var searchType = VD.Core.Enums.SearchType.ByGroup;
			var key = groupId;
			APIException exception;

			vp.Search(sitename, searchType, key, startSearchIndex, SearchPageSize, out nextLink, out nextToken, out list, out exception, nextPageToken);
			// A search that failed at the service is shown as an error, not as an empty group.
			if (exception != null)
			{
				Helper.ShowAlert(exception.Message, NSAlertStyle.Critical);
				mainController.InvokeOnMainThread(() => { mainController.StatusClipboard = SetStatusBar(); });
				return;
			}

			// The group size grows by each page's count, so it sums every page fetched.
			hostModel.GroupSize += (uint)list.Count;

			fullList.Clear();

			var counter = 1;
			// When the first result links into youtube.com, every result is pooled and only the
			// first 50 are shown; counter starts at 1, so items 1 to 50 appear.
			var isPlaylistLink = ExpandedGroup != null && list != null && list.Count > 0 && list[0].LinkUrl.Contains("youtube.com/");

			
			foreach (var item in list)
			{
				var image = Helper.GetImageFromUrl(item.ThumnailUrl);
				var siteIcon = Helper.GetImageFromUrl(item.SiteIconUrl);

				var searchModel = new SearchResultModel
				{
					IsFromClipboard = true,
					PageUrl = item.LinkUrl,
					OriginalMovieInfo = item,
					Site = site,
					GroupId = item.GroupID,
					Title = item.VideoName,
					Icon = siteIcon,
					Thumbnail = image,
					Duration = (int)item.Duration.TotalSeconds,
					ThumbnailUrl = item.ThumnailUrl,
					IsHD = item.IsHD,
					SiteIconUrl = item.SiteIconUrl,
					IsPlaylist = item.IsPlaylist,
					IsChannel = item.IsUser,
					DateAdded = item.Published.ToString("yyyy-MM-dd HH:mm"), 
					Published = item.Published
				};

				if (isPlaylistLink)
				{
					expandedPool.Add(searchModel);

					if (counter <= 50)
					{
						mainController.InvokeOnMainThread(() => ClipsDatasource.Data.Add(searchModel));
					}
				}
				else
				{
					mainController.InvokeOnMainThread(() => ClipsDatasource.Data.Add(searchModel));
				}

				fullList.Add(searchModel);

				counter++;
			}

			// startSearchIndex moves forward by the size of a page.
			startSearchIndex += SearchPageSize;
			nextPageToken = nextToken;

			mainController.InvokeOnMainThread(() =>
			{
				// A first page is sorted by the saved option. Continuation pages only reload, so
				// the appended items stay at the end.
				if (!doContinue)
				{
					Sort(ApplicationSettings.Instance.ClipboardSortOption.ToSortOption());
				}
				else
				{
					ClipsList.ReloadData();
					ClipsListTable.ReloadData();
				}

				// The header's group size is set to the number of items shown, replacing the
				// item's GroupSize used when expanding.
				mainController.ClipboardGroupSize = ClipsDatasource.Data.Count;
				mainController.StatusClipboard = SetStatusBar();
			});
		}

		/// <summary>
		/// Builds the MovieInfo used for batch downloads from a clipboard-built model that has no
		/// OriginalMovieInfo.
		/// </summary>
		VD.Core.Models.MovieInfo SearchResultToMovieInfo(SearchResultModel model)
		{
			var item = new VD.Core.Models.MovieInfo
			{
				LinkUrl = model.PageUrl,
				ThumnailUrl = model.ThumbnailUrl,
				DurationFormatted = model.DurationFormatted,
				VideoName = model.Title,
				GroupID = model.GroupId,
				IsUser = model.IsChannel
			};

			return item;
		}

		/// <summary>
		/// Returns "Loading..." whenever working is true. Otherwise it returns a count of shown
		/// items: as "videos loaded" inside a group, and at the top level through the localized
		/// ClipboardCopied format.
		/// </summary>
		string SetStatusBar(bool working = false)
		{
			return  (working == false && ExpandedGroup != null) ? ClipsDatasource.Data.Count.ToString() + " videos loaded"
				: (working == false && ExpandedGroup == null) ? string.Format("ClipboardCopied".GetString(), ClipsDatasource.Data.Count.ToString())
				: "Loading...";
		}

		/// <summary>
		/// Loads the next page of up to 20 clipboard items starting at currentIndex. It runs off
		/// the main thread and queues each addition, then a sort or reload, to the main thread.
		/// When currentIndex is past the end of the cache it returns before queuing the final step.
		/// </summary>
		void LoadInitialData(bool doContinue = false)
		{
			mainController.BeginInvokeOnMainThread(() =>
			{
				mainController.SetStatusActivity(6, true);
				mainController.StatusClipboard = SetStatusBar(true);
				mainController.ClipboardEmptyMessage.Hidden = unfilteredData.Count > 0;
				mainController.NotifyClipboardItems(unfilteredData.Count);
			});

			var cache = ClipboardManager.Instance.Items.ToList();

			mainController.BeginInvokeOnMainThread(() =>
			{
				mainController.ClipboardEmptyMessage.Hidden = cache.Count > 0;
			});

			// Duplicate URLs keep their first stored entry, and the result is ordered newest
			// copied first. Three entries for one URL give one row.
			cache = cache.GroupBy(n => n.ItemURL).Select(nl => nl.First()).OrderByDescending(ns => ns.ItemCopiedDate).ToList();

			var from = currentIndex;
			// This early return skips the final block that turns activity 6 off; the constructor's
			// and scroll handlers' continuations turn it off instead.
			if (from >= cache.Count)
			{ 
				return;
			}
			// With 45 cached items and nothing skipped, successive calls cover items 0–19, 20–39
			// and 40–44; a fourth call returns at once.
			var to = from + 20;

			for (int i = from; i < to; i++)
			{
				if (i >= cache.Count)
				{
					break;
				}
				
				var cacheItem = cache[i];

				// Items already shown are skipped. currentIndex advances only for queued items, so
				// each skip moves the next page's start back by one.
				if (ClipsDatasource.Data.FirstOrDefault(l => l.PageUrl == cacheItem.ItemURL) == null)
				{
					// Each item is queued to the main thread in turn, so the Sort queued below
					// runs after these additions land.
					mainController.BeginInvokeOnMainThread(() => {
						AddItemToDatasource(cacheItem);
					});

					currentIndex++;
				}
			}

			mainController.BeginInvokeOnMainThread(() =>
			{
				if (!doContinue)
				{
					Sort(ApplicationSettings.Instance.ClipboardSortOption.ToSortOption());
				}
				else
				{
					ClipsList.ReloadData();
					ClipsListTable.ReloadData();
					mainController.NotifyClipboardItems(unfilteredData.Count);
				}

				mainController.SetStatusActivity(6, false);
			});
		}
		
		/// <summary>
		/// Fires on each bounds change of the table's clip view. Crossing above 0.99 loads the next
		/// page: top-level clips when no group is expanded, or the group's next search page
		/// otherwise.
		/// </summary>
		void ScrollChangedTable(NSNotification notification)
		{
			if (ClipsListTable.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
			{
				if (lastScrollPositionTable > 0.99)
				{
					lastScrollPositionTable = ClipsListTable.EnclosingScrollView.VerticalScroller.FloatValue;
					return;
				}

				lastScrollPositionTable = ClipsListTable.EnclosingScrollView.VerticalScroller.FloatValue;

				if (ExpandedGroup == null)
				{
					Task.Run(() =>
					{
						LoadInitialData(true);
					}).ContinueWith(_ =>
					{
						mainController.InvokeOnMainThread(() =>
						{
							mainController.SetStatusActivity(6, false);
							mainController.StatusClipboard = SetStatusBar();
						});
					});
				}
				else
				{
					StartSearch(ExpandedGroup, true);
				}
			}
			else
			{
				lastScrollPositionTable = ClipsListTable.EnclosingScrollView.VerticalScroller.FloatValue;
			}
		}

		/// <summary>
		/// Same bottom-of-scroll paging as ScrollChangedTable, driven by the tile grid's scroller
		/// and its own remembered position.
		/// </summary>
		void ScrollChanged(NSNotification notification)
		{
			if (ClipsList.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
			{
				if (lastScrollPosition > 0.99)
				{
					lastScrollPosition = ClipsList.EnclosingScrollView.VerticalScroller.FloatValue;
					return;
				}

				lastScrollPosition = ClipsList.EnclosingScrollView.VerticalScroller.FloatValue;

				if (ExpandedGroup == null)
				{
					Task.Run(() =>
					{
						LoadInitialData(true);
					}).ContinueWith(_ =>
					{
						mainController.InvokeOnMainThread(() =>
						{
							mainController.SetStatusActivity(6, false);
							mainController.StatusClipboard = SetStatusBar();
						});
					});
				}
				else
				{
					StartSearch(ExpandedGroup, true);
				}
			}
			else
			{
				lastScrollPosition = ClipsList.EnclosingScrollView.VerticalScroller.FloatValue;
			}
		}

		/// <summary>
		/// Maps a clipboard item to a model the same way AddItemToDatasource does, without adding
		/// it anywhere.
		/// </summary>
		SearchResultModel ClipItemToModel(ClipboardItem clipItem)
		{
			// This uses talviNiaSites without loading it, so it must run after
			// AddItemToDatasource has run at least once.
			var apiSite = talviNiaSites.FirstOrDefault(s => s.title.ToLower() == clipItem.TalviNiaAPISiteName.ToLower());
			var model = new SearchResultModel
			{
				IsFromClipboard = true,
				Site = apiSite,
				PageUrl = clipItem.ItemURL,
				GroupId = clipItem.TalviNiaAPIGroupId,
				Title = clipItem.ItemTitle,
				Duration = clipItem.VideoLength,
				ThumbnailUrl = clipItem.ItemImageURL,
				SiteIconUrl = clipItem.SiteIconSmallUrl,
				DateAdded = clipItem.ItemCopiedDate.ToString("yyyy-MM-dd HH:mm"), 
				Published = clipItem.ItemCopiedDate,
				IsPlaylist = clipItem.ItemType == VD.Core.Clipboard.ClipboardItemType.Playlist,
				IsChannel = clipItem.ItemType == VD.Core.Clipboard.ClipboardItemType.Channel
			};

			return model;
		}

		/// <summary>
		/// Replaces the shown list with the given one, clearing the selection, and sorts it by the
		/// saved option. Passing the list already in Data does nothing.
		/// </summary>
		void ReloadListDatasource(List<SearchResultModel> data)
		{
			if (ClipsDatasource.Data == data)
				return;

			AllClipsSelected.Clear();
			ClipSelected = null;
			ClipsDatasource.Data.Clear();
			ClipsDatasource.Data = data;
			Sort(ApplicationSettings.Instance.ClipboardSortOption.ToSortOption());
		}

		/// <summary>
		/// Inside a group, filters fullList (the last fetched page) by title. At the top level,
		/// empty keywords restore unfilteredData with the type filter applied. Otherwise every
		/// stored clipboard item, not just loaded pages, is mapped, saved to filteredData,
		/// type-filtered and title-matched.
		/// </summary>
		public void SearchByKeywords()
		{
			var data = new List<SearchResultModel>();

			if (ExpandedGroup != null)
			{
				if (!string.IsNullOrEmpty(mainController.ClipboardKeywords))
				{
					// Both sides are lower-cased, so "Cat" matches "my cat video".
					data = fullList.Where(i => i.Title.ToLower().Contains(mainController.ClipboardKeywords.ToLower())).ToList();
				}
				else
				{
					data = new List<SearchResultModel>(fullList);
				}
			}
			else
			{
				if (string.IsNullOrEmpty(mainController.ClipboardKeywords))
				{
					var temp = new List<SearchResultModel>();

					filteredData.Clear();
					temp.AddRange(unfilteredData);

					ReloadListDatasource(temp);
					FilterClips();
					return;
				}

				foreach (var item in ClipboardManager.Instance.Items)
				{
					var model = ClipItemToModel(item);
					data.Add(model);
				}

				filteredData.Clear();
				filteredData.AddRange(data);

				data = GetListFilteredByType(data);
				data = data.Where(i => i.Title.ToLower().Contains(mainController.ClipboardKeywords.ToLower())).ToList();
			}

			ReloadListDatasource(data);
		}

		/// <summary>
		/// Only the first set flag applies, in the order videos, playlists, channels. With none of
		/// the three set, the input is returned unchanged.
		/// </summary>
		List<SearchResultModel> GetListFilteredByType(List<SearchResultModel> inputList)
		{
			var data = inputList;

			if (mainController.IncludeVideosInClips)
			{
				data = data.Where(c => !c.IsPlaylist && !c.IsChannel).ToList();
			}
			else if (mainController.IncludePlaylistsInClips)
			{
				data = data.Where(c => c.IsPlaylist).ToList();
			}
			else if (mainController.IncludeChannelsInClips)
			{
				data = data.Where(c => c.IsChannel).ToList();
			}

			return data;
		}

		/// <summary>
		/// Reapplies the type flags to the last keyword result, or to every loaded clip when there
		/// is none.
		/// </summary>
		public void FilterClips()
		{
			var source = new List<SearchResultModel>();

			if (filteredData.Count == 0)
			{
				source.AddRange(unfilteredData);
			}
			else
			{
				source.AddRange(filteredData);
			}

			var data = GetListFilteredByType(source);
			ReloadListDatasource(data);
		}

		/// <summary>
		/// Builds a model from a clipboard item and records it in unfilteredData. It is then shown,
		/// appended or inserted first when atStart is set, only if IncludeAllInClips is set or the
		/// item's type matches a set type flag. The supported-site list is loaded on the first
		/// call.
		/// </summary>
		void AddItemToDatasource(ClipboardItem clipItem, bool atStart = false)
		{
			if (talviNiaSites == null)
			{
				LoadTalviNiaSites();
			}

			var apiSite = talviNiaSites.FirstOrDefault(s => s.title.ToLower() == clipItem.TalviNiaAPISiteName.ToLower());
			var model = new SearchResultModel
			{
				IsFromClipboard = true,
				Site = apiSite,
				PageUrl = clipItem.ItemURL,
				GroupId = clipItem.TalviNiaAPIGroupId,
				Title = clipItem.ItemTitle,
				Duration = clipItem.VideoLength,
				ThumbnailUrl = clipItem.ItemImageURL,
				SiteIconUrl = clipItem.SiteIconSmallUrl,
				DateAdded = clipItem.ItemCopiedDate.ToString("yyyy-MM-dd HH:mm"),
				Published = clipItem.ItemCopiedDate,
				IsPlaylist = clipItem.ItemType == VD.Core.Clipboard.ClipboardItemType.Playlist,
				IsChannel = clipItem.ItemType == VD.Core.Clipboard.ClipboardItemType.Channel
			};


			if (!unfilteredData.Contains(model))
			{
				unfilteredData.Add(model);
			}

			// A Video item passes when IncludeVideosInClips is set, a Playlist when
			// IncludePlaylistsInClips is set, and a Channel when IncludeChannelsInClips is set;
			// any other case returns here.
			if (!mainController.IncludeAllInClips)
			{
				if (!mainController.IncludeVideosInClips || clipItem.ItemType != ClipboardItemType.Video)
				{
					if (!mainController.IncludePlaylistsInClips || clipItem.ItemType != ClipboardItemType.Playlist)
					{
						if (!mainController.IncludeChannelsInClips || clipItem.ItemType != ClipboardItemType.Channel)
						{
							return;
						}
					}
				}
			}

			if (!atStart)
			{
				ClipsDatasource.Data.Add(model);
			}
			else
			{
				ClipsDatasource.Data.Insert(0, model);
			}
		}

	}
}
