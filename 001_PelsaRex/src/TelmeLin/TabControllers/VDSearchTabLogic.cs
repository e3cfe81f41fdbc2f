/*
 * Runs the search tab of a macOS window: it picks which sites to query, runs one background search
 * per site, merges the results into a shared data source, and shows them in a tile view and a
 * table view. StartSearch resets or advances the paging state, then starts PerformSearch tasks
 * that write results, paging tokens and per-kind lists into fields of this class. Finished work is
 * handed to the main thread through the main controller for sorting, reloading and status updates.
 * ExpandGroup and BackClicked switch between the plain result list and the items of one playlist
 * or channel, keeping buffers so each view can be restored. Selection drives downloading,
 * following as feeds, copying links and sharing.
 */
using System;
using System.Collections.Generic;
using TelmeLin.CollectionViews.SearchSites;
using System.Threading.Tasks;
using VD.Core.TalviNia;
using System.Linq;
using VD.Core.Common;
using VD.Mac.TableViews.Search;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Search;
using AppKit;
using Foundation;
using System.Collections.ObjectModel;
using VD.Core.Enums;
using VD.Core.Models;
using CoreGraphics;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Feeds;
using VD.Core.Settings;
using static TelmeLin.Common.FunctionalityManagementCore;
using System.Collections.Specialized;

namespace TelmeLin.TabControllers
{
    /// <summary>
    /// Holds all search-tab state: results, selection, paging offsets and tokens, the expanded
    /// group, and the buffers used for back and forward. Methods are called from the UI and from
    /// worker tasks, and UI updates go through mainController.
    /// </summary>
    public class VDSearchTabLogic
    {
        /// <summary>
        /// Owner window controller: receives status text, layout changes, button toggles and
        /// download or feed requests, and provides main-thread dispatch.
        /// </summary>
        private readonly VDMainController mainController;

        /// <summary>
        /// Text box whose StringValue becomes the keywords of a new search; it is also used to
        /// reach the main thread on network events.
        /// </summary>
        private readonly VDSearchBox SearchTerm;
        /// <summary>
        /// Backing list of the site picker; entries with Selected set decide which sites
        /// FillSelectedSites queries.
        /// </summary>
        private readonly SearchSiteDataSource searchSitesDatasource;

        /// <summary>
        /// Every item of the last search inside a group when it was clamped; a later page is taken
        /// from here instead of from the API.
        /// </summary>
        private List<SearchResultModel> expandedPool = new List<SearchResultModel>();
        /// <summary>
        /// Snapshot of the displayed results taken after each PerformSearch, under
        /// searchResultsLock.
        /// </summary>
        private List<SearchResultModel> fullList = new List<SearchResultModel>();
        /// <summary>
        /// Keywords of the last new search, reused when a further page is requested, since the box
        /// may have changed by then.
        /// </summary>
        private string lastKeywords = string.Empty;

        /// <summary>
        /// Site entries frozen at the start of a new search, so further pages query the same sites
        /// even if the picker changed.
        /// </summary>
        private readonly List<APISite> lastSearchedSites = new List<APISite>();
        /// <summary>
        /// Site entries built from the picker by FillSelectedSites, with playlist and channel
        /// variants added as renamed clones.
        /// </summary>
        private readonly List<APISite> selectedSearchSites = new List<APISite>();
        /// <summary>
        /// Guards the result loop and the fullList snapshot while several PerformSearch tasks run
        /// at once.
        /// </summary>
        private readonly object searchResultsLock = new object();

        /// <summary>
        /// Manages displaying of the number of found items in the status bar.
        /// </summary>
        /// <param name="itemsNumber"></param>
        /// <remarks>Defaults to "-1" to have the function use the number of items in the <see cref="SearchDatasource"/>,
        /// but can be explicitly provided.</remarks>
        public void SetStatusBar(int itemsNumber = -1)
        {
            // Example: itemsNumber -1 with 12 rows gives 12; itemsNumber 7 gives 7; with no data
            // source yet, _f below forces 0 in both cases.
            int _count = 0;
            if (SearchDatasource != null && itemsNumber == -1)
            {
                _count = SearchDatasource.Data.Count;
            }
            else if (itemsNumber != -1)
            {
                _count = itemsNumber;
            }
            int _f = SearchDatasource == null ? 0 : _count;
            mainController.StatusSearch = string.Format(VD.Core.Localization.LocExtension.GetString("SearchResultsFound"), _f.ToString());
        }

        /// <summary>
        /// Enables or disables an item of the search context menu. With nothing selected every item
        /// is off; Follow is on only while at least one selected group has no matching feed.
        /// </summary>
        public bool ValidateMenuItem(NSMenuItem item)
        {
            // Items at positions 5 and 6 are hidden each time any item is validated, whatever item
            // is asked about.
            item.Menu.ItemAt(5).Hidden = true;
            item.Menu.ItemAt(6).Hidden = true;

            if (AllSearchResultsSelected.Count == 0)
                return false;

            switch (item.Identifier)
            {
                case "mnuSearchPlay":
                    return !AllSearchResultsSelected[0].IsChannel;
                case "mnuSearchFollow":
                    item.Title = VD.Core.Localization.LocExtension.GetString("FollowButton");
                    // Only groups can be followed; a group counts as followed when a feed's
                    // OriginalUrl equals its PageUrl.
                    var selGroups = AllSearchResultsSelected.Where(s => s.IsGroup);
                    if (selGroups == null || selGroups.ToList().Count == 0)
                        return false;
                    int _f = 0;
                    foreach (SearchResultModel group in selGroups)
                    {
                        if (FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == group.PageUrl) != null)
                            _f++;
                    }
                    // Example: three selected groups with two followed gives _f 2 of 3, so Follow
                    // stays enabled; with all three followed the title turns to the subscribed
                    // text and the item is disabled.
                    if (_f == selGroups.ToList().Count)
                    {
                        item.Title = VD.Core.Localization.LocExtension.GetString("Subscribed");
                        return false;
                    }
                    else
                        return true;
                case "mnuSearchFlashDownload":
                    return !AllSearchResultsSelected[0].IsChannel;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Builds a new APISite from the listed fields, so a variant title can be set without
        /// changing the site object held by the picker.
        /// </summary>
        private APISite CloneSite(APISite site)
        {
            return new APISite()
            {
                domains = site.domains,
                isAdult = site.isAdult,
                isPlaylistSearchable = site.isPlaylistSearchable,
                isSearchable = site.isSearchable,
                isUserSearchable = site.isUserSearchable,
                logos = site.logos,
                rating = site.rating,
                title = site.title
            };
        }

        /// <summary>
        /// Rebuilds selectedSearchSites from the picker and the controller's type filters. Each
        /// selected site can yield up to three entries: the site itself, a clone titled with "
        /// playlists" if playlist-searchable, and a clone titled with " channels" if
        /// user-searchable. PerformSearch reads these suffixes back to choose the search type, so
        /// the title text is the only thing that carries the type.
        /// </summary>
        private void FillSelectedSites()
        {
            selectedSearchSites.Clear();
            // ToList copies the picker data before filtering, so the loop works on a snapshot.
            foreach (var site in searchSitesDatasource.Data.ToList().Where(s => s.Selected))
            {
                if (mainController.SearchVideos || mainController.SearchAll)
                {
                    selectedSearchSites.Add(site.SourceSite);
                }
                if (mainController.SearchPlaylists || mainController.SearchAll)
                {
                    if (site.SourceSite.isPlaylistSearchable)
                    {
                        APISite _playListSite = CloneSite(site.SourceSite);
                        _playListSite.title = _playListSite.title + " playlists";
                        selectedSearchSites.Add(_playListSite);
                    }
                }
                if (mainController.SearchChannels || mainController.SearchAll)
                {
                    if (site.SourceSite.isUserSearchable)
                    {
                        APISite _playListSite = CloneSite(site.SourceSite);
                        _playListSite.title = _playListSite.title + " channels";
                        selectedSearchSites.Add(_playListSite);
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the displayed results. A copy is sorted on a worker task, then swapped into the
        /// data source and both views are reloaded on the main thread. With no rows it does
        /// nothing.
        /// </summary>
        public void Sort(SortOption option)
        {
            if (SearchDatasource.Data.Count == 0)
                return;

            // Copy taken on the calling thread so the worker sorts its own list, not the live
            // data.
            List<SearchResultModel> records = new List<SearchResultModel>(SearchDatasource.Data);

            Task.Run(() =>
            {
                switch (option)
                {
                    case SortOption.Title_A_to_Z:
                        records = records.OrderBy(s => s.Title).ToList();
                        break;
                    case SortOption.Title_Z_to_A:
                        records = records.OrderByDescending(s => s.Title).ToList();
                        break;
                    case SortOption.UploadDate_Oldest:
                        records = records.OrderBy(s => s.Published).ToList();
                        break;
                    case SortOption.UploadDate_Newest:
                        records = records.OrderByDescending(s => s.Published).ToList();
                        break;
                    // TypeDescending and the default both use DefaultSortOrder, the arrival order
                    // stamped in PerformSearch, which restores the order the API returned.
                    case SortOption.TypeDescending:
                        records = records.OrderBy(s => s.DefaultSortOrder).ToList();
                        break;
                    default:
                        records = records.OrderBy(s => s.DefaultSortOrder).ToList();
                        break;
                }

                mainController.InvokeOnMainThread(() =>
                {
                    SearchDatasource.Data = records;
                    SearchList.ReloadData();
                    SearchListTable.ReloadData();
                    SetStatusBar();
                    mainController.NotifySearchItems(SearchDatasource.Data.Count);
                });
            });
        }

        /// <summary>
        /// Clears results and selection, reloads both views, resets the status and item count, and
        /// empties the search box.
        /// </summary>
        public void ClearSearchItems()
        {
            AllSearchResultsSelected.Clear();
            SearchResultSelected = null;
            SearchDatasource.Data.Clear();
            SearchList.ReloadData();
            SearchListTable.ReloadData();
            SetStatusBar();
            mainController.NotifySearchItems(SearchDatasource.Data.Count);
            mainController.ToggleContentClearedMessage(false, false);
            SearchTerm.StringValue = string.Empty;
        }

        /// <summary>
        /// Starts a new search, or with doContinue fetches the next page of the current one.
        /// startOver drops the cached per-kind lists; scrollAction and reload stop a search from
        /// inside a group from leaving that group first. When startOver and doContinue are both
        /// false and no group is open, the matching cached per-kind list is shown without calling
        /// the API.
        /// </summary>
        public void StartSearch(bool doContinue = false, bool startOver = true, bool scrollAction = false, bool reload = false)
        {
            mainController.ToggleContentClearedMessage(true, false);

            // A search typed while a group's results are shown first returns to the plain list;
            // scrolling for more items or reloading keeps the group.
            if (ExpandedGroup != null && SearchFromInsideGroup)
            {
                if (!scrollAction && !reload)
                {
                    BackClicked();
                }
            }

            if (!startOver && ExpandedGroup == null && !doContinue)
            {
                // Cached-list path: the list for the active filter replaces the displayed data and
                // is sorted, so switching filters needs no new request.
                if (mainController.SearchChannels && listOnlyChannels.Count > 0)
                {
                    SearchDatasource.Data.Clear();
                    SearchList.ReloadData();
                    SearchListTable.ReloadData();
                    SearchDatasource.Data.AddRange(listOnlyChannels);
                    Sort(mainController.SearchSortOption);
                    return;
                }
                else if (mainController.SearchPlaylists && listOnlyPlaylists.Count > 0)
                {
                    SearchDatasource.Data.Clear();
                    SearchList.ReloadData();
                    SearchListTable.ReloadData();
                    SearchDatasource.Data.AddRange(listOnlyPlaylists);
                    Sort(mainController.SearchSortOption);
                    return;
                }
                else if (mainController.SearchAll)
                {
                    if (listOnlyVideos.Count > 0 && listOnlyChannels.Count > 0 && listOnlyPlaylists.Count > 0)
                    {
                        SearchDatasource.Data.Clear();
                        SearchList.ReloadData();
                        SearchListTable.ReloadData();
                        SearchDatasource.Data.AddRange(listOnlyVideos);
                        SearchDatasource.Data.AddRange(listOnlyPlaylists);
                        SearchDatasource.Data.AddRange(listOnlyChannels);
                        Sort(mainController.SearchSortOption);
                        return;
                    }
                }
                else if (mainController.SearchVideos && listOnlyVideos.Count > 0)
                {
                    SearchDatasource.Data.Clear();
                    SearchList.ReloadData();
                    SearchListTable.ReloadData();
                    SearchDatasource.Data.AddRange(listOnlyVideos);
                    Sort(mainController.SearchSortOption);
                    return;
                }
            }

            // Clears the cached lists that the coming search will refill: all three on a fresh or
            // all-kinds search, otherwise only the list of the active kind.
            if ((mainController.SearchAll) || startOver)
            {
                listOnlyVideos.Clear();
                listOnlyChannels.Clear();
                listOnlyPlaylists.Clear();
            }
            else if (mainController.SearchVideos)
            {
                listOnlyVideos.Clear();
            }
            else if (mainController.SearchPlaylists)
            {
                listOnlyPlaylists.Clear();
            }
            else if (mainController.SearchChannels)
            {
                listOnlyChannels.Clear();
            }

            mainController.SetStatusActivity(1u, true);

            mainController.OnSearchStarted();
            // A further page keeps the keywords of the search that started it.
            string keywords = lastKeywords;


            List<Task> tasks = new List<Task>();

            if (!doContinue)
            {
                // New search: rebuild the site list, capture the keywords, clear results and
                // selection, and reset the offset and page token before any task starts.
                FillSelectedSites();

                keywords = lastKeywords = SearchTerm.StringValue;

                SearchDatasource.Data.Clear();
                SearchList.ReloadData();
                SearchListTable.ReloadData();
                AllSearchResultsSelected.Clear();
                SearchResultSelected = null;

                startSearchIndex = 0;
                nextPageToken = string.Empty;
                lastSearchedSites.Clear();
                // Later pages query these sites, not the picker's current state.
                lastSearchedSites.AddRange(selectedSearchSites);

                SetStatusBar();
            }
            else
            {
                // A further page starts one page size on, for every site entry alike.
                startSearchIndex += SearchPageSize;
            }

            // Inside a group a single task fetches that group's items by its GroupId; otherwise
            // one task runs per site entry, all at once.
            if (ExpandedGroup != null)
            {
                //Search inside group
                Task performTask = new Task(() =>
                {
                    PerformSearch(ExpandedGroup.Site, keywords, ExpandedGroup.GroupId, doContinue);
                });
                performTask.Start();
                tasks.Add(performTask);
            }
            else
            {
                // The foreach variable is fresh each iteration, so each task's lambda searches its
                // own site.
                foreach (var selectedSite in lastSearchedSites)
                {
                    Task performTask = new Task(() =>
                    {
                        PerformSearch(selectedSite, keywords, string.Empty, doContinue);
                    });

                    performTask.Start();
                    tasks.Add(performTask);
                }
            }

            // Runs once every site task has finished, then on the main thread stops the activity
            // indicator, sets the layout for the list or the group view, and shows the
            // empty-results message when no row came back.
            Task.WhenAll(tasks).ContinueWith((obj) =>
            {
                mainController.BeginInvokeOnMainThread(() =>
                {
                    mainController.SetStatusActivity(1u, false);

                    if (ExpandedGroup == null)
                    {
                        //Common search
                        mainController.ToggleSearchOptions(true);
                        mainController.SetExpandedLayoutSearch(ExpandedLayout.ListAndOptions);
                    }
                    else
                    {
                        mainController.SetExpandedLayoutSearch(ExpandedLayout.Expanded);
                    }

                    bool _noFound = SearchDatasource.Data.Count == 0;

                    mainController.ToggleContentClearedMessage(!_noFound, true);
                });
            });
        }

        /// <summary>
        /// Group whose items are shown; null means the plain result list is shown.
        /// </summary>
        public SearchResultModel ExpandedGroup { get; private set; }

        /// <summary>
        /// Group left by BackClicked; ForwardClicked reopens it.
        /// </summary>
        public SearchResultModel ForwardGroup { get; private set; }

        /// <summary>
        /// Results of the current search split by kind, filled only outside a group, so StartSearch
        /// can switch filters without a request.
        /// </summary>
        private List<SearchResultModel> listOnlyVideos = new List<SearchResultModel>();

        private List<SearchResultModel> listOnlyPlaylists = new List<SearchResultModel>();

        private List<SearchResultModel> listOnlyChannels = new List<SearchResultModel>();

        /// <summary>
        /// Rows of the group at the moment BackClicked left it, used by ForwardClicked to show them
        /// again without searching.
        /// </summary>
        private List<SearchResultModel> forwardGroupCache = new List<SearchResultModel>();

        /// <summary>
        /// Set after PerformSearch has called the API at least once; a page taken from expandedPool
        /// does not set it.
        /// </summary>
        public bool AtLeastOneSearchPerformed { get; private set; }

        /// <summary>
        /// The views are stored before the Configure methods, which use them. SetStatusBar runs
        /// before SearchDatasource exists, so the status starts at zero. Site loading is started
        /// without awaiting; its continuation runs only on a fault and does nothing.
        /// </summary>
        public VDSearchTabLogic(VDMainController controller, VDSearchBox txtSearchCriteria, NSCollectionView tilesList, NSCollectionView tilesListTable)
        {
            mainController = controller;
            SearchList = tilesList;
            SearchListTable = tilesListTable;
            SearchTerm = txtSearchCriteria;

            NetworkManager.Instance.InternetConnectionAvailableEvent += OnInternetConnectionAvailable;
            NetworkManager.Instance.InternetConnectionUnavailableEvent += OnInternetConnectionUnavailable;

            searchSitesDatasource = new SearchSiteDataSource(mainController.SearchSitesCollectionView);

            SetStatusBar(-1);

            ConfigureCollectionView();
            ConfigureTableCollectionView();
            ConfigureSearchSitesCollectionView();
            _ = LoadSearchableSites().ContinueWith(obj =>
            {

            }, TaskContinuationOptions.OnlyOnFaulted);

            SearchDatasource = new SearchResultDataSource(SearchList, SearchListTable);
            mainController.NotifySearchItems(SearchDatasource.Data.Count);

            // Every change to the selection list re-marks the visible items, see
            // AllSearchResultsSelected_CollectionChanged.
            AllSearchResultsSelected.CollectionChanged += AllSearchResultsSelected_CollectionChanged;
        }

        /// <summary>
        /// Multi-selection of result rows; many actions read index 0 as the item that decides the
        /// action kind.
        /// </summary>
        public ObservableCollection<SearchResultModel> AllSearchResultsSelected { get; } = new ObservableCollection<SearchResultModel>();

        private SearchResultModel searchResultSelected;
        /// <summary>
        /// Single selected result used by sharing; each set notifies the controller.
        /// </summary>
        public SearchResultModel SearchResultSelected
        {
            get { return searchResultSelected; }
            set
            {
                searchResultSelected = value;
                mainController.OnSearchSelectionChange();
            }
        }

        /// <summary>
        /// Re-marks each item controller of the active view as selected when its result is in
        /// AllSearchResultsSelected. Items not created yet come back null and are skipped. Matching
        /// is by reference, so a new model object with equal data is not counted.
        /// </summary>
        private void AllSearchResultsSelected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            nint count = 0;

            if (ApplicationSettings.Instance.ViewModeSearch == ExplorerMode.Cards)
            {
                count = SearchList.GetNumberOfItems(0);
                for (int i = 0; i < count; i++)
                {
                    var item = SearchList.ItemAtIndex(i) as SearchItemController;
                    if (item != null)
                    {
                        var _s = AllSearchResultsSelected.FirstOrDefault(r => r == item.Search);
                        item.Selected = _s != null;
                    }
                }
            }
            else
            {
                count = SearchListTable.GetNumberOfItems(0);
                for (int i = 0; i < count; i++)
                {
                    var item = SearchListTable.ItemAtIndex(i) as SearchItemTableController;
                    if (item != null)
                    {
                        var _s = AllSearchResultsSelected.FirstOrDefault(r => r == item.Search);
                        item.Selected = _s != null;
                    }
                }
            }
        }

        public NSCollectionView SearchList { get; private set; }

        public NSCollectionView SearchListTable { get; private set; }

        public SearchResultDataSource SearchDatasource { get; set; }

        /// <summary>
        /// Called when a site is ticked or unticked in the picker. If the untick left no site
        /// selected, the site is ticked again, so at least one stays selected. With no results
        /// shown, the controller is told a search is starting.
        /// </summary>
        public void SearchSiteToggle(SearchSiteModel model)
        {
            if (!model.Selected)
            {
                //prevent to uncheck all sites
                var _co = searchSitesDatasource.Data.ToList().Where(s => s.Selected).ToList();
                if (_co == null || _co.Count == 0)
                    model.Selected = true;
            }
            if (SearchDatasource.Data.Count == 0)
            {
                mainController.OnSearchStarted();
            }
        }

        /// <summary>
        /// Opens the playlist player for the result's link, title, source and icon.
        /// </summary>
        public void PlayPlaylist(SearchResultModel model)
        {
            Helper.LaunchPlaylistPlayerWindow(mainController.Storyboard, model.OriginalMovieInfo.LinkUrl,
               model.Title, model.Source, model.Icon, mainController);
        }

        /// <summary>
        /// Plays the first selected result if it is not a channel; with nothing playable selected,
        /// plays the open group only when it is a playlist.
        /// </summary>
        public void PlayExpandedGroup()
        {
            if (AllSearchResultsSelected.Count > 0 && AllSearchResultsSelected[0].IsChannel == false)
            {
                PlayVideo(AllSearchResultsSelected[0]);
                return;
            }

            if (ExpandedGroup == null || ExpandedGroup.IsPlaylist == false)
                return;
            PlayPlaylist(ExpandedGroup);
        }

        /// <summary>
        /// True when any selected site in the picker supports playlist search.
        /// </summary>
        public bool MaySearchPlaylists
        {
            get
            {
                var _co = searchSitesDatasource.Data.ToList().Where(s => s.Selected && s.Site.isPlaylistSearchable).ToList();
                if (_co != null && _co.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// True when any selected site in the picker supports user or channel search.
        /// </summary>
        public bool MaySearchChannels
        {
            get
            {
                var _co = searchSitesDatasource.Data.ToList().Where(s => s.Selected && s.Site.isUserSearchable).ToList();
                if (_co != null && _co.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Fetches the supported sites on a worker thread, keeps the searchable ones, and orders
        /// them by rating, highest first.
        /// </summary>
        private async Task<List<VD.Core.TalviNia.APISite>> GetSearchableSites()
        {
            return await Task.Run(() =>
            {
                var sites = (from site in new TalviNiaAPI().GetSupportedSites()
                             where site.isSearchable
                             orderby site.rating descending
                             select site).ToList();

                return sites.ToList();
            });
        }

        /// <summary>
        /// Download from the menu. With nothing selected, an open playlist group is downloaded.
        /// With one item, DownloadSingleItem handles it. If the first selected item is a playlist,
        /// every selected item is sent as a playlist download, after a feature check. Otherwise
        /// every non-playlist item goes into one save-as dialog; more than 3 items need the batch
        /// feature.
        /// </summary>
        public void MenuDownloadClicked()
        {
            if (AllSearchResultsSelected.Count == 0)
            {
                //no item selected => group expanded clicked
                if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
                {
                    DownloadSingleItem(ExpandedGroup);
                }
                return;
            }

            if (AllSearchResultsSelected.Count == 1)
            {
                DownloadSingleItem(AllSearchResultsSelected[0]);
                return;
            }

            if (AllSearchResultsSelected[0].IsPlaylist)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.PlaylistDownload, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.PlaylistDownload, null);
                    return;
                }
                foreach (SearchResultModel model in AllSearchResultsSelected)
                {
                    mainController.DownloadPlaylist(model.PageUrl, model.Title, true);
                }
                return;
            }

            List<MovieInfo> ll = new List<MovieInfo>();
            foreach (SearchResultModel model in AllSearchResultsSelected)
            {
                // Results without API data get a MovieInfo built from the row fields.
                MovieInfo movieInfo = (model.OriginalMovieInfo == null) ? SearchResultToMovieInfo(model) : model.OriginalMovieInfo;
                if (!model.IsPlaylist)
                    ll.Add(movieInfo);
            }
            if (ll.Count > 0)
            {
                // Example: five selected videos gives ll.Count 5 > 3, so without the batch feature
                // the warning shows and nothing is downloaded.
                if (ll.Count > 3)
                {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Over3BatchDownloads, false))
                    {
                        Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3BatchDownloads, null);
                        return;
                    }
                }
                Helper.LaunchSaveAsDialog(mainController.Storyboard, string.Empty, this.mainController, false, ll, "");
            }
        }

        /// <summary>
        /// Builds a MovieInfo from the row's link, thumbnail, duration, title, group id and channel
        /// flag.
        /// </summary>
        private MovieInfo SearchResultToMovieInfo(SearchResultModel model)
        {
            return new MovieInfo
            {
                LinkUrl = model.PageUrl,
                ThumnailUrl = model.ThumbnailUrl,
                DurationFormatted = model.DurationFormatted,
                VideoName = model.Title,
                GroupID = model.GroupId,
                IsUser = model.IsChannel,
            };
        }

        /// <summary>
        /// A playlist group goes to the playlist downloader with false as the third argument;
        /// anything else opens the save-as dialog for its link.
        /// </summary>
        public void DownloadSingleItem(SearchResultModel item)
        {
            if (item.IsGroup && item.IsPlaylist)
            {
                mainController.DownloadPlaylist(item.PageUrl, item.Title, false);
                return;
            }

            Helper.LaunchSaveAsDialog(mainController.Storyboard, item.OriginalMovieInfo.LinkUrl, mainController);
        }

        /// <summary>
        /// Downloads the selection if there is one; otherwise the open group, only when it is a
        /// playlist.
        /// </summary>
        public void DownloadExpandedGroup()
        {
            if (AllSearchResultsSelected.Count > 0)
            {
                MenuDownloadClicked();
            }
            else
            {
                //no item selected => group expanded clicked
                if (ExpandedGroup == null || ExpandedGroup.IsPlaylist == false)
                    return;
                DownloadSingleItem(ExpandedGroup);
            }
        }

        /// <summary>
        /// Quick download from the menu, without the save-as dialog for a batch. With several items
        /// selected, each playlist is started right away on its own, and the other items are
        /// batched into AddMultipleDownloads, with the same more-than-3 feature check.
        /// </summary>
        public void MenuFlashDownloadClicked()
        {
            if (AllSearchResultsSelected.Count == 0)
            {
                //no item selected => group expanded clicked
                if (ExpandedGroup != null && ExpandedGroup.IsPlaylist)
                {
                    mainController.DownloadPlaylist(ExpandedGroup.PageUrl, ExpandedGroup.Title, true);
                }
                return;
            }

            if (AllSearchResultsSelected.Count == 1)
            {
                if (AllSearchResultsSelected[0].IsPlaylist)
                {
                    FlashDownloadSingleGroup(AllSearchResultsSelected[0]);
                }
                else
                {
                    FlashDownloadSingleItem(AllSearchResultsSelected[0]);
                }
                return;
            }

            List<MovieInfo> ll = new List<MovieInfo>();
            foreach (SearchResultModel model in AllSearchResultsSelected)
            {
                MovieInfo movieInfo = (model.OriginalMovieInfo == null) ? SearchResultToMovieInfo(model) : model.OriginalMovieInfo;
                // Playlists start inside the loop, so they are already queued even when the batch
                // check below stops the videos.
                if (model.IsPlaylist)
                    FlashDownloadSingleGroup(model);
                else
                    ll.Add(movieInfo);
            }
            if (ll.Count > 0)
            {
                if (ll.Count > 3)
                {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Over3BatchDownloads, false))
                    {
                        Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3BatchDownloads, null);
                        return;
                    }
                }
                Helper.AddMultipleDownloads(ll, "");
            }
        }

        /// <summary>
        /// Starts a playlist download for the group's link with true as the third argument.
        /// </summary>
        public void FlashDownloadSingleGroup(SearchResultModel g)
        {
            mainController.DownloadPlaylist(g.OriginalMovieInfo.LinkUrl, g.Title, true);
        }

        /// <summary>
        /// Clears the selected state of every created tile item; the selection list itself is left
        /// as is.
        /// </summary>
        public void DeselectAllInTiles()
        {
            nint count = SearchList.GetNumberOfItems(0);
            for (int i = 0; i < count; i++)
            {
                var item = SearchList.ItemAtIndex(i) as SearchItemController;
                if (item != null)
                {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Clears the selected state of every created table item; the selection list itself is left
        /// as is.
        /// </summary>
        public void DeselectAllInTable()
        {
            nint count = SearchListTable.GetNumberOfItems(0);
            for (int i = 0; i < count; i++)
            {
                var item = SearchListTable.ItemAtIndex(i) as SearchItemTableController;
                if (item != null)
                {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Uses the API link when present, otherwise the row's page URL.
        /// </summary>
        public void FlashDownloadSingleItem(SearchResultModel item)
        {
            Helper.FlashDownloadSingleItem(item.OriginalMovieInfo == null ? item.PageUrl : item.OriginalMovieInfo.LinkUrl);
        }

        /// <summary>
        /// Puts the link of each selected result on the general pasteboard, each with a trailing
        /// newline, as separate string objects.
        /// </summary>
        public void MenuCopyURLClicked()
        {
            List<NSString> l = new List<NSString>();
            foreach (SearchResultModel item in AllSearchResultsSelected)
            {
                l.Add(new NSString(item.OriginalMovieInfo.LinkUrl + "\n"));
            }

            // Copy to the clipboard
            NSPasteboard.GeneralPasteboard.ClearContents();
            // ClearContents must come first, since NSPasteboard rejects writes made without
            // clearing.
            NSPasteboard.GeneralPasteboard.WriteObjects(l.ToArray());
        }

        /// <summary>
        /// Follows one group; the feed-count check also runs again in FollowGroups.
        /// </summary>
        public void FollowGroup(SearchResultModel item)
        {
            // At 3 or more existing feeds, following needs the feeds feature.
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Over3Feeds, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3Feeds, null);
                    return;
                }
            }
            List<MovieInfo> ll = new List<MovieInfo>
            {
                item.OriginalMovieInfo
            };
            FollowGroups(ll);
        }

        /// <summary>
        /// Removes the feed of the open group, if any.
        /// </summary>
        public void UnFollowExpandedGroup()
        {
            if (ExpandedGroup == null)
                return;
            UnfollowGroup(ExpandedGroup);
        }

        /// <summary>
        /// Finds the feed whose OriginalUrl equals the result's PageUrl, removes it and saves; a
        /// null item or an unfollowed group does nothing.
        /// </summary>
        public void UnfollowGroup(SearchResultModel item)
        {
            if (item == null)
            {
                return;
            }
            FeedDescription feedDescription = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == item.PageUrl);
            if (feedDescription == null)
            {
                return;
            }
            FeedsManager.Instance.FeedDescriptions.Remove(feedDescription);
            FeedsManager.Instance.Save();
        }

        /// <summary>
        /// Same feature check as FollowGroups, then follows the open group.
        /// </summary>
        public void FollowExpandedGroup()
        {
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Over3Feeds, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3Feeds, null);
                    return;
                }
            }
            if (ExpandedGroup == null)
                return;
            List<MovieInfo> ll = new List<MovieInfo> { ExpandedGroup.OriginalMovieInfo };
            FollowGroups(ll);
        }

        /// <summary>
        /// Turns groups into feed subscriptions and passes them to the controller in one AddFeeds
        /// call. Items already followed and items that are not groups are skipped. The feed URL is
        /// built from the link's host and the GroupID; a host with no branch gets an empty URL but
        /// is still added. The subscription type sent is that of the last group handled: for a
        /// channel then a playlist, both go as Playlist.
        /// </summary>
        public void FollowGroups(List<MovieInfo> items)
        {
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Over3Feeds, false))
                {
                    Helper.ShowPlusFeaturesRequired(mainController.Storyboard, PlusFeatureWarnings.Over3Feeds, null);
                    return;
                }
            }

            IList<FeedInfo> list = new List<FeedInfo>();
            SubscriptionType subscriptionType = SubscriptionType.Playlist;
            foreach (MovieInfo op in items)
            {
                if (FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == op.LinkUrl) == null)
                {
                    string rssUrl = string.Empty;
                    if (op.IsGroup)
                    {
                        if (op.IsUser)
                        {
                            subscriptionType = SubscriptionType.UserFeed;
                        }
                        else
                        {
                            subscriptionType = SubscriptionType.Playlist;
                        }
                        if (op.LinkUrl.Contains("youtube.com"))
                        {
                            // An empty URL ends the whole method, so groups gathered earlier in
                            // this call are not added either.
                            rssUrl = VD.Core.YouTubeAPIv3.YouTubeAPIv3.GetPlayListUrl(op.GroupID, 50, false, string.Empty);
                            if (string.IsNullOrEmpty(rssUrl))
                                return;
                            // The page token is cut off so the feed always starts at the first
                            // page.
                            if (rssUrl.IndexOf("&pageToken=") != -1)
                                rssUrl = VD.Core.Helpers.StringHelper.JustBefore(rssUrl, "&pageToken=");
                        }
                        else if (op.LinkUrl.Contains("coub.com"))
                        {
                            // The channel name is the part after the first "_____" in GroupID; for
                            // example "user_____abc" gives "abc".
                            string ChannelName = System.Text.RegularExpressions.Regex.Split(op.GroupID, "_____")[1];
                            rssUrl = string.Format("http://coub.com/api/v2/timeline/channel/{0}?per_page=25&order_by=newestcoubs_type=simples", ChannelName);
                        }
                        else if (op.LinkUrl.Contains("vimeo.com"))
                        {
                            string ChannelName = System.Text.RegularExpressions.Regex.Split(op.GroupID, "_____")[1];
                            // For this host the GroupID prefix picks the user or the channel feed;
                            // any other prefix leaves the URL empty.
                            if (op.GroupID.StartsWith("user"))
                            {
                                rssUrl = string.Format("https://vimeo.com/{0}/videos/rss", ChannelName);
                            }
                            else if (op.GroupID.StartsWith("playlist"))
                            {
                                rssUrl = string.Format("https://vimeo.com/channels/{0}/videos/rss", ChannelName);
                            }
                        }
                        else if (op.LinkUrl.Contains("soundcloud.com"))
                        {
                            // This host's GroupID is split on a single underscore and its second
                            // part is the user id.
                            string ChannelName = System.Text.RegularExpressions.Regex.Split(op.GroupID, "_")[1];
                            rssUrl = string.Format("http://feeds.soundcloud.com/users/soundcloud:users:{0}/sounds.rss", ChannelName);
                        }
                        else if (op.LinkUrl.Contains("dailymotion.com"))
                        {
                            string ChannelName = System.Text.RegularExpressions.Regex.Split(op.GroupID, "_____")[1];
                            rssUrl = string.Format("http://www.dailymotion.com/rss/user/{0}", ChannelName);
                        }

                        // Only user feeds carry the thumbnail as channel avatar.
                        string avatarUrl = op.IsUser ? op.ThumnailUrl : string.Empty;
                        list.Add(new FeedInfo
                        {
                            Url = rssUrl,
                            Caption = op.VideoName,
                            ChannelThumbnail = avatarUrl,
                            OriginalUrl = op.LinkUrl
                        });
                    }
                }
            }

            if (list.Count > 0)
            {
                AddFeedsEventArgs e = new AddFeedsEventArgs
                {
                    FeedInfos = list,
                    FeedType = subscriptionType,
                    AutoDownload = false,
                    Disabled = false
                };

                mainController.AddFeeds(this, e);
            }
        }

        /// <summary>
        /// Shares the selected result. With no stored token an auth window runs first; an empty
        /// result logs a warning and stops. The token is checked again after processing, since
        /// posting needs it to be stored.
        /// </summary>
        public void ShareFacebookClicked()
        {
            // get access token to compute requests
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
            {
                var _result = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Facebook);
                if (string.IsNullOrEmpty(_result))
                {
                    LogManager.Instance.Add(new LogItem()
                    {
                        Type = LogItemType.Warning,
                        TaskEventType = TaskEventType.NotDefined,
                        Description = "Authorization error. The video could not be shared on Facebook.",
                        Occured = DateTime.Now
                    });
                    return;
                }
                else
                {
                    FacebookIntegrationHelper.ProcessToken(_result);
                }
            }

            if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
                return;

            PostToFacebook();
        }

        /// <summary>
        /// Opens the post window for the selected result's link and logs whether posting worked;
        /// SearchResultSelected must be set.
        /// </summary>
        private void PostToFacebook()
        {
            var _postResult = Helper.LaunchPostToFacebookWindow(mainController.Storyboard, SearchResultSelected.OriginalMovieInfo.LinkUrl);
            if (_postResult)
            {
                LogManager.Instance.Add(new LogItem()
                {
                    Type = LogItemType.Information,
                    TaskEventType = TaskEventType.NotDefined,
                    Description = VD.Core.Localization.LocExtension.GetString("FacebookMessagePostedNotification"),
                    Occured = DateTime.Now
                });
            }
            else
            {
                LogManager.Instance.Add(new LogItem()
                {
                    Type = LogItemType.Warning,
                    TaskEventType = TaskEventType.NotDefined,
                    Description = "Item was not posted on Facebook.",
                    Occured = DateTime.Now
                });
            }
        }

        /// <summary>
        /// Like the Facebook flow, but the auth result is exchanged for a token and secret, which
        /// are saved in the settings before posting.
        /// </summary>
        public void ShareTwitterClicked()
        {
            // get access token to compute requests
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
            {
                var _result = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Twitter);
                if (string.IsNullOrEmpty(_result))
                {
                    LogManager.Instance.Add(new LogItem()
                    {
                        Type = LogItemType.Warning,
                        TaskEventType = TaskEventType.NotDefined,
                        Description = "Authorization error. The video could not be shared on Twitter.",
                        Occured = DateTime.Now
                    });
                    return;
                }
                else
                {
                    var th = new TwitterIntegrationHelper(new HMACryptor());
                    string newTSecret = string.Empty;
                    string realToken = th.GetAccessToken(_result, out newTSecret);

                    ApplicationSettings.Instance.TwitterAccessToken = realToken;
                    ApplicationSettings.Instance.TwitterTokenSecret = newTSecret;
                    ApplicationSettings.Instance.Save();
                }
            }

            if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
                return;

            PostToTwitter();
        }

        /// <summary>
        /// Posts the selected result's link, telling the window whether it is a group; only success
        /// is logged.
        /// </summary>
        private void PostToTwitter()
        {
            var _postResult = Helper.LaunchPostToTwitterWindow(mainController.Storyboard, SearchResultSelected.OriginalMovieInfo.LinkUrl, SearchResultSelected.IsGroup);
            if (_postResult)
            {
                LogManager.Instance.Add(new LogItem()
                {
                    Type = LogItemType.Information,
                    TaskEventType = TaskEventType.NotDefined,
                    Description = VD.Core.Localization.LocExtension.GetString("TwitterMessagePostedNotification"),
                    Occured = DateTime.Now
                });
            }
        }

        /// <summary>
        /// Repeats a fresh search, or reloads the open group with reload set so its back buffer is
        /// kept.
        /// </summary>
        public void ReloadContents()
        {
            if (ExpandedGroup == null)
                StartSearch(false, true, false, false);
            else
                ExpandGroup(ExpandedGroup, false, true);
        }

        public void PlayVideo(SearchResultModel item)
        {
            Helper.LaunchPlayerWindow(mainController.Storyboard, item.OriginalMovieInfo.LinkUrl);
        }

        /// <summary>
        /// Reopens the group left by Back from its cached rows; with none, the forward button is
        /// disabled.
        /// </summary>
        public void ForwardClicked()
        {
            if (ForwardGroup == null)
            {
                mainController.ToggleSearchForwardButton(false);
                return;
            }

            ExpandGroup(ForwardGroup, true);
        }

        /// <summary>
        /// Set after a search finishes: true when it ran inside a group. StartSearch uses it to
        /// leave the group before a new keyword search.
        /// </summary>
        public bool SearchFromInsideGroup = false;

        /// <summary>
        /// Leaves the open group and restores the list shown before it. The group and its rows are
        /// saved for Forward, and the feed lookup uses ExpandedGroup, before it is cleared; so
        /// ExpandedGroup must be non-null here. The buffered list is restored, and the tile and
        /// table of the left group are updated to its followed state.
        /// </summary>
        public void BackClicked()
        {
            mainController.SetExpandedLayoutSearch(ExpandedLayout.ListAndOptions);
            mainController.ToggleContentClearedMessage(true, false);
            SearchFromInsideGroup = false;

            expandedPool.Clear();

            ForwardGroup = ExpandedGroup;
            forwardGroupCache = new List<SearchResultModel>(SearchDatasource.Data);

            var followedGroup = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedGroup.PageUrl);

            ExpandedGroup = null;
            mainController.ToggleSearchBackButton(false);
            mainController.ToggleSearchForwardButton(true);

            SearchDatasource.Data.Clear();
            SearchList.ReloadData();
            SearchListTable.ReloadData();

            AllSearchResultsSelected.Clear();
            SearchResultSelected = null;

            // The group's paging is dropped; a page loaded on scroll starts a new offset for the
            // list.
            startSearchIndex = 0;
            nextPageToken = string.Empty;

            mainController.ToggleSearchOptions(true);

            if (bufferedData != null)
            {
                if (followedGroup != null)
                {
                    var g = bufferedData.FirstOrDefault(r => r.PageUrl == followedGroup.OriginalUrl);
                    if (g != null)
                    {
                        g.ParentTilesController.SetChannelAction(followedGroup != null);
                        g.ParentTableController.SetChannelAction(followedGroup != null);
                    }
                }
                foreach (SearchResultModel m in bufferedData)
                {
                    SearchDatasource.Data.Add(m);
                }
                SearchList.ReloadData();
                SearchListTable.ReloadData();
            }
            // Cleared so the next ExpandGroup takes a new snapshot.
            bufferedData = null;

            SetStatusBar();
            mainController.NotifySearchItems(SearchDatasource.Data.Count);
        }

        /// <summary>
        /// Rows shown before a group was opened, restored by BackClicked.
        /// </summary>
        private List<SearchResultModel> bufferedData;
        /// <summary>
        /// Opens a group. The plain list is buffered unless reloading, so a reload inside the group
        /// still returns to the original list. Header details, layout and buttons are set on the
        /// controller. With fromCache and cached rows, those are shown and sorted; otherwise a
        /// fresh search for the group runs.
        /// </summary>
        public void ExpandGroup(SearchResultModel item, bool fromCache = false, bool reload = false)
        {
            mainController.ToggleContentClearedMessage(true, false);

            expandedPool.Clear();
            AllSearchResultsSelected.Clear();
            SearchResultSelected = null;

            if (!reload)
                bufferedData = new List<SearchResultModel>(SearchDatasource.Data);

            ExpandedGroup = item;
            mainController.SetSearchGroupImage(item.ThumbnailUrl, item.Thumbnail);
            mainController.ExpandedSearchGroupTitle = item.Title;
            mainController.ExpandedSearchGroupSize = (int)item.GroupSize;
            mainController.ExpandedSearchGroupDateAdd = item.Age;

            mainController.SetExpandedLayoutSearch(ExpandedLayout.Expanded);

            mainController.ToggleSearchBackButton(true);
            mainController.ToggleSearchForwardButton(false);
            mainController.ToggleSearchOptions(false);

            mainController.SearchGroupExpanded(ExpandedGroup);

            if (fromCache)
            {
                if (forwardGroupCache.Count > 0)
                {
                    SearchDatasource.Data.Clear();
                    VD.Core.Helpers.Utils.Add(SearchDatasource.Data, forwardGroupCache);
                    Sort(mainController.SearchSortOption);
                    return;
                }
            }

            StartSearch(doContinue: false, startOver: true, reload: reload);
        }

        /// <summary>
        /// Items asked per site entry per page: 5 when five or more entries are searched, else 40.
        /// Example: six entries give 6 × 5 = 30 rows per page; two give up to 80. It reads
        /// selectedSearchSites, which changes only in FillSelectedSites.
        /// </summary>
        private int SearchPageSize
        {
            get
            {
                return selectedSearchSites.Count >= 5 ? 5 : 40;
            }
        }

        /// <summary>
        /// Runs one site's query on a worker task and adds its new rows to the shared data source.
        /// The site title decides the name and search type: a suffix of playlists, channels or live
        /// selects that type and is cut off with JustBefore. A groupId replaces the keywords and
        /// asks for the group's items. Rows with a PageUrl already shown are skipped. The display
        /// is refreshed on the main thread.
        /// </summary>
        private void PerformSearch(APISite site, string keywords, string groupId = "", bool doContinue = false)
        {
            mainController.BeginInvokeOnMainThread(() =>
            {
                mainController.NotifySearchItems(0);
            });

            fullList.Clear();

            TalviNiaAPI api = new TalviNiaAPI();
            string _pageToken = string.Empty;

            //suggestions
            string _suggestion = string.Empty;
            List<MovieInfo> movies = new List<MovieInfo>();
            APIException exception;

            string _sitename = site.title.ToLower();
            SearchType _type = SearchType.Video;
            if (site.title.Contains("playlists"))
            {
                _sitename = VD.Core.Helpers.StringHelper.JustBefore(site.title, " ").ToLower();
                _type = SearchType.Playlist;
            }
            else if (site.title.Contains("channels"))
            {
                _sitename = VD.Core.Helpers.StringHelper.JustBefore(site.title, " ").ToLower();
                _type = SearchType.Channel;
            }
            else if (site.title.Contains("live"))
            {
                _sitename = VD.Core.Helpers.StringHelper.JustBefore(site.title, " ").ToLower();
                _type = SearchType.Live;
            }

            if (!string.IsNullOrEmpty(groupId))
            {
                keywords = groupId;
                _type = SearchType.GroupItems;
            }

            // Later page inside a clamped group: rows come from expandedPool, 50 at a time.
            // Example: pool 120 and 50 shown adds 50; at 100 shown, 150 exceeds 120, so 20 are
            // added; at 120 nothing is added. No API call is made.
            if (ExpandedGroup != null && expandedPool.Count > 0 && doContinue)
            {
                //add more from the pool
                int _toAdd = ((SearchDatasource.Data.Count + 50) <= expandedPool.Count) ? 50 : (expandedPool.Count - SearchDatasource.Data.Count);

                if (_toAdd > 0)
                {
                    foreach (SearchResultModel s in expandedPool.GetRange(SearchDatasource.Data.Count, _toAdd))
                    {
                        SearchDatasource.Data.Add(s);
                    }

                    mainController.BeginInvokeOnMainThread(() =>
                    {
                        SearchList.ReloadData();
                        SearchListTable.ReloadData();
                        SetStatusBar();
                        mainController.NotifySearchItems(SearchDatasource.Data.Count);
                    });
                }
                return;
            }

            api.Search(_sitename, _type, keywords, startSearchIndex, SearchPageSize,
                out _suggestion, out _pageToken, out movies, out exception, nextPageToken);

            // Numbering continues after the rows already present, so default order puts new rows
            // after earlier ones.
            int orderNr = SearchDatasource.Data.Count + 1;

            expandedPool.Clear();
            int _groupLineNumber = 1;

            //clamp structure to 50 elements
            var canClamp = ExpandedGroup != null && movies != null && movies.Count > 0 && movies[0].LinkUrl.Contains("youtube.com/");

            lock (searchResultsLock)
            foreach (MovieInfo movie in movies)
            {
                // Duplicate check across all site tasks, so the same page URL is shown once.
                if (SearchDatasource.Data.FirstOrDefault(s => s.PageUrl == movie.LinkUrl) != null)
                    continue;

                var _searchResult = SearchModelFromMovieInfo(movie, site);

                _searchResult.DefaultSortOrder = orderNr;
                orderNr++;

                if (_type == SearchType.Live)
                {
                    if (movie.SiteAPI.ToLower() == "youtube")
                        _searchResult.SiteIconUrl = @"https://api.talvinia.example/logos/youtube-live.png";
                }

                if (canClamp)
                {
                    expandedPool.Add(_searchResult);

                    if (_groupLineNumber <= 50)
                        SearchDatasource.Data.Add(_searchResult);
                }
                else
                {
                    SearchDatasource.Data.Add(_searchResult);
                }

                // Outside a group each new row is also filed by kind for the filter cache used in
                // StartSearch.
                if (ExpandedGroup == null)
                {
                    //prepopulate video type lists
                    if (_searchResult.IsPlaylist)
                    {
                        listOnlyPlaylists.Add(_searchResult);
                    }
                    else if (_searchResult.IsChannel)
                    {
                        listOnlyChannels.Add(_searchResult);
                    }
                    else
                    {
                        listOnlyVideos.Add(_searchResult);
                    }
                }

                _groupLineNumber++;
            }


            // The offset grows in StartSearch, once for each further page. Searches for several
            // sites share nextPageToken, so each finished task moves it for all the others.
            nextPageToken = _pageToken;

            //back-up list unsorted
            lock (searchResultsLock)
                fullList = new List<SearchResultModel>(SearchDatasource.Data);

            mainController.BeginInvokeOnMainThread(() =>
            {
                // A first page is sorted, and Sort reloads the views; further pages only reload,
                // so new rows stay at the end.
                if (!doContinue)
                {
                    Sort(mainController.SearchSortOption);
                }
                else
                {
                    SearchList.ReloadData();
                    SearchListTable.ReloadData();
                }

                SetStatusBar();
                mainController.NotifySearchItems(SearchDatasource.Data.Count);

                SearchFromInsideGroup = ExpandedGroup != null;
            });

            AtLeastOneSearchPerformed = true;
        }

        /// <summary>
        /// Builds a display row from API data, loading the thumbnail and site icon from their URLs
        /// while doing so. The added date is formatted as year-month-day hours:minutes; Age holds
        /// the free-text date only for non-group rows.
        /// </summary>
        private SearchResultModel SearchModelFromMovieInfo(MovieInfo movie, APISite site)
        {
            var _thumbnail = TelmeLin.Common.Helper.GetImageFromUrl(movie.ThumnailUrl);
            var _icon = TelmeLin.Common.Helper.GetImageFromUrl(movie.SiteIconUrl);

            SearchResultModel model = new SearchResultModel
            {
                OriginalMovieInfo = movie,
                Site = site,
                GroupId = movie.GroupID,
                Title = movie.VideoName,
                Icon = _icon,
                Thumbnail = _thumbnail,

                Duration = (int)movie.Duration.TotalSeconds,
                ThumbnailUrl = movie.ThumnailUrl,
                IsHD = movie.IsHD,
                SiteIconUrl = movie.SiteIconUrl
            };

            model.DateAdded = movie.Published.ToString("yyyy-MM-dd HH:mm");
            model.Published = movie.Published;

            model.GroupSize = (uint)movie.GroupSize;
            model.IsPlaylist = movie.IsPlaylist;
            model.IsChannel = movie.IsUser;
            model.PageUrl = movie.LinkUrl;
            if (!model.IsGroup)
                model.Age = movie.FreeTextDate;

            return model;
        }

        /// <summary>
        /// Loads the next page when the tile view's scroller first passes 0.99. Example: moving
        /// from 0.9 to 0.995 starts a page; a later 0.998 is only recorded, so the bottom region
        /// triggers one load until the user scrolls back up.
        /// </summary>
        private void ScrollChanged(Foundation.NSNotification notification)
        {
            if (SearchList.EnclosingScrollView.VerticalScroller.FloatValue > 0.99f)
            {
                if (lastScrollPosition > 0.99f)
                {
                    lastScrollPosition = SearchList.EnclosingScrollView.VerticalScroller.FloatValue;
                    return;
                }

                lastScrollPosition = SearchList.EnclosingScrollView.VerticalScroller.FloatValue;
                StartSearch(true, false, true);
            }
            else
                lastScrollPosition = SearchList.EnclosingScrollView.VerticalScroller.FloatValue;
        }

        /// <summary>
        /// Last scroller values, one per view, used to trigger one load per reach of the bottom.
        /// </summary>
        private float lastScrollPosition = 0.0f;
        private float lastTableScrollPosition = 0.0f;
        /// <summary>
        /// Offset sent to the API; 0 on a new search, raised by SearchPageSize on each further
        /// page.
        /// </summary>
        private int startSearchIndex = 0;
        /// <summary>
        /// Page token from the last finished site task, sent with the next request.
        /// </summary>
        private string nextPageToken = string.Empty;

        /// <summary>
        /// Same next-page trigger as ScrollChanged, for the table view.
        /// </summary>
        private void ScrollChangedTable(Foundation.NSNotification notification)
        {
            if (SearchListTable.EnclosingScrollView.VerticalScroller.FloatValue > 0.99f)
            {
                if (lastTableScrollPosition > 0.99f)
                {
                    lastTableScrollPosition = SearchListTable.EnclosingScrollView.VerticalScroller.FloatValue;
                    return;
                }

                lastTableScrollPosition = SearchListTable.EnclosingScrollView.VerticalScroller.FloatValue;
                StartSearch(true, false, true);
            }
            else
                lastTableScrollPosition = SearchListTable.EnclosingScrollView.VerticalScroller.FloatValue;
        }

        /// <summary>
        /// Resizes each created table row to the given width minus 20.
        /// </summary>
        public void ResizeTableLayout(nfloat w)
        {
            nint count = SearchListTable.GetNumberOfItems(0);
            for (int i = 0; i < count; i++)
            {
                var item = SearchListTable.ItemAtIndex(i) as SearchItemTableController;
                if (item != null)
                {
                    item.Resize((double)(w - 20));
                }
            }
        }

        /// <summary>
        /// Sets up the table view: the item class, a bounds-change observer on its clip view that
        /// drives ScrollChangedTable, a flow layout with 40-high rows, multiple selection and a
        /// delegate bound to this instance.
        /// </summary>
        private void ConfigureTableCollectionView()
        {
            SearchListTable.RegisterClassForItem(typeof(SearchItemTableController), "SearchResultTableItem");

            NSNotificationCenter.DefaultCenter.AddObserver(new NSString(@"NSViewBoundsDidChangeNotification"), new Action<NSNotification>(ScrollChangedTable), SearchListTable.EnclosingScrollView.ContentView);

            LeftFlowLayout flowLayout = new LeftFlowLayout(false)
            {
                ItemSize = new CGSize(3610, 40),
                SectionInset = new NSEdgeInsets(60, 10, 34, 2),
                MinimumInteritemSpacing = 5,
                MinimumLineSpacing = 5
            };

            SearchListTable.WantsLayer = true;
            SearchListTable.Selectable = true;
            SearchListTable.AllowsMultipleSelection = true;
            SearchListTable.CollectionViewLayout = flowLayout;
            SearchListTable.Delegate = new SearchViewDelegate(this);
        }

        /// <summary>
        /// Sets up the tile view the same way, with 162 by 152 items and the ScrollChanged
        /// observer.
        /// </summary>
        private void ConfigureCollectionView()
        {
            SearchList.RegisterClassForItem(typeof(SearchItemController), "SearchResultItem");

            NSNotificationCenter.DefaultCenter.AddObserver(new NSString(@"NSViewBoundsDidChangeNotification"), new Action<NSNotification>(ScrollChanged), SearchList.EnclosingScrollView.ContentView);

            LeftFlowLayout flowLayout = new LeftFlowLayout(true)
            {
                ItemSize = new CGSize(162, 152),
                SectionInset = new NSEdgeInsets(60, 7, 34, 7),
                MinimumInteritemSpacing = 15,
                MinimumLineSpacing = 15
            };

            SearchList.WantsLayer = true;
            SearchList.Selectable = true;
            SearchList.AllowsMultipleSelection = true;
            SearchList.CollectionViewLayout = flowLayout;
            SearchList.Delegate = new SearchViewDelegate(this);
        }

        #region searchSitesDatasource Layout

        /// <summary>
        /// Sets up the site picker's item class, a 270 by 35 item layout and a delegate bound to
        /// this instance.
        /// </summary>
        private void ConfigureSearchSitesCollectionView()
        {
            mainController.SearchSitesCollectionView.RegisterClassForItem(typeof(SearchSiteController), "SearchSiteItem");

            LeftFlowLayout flowLayout = new LeftFlowLayout(false)
            {
                ItemSize = new CGSize(270, 35),
                SectionInset = new NSEdgeInsets(0, 0, 0, 0),
                MinimumInteritemSpacing = 5,
                MinimumLineSpacing = 5
            };

            mainController.SearchSitesCollectionView.WantsLayer = true;
            mainController.SearchSitesCollectionView.Delegate = new SearchSiteDelegate(this);
            mainController.SearchSitesCollectionView.CollectionViewLayout = flowLayout;
        }

        /// <summary>
        /// Fetches the searchable sites and adds each as a plain entry, then reloads the picker.
        /// Existing entries are not cleared here.
        /// </summary>
        private async Task LoadSearchableSites()
        {
            var sites = await GetSearchableSites();

            foreach (VD.Core.TalviNia.APISite apiSite in sites)
            {
                AddSearchSite(apiSite, false, false, false);
            }
            mainController.SearchSitesCollectionView.ReloadData();
        }

        /// <summary>
        /// Adds one picker entry. Variant flags add a title suffix; only the plain YouTube entry
        /// starts selected, and |= leaves an entry that is already selected as it is.
        /// </summary>
        private void AddSearchSite(APISite site, bool asPlaylist, bool asChannel, bool asLive)
        {
            SearchSiteModel model = new SearchSiteModel()
            {
                Title = site.title
            };
            if (asPlaylist)
                model.Title = model.Title + " playlists";
            else if (asChannel)
                model.Title = model.Title + " channels";
            else if (asLive)
                model.Title = model.Title + " Live";

            model.LogoUrl = site.logos.logo_24x24;
            model.Site = site;
            model.Selected |= (site.title.ToLower() == "youtube" && !asPlaylist && !asChannel && !asLive);
            model.SourceSite = site;
            searchSitesDatasource.Data.Add(model);
        }
        #endregion

        /// <summary>
        /// On the main thread: re-enables search and the site button, clears the picker so
        /// reloading does not duplicate entries, then loads the sites again.
        /// </summary>
        private void OnInternetConnectionAvailable(object sender, EventArgs args)
        {
            SearchTerm.InvokeOnMainThread(async delegate
            {
                SearchTerm.Enabled = true;
                mainController.btnSearchExpandSites.Enabled = true;

                searchSitesDatasource.Data.Clear();

                await LoadSearchableSites();
            });
        }

        /// <summary>
        /// On the main thread, disables the search box and the site button while offline.
        /// </summary>
        private void OnInternetConnectionUnavailable(object sender, EventArgs args)
        {
            SearchTerm.InvokeOnMainThread(delegate
            {
                SearchTerm.Enabled = false;
                mainController.btnSearchExpandSites.Enabled = false;
            });
        }
    }
}
