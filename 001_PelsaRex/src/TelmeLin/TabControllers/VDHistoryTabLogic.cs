/*
 * Turns cached page visits into HistoryItemModel rows for the history tab and shows them in two
 * collection views, a tile grid and a table, that share one HistoryDataSource. The history list
 * loads in pages of 20 on a background task and hands list changes back to the main thread;
 * scrolling to the bottom of either view asks for the next page. Opening a group replaces the list
 * with that group's videos, fetched online through TalviNiaAPI. The previous list is kept in
 * bufferedData for Back, and the group's rows are kept in forwardGroupCache for Forward. Selection
 * lives in AllHistoryItemsSelected, whose changes repaint item highlights and decide which menu
 * items are enabled. Search, the type filters and sorting all rebuild the data source through
 * ReloadListDatasource or Sort.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core;
using VD.Core.Cache;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.YouTubeAPIv3;
using VD.Mac.TableViews;
using VD.Mac.TableViews.History;
using TelmeLin.Common;
using TelmeLin.ViewControllers.History;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.TalviNia;
using TelmeLin.ViewControllers;
using VD.Core.Tasks;

namespace TelmeLin.TabControllers
{
    public class VDHistoryTabLogic
    {
        private readonly VDMainController mainController;

        /// <summary>
        /// Every video of the open YouTube group fetched so far. While it holds items, scroll
        /// continuations are served from it in slices of up to 50, and no new request is made.
        /// </summary>
        private List<HistoryItemModel> expandedPool = new List<HistoryItemModel>();
        /// <summary>
        /// Every history row built from the cache, before type filters or search are applied. It is
        /// the base list for filtering, and its count is what NotifyHistoryItems reports outside a
        /// group.
        /// </summary>
        private readonly List<HistoryItemModel> unfilteredData = new List<HistoryItemModel>();
        /// <summary>
        /// Snapshot of the base list, taken when a keyword search starts. While it is non-empty,
        /// FilterHistoryItems filters it instead of unfilteredData. An empty keyword search clears
        /// it.
        /// </summary>
        private readonly List<HistoryItemModel> filteredData = new List<HistoryItemModel>();
        /// <summary>
        /// Page size passed to each online search. startSearchIndex grows by this amount after each
        /// request, so the offsets run 0, 20, 40 and so on.
        /// </summary>
        private readonly int SearchPageSize = 20;
        /// <summary>
        /// Videos from the latest online request for the open group. It is cleared at the start of
        /// each request, so after a scroll continuation it holds only the newest page, and in-group
        /// keyword search filters this list.
        /// </summary>
        private readonly List<HistoryItemModel> fullList = new List<HistoryItemModel>();

        public event SelectionChangedDelegate SelectionChanged;
        public delegate void SelectionChangedDelegate();
        private HistoryItemModel historyItemSelected;
        /// <summary>
        /// Offset into the deduplicated, newest-first cache list where the next 20-entry page of
        /// LoadInitialData begins. It advances only for entries that were queued for adding.
        /// </summary>
        private int currentIndex;
        public HistoryDataSource HistoryItemsDataSource { get; set; }
        /// <summary>
        /// Non-null while a group is open. Many methods branch on it to tell the group view from
        /// the history view.
        /// </summary>
        public HistoryItemModel ExpandedGroup { get; private set; }
        /// <summary>
        /// The group that was open before the last Back. ForwardClicked reopens it from
        /// forwardGroupCache without a network request.
        /// </summary>
        public HistoryItemModel ForwardGroup { get; private set; }
        /// <summary>
        /// Setting this, including to null, first tells the main controller and then raises
        /// SelectionChanged, so every selection reset in this class also notifies listeners.
        /// </summary>
        public HistoryItemModel HistoryItemSelected
        {
            get
            {
                return historyItemSelected;
            }
            set
            {
                historyItemSelected = value;
                mainController.OnHistorySelectionChange();
                RaiseSelectionChanged();
            }
        }

        /// <summary>
        /// Multi-selection shared by both views. Its CollectionChanged handler repaints the
        /// Selected flag of each visible item.
        /// </summary>
        public ObservableCollection<HistoryItemModel> AllHistoryItemsSelected { get; set; } =
            new ObservableCollection<HistoryItemModel>();

        public NSCollectionView HistoryList { get; private set; }
        public NSCollectionView HistoryListTable { get; private set; }

        internal void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged();
            }
        }

        /// <summary>
        /// Previous vertical scroller value, between 0 and 1, for the tile view. It lets the bottom
        /// crossing past 0.99 trigger a load only once.
        /// </summary>
        private float lastScrollPosition;
        private float lastScrollPositionTable;

        /// <summary>
        /// Start offset for the next online request. It is reset to 0 when a new group search
        /// starts or Back is clicked.
        /// </summary>
        private int startSearchIndex;
        /// <summary>
        /// Paging token returned by the last online request and passed to the next one. It is reset
        /// to empty together with startSearchIndex.
        /// </summary>
        private string nextPageToken;

        /// <summary>
        /// Copy of the rows of the group that was open when Back was clicked, reused by ExpandGroup
        /// when fromCache is true.
        /// </summary>
        private List<HistoryItemModel> forwardGroupCache = new List<HistoryItemModel>();
        /// <summary>
        /// Copy of the history list taken when a group is expanded. BackClicked restores it and
        /// then sets it to null.
        /// </summary>
        private List<HistoryItemModel> bufferedData;

        /// <summary>
        /// Passes w minus 20 to each table row controller the view returns for the rows it reports;
        /// for example w = 800 gives rows of 780. Results that are null or of another type are
        /// skipped by the null-conditional call.
        /// </summary>
        public void ResizeTableLayout(nfloat w)
        {
            int items = (int)HistoryListTable.GetNumberOfItems(0);
            for (int i = 0; i < items; ++i)
            {
                var result = HistoryListTable.ItemAtIndex(i) as HistoryItemTableController;
                result?.Resize(w - 20);
            }
        }

        /// <summary>
        /// Decides whether a history context-menu item is enabled, and can retitle the follow item
        /// along the way.
        /// </summary>
        public bool ValidateMenuItem(NSMenuItem item)
        {
            // Menu items 5 and 6 are unhidden before the selection check, so they stay visible
            // even when this call returns false.
            item.Menu.ItemAt(5).Hidden = false;
            item.Menu.ItemAt(6).Hidden = false;

            // With nothing selected, every menu item is disabled.
            if (AllHistoryItemsSelected.Count == 0)
            {
                return false;
            }

            switch (item.Identifier)
            {
                case "mnuHistoryPlay":
                    // Play depends only on the first selected item; a channel there disables Play
                    // even if other selected items are videos.
                    return !AllHistoryItemsSelected[0].IsChannel;
                case "mnuHistoryFollow":
                    // The title is reset to the follow text on each call, so a Subscribed title
                    // left from an earlier selection does not stay.
                    item.Title = LocExtension.GetString("FollowButton");

                    IEnumerable<HistoryItemModel> thisGroups = AllHistoryItemsSelected.Where(s => s.IsVideo == false);
                    if (thisGroups == null || thisGroups.ToList().Count == 0)
                    {
                        return false;
                    }

                    // Counts selected non-video groups whose Url matches a followed feed's
                    // OriginalUrl. With two groups selected and both followed, count is 2, the
                    // title becomes Subscribed and the item is disabled; with one of two followed
                    // it stays enabled.
                    int count = 0;
                    foreach (var group in thisGroups)
                    {
                        var localGroup = group;
                        var isFollowed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == localGroup.Url);
                        if (isFollowed != null)
                        {
                            ++count;
                        }
                    }

                    if (count == thisGroups.ToList().Count)
                    {
                        item.Title = LocExtension.GetString("Subscribed");
                        return false;
                    }

                    return true;
                case "mnuHistoryFlash":
                    return !AllHistoryItemsSelected[0].IsChannel;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Reapplies the current type filter to the search snapshot, or to the full list when there
        /// is none, and rebinds the result. The copy into tempList means GetListFilteredByType
        /// never hands back either stored list itself.
        /// </summary>
        public void FilterHistoryItems()
        {
            var tempList = new List<HistoryItemModel>();

            if (filteredData.Count == 0)
            {
                tempList.AddRange(unfilteredData);
            }
            else
            {
                tempList.AddRange(filteredData);
            }

            var filteredList = GetListFilteredByType(tempList);

            ReloadListDatasource(filteredList);
        }

        /// <summary>
        /// Binds a new list to the data source, clears the selection because the rows change, and
        /// re-sorts using the saved history sort option.
        /// </summary>
        private void ReloadListDatasource(List<HistoryItemModel> data)
        {
            // Compares references, not contents, so passing the list already bound does nothing
            // and the selection survives.
            if (HistoryItemsDataSource.Data == data)
            {
                return;
            }

            AllHistoryItemsSelected.Clear();
            HistoryItemSelected = null;

            // The previously bound list object is emptied before the new one replaces it.
            HistoryItemsDataSource.Data.Clear();
            HistoryItemsDataSource.Data = data;

            Sort(ApplicationSettings.Instance.HistorySortOption.ToSortOption());
        }

        /// <summary>
        /// Wires both collection views, starts the first background page load, and subscribes to
        /// cache changes so newly visited pages appear at the top.
        /// </summary>
        public VDHistoryTabLogic(VDMainController controller, NSCollectionView list, NSCollectionView listTable)
        {
            mainController = controller;
            HistoryList = list;
            HistoryListTable = listTable;

            // Stores DateTime.Now in LHDT and saves the settings the first time it has no value;
            // once set, it is left alone.
            if (!ApplicationSettings.Instance.LHDT.HasValue)
            {
                ApplicationSettings.Instance.LHDT = DateTime.Now;
                ApplicationSettings.Instance.Save();
            }

            HistoryItemsDataSource = new HistoryDataSource(HistoryList, HistoryListTable);
            ConfigureCollectionView();
            ConfigureCollectionViewTable();
            AllHistoryItemsSelected.CollectionChanged += AllHistoryItemsSelected_CollectionChanged;

            // Shows activity slot 4 while the first page loads; the continuation below turns it
            // off.
            mainController.SetStatusActivity(4, true);
            // The first page is read off the main thread. The continuation then applies the type
            // filter on the main thread, shows the empty message only when no rows are bound, and
            // reports the count of unfiltered rows.
            System.Threading.Tasks.Task.Run(() => { LoadInitialData(); }).ContinueWith((obj) =>
            {
                mainController.InvokeOnMainThread(() =>
                {
                    FilterHistoryItems();
                    mainController.HistoryEmptyMessage.Hidden = (HistoryItemsDataSource.Data.Count > 0);
                    mainController.StatusHistory = SetStatusBar();
                    mainController.SetStatusActivity(4, false);
                    mainController.NotifyHistoryItems(unfilteredData.Count);
                });
            });

            //history items appear
            mainController.CacheManager.Changed += (sender, e) =>
            {
                // The lookup runs against a copy of the currently bound rows.
                var data = new List<HistoryItemModel>(HistoryItemsDataSource.Data);

                // NewItems is null for change kinds such as removals or resets, so only added or
                // replaced cache entries are handled.
                var args = e.NewItems;
                if (args == null)
                {
                    return;
                }

                foreach (CacheItem cacheItem in args)
                {
                    // Rows are matched to cache entries by PageURL.
                    HistoryItemModel model = data.FirstOrDefault(i => i.Url == cacheItem.PageURL);
                    if (model == null)
                    {
                        //add new
                        mainController.BeginInvokeOnMainThread(() =>
                        {
                            // A page not yet listed is added at the top asynchronously on the main
                            // thread.
                            AddItemToDatasource(cacheItem, true);
                        });
                    }
                    else
                    {
                        //update item
                        mainController.InvokeOnMainThread(() =>
                        {
                            // A page already listed is removed from the bound list and from
                            // unfilteredData, then re-added at the top, so a revisited page moves
                            // to the first position with fresh details.
                            HistoryItemsDataSource.Data.Remove(model);
                            unfilteredData.Remove(model);
                            AddItemToDatasource(cacheItem, true);
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Stops following a group by removing the feed whose OriginalUrl equals the item's Url,
        /// then saves the feeds. A null item, or one that is not followed, changes nothing.
        /// </summary>
        public void UnfollowGroup(HistoryItemModel item)
        {
            if (item == null)
            {
                return;
            }

            var localItem = item;
            var localGroup = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == localItem.Url);
            if (localGroup == null)
            {
                return;
            }

            FeedsManager.Instance.FeedDescriptions.Remove(localGroup);
            FeedsManager.Instance.Save();
        }
        /// <summary>
        /// With three or more feeds already present, following needs the Over3Feeds function. If it
        /// is not available, the plus-features prompt is shown and nothing is followed.
        /// FollowGroups repeats this same check.
        /// </summary>
        public void FollowGroup(HistoryItemModel item)
        {
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance
                    .CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3Feeds, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard,
                        PlusFeatureWarnings.PlusIsRequired);
                    return;
                }
            }

            var items = new List<HistoryItemModel> { item };
            FollowGroups(items);
        }

        /// <summary>
        /// Follows the open group. The feed-limit check runs before the null check, so the prompt
        /// can appear even when no group is open.
        /// </summary>
        public void FollowExpandedGroup()
        {
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance
                    .CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3Feeds, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard,
                        PlusFeatureWarnings.PlusIsRequired);
                    return;
                }
            }

            if (ExpandedGroup == null)
            {
                return;
            }

            var items = new List<HistoryItemModel> { ExpandedGroup };
            FollowGroups(items);
        }

        /// <summary>
        /// Builds one FeedInfo for each eligible group from its host and GroupId, then sends all of
        /// them in a single AddFeeds call.
        /// </summary>
        public void FollowGroups(List<HistoryItemModel> items)
        {
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance
                    .CheckAvailability(FunctionalityManagementCore.LimitedFunctions.Over3Feeds, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard,
                        PlusFeatureWarnings.PlusIsRequired);
                    return;
                }
            }

            var feedsToAdd = new List<FeedInfo>();
            // One variable carries the type for the whole batch, so the last item that reaches the
            // type check decides the FeedType sent for every feed.
            SubscriptionType subscriptionType = SubscriptionType.Feed;
            foreach (var info in items)
            {
                // Items with no cache entry, items already followed (matched by OriginalUrl) and
                // videos are skipped.
                if (info.OriginalItem == null)
                {
                    continue;
                }

                var isFollowed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == info.Url);
                if (isFollowed != null)
                {
                    continue;
                }

                if (info.IsVideo)
                {
                    continue;
                }

                if (info.IsChannel)
                {
                    subscriptionType = SubscriptionType.YouTubeChannel;
                }
                else
                {
                    subscriptionType = SubscriptionType.Feed;
                }

                string feed = string.Empty;

                // The host is chosen by a substring test on the group's Url, in this order:
                // YouTube, Coub, Vimeo, SoundCloud, Dailymotion.
                if (info.Url.Contains("youtube.com"))
                {
                    var groupId = info.OriginalItem.GroupId;
                    // A channel id starting with "UC" is rewritten with "UU" followed by the text
                    // StringHelper.JustAfter returns after "UC"; for example "UCabc" becomes
                    // "UUabc", which is then used as the playlist id.
                    if (info.IsChannel && groupId.StartsWith("UC"))
                    {
                        groupId = "UU" + StringHelper.JustAfter(groupId, "UC");
                    }

                    // Requests a playlist URL for 50 items. If a pageToken parameter is present,
                    // only the text before it is kept, so the feed starts from the first page.
                    feed = YouTubeAPIv3.GetPlayListUrl(groupId, 50, false, string.Empty, "", "");
                    if (string.IsNullOrEmpty(feed))
                    {
                        // An empty playlist URL ends the whole method, so feeds already collected
                        // for earlier items are not sent either.
                        return;
                    }

                    if (feed.IndexOf("&pageToken=", StringComparison.Ordinal) != -1)
                    {
                        feed = StringHelper.JustBefore(feed, "&pageToken=");
                    }
                }
                else if (info.Url.Contains("coub.com"))
                {
                    // GroupId is split on "_____" and the second piece is used; for example
                    // "user_____abc" gives "abc".
                    string name = Regex.Split(info.OriginalItem.GroupId, "_____")[1]; //channel/XXX
                    feed = $"http://coub.com/api/v2/timeline/channel/{name}?per_page=25&order_by=newestcoubs_type=simples";
                }
                else if (info.Url.Contains("vimeo.com"))
                {
                    string name = Regex.Split(info.OriginalItem.GroupId, "_____")[1]; //user XXX
                    // The prefix of GroupId picks the feed form: "user" gives a user feed and
                    // "playlist" a channel feed. Any other prefix leaves feed empty.
                    if (info.OriginalItem.GroupId.StartsWith("user"))
                    {
                        feed = $"https://vimeo.com/{name}/videos/rss";
                    }
                    else if (info.OriginalItem.GroupId.StartsWith("playlist"))
                    {
                        feed = $"https://vimeo.com/channels/{name}/videos/rss";
                    }
                }
                else if (info.Url.Contains("soundcloud.com"))
                {
                    // SoundCloud ids are split on a single underscore, and the second piece is
                    // used as the user number.
                    string name = Regex.Split(info.OriginalItem.GroupId, "_")[1]; //user XXX
                    feed = $"http://feeds.soundcloud.com/users/soundcloud:users:{name}/sounds.rss";
                }
                else if (info.Url.Contains("dailymotion.com"))
                {
                    string name = Regex.Split(info.OriginalItem.GroupId, "_____")[1]; //user XXX
                    feed = $"http://www.dailymotion.com/rss/user/{name}";
                }

                feedsToAdd.Add(new FeedInfo
                {
                    Url = feed,
                    Caption = info.Title,
                    ChannelThumbnail = info.ThumbnailUrl,
                    OriginalUrl = info.Url
                });
            }

            // When no item was eligible, no AddFeeds call is made.
            if (feedsToAdd.Count > 0)
            {
                mainController.AddFeeds(this, new AddFeedsEventArgs
                {
                    FeedInfos = feedsToAdd,
                    FeedType = subscriptionType,
                    AutoDownload = false,
                    Disabled = false
                });
            }
        }

        /// <summary>
        /// Clears the Selected flag on each tile controller the grid returns.
        /// AllHistoryItemsSelected is not changed.
        /// </summary>
        public void DeselectAllInTiles()
        {
            int items = (int) HistoryList.GetNumberOfItems(0);
            for (int i = 0; i < items; ++i)
            {
                var result = HistoryList.ItemAtIndex(i) as HistoryItemController;
                if (result != null)
                {
                    result.Selected = false;
                }
            }
        }

        /// <summary>
        /// Same as DeselectAllInTiles, for the table rows.
        /// </summary>
        public void DeselectAllInTable()
        {
            int items = (int) HistoryListTable.GetNumberOfItems(0);
            for (int i = 0; i < items; ++i)
            {
                var result = HistoryListTable.ItemAtIndex(i) as HistoryItemTableController;
                if (result != null)
                {
                    result.Selected = false;
                }
            }
        }

        /// <summary>
        /// Opens a group. It clears the pool and the selection, snapshots the current list into
        /// bufferedData for BackClicked, switches the header and layout to the group, and reports
        /// zero items until the group's rows arrive.
        /// </summary>
        public void ExpandGroup(HistoryItemModel item, bool fromCache = false)
        {
            expandedPool.Clear();
            AllHistoryItemsSelected.Clear();
            HistoryItemSelected = null;

            bufferedData = new List<HistoryItemModel>(HistoryItemsDataSource.Data);
            ExpandedGroup = item;

            mainController.SetHistoryGroupImage(item.ThumbnailUrl, item.Thumbnail);
            mainController.ExpandedHistoryGroupTitle = item.Title;
            mainController.SetExpandedLayoutHistory(ExpandedLayout.Expanded);

            mainController.ToggleHistoryOptions(false);
            mainController.HistoryGroupExpanded(ExpandedGroup);
            mainController.HistoryEmptyMessage.Hidden = true;
            mainController.NotifyHistoryItems(0);

            // When reopened through Forward with cached rows, those rows are rebound and sorted by
            // ClipboardSortOption, and no search is made.
            if (fromCache && forwardGroupCache.Count > 0)
            {
                HistoryItemsDataSource.Data.Clear();
                Utils.Add(HistoryItemsDataSource.Data, forwardGroupCache);
                HistoryList.ReloadData();
                HistoryListTable.ReloadData();

                Sort(mainController.ClipboardSortOption);
                return;
            }

            // Otherwise the group's videos are fetched online, starting from the first page.
            StartOnlineSearch(item);
        }

        /// <summary>
        /// Starts, or continues, the online listing of a group on a background task. On the main
        /// thread afterwards it clears the activity flag and reports how many rows are bound.
        /// </summary>
        private void StartOnlineSearch(HistoryItemModel model, bool doContinue = false)
        {
            mainController.SetStatusActivity(4, true);

            string keywords = model.OriginalItem.GroupId;
            // Same "UC" to "UU" rewrite as in FollowGroups, applied to the search keywords.
            if (model.IsChannel && keywords.StartsWith("UC"))
            {
                keywords = "UU" + StringHelper.JustAfter(keywords, "UC");
            }

            var tasks = new List<System.Threading.Tasks.Task>();

            // A fresh search empties the list and selection and resets paging. A continuation
            // keeps all of them so new rows are appended.
            if (!doContinue)
            {
                HistoryItemsDataSource.Data.Clear();
                HistoryList.ReloadData();
                HistoryListTable.ReloadData();

                AllHistoryItemsSelected.Clear();
                HistoryItemSelected = null;

                startSearchIndex = 0;
                nextPageToken = string.Empty;
            }

            var localTask = new System.Threading.Tasks.Task(() =>
            {
                // The task passes ExpandedGroup as it stands when the task runs as the host; model
                // only supplies the keywords.
                PerformSearch(ExpandedGroup, keywords, doContinue);
            });
            localTask.Start();
            tasks.Add(localTask);

            // The continuation runs whether or not the search task faulted.
            System.Threading.Tasks.Task.WhenAll(tasks).ContinueWith((obj) =>
            {
                mainController.BeginInvokeOnMainThread(() =>
                {
                    mainController.SetStatusActivity(4, false);
                    mainController.SetExpandedLayoutHistory(ExpandedLayout.Expanded);
                    mainController.NotifyHistoryItems(HistoryItemsDataSource.Data.Count);
                });
            });
        }

        /// <summary>
        /// Runs on a background thread, so every change to the bound list and the views goes
        /// through InvokeOnMainThread.
        /// </summary>
        private void PerformSearch(HistoryItemModel hostModel, string groupId, bool doContinue = false)
        {
            // When continuing inside a group that already has pooled videos, the next slice comes
            // from expandedPool instead of the service.
            if (ExpandedGroup != null && expandedPool.Count > 0 && doContinue)
            {
                // The slice is 50, or whatever remains of the pool. With 50 rows bound and 120
                // pooled it takes 50; with 100 bound and 120 pooled, 150 is more than 120, so it
                // takes 20; with 120 bound, size is 0 and nothing is added.
                int size = (HistoryItemsDataSource.Data.Count + 50 <= expandedPool.Count) ? 50 : expandedPool.Count - HistoryItemsDataSource.Data.Count;
                if (size > 0)
                {
                    foreach (var item in expandedPool.GetRange(HistoryItemsDataSource.Data.Count, size))
                    {
                        // foreach variables are fresh on each iteration, so each queued add
                        // captures its own item.
                        mainController.InvokeOnMainThread(() => HistoryItemsDataSource.Data.Add(item));
                    }

                    mainController.InvokeOnMainThread(() =>
                    {
                        HistoryList.ReloadData();
                        HistoryListTable.ReloadData();
                    });
                }

                mainController.InvokeOnMainThread(() => { mainController.StatusHistory = SetStatusBar(); });
                return;
            }

            var api = new TalviNiaAPI();

            string foundSite;
            string nextPageTokenOut;
            List<MovieInfo> videoInfo;
            string website = hostModel.OriginalItem.SiteName.ToLower();
            var searchType = SearchType.Direct;
            string keywords = groupId;

            // Asks the service for one page starting at startSearchIndex with SearchPageSize
            // results, passing the last paging token. The found site, next token, results and any
            // exception come back through out parameters.
            api.Search(website, searchType, keywords, startSearchIndex, SearchPageSize, out foundSite, out nextPageTokenOut, out videoInfo, out var exception, nextPageToken, string.Empty);
            // A search that failed at the service is shown as an error, not as an empty group.
            if (exception != null)
            {
                Helper.ShowAlert(exception.Message, NSAlertStyle.Critical);
                mainController.InvokeOnMainThread(() => { mainController.StatusHistory = SetStatusBar(); });
                return;
            }

            // Only the rows of this request are kept in fullList.
            fullList.Clear();

            int idx = 1;
            // The YouTube path is chosen from the first result's link alone.
            bool isYoutube = (ExpandedGroup != null && videoInfo != null && videoInfo.Count > 0 && videoInfo[0].LinkUrl.Contains("youtube.com/"));
            string siteIconUrl = string.Empty;
            foreach (var info in videoInfo)
            {
                var newItem = new HistoryItemModel
                {
                    Title = info.VideoName,
                    ThumbnailUrl = info.ThumnailUrl,
                    DurationFormatted = info.DurationFormatted,
                    Url = info.LinkUrl
                };
                // The site icon URL is looked up for the first result only and reused for the
                // rest, because one group comes from one site.
                newItem.SiteIconUrl = string.IsNullOrEmpty(siteIconUrl) ? api.GetWebsiteIconUrl(newItem.Url) : siteIconUrl;
                siteIconUrl = newItem.SiteIconUrl;
                // Every video shows the open group's first and last viewed times, reformatted as
                // "dd MMM yyyy HH:mm". This relies on ExpandedGroup being set.
                newItem.FirstViewed = Convert.ToDateTime(ExpandedGroup.FirstViewed).ToString("dd MMM yyyy HH:mm");
                newItem.LastViewed = Convert.ToDateTime(ExpandedGroup.LastViewed).ToString("dd MMM yyyy HH:mm");

                if (isYoutube)
                {
                    expandedPool.Add(newItem);

                    // idx counts from 1, so at most the first 50 YouTube results of a request are
                    // bound; all of them go into the pool.
                    if (idx <= 50)
                    {
                        mainController.InvokeOnMainThread(() => HistoryItemsDataSource.Data.Add(newItem));
                    }
                }
                else
                {
                    mainController.InvokeOnMainThread(() => HistoryItemsDataSource.Data.Add(newItem));
                }

                fullList.Add(newItem);
                idx++;
            }

            // Advances paging for the next request; with a page size of 20 the offsets go 0, 20,
            // 40.
            startSearchIndex += SearchPageSize;
            nextPageToken = nextPageTokenOut;

            mainController.InvokeOnMainThread(() =>
            {
                // A first page is sorted by the saved option. A continuation only reloads, so
                // appended rows stay after the earlier ones.
                if (!doContinue)
                {
                    Sort(ApplicationSettings.Instance.HistorySortOption.ToSortOption());
                }
                else
                {
                    HistoryList.ReloadData();
                    HistoryListTable.ReloadData();
                }

                // The header size shows the rows from the latest request only.
                mainController.ExpandedHistoryGroupSize = fullList.Count;

                mainController.StatusHistory = SetStatusBar();
            });
        }

        /// <summary>
        /// Reopens the group left with Back, using its cached rows. It does nothing if Back was
        /// never used.
        /// </summary>
        public void ForwardClicked()
        {
            if (ForwardGroup == null)
            {
                return;
            }

            ExpandGroup(ForwardGroup, true);
        }

        /// <summary>
        /// Leaves the open group. It keeps the group and its rows for Forward, restores the history
        /// list saved by ExpandGroup, and resets paging.
        /// </summary>
        public void BackClicked()
        {
            expandedPool.Clear();
            ForwardGroup = ExpandedGroup;
            forwardGroupCache = new List<HistoryItemModel>(HistoryItemsDataSource.Data);

            // The followed-feed lookup must happen before ExpandedGroup is cleared, because it
            // reads the group's Url.
            var followedGroup = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedGroup.Url);

            ExpandedGroup = null;

            HistoryItemsDataSource.Data.Clear();
            AllHistoryItemsSelected.Clear();
            HistoryItemSelected = null;

            startSearchIndex = 0;
            nextPageToken = string.Empty;

            mainController.SetExpandedLayoutHistory(ExpandedLayout.ListAndOptions);
            mainController.ToggleHistoryOptions(true);

            if (bufferedData != null)
            {
                if (followedGroup != null)
                {
                    var localFollowedGroup = followedGroup;
                    // The restored row whose Url equals the feed's Url has its follow action
                    // refreshed in both the tile and the table controller.
                    var item = bufferedData.FirstOrDefault(g => g.Url == localFollowedGroup.Url);
                    if (item != null)
                    {
                        item.ParentTilesController.SetChannelAction(followedGroup != null);
                        item.ParentTableController.SetChannelAction(followedGroup != null);
                    }
                }

                foreach (var item in bufferedData)
                {
                    HistoryItemsDataSource.Data.Add(item);
                }

                HistoryList.ReloadData();
                HistoryListTable.ReloadData();
            }

            // Cleared, so a later Back with no new expansion restores nothing.
            bufferedData = null;

            mainController.NotifyHistoryItems(unfilteredData.Count);

            mainController.StatusHistory = SetStatusBar();
        }

        /// <summary>
        /// Applies the type toggle set on the main controller. The flags are tested in order: video
        /// (neither playlist nor channel), then playlist, then channel, and the first one set wins.
        /// With none set, the input list itself is returned.
        /// </summary>
        private List<HistoryItemModel> GetListFilteredByType(List<HistoryItemModel> inputList)
        {
            var list = inputList;

            if (mainController.IncludeVideoInHistory)
            {
                list = list.Where(c => !c.IsPlaylist && !c.IsChannel).ToList();
            }
            else if (mainController.IncludePlaylistsInHistory)
            {
                list = list.Where(c => c.IsPlaylist).ToList();
            }
            else if (mainController.IncludeChannelsInHistory)
            {
                list = list.Where(c => c.IsChannel).ToList();
            }

            return list;
        }

        /// <summary>
        /// Makes each item's Selected flag match AllHistoryItemsSelected, by reference, in the view
        /// that the current view mode shows. Items the view does not return as controllers are
        /// skipped.
        /// </summary>
        private void AllHistoryItemsSelected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            nint items = 0;
            if (ApplicationSettings.Instance.ViewModeHistory == ExplorerMode.Tiles)
            {
                items = HistoryList.GetNumberOfItems(0);
                for (int i = 0; i < items; ++i)
                {
                    var result = HistoryList.ItemAtIndex(i);
                    var itm = result as HistoryItemController;
                    if (itm != null)
                    {
                        HistoryItemModel found = AllHistoryItemsSelected.FirstOrDefault(r => r == itm.History);
                        itm.Selected = (found != null);
                    }
                }
            }
            else
            {
                items = HistoryListTable.GetNumberOfItems(0);
                for (int i = 0; i < items; ++i)
                {
                    var result = HistoryListTable.ItemAtIndex(i);
                    var itm = result as HistoryItemTableController;
                    if (itm != null)
                    {
                        HistoryItemModel found = AllHistoryItemsSelected.FirstOrDefault(r => r == itm.History);
                        itm.Selected = (found != null);
                    }
                }
            }
        }

        /// <summary>
        /// Loads more rows when the table is scrolled to the bottom. Going from 0.5 to 0.995
        /// triggers one load; a following 0.998 does not, because the last value was already above
        /// 0.99. Scrolling back to 0.5 re-arms the trigger.
        /// </summary>
        private void ScrollChangedTable(NSNotification notification)
        {
            if (HistoryListTable.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
            {
                if (lastScrollPositionTable > 0.99)
                {
                    lastScrollPositionTable = HistoryListTable.EnclosingScrollView.VerticalScroller.FloatValue;
                    return;
                }

                lastScrollPositionTable = HistoryListTable.EnclosingScrollView.VerticalScroller.FloatValue;

                // Outside a group this reads the next page from the cache; inside a group it asks
                // for the next online page.
                if (ExpandedGroup == null)
                {
                    System.Threading.Tasks.Task.Run(() => { LoadInitialData(true); }).ContinueWith((obj) =>
                {
                    mainController.InvokeOnMainThread(() =>
                    {
                        mainController.StatusHistory = SetStatusBar();
                        mainController.SetStatusActivity(4, false);
                        mainController.NotifyHistoryItems(unfilteredData.Count);
                    });
                });
                }
                else
                {
                    StartOnlineSearch(ExpandedGroup, true);
                }
            }
            else
            {
                lastScrollPositionTable = HistoryListTable.EnclosingScrollView.VerticalScroller.FloatValue;
            }
        }

        /// <summary>
        /// Same bottom-of-scroll paging as ScrollChangedTable, for the tile grid and its own last
        /// position.
        /// </summary>
        private void ScrollChanged(NSNotification notification)
        {
            if (HistoryList.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
            {
                if (lastScrollPosition > 0.99)
                {
                    lastScrollPosition = HistoryList.EnclosingScrollView.VerticalScroller.FloatValue;
                    return;
                }

                lastScrollPosition = HistoryList.EnclosingScrollView.VerticalScroller.FloatValue;

                if (ExpandedGroup == null)
                {
                    System.Threading.Tasks.Task.Run(() => { LoadInitialData(true); }).ContinueWith((obj) =>
                    {
                        mainController.InvokeOnMainThread(() =>
                        {
                            mainController.StatusHistory = SetStatusBar();
                            mainController.SetStatusActivity(4, false);
                            mainController.NotifyHistoryItems(unfilteredData.Count);
                        });
                    });
                }
                else
                {
                    StartOnlineSearch(ExpandedGroup, true);
                }
            }
            else
            {
                lastScrollPosition = HistoryList.EnclosingScrollView.VerticalScroller.FloatValue;
            }
        }

        /// <summary>
        /// Registers the table row class and observes bounds changes of the scroll view's content
        /// view, which happen when it scrolls, so ScrollChangedTable can page. Then it applies a
        /// single-column flow layout and multiple selection.
        /// </summary>
        private void ConfigureCollectionViewTable()
        {
            HistoryListTable.RegisterClassForItem(typeof (HistoryItemTableController), "HistoryTableItem");

            NSNotificationCenter.DefaultCenter.AddObserver((NSString) "NSViewBoundsDidChangeNotification", ScrollChangedTable, HistoryListTable.EnclosingScrollView.ContentView);

            var layout = new LeftFlowLayout(false)
            {
                ItemSize = new CGSize(3610, 40),
                SectionInset = new NSEdgeInsets(60, 10, 34, 2),
                MinimumInteritemSpacing = 5,
                MinimumLineSpacing = 5
            };
            
            HistoryListTable.WantsLayer = true;
            HistoryListTable.Selectable = true;
            HistoryListTable.AllowsMultipleSelection = true;
            HistoryListTable.CollectionViewLayout = layout;
            HistoryListTable.Delegate = new HistoryViewDelegate(this);
        }

        /// <summary>
        /// Same setup as ConfigureCollectionViewTable, for the tile grid, with 162 by 152 tiles
        /// spaced 15 apart.
        /// </summary>
        private void ConfigureCollectionView()
        {
            HistoryList.RegisterClassForItem(typeof (HistoryItemController), "HistoryItem");

            NSNotificationCenter.DefaultCenter.AddObserver((NSString) "NSViewBoundsDidChangeNotification", ScrollChanged, HistoryList.EnclosingScrollView.ContentView);

            
            var layout = new LeftFlowLayout(true)
            {
                ItemSize = new CGSize(162, 152),
                SectionInset = new NSEdgeInsets(60, 7, 34, 7),
                MinimumInteritemSpacing = 15,
                MinimumLineSpacing = 15
            };
            
            HistoryList.WantsLayer = true;
            HistoryList.Selectable = true;
            HistoryList.AllowsMultipleSelection = true;
            HistoryList.CollectionViewLayout = layout;
            HistoryList.Delegate = new HistoryViewDelegate(this);
        }

        /// <summary>
        /// Reads one page of up to 20 history entries from the cache and queues a row for each new
        /// one. Called from a background task, it marks the status as loading on the main thread
        /// first.
        /// </summary>
        private void LoadInitialData(bool doContinue = false)
        {
            if (mainController.CacheManager == null)
            {
                return;
            }

            mainController.InvokeOnMainThread(() =>
            {
                mainController.SetStatusActivity(4, true);
                mainController.StatusHistory = SetStatusBar(true);
                mainController.NotifyHistoryItems(unfilteredData.Count);
            });

            // A copy of the cache is deduplicated by PageURL, keeping the first entry in cache
            // order, then ordered newest LastViewed first. Entries A(Mon), B(Wed), A(Tue) give
            // B(Wed), A(Mon).
            var items = new List<CacheItem>(mainController.CacheManager.CachedItems);
            items = items.GroupBy(n => n.PageURL)
                .Select(nl => nl.First())
                .OrderByDescending(ns => ns.LastViewed)
                .ToList();

            // With currentIndex 20 and 45 entries, the page covers indexes 20 to 39. When
            // currentIndex is at or past the end, the method returns before the final status
            // update.
            int start = currentIndex;
            int maxItems = start + 20; //get max 20 per cycle
            if (start >= items.Count)
            {
                return;
            }

            for (int i = start; i < maxItems; ++i)
            {
                if (i >= items.Count)
                {
                    break;
                }

                CacheItem cacheItem = items[i];
                HistoryItemModel model = HistoryItemsDataSource.Data.FirstOrDefault(l => l.Url == cacheItem.RefererURL);
                // An entry is skipped when a row already has its RefererURL as Url, or when its
                // RefererURL is in the ignored list that MenuClickedHistoryRemove and ClearHistory
                // fill.
                if (model == null && !ApplicationSettings.Instance.IgnoredHistoryUrls.Contains(cacheItem.RefererURL))
                {
                    // Each add is posted to the main thread, because AddItemToDatasource changes
                    // the bound list.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        mainController.BeginInvokeOnMainThread(() =>
                        {
                            AddItemToDatasource(cacheItem);
                        });
                    });
                    currentIndex++;
                }
            }

            mainController.InvokeOnMainThread(() =>
            {
                // The selection of both views is read before the sort or reload and applied again
                // afterwards.
                var selected = HistoryList.SelectionIndexes;
                var selected2 = HistoryListTable.SelectionIndexes;

                if (!doContinue)
                {
                    Sort(mainController.HistorySortOption);
                }
                else
                {
                    HistoryList.ReloadData();
                    HistoryListTable.ReloadData();
                }

                HistoryList.SelectionIndexes = selected;
                HistoryListTable.SelectionIndexes = selected2;

                mainController.SetStatusActivity(4, false);
                mainController.StatusHistory = SetStatusBar();
                mainController.NotifyHistoryItems(unfilteredData.Count);
            });
        }

        /// <summary>
        /// Builds the status text. While loading it is "Loading...". Inside a group it is the bound
        /// row count followed by " videos loaded". Otherwise it is the localized VideosVisited
        /// format filled with the bound row count.
        /// </summary>
        private string SetStatusBar(bool working = false)
        {
            if (!working && ExpandedGroup != null)
            {
                return (HistoryItemsDataSource.Data.Count.ToString() + " videos loaded");
            }

            if (!working)
            {
                return string.Format(LocExtension.GetString("VideosVisited"), HistoryItemsDataSource.Data.Count.ToString());
            }

            return ("Loading...");
        }

        /// <summary>
        /// Builds a row from a cache entry and binds it, at the top when atStart is true. It also
        /// records the row in unfilteredData. It must run on the main thread.
        /// </summary>
        private void AddItemToDatasource(CacheItem cacheItem, bool atStart = false)
        {
            var api = new TalviNiaAPI();

            var newItem = new HistoryItemModel
            {
                Title = cacheItem.Caption,
                ThumbnailUrl = cacheItem.Thumbnail,
                DurationFormatted = cacheItem.VideoLength,
                Url = cacheItem.PageURL
            };
            newItem.SiteIconUrl = api.GetWebsiteIconUrl(newItem.Url);

            if (cacheItem.FirstViewed.HasValue)
            {
                newItem.FirstViewed = Convert.ToDateTime(cacheItem.FirstViewed)
                    .ToString("dd MMM yyyy HH:mm");
            }
            else
            {
                // A missing first-view time shows "Unknown". A missing last-view time leaves
                // LastViewed unset, so Sort places that row as oldest.
                newItem.FirstViewed = "Unknown";
            }

            if (cacheItem.LastViewed.HasValue)
            {
                newItem.LastViewed = Convert.ToDateTime(cacheItem.LastViewed).ToString("dd MMM yyyy HH:mm");
            }

            newItem.OriginalItem = cacheItem;

            if (!atStart)
            {
                HistoryItemsDataSource.Data.Add(newItem);
            }
            else
            {
                HistoryItemsDataSource.Data.Insert(0, newItem);
            }

            // A new row object is added to unfilteredData unless the list already contains an
            // equal one.
            if (!unfilteredData.Contains(newItem))
            {
                unfilteredData.Add(newItem);
            }
        }

        /// <summary>
        /// Videos open in the player window and playlists in the playlist player; any other kind of
        /// row does nothing.
        /// </summary>
        public void PlayVideo(HistoryItemModel item)
        {
            if (item.IsVideo)
            {
                Helper.LaunchPlayerWindow(mainController.Storyboard, item.Url);
            }
            else if (item.IsPlaylist)
            {
                Helper.LaunchPlaylistPlayerWindow(mainController.Storyboard, item.Url, item.Title, String.Empty, item.Icon, mainController);
            }
        }

        /// <summary>
        /// Non-playlists open the save dialog for their URL; playlists go to the playlist download
        /// as a regular, not flash, download.
        /// </summary>
        public void DownloadItem(HistoryItemModel item)
        {
            if (!item.IsPlaylist)
            {
                Helper.LaunchSaveAsDialog(mainController.Storyboard, item.Url, mainController);
            }
            else
            {
                mainController.DownloadPlaylist(item.Url, item.Title, false);
            }
        }

        /// <summary>
        /// Playlists use the playlist download in flash mode; anything else is flash-downloaded as
        /// a single item.
        /// </summary>
        public void FlashDownloadItem(HistoryItemModel item)
        {
            var localItem = item;
            if (localItem.IsPlaylist)
            {
                mainController.DownloadPlaylist(localItem.Url, localItem.Title, true);
            }
            else
            {
                Helper.FlashDownloadSingleItem(localItem.Url);
            }
        }

        /// <summary>
        /// With nothing selected, it downloads the open group if that group is a playlist. With one
        /// row selected, it uses DownloadItem. With several, it sends the non-playlist rows to one
        /// save dialog, and selected playlists are skipped.
        /// </summary>
        public void MenuClickedHistoryDownload()
        {
            if (AllHistoryItemsSelected.Count == 0)
            {
                if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
                {
                    DownloadItem(ExpandedGroup);
                }

                return;
            }

            if (AllHistoryItemsSelected.Count == 1)
            {
                var local = AllHistoryItemsSelected[0];
                DownloadItem(local);
                return;
            }

            var finalItems = new List<MovieInfo>();
            foreach (var item in AllHistoryItemsSelected)
            {
                if (item.IsPlaylist)
                {
                    continue;
                }

                var newItem = new MovieInfo
                {
                    LinkUrl = item.Url,
                    VideoName = item.Title,
                    ThumnailUrl = item.ThumbnailUrl,
                    DurationFormatted = item.DurationFormatted
                };
                finalItems.Add(newItem);
            }

            if (finalItems.Count > 0)
            {
                Helper.LaunchSaveAsDialog(mainController.Storyboard, string.Empty, mainController, false, finalItems);
            }
        }

        /// <summary>
        /// Flash-downloads every selected row; playlists are sent straight to the playlist download
        /// and the rest go through FlashDownloadItem.
        /// </summary>
        public void MenuClickedHistoryFlashDownload()
        {
            foreach (var item in AllHistoryItemsSelected)
            {
                var localItem = item;
                if (localItem.IsPlaylist)
                {
                    mainController.DownloadPlaylist(localItem.Url, localItem.Title, true);
                    continue;
                }

                FlashDownloadItem(localItem);
            }
        }

        /// <summary>
        /// Removes the selected rows that have a cache entry with the same PageURL, from the cache
        /// and from every list here; rows without such an entry stay. With ignore set, each removed
        /// entry's RefererURL is added to IgnoredHistoryUrls so later loads skip it.
        /// </summary>
        public void MenuClickedHistoryRemove(bool ignore = false)
        {
            foreach (var model in AllHistoryItemsSelected)
            {
                var localModel = model;
                var item = mainController.CacheManager.CachedItems.FirstOrDefault(c => c.PageURL == localModel.Url);
                if (item != null)
                {
                    if (ignore)
                    {
                        ApplicationSettings.Instance.IgnoredHistoryUrls.Add(item.RefererURL);
                    }

                    mainController.CacheManager.CachedItems.Remove(item);

                    var unfilteredValue = unfilteredData.FirstOrDefault(h => h.Url == localModel.Url);
                    if (unfilteredValue != null)
                    {
                        unfilteredData.Remove(unfilteredValue);
                    }
                    filteredData.Remove(localModel);
                    HistoryItemsDataSource.Data.Remove(localModel);
                }
            }

            // Settings are saved only when the ignored list changed.
            if (ignore)
            {
                ApplicationSettings.Instance.Save();
            }

            AllHistoryItemsSelected.Clear();
            HistoryItemSelected = null;
            HistoryList.ReloadData();
            HistoryListTable.ReloadData();

            // The cache is saved after every removal, so the removed pages stay gone after a
            // restart.
            mainController.CacheManager.SaveCache();

            mainController.StatusHistory = SetStatusBar();
            mainController.NotifyHistoryItems(unfilteredData.Count);
        }

        /// <summary>
        /// Marks every cached page as ignored, empties and saves the cache, and resets all rows and
        /// the selection. Later cache loads skip the ignored pages.
        /// </summary>
        public void ClearHistory()
        {
            foreach (var cacheItem in mainController.CacheManager.CachedItems)
            {
                ApplicationSettings.Instance.IgnoredHistoryUrls.Add(cacheItem.RefererURL);
            }
            ApplicationSettings.Instance.Save();

            mainController.CacheManager.CachedItems.Clear();

            mainController.CacheManager.SaveCache();

            HistoryItemsDataSource.Data.Clear();
            AllHistoryItemsSelected.Clear();
            HistoryItemSelected = null;
            unfilteredData.Clear();

            HistoryList.ReloadData();
            HistoryListTable.ReloadData();

            mainController.NotifyHistoryItems(0);

            mainController.StatusHistory = SetStatusBar();
        }

        /// <summary>
        /// Shares the selected row on Facebook. When no access token is stored, it first runs the
        /// authorization window; an empty result is logged as an error and ends the call.
        /// </summary>
        public void MenuShareFacebookClicked()
        {
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
            {
                //request access token
                string requestUrl = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Facebook);
                if (string.IsNullOrEmpty(requestUrl))
                {
                    LogManager.Instance.Add(new LogItem()
                    {
                        Description = "Authorization error. The video could not be shared on Facebook.",
                        Occured = DateTime.Now,
                        Type = LogItemType.Error,
                        TaskEventType = TaskEventType.NoEvent
                    });
                    return;
                }

                // The returned URL goes to FacebookIntegrationHelper.ProcessToken. The token is
                // checked again below, so a failed exchange ends without posting.
                FacebookIntegrationHelper.ProcessToken(requestUrl);
            }

            if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
            {
                return;
            }

            PostToFacebook();
        }

        /// <summary>
        /// Opens the post window for the selected row's page URL and logs the outcome. It needs
        /// HistoryItemSelected and its OriginalItem to be set.
        /// </summary>
        private void PostToFacebook()
        {
            bool result = Helper.LaunchPostToFacebookWindow(mainController.Storyboard, HistoryItemSelected.OriginalItem.PageURL);
            if (result)
            {
                LogManager.Instance.Add(new LogItem()
                {
                    Description = LocExtension.GetString("FacebookMessagePostedNotification"),
                    Occured = DateTime.Now,
                    Type = LogItemType.Information,
                    TaskEventType = TaskEventType.NoEvent
                });
            }
            else
            {
                LogManager.Instance.Add(new LogItem()
                {
                    Description = "Item was not posted on Facebook.",
                    Occured = DateTime.Now,
                    Type = LogItemType.Error,
                    TaskEventType = TaskEventType.NoEvent
                });
            }
        }

        /// <summary>
        /// Reads LastViewed back with the same pattern and current culture used to write it. Values
        /// that do not parse, including "Unknown" and unset ones, become DateTime.MinValue and sort
        /// as oldest.
        /// </summary>
        private static DateTime ParseViewedDate(HistoryItemModel item)
        {
            DateTime date;
            return DateTime.TryParseExact(item.LastViewed, "dd MMM yyyy HH:mm", CultureInfo.CurrentCulture, DateTimeStyles.None, out date)
                ? date
                : DateTime.MinValue;
        }

        /// <summary>
        /// Sorts a copy of the bound rows and rebinds it, then reloads both views. Unknown options
        /// fall back to newest first. Name sorts use the default string comparer.
        /// </summary>
        public void Sort(SortOption option)
        {
            var items = new List<HistoryItemModel>(HistoryItemsDataSource.Data);

            switch (option)
            {
                case SortOption.SortByNameAscending:
                    items = items.OrderBy(s => s.Title).ToList();
                    break;
                case SortOption.SortByNameDescending:
                    items = items.OrderByDescending(s => s.Title).ToList();
                    break;
                case SortOption.SortByDateAddedAscending:
                    items = items.OrderBy(ParseViewedDate).ToList();
                    break;
                case SortOption.SortByDateAddedDescending:
                    items = items.OrderByDescending(ParseViewedDate).ToList();
                    break;
                default:
                    items = items.OrderByDescending(ParseViewedDate).ToList();
                    break;
            }

            HistoryItemsDataSource.Data = items;
            HistoryList.ReloadData();
            HistoryListTable.ReloadData();
        }

        /// <summary>
        /// Shares on Twitter in the same way as the Facebook share. When no token is stored, it
        /// exchanges the authorization URL for an access token and secret, then saves both.
        /// </summary>
        public void MenuShareTwitterClicked()
        {
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
            {
                //request access token
                string requestUrl = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Twitter);
                if (string.IsNullOrEmpty(requestUrl))
                {
                    LogManager.Instance.Add(new LogItem()
                    {
                        Description = "Authorization error. The video could not be shared on Twitter.",
                        Occured = DateTime.Now,
                        Type = LogItemType.Error,
                        TaskEventType = TaskEventType.NoEvent
                    });
                    return;
                }

                var integrationHelper = new TwitterIntegrationHelper(new HMACryptor());
                var tokenSecret = string.Empty;
                // The token secret comes back through the out parameter and is stored next to the
                // token.
                var accessToken = integrationHelper.GetAccessToken(requestUrl, out tokenSecret);

                ApplicationSettings.Instance.TwitterAccessToken = accessToken;
                ApplicationSettings.Instance.TwitterTokenSecret = tokenSecret;
                ApplicationSettings.Instance.Save();
            }

            if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
            {
                return;
            }

            PostToTwitter();
        }

        /// <summary>
        /// Opens the post window for the selected row's page URL. Only a successful post is logged.
        /// </summary>
        private void PostToTwitter()
        {
            bool result = Helper.LaunchPostToTwitterWindow(mainController.Storyboard, HistoryItemSelected.OriginalItem.PageURL, false);
            if (result)
            {
                LogManager.Instance.Add(new LogItem()
                {
                    Description = LocExtension.GetString("TwitterMessagePostedNotification"),
                    Occured = DateTime.Now,
                    Type = LogItemType.Information,
                    TaskEventType = TaskEventType.NoEvent
                });
            }
        }

        /// <summary>
        /// Applies the keyword from the main controller as a case-insensitive title match, via
        /// ToLower. Inside a group it filters fullList; outside a group it filters the history list
        /// and keeps a snapshot for FilterHistoryItems.
        /// </summary>
        public void StartSearch()
        {
            AllHistoryItemsSelected.Clear();
            HistoryItemSelected = null;

            var filteredList = new List<HistoryItemModel>();

            if (ExpandedGroup != null)
            {
                if (!string.IsNullOrEmpty(mainController.HistoryKeywords))
                {
                    filteredList = fullList.Where(i => i.Title.ToLower().Contains(mainController.HistoryKeywords.ToLower())).ToList();
                }
                else
                {
                    filteredList = new List<HistoryItemModel>(fullList);
                }
            }
            else
            {
                // An empty keyword outside a group clears the snapshot, rebinds the full list and
                // reapplies the type filter.
                if (string.IsNullOrEmpty(mainController.HistoryKeywords))
                {
                    var list = new List<HistoryItemModel>();
                    filteredData.Clear();

                    //restore full list
                    list.AddRange(unfilteredData);
                    ReloadListDatasource(list);

                    FilterHistoryItems();

                    return;
                }

                // The base is the bound list when no unfiltered rows exist, otherwise a copy of
                // unfilteredData. The base is stored as the snapshot before the type filter and
                // the keyword filter are applied.
                filteredList = (unfilteredData.Count == 0) ? HistoryItemsDataSource.Data : new List<HistoryItemModel>(unfilteredData);

                filteredData.Clear();
                filteredData.AddRange(filteredList);

                filteredList = GetListFilteredByType(filteredList);

                filteredList = filteredList.Where(i => i.Title.ToLower().Contains(mainController.HistoryKeywords.ToLower())).ToList();
            }

            ReloadListDatasource(filteredList);
        }
    }
}
