/*
 * Drives a search tab for online video sites: it loads the searchable site list in the background,
 * turns the entered keywords, checked sites and search target into SearchParameters, and fills
 * Items from the search manager's callback. Group results (channels and playlists) can be opened
 * into their contents, with the previous result list kept for a Back step and the opened list kept
 * for a Forward step. For YouTube groups the whole result set is held in a pool and shown 50 items
 * at a time as more results are asked for. Commands bound by the view route selected items to
 * download, play, share and feed-subscription events raised to the host. Site choices, view mode
 * and the conversion profile persist through ApplicationSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Threading;
using VD.Core.Models;
using PelsaRex.UI;
using PelsaRex.UI.Windows;
using System.Linq;
using VD.Core.Conversion;
using VD.Core.Interfaces;
using PelsaRex.Instrumentation.Integration;
using PelsaRex.Integration.Search;
using VD.Core.Video.Search;
using VD.Core.Common;
using VD.Core.Localization;
using PelsaRex.UI.Helpers;
using MahApps.Metro.Controls.Dialogs;
using VD.Core.Settings;
using PelsaRex.Instrumentation;
using VD.Core.Video;
using PelsaRex.UI.Enums;
using VD.Core.Feeds;
using PelsaRex.Instrumentation.Search;
using VD.Core.TalviNia;
using System.Windows.Interactivity;
using VD.Core.YouTubeAPIv3;
using VD.Core.Enums;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Tasks;
using GameAnalyticsSDK;
using Microsoft.Win32;

namespace PelsaRex.ViewModel {
    /// <summary>
    /// Items is the bound result list and ItemsView a grouped, sortable view over it; SelectedItems
    /// holds the view's selection and drives most of the CanExecute checks set up in InitCommands.
    /// </summary>
    public class SearchTabViewModel : BasicTabViewModel {

        #region Constructor
        /// <summary>
        /// True while Items shows the contents of an opened channel or playlist rather than
        /// top-level results; Search sets it from the search type, GoBack clears it and GoForward
        /// sets it before replaying, and HandleSearchResults and ContinueSearch read it to choose
        /// between paging the local pool and asking the search manager for more.
        /// </summary>
        public bool IsGroupExpanded {
            get {
                return isGroupExpanded;
            }
            set {
                isGroupExpanded = value;
                NotifyPropertyChanged("IsGroupExpanded");
            }
        }


        /// <summary>
        /// Restores the conversion profile group saved in settings, storing and saving the default
        /// profile id first when none is saved. A saved premium group is replaced with the default
        /// group when CONVERT_PROFILES_OPTIONS is not available. Each result goes through the
        /// SelectedProfileGroupSearch setter, which writes its identity back to settings.
        /// </summary>
        private void InitializeProfileGroup() {
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.ConversionProfileIdentify)) {
                ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
                ApplicationSettings.Instance.Save();
            }

            // The lookup runs over ConversionProfiles flattened through each group's Groups and
            // matches on Identity, so nested groups can be restored too.
            SelectedProfileGroupSearch = ConversionProfiles.Flatten<ProfileGroup>((profile) => profile.Groups)
                .FirstOrDefault((profile) => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));

            if (SelectedProfileGroupSearch.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.CONVERT_PROFILES_OPTIONS)) {
                SelectedProfileGroupSearch = ConversionProfiles.Flatten<ProfileGroup>((profile) => profile.Groups)
                    .FirstOrDefault((profile) => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);
            }
        }

        /// <summary>
        /// Holds every result of an opened YouTube group; HandleSearchResults fills it and shows
        /// the first 50, ContinueSearch moves further slices of it into Items, and InitDownload
        /// uses it to queue the whole group.
        /// </summary>
        private List<MovieInfo> expandedPool = new List<MovieInfo>();
        /// <summary>
        /// Items to replay on Forward: filled by ExecuteGoBackCommand from the pool or the visible
        /// list, and copied back into Items by ExpandGroup when called with forward set.
        /// </summary>
        private List<MovieInfo> forwardPool = new List<MovieInfo>();

        /// <summary>
        /// Switches NoResults from the empty-search prompt to the no-results message; Search sets
        /// it on the first search.
        /// </summary>
        public bool IsSearchedAtLeastOnce { get; private set; } = false;

        /// <summary>
        /// Order matters: the collections exist before ItemsView wraps Items and before the site
        /// loader starts, and the search manager events are hooked last. The site loader runs on a
        /// worker thread, so SearchableSiteItems is null until the worker assigns it.
        /// </summary>
        public SearchTabViewModel(Window mainAppWindow) : base(mainAppWindow) {
            InitializeProfileGroup();

            SelectedItems = new ObservableCollection<MovieInfo>();
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            Items = new ObservableCollection<MovieInfo>();
            Items.CollectionChanged += _items_CollectionChanged;
            _previousSearchItems = new List<MovieInfo>();
            _searchManager = new VideoSearchManager();
            this.SearchResultFeeds = new ObservableCollection<FeedInfo>();

            // The list binds to this grouped view; SortOrder and ExecuteSortItemsViewCommand
            // change its SortDescriptions, while Items itself keeps arrival order.
            ItemsView = new ListCollectionView(Items);
            ItemsView.GroupDescriptions.Add(new CustomGroupDescription());

            bwSitesLoader.DoWork += BwSitesLoader_DoWork;
            bwSitesLoader.RunWorkerCompleted += BwSitesLoader_RunWorkerCompleted;
            bwSitesLoader.WorkerReportsProgress = true;
            bwSitesLoader.WorkerSupportsCancellation = true;
            bwSitesLoader.RunWorkerAsync();

            NotifyPropertyChanged("NoResults");
            InitCommands();
            NotifyViewModeChanged();

            _searchManager.SearchStarted += _searchManager_SearchStarted;
            _searchManager.SearchFinished += _searchManager_SearchFinished;

            LastSearchHasMore = false;
        }
        /// <summary>
        /// Group whose header details are shown; set by SetGroupInfo when a group is opened and
        /// read by the group commands.
        /// </summary>
        private MovieInfo selectedGroup = null;
        /// <summary>
        /// Backing field of BtnDownloadDisable; starts true so the primary image shows before any
        /// group is opened.
        /// </summary>
        bool btnDisbale = true;
        #endregion
        #region Private

        /// <summary>
        /// Each command pairs an Execute method with a CanExecute predicate; predicates that always
        /// return true leave the checks to the Execute method itself.
        /// </summary>
        private void InitCommands() {
            this.DownloadSingleCommand = new RelayCommand(this.ExecuteDownloadVideoCommand, param => true);
            this.FlashDownloadSingleCommand = new RelayCommand(this.ExecuteFlashDownloadVideoCommand, param => true);

            this.OpenSettingsCommand = new RelayCommand(this.ExecuteOpenSettings, param => true);
            this.DownloadGroup = new RelayCommand(this.ExecuteDownloadGroup, param => this.SelectedGroup != null);
            // A group can be followed when it is on vimeo.com or youtube.com, or when it is a user
            // on soundcloud.com, dailymotion.com or coub.com, matching the sites CreateFeeds
            // builds feed URLs for. For example a SoundCloud playlist is refused while a
            // SoundCloud user is allowed.
            this.FollowGroup = new RelayCommand(this.ExecuteFollowGroup, param => {
                return this.SelectedGroup != null &&
                        ((this.SelectedGroup.LinkUrl.Contains("vimeo.com") ||
                        this.SelectedGroup.LinkUrl.Contains("youtube.com")) ||
                        ((this.SelectedGroup.LinkUrl.Contains("soundcloud.com") && this.SelectedGroup.IsUser) ||
                        ((this.SelectedGroup.LinkUrl.Contains("dailymotion.com") && this.SelectedGroup.IsUser) ||
                        (this.SelectedGroup.LinkUrl.Contains("coub.com") && this.SelectedGroup.IsUser))));
            });

            // User groups (channels) are refused, since only playlists are played as a whole.
            this.PlayGroup = new RelayCommand(this.ExecutePlayGroup, param => this.SelectedGroup != null && !SelectedGroup.IsUser);

            this.AddFeedCommand = new RelayCommand(this.ExecuteAddFeedCommand, param => true);
            this.CopyUrlCommand = new RelayCommand(this.ExecuteCopyUrlCommand, param => this.SelectedItems.Count > 0);
            this.PlayVideoCommand = new RelayCommand(this.ExecutePlayVideoCommand, param => true);
            this.PlayVideoExplicitCommand = new RelayCommand(this.ExecutePlayVideoExplicitCommand, param => this.CanMenuPlay());
            this.ClearSearchCommand = new RelayCommand(this.ExecuteClearSearchCommand, param => true);
            this.FollowSingleCommand = new RelayCommand(this.ExecuteFollowChannelCommand, param => true);
            this.FollowChannelCommand = new RelayCommand(this.ExecuteFollowChannelCommand, param => this.CanMenuFollow());
            this.OpenInBrowserCommand = new RelayCommand(this.ExecuteOpenInBrowserCommand, param => true);
            this.DoubleClickCommand = new RelayCommand(this.ExecuteDoubleClickCommand, param => true);
            this.OpenVideoCommand = new RelayCommand(this.ExecuteOpenVideoCommand, param => this.SelectedItems.Count > 0);
            this.PublishToFacebookCommand = new RelayCommand(this.ExecutePublishToFacebookCommand, param => this.SelectedItems.Count > 0);
            this.PublishToTwitterCommand = new RelayCommand(this.ExecutePublishToTwitterCommand, param => this.SelectedItems.Count > 0);
            // Search needs non-empty keywords and at least one checked site.
            this.SearchCommand = new RelayCommand(this.ExecuteSearchCommand, param => !string.IsNullOrEmpty(this.FilterCriteria) && this.SearchSitesSelected);
            this.GoBackCommand = new RelayCommand(this.ExecuteGoBackCommand, param => true);
            this.GoForwardCommand = new RelayCommand(this.ExecuteGoForwardCommand, param => true);
            this.MoreResultsCommand = new RelayCommand(this.ExecuteMoreResultsCommand, param => true);
            this.SortItemsViewCommand = new RelayCommand(this.ExecuteSortItemsViewCommand, param => true);
            this.SelectNextCommand = new RelayCommand(this.ExecuteSelectNextCommand, param => true);
        }

        /// <summary>
        /// Every add or clear of Items resets the no-results flag and rewrites the status count, so
        /// while results stream in the status climbs one item at a time; later status writes in
        /// HandleSearchResults and ContinueSearch replace it with their own text.
        /// </summary>
        private void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            this.NoSearchResults = false;
            NotifyPropertyChanged("IsItemsEmpty");
            NotifyPropertyChanged("HasSearchResults");
            this.Status = string.Format(LocExtension.GetString("SearchResultsFound"), this.Items.Count.ToString());
        }

        /// <summary>
        /// Paired with the SearchStarted handler below: the manager's start and finish events raise
        /// and lower the activity counter, which feeds IsItemsEmpty and the Search/Cancel caption.
        /// </summary>
        private void _searchManager_SearchFinished(object sender, EventArgs e) {
            this.DecreaseActivity();
            NotifyPropertyChanged("IsItemsEmpty");
            NotifyPropertyChanged("HasSearchResults");
        }

        private void _searchManager_SearchStarted(object sender, EventArgs e) {
            this.NoSearchResults = false;
            this.IncreaseActivity();
            NotifyPropertyChanged("IsItemsEmpty");
            NotifyPropertyChanged("HasSearchResults");
        }

        /// <summary>
        /// Loads the searchable sites at construction and again from OnConnectionAvailable when the
        /// first load produced none.
        /// </summary>
        private readonly BackgroundWorker bwSitesLoader = new BackgroundWorker();
        /// <summary>
        /// Runs on a worker thread; when the API returns null the list stays as it was and
        /// RunWorkerCompleted stops after raising its notifications.
        /// </summary>
        private void BwSitesLoader_DoWork(object sender, DoWorkEventArgs e) {
            TalviNiaAPI apiManager = new TalviNiaAPI();
            List<APISite> supportedSites = apiManager.GetSupportedSites();

            if (supportedSites == null) {
                return;
            }

            // The collection is assigned here on the worker thread, while notifications for it are
            // raised later in RunWorkerCompleted.
            this.SearchableSiteItems = new ObservableCollection<SiteItem>();

            // Only searchable sites are kept, highest rating first, which also fixes the order of
            // the site menu.
            var sites = supportedSites.Where((s) => s.isSearchable);
            sites = sites.OrderByDescending((s) => s.rating);

            foreach (APISite site in sites) {
                // A site titled twitch in any letter case gets the header Twitch Live; the title
                // becomes the Header and the first domain, with every slash removed, becomes the
                // SiteName sent with search requests.
                string siteName = site.title.ToLower() == "twitch" ? "Twitch Live" : site.title;
                SiteItem siteItem = new SiteItem(siteName, site.domains[0].Replace("/", ""), false, site.isShortSearchable, site.isPlaylistSearchable, site.isUserSearchable) {
                    Icon = site.logos.logo_16x16
                };
                this.SearchableSiteItems.Add(siteItem);
            }

            // Handlers are hooked only after every item exists, so building the list raises no
            // Item_Checked calls.
            foreach (SiteItem item in this.SearchableSiteItems) {
                item.Checked += Item_Checked;
            }
        }

        /// <summary>
        /// Set while saved sites are being re-checked so Item_Checked doesn't rewrite the saved
        /// list midway through the restore.
        /// </summary>
        private bool loadingSavedSites = false;
        /// <summary>
        /// Runs after loading finishes; it restores the checked sites and then makes sure the
        /// current SearchTarget is one the checked sites support.
        /// </summary>
        private void BwSitesLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            NotifyPropertyChanged("SearchReady");
            NotifyPropertyChanged("SearchableSiteItems");
            if (this.SearchableSiteItems == null || this.SearchableSiteItems.Count == 0) {
                return;
            }

            this.loadingSavedSites = true;
            // With nothing saved, the site whose Header is youtube in any case is checked by
            // default; otherwise each saved Header is re-checked, and saved names that match no
            // loaded site are skipped.
            if (ApplicationSettings.Instance.SearchSites.Count == 0) {
                var site = this.SearchableSiteItems.FirstOrDefault((s) => s.Header.ToLower() == "youtube");
                if (site != null) {
                    site.IsChecked = true;
                }
            } else {
                foreach (string site in ApplicationSettings.Instance.SearchSites) {
                    var sitem = this.SearchableSiteItems.FirstOrDefault((i) => i.Header == site);
                    if (sitem != null) {
                        sitem.IsChecked = true;
                    }
                }
            }

            loadingSavedSites = false;

            NotifyPropertyChanged("SearchTypeShortVisible");
            NotifyPropertyChanged("SearchTypePlaylistVisible");
            NotifyPropertyChanged("SearchTypeUsernameVisible");
            NotifyPropertyChanged("AllSearchTypeVisible");

            // The backing field is written directly instead of through SearchTarget, whose setter
            // would mark a scroll to top and run a new search. Example: if the checked sites
            // support none of the short, playlist and username searches, AllSearchTypeVisible is
            // false and any target other than Videos falls back to Videos.
            if (!AllSearchTypeVisible && SearchTarget != SearchTargets.Videos) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Shorts && !SearchTypeShortVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Playlists && !SearchTypePlaylistVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Channels && !SearchTypeUsernameVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            }
        }

        /// <summary>
        /// Snapshots the current Items so GoBack can restore them after a group view; the
        /// references are copied into a separate list, so later changes to Items leave the snapshot
        /// as it is.
        /// </summary>
        private void CloneItems() {
            this._previousSearchItems.Clear();
            foreach (MovieInfo item in this.Items) {
                this._previousSearchItems.Add(item);
            }
        }

        /// <summary>
        /// True while ContinueSearch moves pooled items into Items.
        /// </summary>
        public bool IsPullingMoreResults {
            get;
            private set;
        }

        /// <summary>
        /// Loads the next page: from expandedPool when a group is open and the pool has items,
        /// otherwise by repeating LastSearchParams from the current item count with the stored page
        /// token. Ignored while a search is running.
        /// </summary>
        public void ContinueSearch() {
            if (this.IsActive)
                return;

            // The activity counter is raised first, so a second request arriving during paging is
            // turned away by the IsActive check above.
            this.IncreaseActivity();
            NotifyPropertyChanged("IsItemsEmpty");

            if (IsGroupExpanded && expandedPool.Count > 0) {
                this.IsPullingMoreResults = true;
                this.Status = string.Empty;
                DispatcherHelper.DoEvents();

                // Takes up to 50 pooled items after those already shown. Example: with 120 pooled
                // and 100 shown, 100 + 50 exceeds 120 so the count is 20; with 120 shown it is 0
                // and nothing is added.
                int count = this.Items.Count + 50 <= expandedPool.Count ? 50 : expandedPool.Count - this.Items.Count;
                if (count > 0) {
                    List<MovieInfo> nextItems = expandedPool.GetRange(this.Items.Count, count);
                    foreach (MovieInfo item in nextItems) {
                        this.Items.Add(item);
                        DispatcherHelper.DoEvents();
                    }
                }

                this.DecreaseActivity();
                NotifyPropertyChanged("IsItemsEmpty");
                NotifyPropertyChanged("HasSearchResults");

                string resultsFoundString = string.Format(LocExtension.GetString("SearchResultsFound"), this.Items.Count.ToString());
                // The suffix tells whether the pool still holds items that aren't shown yet.
                if (expandedPool.Count > Items.Count)
                    resultsFoundString += ". Scroll down for more.";
                else
                    resultsFoundString += ". All videos displayed.";

                Status = resultsFoundString;
                this.IsPullingMoreResults = false;
            } else {
                // The remote path: the start index is the number of items already shown and the
                // page token comes from the last handled result; HandleSearchResults sets
                // LastSearchHasMore again if the next page is full.
                this.LastSearchHasMore = false;
                this.LastSearchParams.SearchStartIndex = this.Items.Count;
                this.LastSearchParams.Token = this.ytPageToken;
                this._searchManager.YouTubePageToken = this.ytPageToken;
                _searchManager.SearchVideos(this.LastSearchParams, this.HandleSearchResults);
            }
        }

        /// <summary>
        /// Builds a FeedInfo for each group item and raises AddFeeds with them on the window's
        /// dispatcher; its callers run it on a background thread. Non-group items are skipped, and
        /// the sType argument is overwritten per group, so the raised FeedType is that of the last
        /// group handled.
        /// </summary>
        private void CreateFeeds(IList<MovieInfo> items, SubscriptionType sType) {
            IList<FeedInfo> fInfos = new List<FeedInfo>();
            foreach (var item in items) {
                string site = string.Empty;
                if (!item.IsGroup)
                    continue;

                if (item.IsUser)
                    sType = SubscriptionType.User;
                else
                    sType = SubscriptionType.Playlist;

                string url = string.Empty;
                if (item.LinkUrl.Contains("youtube.com")) {
                    //  YouTube
                    site = "YouTube";
                    // The playlist URL is requested with page size 50 and any pageToken part is
                    // cut off, so the feed starts at the first page. An empty URL returns from the
                    // whole method and raises no event, even for groups already collected.
                    url = YouTubeAPIv3.GetPlayListUrl(item.GroupID, 50, false, string.Empty, "", "");
                    if (string.IsNullOrEmpty(url)) {
                        return;
                    }

                    if (url.IndexOf("&pageToken=") != -1) {
                        url = url.JustBefore("&pageToken=");
                    }
                } else if (item.LinkUrl.Contains("coub.com")) {
                    // Coub
                    site = "Coub";
                    // GroupID holds a prefix and an id separated by five underscores; for example
                    // user_____abc gives the id abc.
                    string id = Regex.Split(item.GroupID, "_____")[1];
                    url = string.Format("http://coub.com/api/v2/timeline/channel/{0}?per_page=25&order_by=newestcoubs_type=simples", id);
                } else if (item.LinkUrl.Contains("vimeo.com")) {
                    // Vimeo
                    site = "Vimeo";
                    string id = Regex.Split(item.GroupID, "_____")[1];
                    // Vimeo also reads the prefix: user maps to the user video feed and playlist
                    // to the channel feed; any other prefix leaves the URL empty.
                    if (item.GroupID.StartsWith("user")) {
                        url = string.Format("https://vimeo.com/{0}/videos/rss", id);
                    } else if (item.GroupID.StartsWith("playlist")) {
                        url = string.Format("https://vimeo.com/channels/{0}/videos/rss", id);
                    }
                } else if (item.LinkUrl.Contains("soundcloud.com")) {
                    // SoundCloud
                    site = "SoundCloud";
                    // SoundCloud ids are split on a single underscore and the second part is used.
                    string id = Regex.Split(item.GroupID, "_")[1];
                    url = string.Format("http://feeds.soundcloud.com/users/soundcloud:users:{0}/sounds.rss", id);
                }
                else if (item.LinkUrl.Contains("dailymotion.com")) {
                    // DailyMotion
                    site = "DailyMotion";
                    string id = Regex.Split(item.GroupID,"_____")[1];
                    url = string.Format("http://www.dailymotion.com/rss/user/{0}", id);
                }

                // Only user groups carry a channel thumbnail into the feed; OriginalUrl keeps the
                // group link, which the unfollow paths match against.
                string thumbUrl = item.IsUser ? item.ThumnailUrl : string.Empty;
                fInfos.Add(new FeedInfo { Url = url, Caption = item.VideoName, ChannelThumbnail = thumbUrl, OriginalUrl = item.LinkUrl });
            }

            // The event is raised through the window dispatcher so subscribers run on the UI
            // thread; afterwards each item re-announces FollowActionCaption so bound Follow and
            // Unfollow labels refresh.
            if (fInfos.Count > 0 && AddFeeds != null) {
                this.MainAppWindow.Dispatcher.Invoke(new Action(() => {
                    AddFeeds(this, new AddFeedsEventArgs() { FeedInfos = fInfos, FeedType = sType, SearchName = this.SearchName, AutoDownload = FeedDownloadOption == "Auto", Disabled = false });
                }));

                foreach (MovieInfo item in items) {
                    item.NotifyPropertyChange("FollowActionCaption");
                }
            }
        }

        /// <summary>
        /// Toggles the subscription of the opened group. With three or more feeds already saved,
        /// ADD_SUBSCRIPTIONS must be available before anything changes.
        /// </summary>
        private void ExecuteFollowGroup(object parameter) {
            if (this.SelectedGroup == null) {
                return;
            }

            if (!(FeedsManager.Instance.FeedDescriptions.Count < 3)) {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ADD_SUBSCRIPTIONS, true)) {
                    return;
                }
            }

            SubscriptionType sType = this.SelectedGroup.IsUser ? SubscriptionType.User : SubscriptionType.Playlist;

            // Not followed yet: the feed is built on a background thread and the caption switches
            // to Unsubscribe once CreateFeeds returns. Already followed: the feed whose
            // OriginalUrl equals the group link is removed and the feed list saved.
            if (!this.IsUrlFollowed(this.SelectedGroup.LinkUrl)) {
                List<MovieInfo> items = new List<MovieInfo>() { this.SelectedGroup };

                new Thread(() => {
                    Thread.CurrentThread.IsBackground = true;

                    this.CreateFeeds(items, sType);
                    GroupFollowCaption = LocExtension.GetString("Unsubscribe");

                }).Start();
            } else {
                FeedDescription feed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault((f) => f.OriginalUrl == this.SelectedGroup.LinkUrl);
                if (feed != null) {
                    FeedsManager.Instance.FeedDescriptions.Remove(feed);
                    FeedsManager.Instance.Save();
                }
                GroupFollowCaption = LocExtension.GetString("FollowButton");
            }
        }

        private void ExecuteOpenSettings(object param) {
            this.OpenSettings?.Invoke(this, new VD.Core.Common.EventArgs<string>(string.Empty));
        }

        /// <summary>
        /// GroupSize must hold an integer string for int.Parse to give the playlist length.
        /// </summary>
        private void ExecutePlayGroup(object parameter) {
            if (this.SelectedGroup == null) {
                return;
            }

            var args = new UrlEventArgs { Url = this.SelectedGroup.LinkUrl, PlaylistName = this.SelectedGroup.VideoName, VideosNumber = int.Parse(this.SelectedGroup.GroupSize), SiteName = this.SelectedGroup.SiteAPI };
            if (this.Play != null)
                this.Play(this, args);
        }

        /// <summary>
        /// Opens a group: builds a PlaylistContent search keyed by the GroupID and runs it, unless
        /// replaying Forward, in which case the items saved in forwardPool are shown and no request
        /// is made.
        /// </summary>
        private void ExpandGroup(MovieInfo expandableItem, bool forward = false) {
            this.expandedPool.Clear();

            SearchParameters searchParams = new SearchParameters { Keywords = expandableItem.GroupID, Type = SearchTargets.PlaylistContent };
            // A group that names its own site is searched only there; otherwise the currently
            // checked sites are used.
            if (!string.IsNullOrEmpty(expandableItem.Site)) {
                searchParams.Sites = new List<string> { expandableItem.Site };
                searchParams.SitesAPI = new List<string> { expandableItem.SiteAPI };
            } else {
                searchParams.Sites = this.SelectedSites;
                searchParams.SitesAPI = this.SelectedSitesAPI;
            }
            searchParams.SearchStartIndex = 0;
            searchParams.MaxResultsAmount = this.SearchPageSize;

            this.SearchName = expandableItem.VideoName;

            // Only a top-level search becomes the parent, which GoBack restores as
            // LastSearchParams; opening a group from inside another group keeps the earlier
            // parent.
            if (this.LastSearchParams.Type != SearchTargets.PlaylistContent) {
                this.ParentGroupSearchParams = this.LastSearchParams;
            }

            // The group is remembered for Forward and the current list is snapshotted for Back
            // before Items is replaced.
            forwardGroup = expandableItem;
            this.CloneItems();

            if (forward) {
                this.Items.Clear();
                foreach (var item in forwardPool) {
                    this.Items.Add(item);
                }
            }
            else
                this.Search(searchParams);
        }

        /// <summary>
        /// Callback from VideoSearchManager for both new searches and continued pages. It adds
        /// results not already in Items, filters them by SearchTarget and updates the status, the
        /// no-results flag and LastSearchHasMore. A null result returns without touching the
        /// status.
        /// </summary>
        private void HandleSearchResults(VD.Core.Video.Search.SearchResult result) {
            if (result == null)
                return;

            if (result != null && result.Results != null && result.Results.Count > 0) {
                List<MovieInfo> resultItems = new List<MovieInfo>();

                // For an opened YouTube group the whole result set goes to expandedPool and only
                // its first 50 items are handled now; ContinueSearch shows the rest. Example: 130
                // results put 50 on screen and leave 80 waiting in the pool.
                this.expandedPool.Clear();
                if (IsGroupExpanded && result.Results[0].LinkUrl.Contains("youtube.com/")) {
                    this.expandedPool.AddRange(result.Results);
                    resultItems.AddRange(this.expandedPool.Count >= 50 ? this.expandedPool.GetRange(0, 50) : this.expandedPool);
                } else {
                    resultItems = result.Results.ToList();
                }

                foreach (MovieInfo item in resultItems) {
                    // Each item overwrites the token, so the token of the last result item is the
                    // one ContinueSearch sends next.
                    ytPageToken = item.PageToken;
                    // Links already listed are skipped, which keeps a repeated page from
                    // duplicating rows.
                    var preexists = this.Items.FirstOrDefault((m) => m.LinkUrl == item.LinkUrl);

                    // Vimeo links for which no download handler exists are dropped.
                    if (item.LinkUrl.Contains("vimeo.com/")) {
                        VideoDownloadHandler handler = VideoDownloadExtension.GetHandlerByURL(item.LinkUrl);
                        if (handler == null)
                            continue;
                    }

                    if (preexists != null)
                        continue;

                    if (!this._searchManager.Canceled) {

                        // A missing SiteAPI counts as youtube. YouTube channels whose thumbnail is
                        // on the YouTube image host, and Vimeo channels with no thumbnail, get a
                        // fixed channel logo instead.
                        string siteAPI = item.SiteAPI ?? "youtube";
                        if (siteAPI.ToLower() == "youtube" && item.IsUser) {
                            if (item.ThumnailUrl.StartsWith("https://i.ytimg.com/")){
                                item.ThumnailUrl = "https://logos.media-catalog.example/logos/yt-channel.png";
                            }
                        } else if (siteAPI.ToLower() == "vimeo" && item.IsUser) {
                            if (string.IsNullOrEmpty(item.ThumnailUrl)) {
                                item.ThumnailUrl = "https://logos.media-catalog.example/logos/vimeo-channel.png";
                            }
                        }

                        DispatcherHelper.DoEvents();

                        // A result is shown when its kind matches the target: playlists for
                        // Playlists, users for Channels, single videos for Videos and Shorts.
                        // Otherwise it is still shown for target All outside a group, or for a
                        // single video inside an opened group. For example a user result under
                        // target Playlists outside a group is dropped.
                        if (item.IsPlaylist && SearchTarget == SearchTargets.Playlists || item.IsUser && SearchTarget == SearchTargets.Channels || !item.IsGroup && SearchTarget == SearchTargets.Videos || !item.IsGroup && SearchTarget == SearchTargets.Shorts)
                            Items.Add(item);
                        else if (!IsGroupExpanded && this.SearchTarget == SearchTargets.All)
                            this.Items.Add(item);
                        else if (IsGroupExpanded && !item.IsGroup)
                            this.Items.Add(item);

                        DispatcherHelper.DoEvents();
                    }
                }

                // A full page means more may exist: with 3 checked sites SearchPageSize is 40, so
                // 40 or more results enable the More button.
                if (result.Results.Count >= this.SearchPageSize) {
                    this.LastSearchHasMore = true;
                }
            }

            if (!IsGroupExpanded)
                this.Status = string.Format(LocExtension.GetString("SearchResultsFound"), this.Items.Count.ToString());
            else {
                string resultsFoundString = string.Format(LocExtension.GetString("SearchResultsFound"), this.Items.Count.ToString());
                if (expandedPool.Count > Items.Count)
                    resultsFoundString += ". Scroll down for more.";
                else
                    resultsFoundString += ". All videos displayed.";

                Status = resultsFoundString;
            }
            // NoSearchResults becomes true only when a handled result leaves Items empty.
            this.NoSearchResults = this.Items.Count == 0;
            NotifyPropertyChanged("IsItemsEmpty");
            NotifyPropertyChanged("HasSearchResults");

            // A scroll to the top requested by a target change or group opening is raised once,
            // after the new results are in.
            if (this._scrollTopRequired) {
                this.OnScrollTopRequest?.Invoke(this, new EventArgs());
                this._scrollTopRequired = false;
            }
        }

        /// <summary>
        /// Chooses how to download an item. A user or playlist with pooled contents queues every
        /// pooled item; a playlist with an empty pool goes to AddPlaylistForDownload by link;
        /// anything else raises Download for its link. isAutoDownload is passed negated to both
        /// helper calls.
        /// </summary>
        private void InitDownload(MovieInfo item, bool isAutoDownload = false) {
            if ((item.IsUser || item.IsPlaylist) && expandedPool != null && expandedPool.Count > 0) {
                AddMultipleDownloadTasks(expandedPool, item.VideoName, !isAutoDownload, true, item.LinkUrl);
            } else if (item.IsPlaylist && (expandedPool == null || expandedPool.Count == 0)) {
                AddPlaylistForDownload(item.LinkUrl, item.VideoName, !isAutoDownload);
            } else {
                // The callback copies the reported success flag into the item's
                // SuccessfullyDownloaded.
                DownloadStartNotification downloadNotif = new DownloadStartNotification((successful, e) => {
                    item.SuccessfullyDownloaded = successful;
                });

                Download?.Invoke(this, new DownloadEventArgs {
                    Url = item.LinkUrl,
                    ConversionProfile = ConversionProfile,
                    IsAutomaicDownloadTask = isAutoDownload,
                    DownloadStartNotification = downloadNotif
                });
            }
        }

        /// <summary>
        /// Reacts to every IsChecked change of a site item. An item with an empty SiteName acts as
        /// a select-all switch and copies its state to every item that has a SiteName. For a real
        /// site, unchecking the last checked one re-checks it, so at least one site stays selected,
        /// and the choice is saved unless saved sites are being restored.
        /// </summary>
        private void Item_Checked(object sender, EventArgs e) {
            SiteItem item = (SiteItem)sender;

            if (string.IsNullOrEmpty(item.SiteName)) {
                foreach (SiteItem item1 in this.SearchableSiteItems) {
                    if (item1.SiteName != null) {
                        item1.IsChecked = item.IsChecked;
                    }
                }
                NotifyPropertyChanged("SearchSitesSelected");
            } else {
                NotifyPropertyChanged("SearchSitesSelected");

                if (!item.IsChecked) {
                    var rest = this.SearchableSiteItems.Where(i => i != item && i.IsChecked == true);
                    if (rest == null || rest.ToList().Count == 0) {
                        // Re-checking raises Checked again, so this handler runs a second time
                        // with the item checked and saves from there as well.
                        item.IsChecked = true;
                    }
                    if (!loadingSavedSites) {
                        this.SaveSearchSites();
                    }
                } else {
                    if (!loadingSavedSites) {
                        this.SaveSearchSites();
                    }
                }
            }
        }


        /// <summary>
        /// Reading compares the stored search view mode; setting true stores and saves it, setting
        /// false stores nothing but still raises both mode notifications so the bindings re-read
        /// the stored mode.
        /// </summary>
        public bool IsDetailsMode {
            get {
                return ApplicationSettings.Instance.ViewModeSearch == ExplorerMode.VIEW_MODE_DETAILS;
            }
            set {
                if (value) {
                    ApplicationSettings.Instance.ViewModeSearch = ExplorerMode.VIEW_MODE_DETAILS;
                    ApplicationSettings.Instance.Save();
                }
                NotifyViewModeChanged();
            }
        }

        /// <summary>
        /// Same pattern as IsDetailsMode, for the tiles mode.
        /// </summary>
        public bool IsTilesMode {
            get {
                return ApplicationSettings.Instance.ViewModeSearch == ExplorerMode.VIEW_MODE_TILES;
            }
            set {
                if (value) {
                    ApplicationSettings.Instance.ViewModeSearch = ExplorerMode.VIEW_MODE_TILES;
                    ApplicationSettings.Instance.Save();
                }
                NotifyViewModeChanged();
            }
        }

        /// <summary>
        /// Raises only the two search view modes; ChangeViewMode also covers the content and large
        /// tiles modes.
        /// </summary>
        private void NotifyViewModeChanged() {
            NotifyPropertyChanged("IsTilesMode");
            NotifyPropertyChanged("IsDetailsMode");
        }

        /// <summary>
        /// Stamps the tab's conversion profile on a batch request before passing it on.
        /// </summary>
        private void OnDownloadPlaylist(BatchDownloadEventArgs batchArgs) {
            batchArgs.ConversionProfile = this.ConversionProfile;
            this.BatchDownload?.Invoke(this, batchArgs);
        }

        private void OnPlay(string url) {
            if (this.Play != null) {
                this.Play(this, new UrlEventArgs { Url = url });
            }
        }

        /// <summary>
        /// Shares only the first selected link.
        /// </summary>
        private void OnPublishToFacebook() {
            if (this.SelectedItems.Count == 0) {
                return;
            }

            string url = this.SelectedItems[0].LinkUrl;
            IntegrationHelper.ShareVideoOnFaceBook(url);
        }

        /// <summary>
        /// Passes the live SelectedItems collection to subscribers.
        /// </summary>
        private void OnPublishToTwitter() {
            this.PublishToTwitter(this, new VD.Core.Common.EventArgs<IList<MovieInfo>>(this.SelectedItems));
        }

        /// <summary>
        /// Rewrites the saved site list from scratch with the Header of each checked site;
        /// RunWorkerCompleted matches those headers when restoring.
        /// </summary>
        private void SaveSearchSites() {

            ApplicationSettings.Instance.SearchSites.Clear();

            foreach (SearchTabViewModel.SiteItem item in this.SearchableSiteItems) {
                if (item.IsChecked) {
                    ApplicationSettings.Instance.SearchSites.Add(item.Header);
                }
            }

            ApplicationSettings.Instance.Save();
        }

        /// <summary>
        /// Continuation token taken from the last handled result; reset by each new search and by
        /// StartSearch.
        /// </summary>
        private string ytPageToken = string.Empty;
        /// <summary>
        /// Starts a fresh search: resets paging state, clears Items, records the parameters for
        /// continuation and calls the manager with HandleSearchResults as the callback.
        /// </summary>
        private void Search(SearchParameters searchParams) {
            this.ytPageToken = string.Empty;
            this.DecreaseActivity();
            this.IsSearchedAtLeastOnce = true;

            // Playlist and channel lists have no duration, so that column is collapsed to zero
            // width; other searches get 100.
            if (searchParams.Type == SearchTargets.Playlists || searchParams.Type == SearchTargets.Channels) {
                this.DurationColumnWidth = 0;
            } else {
                this.DurationColumnWidth = 100;
            }

            NotifyPropertyChanged("NoResults");

            this.ActualSearchParameters = searchParams;
            // A PlaylistContent search keeps the snapshot CloneItems just took so Back can restore
            // it; any other search drops it.
            if (searchParams.Type != SearchTargets.PlaylistContent) {
                this._previousSearchItems.Clear();
            }

            this.IsGroupExpanded = searchParams.Type == SearchTargets.PlaylistContent;

            this.Items.Clear();
            this.LastSearchHasMore = false;

            this.SearchResultFeeds.Clear();
            // LastSearchParams is what ContinueSearch and ExecuteMoreResultsCommand reuse.
            this.LastSearchParams = searchParams;
            NotifyPropertyChanged("ContextMenuEnabled");
            this._searchManager.YouTubePageToken = string.Empty;
            _searchManager.SearchVideos(searchParams, this.HandleSearchResults);
        }

        /// <summary>
        /// Downloading is enabled only when something is selected and the first selected item isn't
        /// a user.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            this.CanDownload = this.SelectedItems != null && this.SelectedItems.Count > 0 && !this.SelectedItems[0].IsUser;
        }

        /// <summary>
        /// Copies a group's details into the header properties shown above an opened group.
        /// </summary>
        private void SetGroupInfo(MovieInfo info) {
            this.SelectedGroup = info;
            this.GroupName = info.VideoName;
            this.GroupSize = info.GroupSize;
            this.GroupThumbnail = info.ThumnailUrl;
            this.GroupIcon = info.SiteIconUrl;
            // A null Published value yields DateTime.MinValue, which lands in the Unknown branch
            // below.
            DateTime published = Convert.ToDateTime(info.Published);
            // True for any GroupSize other than the text 0, which shows the primary image; a size
            // of 0 switches to the secondary image.
            BtnDownloadDisable = !GroupSize.Equals("0");            
            

            // Years up to 1970 are treated as no date, which covers the minimum and Unix-zero
            // values; later dates are shown as year, abbreviated month and day.
            if (published.Year > 1970) {
                    this.GroupNewest = published.ToString("yyyy, MMM d");
            } else {
                    this.GroupNewest = "Unknown";
            }

            this.GroupIsChannel = info.IsUser;
            // The caption reflects whether the group link is already followed, so the button
            // toggles correctly on first click.
            this.GroupFollowCaption = this.IsUrlFollowed(info.LinkUrl) ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
        }

        /// <summary>
        /// Gives the button a drop shadow and animates its blur radius from 0 to 15. The duration
        /// is 5000 ticks, half a millisecond, and SpeedRatio 0.001 stretches it to 500 ms; it plays
        /// twice and holds the end value.
        /// </summary>
        private void StartDownloadAnimation(Color color, Button animationTarget) {
            animationTarget.Effect = new DropShadowEffect() {
                BlurRadius = 0,
                ShadowDepth = 0,
                Color = color
            };

            Storyboard storyboard = new Storyboard();
            if (storyboard.Children.Count == 0) {
                DoubleAnimation doubleAnimation = new DoubleAnimation(0, 15, new TimeSpan(5000)) {
                    SpeedRatio = 0.001,
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd,
                    RepeatBehavior = new RepeatBehavior(2),
                    BeginTime = new TimeSpan(0, 0, 0),
                };
                storyboard.Children.Add(doubleAnimation);

                Storyboard.SetTarget(doubleAnimation, animationTarget);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Effect.BlurRadius"));
            }
            storyboard.Begin();
        }

        /// <summary>
        /// Stops the manager and clears the list, then blocks on an empty dispatcher call at
        /// ContextIdle priority, so queued work of higher priority, such as layout and rendering of
        /// the cleared list, runs before the caller continues.
        /// </summary>
        private void StopActiveSearch() {
            this._searchManager.StopSearch();
            this.Items.Clear();
            Application.Current.Dispatcher.Invoke((Delegate)(new Action(() => {
            })), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// A null parameter set fails. If the type's name is Keyword, Playlist or Username, the
        /// keywords box must also hold non-blank text; any other type passes.
        /// </summary>
        bool ValidateSearchParameters(SearchParameters searchParams) {
            return searchParams != null &&
                   (!(searchParams.Type.ToString() is "Keyword" or "Playlist" or "Username") ||
                    !string.IsNullOrWhiteSpace(FilterCriteria));
        }

        #endregion

        /// <summary>
        /// Result list shown before a group was opened; GoBack copies it back into Items.
        /// </summary>
        private readonly IList<MovieInfo> _previousSearchItems;
        private readonly VideoSearchManager _searchManager;
        private string _groupIcon;
        private string _groupLastUpdated;
        private string _groupName;
        private string _groupFollowCaption;
        private string _groupNewest;
        private string _groupThumbnail;
        /// <summary>
        /// Matches the width Search sets for video searches.
        /// </summary>
        private double _durationColWidth = 100;
        private string _filterCriteria = "";
        private bool _groupIsChannel = false;
        private bool canGoForward;
        private bool canGoBack;
        private string _downloadAllText;
        private string _feedDownloadOption;
        private bool _lastSearchHasMore;
        private string _returnText;
        private string expandedChannelName;
        private string expandedChannelThumbnail;
        private bool noSearchResults = false;
        private bool isGroupExpanded = false;
        /// <summary>
        /// Set from the double-clicked group; ExecuteAddFeedCommand uses it to pick the User or
        /// Playlist feed type inside an opened group.
        /// </summary>
        private bool isUserExpanded = false;

        protected override bool MainActionCommandConditions {
            get {
                // With && binding tighter than ||, this is true when the first selected item isn't
                // a user, or when the current view is group contents even with nothing selected.
                return SelectedItems.Count > 0 && !SelectedItems[0].IsUser || ActualSearchParameters != null && ActualSearchParameters.Type == SearchTargets.PlaylistContent;
            }
        }

        /// <summary>
        /// Parameters repeated by ContinueSearch; replaced on each Search and restored from
        /// ParentGroupSearchParams by GoBack.
        /// </summary>
        private SearchParameters LastSearchParams { get; set; }
        /// <summary>
        /// Last top-level search, saved when a group is opened.
        /// </summary>
        private SearchParameters ParentGroupSearchParams { get; set; }

        private SearchParameters _actualSearchParameters;
        /// <summary>
        /// The search whose results are on screen; DisplayPlaylistButtons and
        /// MainActionCommandConditions check whether it is a group view.
        /// </summary>
        private SearchParameters ActualSearchParameters {
            get {
                return _actualSearchParameters;
            }
            set {
                _actualSearchParameters = value;
                NotifyPropertyChanged("ActualSearchParameters");
            }
        }
        private VD.Core.Conversion.ProfileGroup _profileGroup = null;
        private string _searchName;
        private SearchTargets _searchTarget;
        /// <summary>
        /// A premium group is refused while CONVERT_PROFILES_OPTIONS isn't available, leaving the
        /// old selection in place; an accepted group is saved to settings at once.
        /// </summary>
        public VD.Core.Conversion.ProfileGroup SelectedProfileGroupSearch {
            get {
                return this._profileGroup;
            }
            set {
                if (value.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.CONVERT_PROFILES_OPTIONS, true)) {
                    return;
                }

                this._profileGroup = value;
                ApplicationSettings.Instance.ConversionProfileIdentify = this._profileGroup.Identity;
                ApplicationSettings.Instance.Save();
                this.NotifyPropertyChanged("SelectedProfileGroupSearch");
            }
        }

        #region Parameter Config
        /// <summary>
        /// Set by a target change or a group opening and consumed once by HandleSearchResults.
        /// </summary>
        private bool _scrollTopRequired;

        #region Properties

        /// <summary>
        /// Results asked per request: 40 with fewer than 5 checked sites, 5 otherwise. Example: 2
        /// sites ask for 40, 6 sites ask for 5. HandleSearchResults also uses it as the full-page
        /// threshold.
        /// </summary>
        private int SearchPageSize {
            get {
                return this.SelectedSites.Count < 5 ? 40 : 5;
            }
        }

        private ObservableCollection<FeedInfo> SearchResultFeeds {
            get;
            set;
        }

        /// <summary>
        /// The setter also refreshes IsGroupPlaylist, which is derived from the group.
        /// </summary>
        private MovieInfo SelectedGroup {
            get {
                return selectedGroup;
            }
            set {
                selectedGroup = value;
                NotifyPropertyChanged("IsGroupPlaylist");
            }           
        }

        public bool IsGroupPlaylist {
            get { 
                return this.SelectedGroup is not null && this.SelectedGroup.IsPlaylist;
            }
        }

        /// <summary>
        /// Domains (SiteName) of the checked sites, built as a new list on each read, so callers
        /// can change IsChecked while looping over it.
        /// </summary>
        private IList<string> SelectedSites {
            get {
                IList<string> sites = new List<string>();

                foreach (var item in SearchableSiteItems) {
                    if (item.IsChecked)
                        sites.Add(item.SiteName);
                }
                return sites;
            }
        }

        /// <summary>
        /// Lower-cased headers of the checked sites, sent as the API site names.
        /// </summary>
        private IList<string> SelectedSitesAPI {
            get {
                IList<string> sites = new List<string>();

                foreach (var item in SearchableSiteItems) {
                    if (item.IsChecked) {
                        sites.Add(item.Header.ToLower());
                    }
                }
                return sites;
            }
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Raised on the window dispatcher from CreateFeeds and directly from
        /// ExecuteAddFeedCommand.
        /// </summary>
        public event EventHandler<VD.Core.Feeds.AddFeedsEventArgs> AddFeeds;
        public event EventHandler<BatchDownloadEventArgs> BatchDownload;
        public event EventHandler<DownloadEventArgs> Download;
        public event EventHandler<UrlEventArgs> GoBrowse;
        /// <summary>
        /// Asks the view to scroll the result list to the top.
        /// </summary>
        public event EventHandler OnScrollTopRequest;
        public event EventHandler<UrlEventArgs> Play;
        public event EventHandler<VD.Core.Common.EventArgs<string>> OpenSettings;
        public event EventHandler<VD.Core.Common.EventArgs<IList<MovieInfo>>> PublishToTwitter;
        public event EventHandler SearchStarted;
        #endregion

        #region Public
        /// <summary>
        /// Shows Cancel while a search is running and Search otherwise.
        /// </summary>
        public string ActionButtonCaption {
            get {
                return !IsActive ? LocExtension.GetString("Search") : LocExtension.GetString("Cancel");
            }
        }

        public ICommand DownloadSingleCommand {
            get;
            private set;
        }

        public ICommand FlashDownloadSingleCommand {
            get;
            private set;
        }

        public ICommand AddFeedCommand {
            get;
            private set;
        }

        public ICommand FollowSingleCommand {
            get;
            private set;
        }

        public ICommand CopyUrlCommand {
            get;
            private set;
        }

        /// <summary>
        /// True after GoBack until a new search, a fresh group opening or GoForward clears it.
        /// </summary>
        public bool CanGoForward {
            get {
                return this.canGoForward;
            }
            set {
                this.canGoForward = value;
                this.NotifyPropertyChanged("CanGoForward");
            }
        }

        /// <summary>
        /// True while a group is open, set by ExecuteExpandGroupCommand and cleared by GoBack and
        /// new searches.
        /// </summary>
        public bool CanGoBack {
            get {
                return this.canGoBack;
            }
            set {
                this.canGoBack = value;
                this.NotifyPropertyChanged("CanGoBack");
            }
        }
        /// <summary>
        /// True selects the primary image and false the secondary one; SetGroupInfo sets it true
        /// for any GroupSize other than 0.
        /// </summary>
        public bool BtnDownloadDisable {
            get {                
                return btnDisbale;
            }
            set {
                btnDisbale = value;                
                NotifyPropertyChanged("BtnDownloadDisable");
                NotifyPropertyChanged("PrimaryImageVisibility");
                NotifyPropertyChanged("SecondaryImageVisibility");
            }
        }
        /// <summary>
        /// Returns the visibility names as strings for the view.
        /// </summary>
        public string PrimaryImageVisibility {
            get {
                string PrimaryImageVisibility = btnDisbale ? "Visible" : "Collapsed";
                return PrimaryImageVisibility;
            }
        }
        public string SecondaryImageVisibility {
            get {
                string SecondaryImageVisibility = btnDisbale ? "Collapsed" : "Visible";
                return SecondaryImageVisibility;
            }
        }

        /// <summary>
        /// Playlist-related buttons appear only while group contents are on screen.
        /// </summary>
        public bool DisplayPlaylistButtons {
            get {
                return this.ActualSearchParameters != null && this.ActualSearchParameters.Type == SearchTargets.PlaylistContent;
            }
        }

        public ICommand DoubleClickCommand {
            get;
            private set;
        }

        public string DownloadAllText {
            get {
                return this._downloadAllText;
            }
            set {
                this._downloadAllText = value;
                NotifyPropertyChanged("DownloadAllText");
            }
        }

        public ICommand DownloadGroup {
            get;
            private set;
        }

        public double DurationColumnWidth {
            get {
                return this._durationColWidth;
            }
            set {
                this._durationColWidth = value;
                this.NotifyPropertyChanged("DurationColumnWidth");
            }
        }

        /// <summary>
        /// Compared with Auto and Disabled when feeds are added.
        /// </summary>
        public string FeedDownloadOption {
            get {
                return this._feedDownloadOption;
            }
            set {
                this._feedDownloadOption = value;
                this.NotifyPropertyChanged("FeedDownloadOption");
            }
        }

        public string FeedDownloadOptionMessage {
            get {
                return LocExtension.GetString("FeedDownloadOptionMessage");
            }
        }

        /// <summary>
        /// Also raises HasSearchCriteria, which is derived from it.
        /// </summary>
        public string FilterCriteria {
            get {
                return this._filterCriteria;
            }
            set {
                _filterCriteria = value;
                NotifyPropertyChanged("FilterCriteria");
                NotifyPropertyChanged("HasSearchCriteria");
            }
        }

        public bool HasSearchCriteria
        {
            get
            {
                return !string.IsNullOrEmpty(FilterCriteria);
            }
        }

        public ICommand FollowChannelCommand {
            get;
            private set;
        }

        public ICommand FollowGroup {
            get;
            private set;
        }

        public ICommand GoBackCommand {
            get;
            private set;
        }

        public ICommand GoForwardCommand {
            get;
            private set;
        }

        public string GroupIcon {
            get {
                return this._groupIcon;
            }
            set {
                this._groupIcon = value;
                this.NotifyPropertyChanged("GroupIcon");
            }
        }

        public bool GroupIsChannel {
            get {
                return this._groupIsChannel;
            }
            set {
                this._groupIsChannel = value;
                NotifyPropertyChanged("GroupIsChannel");
            }
        }

        public string GroupLastUpdated {
            get {
                return this._groupLastUpdated;
            }
            set {
                this._groupLastUpdated = value;
                this.NotifyPropertyChanged("GroupLastUpdated");
            }
        }


        public string GroupFollowCaption {
            get {
                return this._groupFollowCaption;
            }
            set {
                this._groupFollowCaption = value;
                this.NotifyPropertyChanged("GroupFollowCaption");
            }
        }

        public string GroupName {
            get {
                return this._groupName;
            }
            set {
                this._groupName = value;
                this.NotifyPropertyChanged("GroupName");
            }
        }

        public string GroupNewest {
            get {
                return this._groupNewest;
            }
            set {
                this._groupNewest = value;
                this.NotifyPropertyChanged("GroupNewest");
            }
        }

        private string _groupSize = string.Empty;
        public string GroupSize {
            get {
                return this._groupSize;
            }
            set {
                this._groupSize = value;
                this.NotifyPropertyChanged("GroupSize");
            }
        }

        public string GroupThumbnail {
            get {
                return this._groupThumbnail;
            }
            set {
                this._groupThumbnail = value;
                this.NotifyPropertyChanged("GroupThumbnail");
            }
        }



        /// <summary>
        /// Uses the shared ViewExplorerMode setting rather than ViewModeSearch; setting true stores
        /// the mode without calling Save.
        /// </summary>
        public bool IsContentMode {
            get {
                return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.VIEW_MODE_CONTENT;
            }
            set {
                if (value) {
                    ApplicationSettings.Instance.ViewExplorerMode = ExplorerMode.VIEW_MODE_CONTENT;
                }
                this.NotifyViewModeChanged();
            }
        }

        /// <summary>
        /// True when any YouTube integration option is stored; IsIntegrationRequired also needs its
        /// access token.
        /// </summary>
        public bool IsIntegrationEnabled {
            get {
                CommonIntegrationOption option = IntegrationSettings.Instance.GetIntegrationOption<YouTubeIntegrationOption>();
                return option != null;
            }
        }

        public bool IsIntegrationRequired {
            get {
                YouTubeIntegrationOption option = IntegrationSettings.Instance.GetIntegrationOption<YouTubeIntegrationOption>();
                return option == null || string.IsNullOrEmpty(option.AccessToken);
            }
        }

        public bool HasSearchResults {
            get {
                return this.Items.Count > 0;
            }
        }

        /// <summary>
        /// Separates the idle, never-filled state from a search that found nothing: true only when
        /// Items is empty, no search is running and NoSearchResults is false.
        /// </summary>
        public bool IsItemsEmpty {
            get {
                if (Items == null) {
                    return true;
                }
                return this.Items.Count < 1 && !this.IsActive && !NoSearchResults;
            }
        }

        /// <summary>
        /// Also raises IsItemsEmpty, which depends on it.
        /// </summary>
        public bool NoSearchResults {
            get {
                return noSearchResults;
            }
            set {
                noSearchResults = value;
                this.NotifyPropertyChanged("NoSearchResults");
                this.NotifyPropertyChanged("IsItemsEmpty");
            }
        }

        public bool IsLargeTilesMode {
            get {
                return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.VIEW_MODE_LARGE_TILES;
            }
            set {
                if (value) {
                    ApplicationSettings.Instance.ViewExplorerMode = ExplorerMode.VIEW_MODE_LARGE_TILES;
                }
                this.NotifyViewModeChanged();
            }
        }

        public ObservableCollection<MovieInfo> Items {
            get;
        }

        public ListCollectionView ItemsView {
            get;
        }

        /// <summary>
        /// Also raises ShowMoreResultsButton, which depends on it.
        /// </summary>
        public bool LastSearchHasMore {
            get {
                return this._lastSearchHasMore;
            }
            set {
                this._lastSearchHasMore = value;
                this.NotifyPropertyChanged("LastSearchHasMore");
                this.NotifyPropertyChanged("ShowMoreResultsButton");
            }
        }

        public ICommand MoreResultsCommand {
            get;
            private set;
        }

        /// <summary>
        /// Shows the empty-search prompt until the first search, then the no-results message.
        /// </summary>
        public string NoResults {
            get {
                return this.IsSearchedAtLeastOnce ? LocExtension.GetString("NoSearchResults") : LocExtension.GetString("EmptySearch");
            }
        }

        public ICommand OpenInBrowserCommand {
            get;
            private set;
        }

        public ICommand OpenSettingsCommand {
            get;
            private set;
        }

        public ICommand OpenVideoCommand {
            get;
            private set;
        }

        public ICommand PlayGroup {
            get;
            private set;
        }

        public ICommand PlayVideoCommand {
            get;
            private set;
        }

        public ICommand ClearSearchCommand {
            get;
            private set;
        }

        public ICommand PlayVideoExplicitCommand {
            get;
            private set;
        }

        public ICommand PublishToFacebookCommand {
            get;
            private set;
        }

        public ICommand PublishToTwitterCommand {
            get;
            private set;
        }

        public string ReturnText {
            get {
                return this._returnText;
            }
            set {
                this._returnText = value;
                NotifyPropertyChanged("ReturnText");
            }
        }

        /// <summary>
        /// Null until the site loader finishes; an item with an empty SiteName acts as the
        /// select-all switch in Item_Checked.
        /// </summary>
        public ObservableCollection<SiteItem> SearchableSiteItems {
            get;
            private set;
        }

        public ICommand SearchCommand {
            get;
            private set;
        }

        /// <summary>
        /// Name given to feeds created from this tab: the keywords of a search or the name of an
        /// opened group.
        /// </summary>
        public string SearchName {
            get {
                return this._searchName;
            }
            set {
                if (this._searchName == value)
                    return;
                this._searchName = value;
                this.NotifyPropertyChanged("SearchName");
            }
        }

        public bool SearchReady {
            get {
                return this.SearchableSiteItems != null && this.SearchableSiteItems.Count > 0;
            }
        }

        /// <summary>
        /// False before the site list loads, and false when no site is checked.
        /// </summary>
        public bool SearchSitesSelected {
            get {
                if (this.SearchableSiteItems == null) {
                    return false;
                }

                SiteItem selected = this.SearchableSiteItems.FirstOrDefault((s) => s.IsChecked);
                return selected != null;
            }
        }

        /// <summary>
        /// Changing the target marks a scroll to the top and, when keywords are present, reruns the
        /// search at once; setting the same value does nothing.
        /// </summary>
        public SearchTargets SearchTarget {
            get {
                return this._searchTarget;
            }
            set {
                if (this._searchTarget == value)
                    return;
                this._scrollTopRequired = true;
                this._searchTarget = value;
                this.NotifyPropertyChanged("SearchTarget");
                if (!string.IsNullOrEmpty(this.FilterCriteria)) {
                    this.ExecuteSearchCommand(null);
                }
            }
        }

        /// <summary>
        /// True when any checked site supports short-video search; a null site list gives false.
        /// The playlist and username variants below follow the same rule.
        /// </summary>
        public bool SearchTypeShortVisible {
            get {
                bool visible;
                SiteItem site;
                try {
                    site = SearchableSiteItems?.FirstOrDefault((ss) => ss.IsShortSearch == true && ss.IsChecked == true);
                    visible = site != null;
                } catch {
                    visible = false;
                }
                return visible;
            }
        }

        public bool SearchTypePlaylistVisible {
            get {
                bool visible;
                SiteItem site;
                try {
                    site = SearchableSiteItems?.FirstOrDefault((ss) => ss.IsPlaylistSearch == true && ss.IsChecked == true);
                    visible = site != null;
                } catch {
                    visible = false;
                }
                return visible;
            }
        }

        public bool SearchTypeUsernameVisible {
            get {
                bool visible;
                SiteItem site;
                try {
                    site = SearchableSiteItems?.FirstOrDefault((ss) => ss.IsUsernameSearch == true && ss.IsChecked == true);
                    visible = site != null;
                } catch {
                    visible = false;
                }
                return visible;
            }
        }

        /// <summary>
        /// True when the checked sites support at least one target beyond plain videos.
        /// </summary>
        public bool AllSearchTypeVisible {
            get {
                bool visible;
                try {
                    visible = SearchTypeShortVisible || SearchTypePlaylistVisible || SearchTypeUsernameVisible;
                } catch {
                    visible = false;
                }
                return visible;
            }
        }
        public ObservableCollection<MovieInfo> SelectedItems {
            get;
        }

        public ICommand SelectNextCommand {
            get;
            private set;
        }

        /// <summary>
        /// Needs pending result feeds and SINGLE_TIME_SUBSCRIPTIONS to be available.
        /// </summary>
        public bool ShowFeedCaption {
            get {
                return this.SearchResultFeeds.Count > 0 && FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.SINGLE_TIME_SUBSCRIPTIONS);
            }
        }

        /// <summary>
        /// The More button needs both a full last page and something already listed.
        /// </summary>
        public bool ShowMoreResultsButton {
            get {
                return this.LastSearchHasMore && this.Items.Count > 0;
            }
        }

        public ICommand SortItemsViewCommand {
            get;
            private set;
        }

        public string WarningMessage {
            get {
                return !IsIntegrationRequired ? LocExtension.GetString("SearchEmptyWarning") : LocExtension.GetString("IntegrationLogInRequired");
            }
        }

        private SearchSort _sortOrder;
        /// <summary>
        /// Replaces the view's sort: Published newest first, Duration shortest first, Views by
        /// VideoName from A to Z; any other value leaves the view unsorted.
        /// </summary>
        public SearchSort SortOrder
        {
            get => _sortOrder;
            set
            {
                if (_sortOrder == value)
                    return;
                _sortOrder = value;
                this.NotifyPropertyChanged("SortOrder");
                ItemsView.SortDescriptions.Clear();

                if (_sortOrder == SearchSort.Published)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("Published", ListSortDirection.Descending));
                } else if (_sortOrder == SearchSort.Duration)
                {
                    ItemsView.SortDescriptions.Add(new SortDescription("Duration", ListSortDirection.Ascending));
                } else if (_sortOrder == SearchSort.Views)
                    {
                    ItemsView.SortDescriptions.Add(new SortDescription("VideoName", ListSortDirection.Ascending));
                }

            }
        }
        #endregion        

        #region Commands

        /// <summary>
        /// Groups items by their runtime type name, with THIS for a null item.
        /// </summary>
        private class MyGroupDescription : GroupDescription {
            
            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture) {

                return item != null ? item.GetType().ToString() : "THIS";
            }
         
        }

        /// <summary>
        /// Context-menu form of the FollowGroup rule, applied to the first selected item, which
        /// must also be a group with a link.
        /// </summary>
        public bool CanMenuFollow() {
            if (SelectedItems != null && SelectedItems.Count > 0 && this.SelectedItems[0].IsGroup && !string.IsNullOrEmpty(this.SelectedItems[0].LinkUrl) && (
                this.SelectedItems[0].LinkUrl.Contains("vimeo.com") ||
                this.SelectedItems[0].LinkUrl.Contains("youtube.com") ||
                (this.SelectedItems[0].LinkUrl.Contains("soundcloud.com") && this.SelectedItems[0].IsUser) ||
                (this.SelectedItems[0].LinkUrl.Contains("dailymotion.com") && this.SelectedItems[0].IsUser) ||
                (this.SelectedItems[0].LinkUrl.Contains("coub.com") && this.SelectedItems[0].IsUser))) {
                return true;
            }
            return false;
        }

        public bool CanMenuPlay() {
            return SelectedItems != null && SelectedItems.Count > 0 && !SelectedItems[0].IsUser;
        }

        public void ChangeViewMode() {
            NotifyPropertyChanged("IsContentMode");
            NotifyPropertyChanged("IsDetailsMode");
            NotifyPropertyChanged("IsTilesMode");
            NotifyPropertyChanged("IsLargeTilesMode");
        }

        public override void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Under the Channels or Playlists target the selected groups are followed first. Then, if
        /// result feeds are pending, they are sent to AddFeeds, with an ADD_SUBSCRIPTIONS check
        /// once three auto-downloading feeds exist.
        /// </summary>
        public void ExecuteAddFeedCommand(object parameter) {
            if (this.SelectedItems.Count > 0 && (this.SearchTarget == SearchTargets.Channels || this.SearchTarget == SearchTargets.Playlists)) {
                this.ExecuteFollowChannelCommand(null);
            }

            if (this.SearchResultFeeds != null && this.SearchResultFeeds.Count > 0 && this.AddFeeds != null) {
                var autos = FeedsManager.Instance.FeedDescriptions.Where((f) => f.AutoDownload == true).ToList();

                if (autos != null && autos.Count >= 3) {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ADD_SUBSCRIPTIONS)) {
                        return;
                    }
                }

                SubscriptionType feedType = SubscriptionType.SingleTime;
                // Inside an opened group the feed is typed as User or Playlist, and its first
                // entry takes the group's name and, for channels, its thumbnail.
                if (IsGroupExpanded) {
                    feedType = this.isUserExpanded ? SubscriptionType.User : SubscriptionType.Playlist;
                    if (!string.IsNullOrEmpty(this.expandedChannelThumbnail)) {
                        this.SearchResultFeeds[0].ChannelThumbnail = this.expandedChannelThumbnail;
                    }

                    if (!string.IsNullOrEmpty(this.expandedChannelName)) {
                        this.SearchResultFeeds[0].Caption = this.expandedChannelName;
                    }
                }
                this.AddFeeds(this, new VD.Core.Feeds.AddFeedsEventArgs() { FeedInfos = this.SearchResultFeeds, FeedType = feedType, SearchName=this.SearchName, 
                    AutoDownload = this.FeedDownloadOption == "Auto",Disabled = this.FeedDownloadOption == "Disabled" });
            }
        }

        /// <summary>
        /// Puts one link per line; Trim drops the newline after the last one. Example: two selected
        /// items give the first link, a newline and the second link.
        /// </summary>
        public void ExecuteCopyUrlCommand(object parameter) {
            if (this.SelectedItems != null && this.SelectedItems.Count > 0) {
                string txt = string.Empty;
                foreach (var item in SelectedItems) {
                    txt += item.LinkUrl + Environment.NewLine;
                }
                txt = txt.Trim();
                Clipboard.SetText(txt);
            }
        }

        /// <summary>
        /// Drops the most recently added selection but keeps the last remaining one, undoing
        /// ExecuteSelectNextCommand.
        /// </summary>
        public void ExecuteDeselectPreviousCommand(object parameter) {
            if (this.SelectedItems == null || this.SelectedItems.Count < 2)
                return;
            this.SelectedItems.Remove(this.SelectedItems[this.SelectedItems.Count - 1]);
        }

        /// <summary>
        /// Acts on the passed item, or on the first selected one when none is passed: groups are
        /// opened, other items are downloaded.
        /// </summary>
        public void ExecuteDoubleClickCommand(object parameter) {
            MovieInfo item = null;
            if (parameter != null && parameter is MovieInfo) {
                item = parameter as MovieInfo;
            } else {
                if (this.SelectedItems != null && this.SelectedItems.Count > 0) {
                    item = this.SelectedItems[0];
                }
            }

            if (item == null) {
                return;
            }

            if (item.IsGroup) {
                // Expand group
                this.isUserExpanded = item.IsUser;
                this.ExecuteExpandGroupCommand(item);
            }
            else {
                this.ExecuteDownloadVideoCommand(item);
            }
        }

        /// <summary>
        /// Queues the items currently shown, not the whole pool, under the opened group's name.
        /// </summary>
        public void ExecuteDownloadExpandedGroupCommand(object parameter)
        {
            if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.MULTIPLE_DOWNLOADS_OPTION, true)) {
                return;
            }

            if (this.Items == null || this.Items.Count == 0)
                return;
            
            AddMultipleDownloadTasks(this.Items.ToList(), expandedChannelName, false, true, "");
        }

        /// <summary>
        /// Gated by MULTIPLE_DOWNLOADS_OPTION; InitDownload then picks pool, playlist or single
        /// download.
        /// </summary>
        public void ExecuteDownloadGroup(object parameter) {
            if (this.SelectedGroup == null) {
                return;
            }

            if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.MULTIPLE_DOWNLOADS_OPTION, true)) {
                return;
            }

            this.InitDownload(this.SelectedGroup);
        }

        /// <summary>
        /// Sets up the back and forward state and the header for a group, then opens it. Ignored
        /// while a search is running or when the parameter isn't a group; with forward set
        /// CanGoForward is left as the caller set it.
        /// </summary>
        public void ExecuteExpandGroupCommand(object parameter, bool forward = false) {

            this.NoSearchResults = false;
            this._scrollTopRequired = true;

            if (!this.IsActive) {
                if (parameter is MovieInfo) {
                    MovieInfo info = (MovieInfo)parameter;
                    if (info.IsGroup) {
                        this.expandedChannelName = info.VideoName;
                        // Only channels keep a thumbnail for the feed created from the opened
                        // view.
                        if (info.IsUser) {                            
                            this.expandedChannelThumbnail = info.ThumnailUrl;                            
                        } else {
                            this.expandedChannelThumbnail = string.Empty;
                        }

                        this.CanGoBack = true;
                        if (!forward)
                            this.CanGoForward = false;
                        this.ReturnText = info.IsUser ? LocExtension.GetString("ChannelReturn") : LocExtension.GetString("PlaylistReturn");
                        this.DownloadAllText = info.IsUser ? LocExtension.GetString("ChannelDownload") : LocExtension.GetString("PlaylistDownload");
                        
                        this.SetGroupInfo(info);
                        this.ExpandGroup(info,forward);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles subscriptions for the passed item or for all selected items. Two gates apply
        /// first: three or more saved feeds need ADD_SUBSCRIPTIONS with its second argument set,
        /// and three or more auto-downloading feeds need it again.
        /// </summary>
        public void ExecuteFollowChannelCommand(object parameter) {
            if (!(FeedsManager.Instance.FeedDescriptions.Count < 3)) {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ADD_SUBSCRIPTIONS, true)) {
                    return;
                }
            }

            var autos = FeedsManager.Instance.FeedDescriptions.Where((f) => f.AutoDownload == true).ToList();

            if (autos != null && autos.Count >= 3) {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ADD_SUBSCRIPTIONS)) {
                    return;
                }
            }

            // Playlist is only a starting value; CreateFeeds picks User or Playlist per group.
            SubscriptionType sType = SubscriptionType.Playlist;
            List<MovieInfo> items = new List<MovieInfo>();
            if (parameter != null && parameter is MovieInfo) {
                items.Add(parameter as MovieInfo);
            } else {
                items = new List<MovieInfo>(this.SelectedItems);
            }

            // only add to subscribed what is not subscribed then toggle
            // compile all items to unfollow
            // compile all itmes to follow
            // unfollow them

            List<MovieInfo> itemsToSubscribe = new List<MovieInfo>();
            List<MovieInfo> itemsToUnSubscribe = new List<MovieInfo>();

            // Each item is split by its current state, so a mixed selection follows the unfollowed
            // ones and unfollows the followed ones in one action.
            foreach (var item in items) {
                if (this.IsUrlFollowed(item.LinkUrl)) {
                    itemsToUnSubscribe.Add(item);
                } else {
                    itemsToSubscribe.Add(item);
                }
            }

            // Feed URLs are built on a background thread; the unfollowing below happens at once
            // and saves once for all items.
            if (itemsToSubscribe.Count > 0) {
                new Thread(() => {
                    Thread.CurrentThread.IsBackground = true;
                    this.CreateFeeds(itemsToSubscribe, sType);
                }).Start();
            }

            if (itemsToUnSubscribe.Count > 0) {
                foreach (MovieInfo item in itemsToUnSubscribe) {
                    FeedDescription feed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault((f) => f.OriginalUrl == item.LinkUrl);
                    if (feed != null) {
                        FeedsManager.Instance.FeedDescriptions.Remove(feed);
                    }
                    item.NotifyPropertyChange("FollowActionCaption");
                }
                FeedsManager.Instance.Save();
            }

        }

        /// <summary>
        /// Reopens the group left by GoBack. IsGroupExpanded is set here because the replay path in
        /// ExpandGroup doesn't call Search, which otherwise sets it.
        /// </summary>
        private void ExecuteGoForwardCommand(object parameter) {
            if (!CanGoForward)
                return;

            IsGroupExpanded = true;
            this.CanGoForward = false;
            
            ExecuteExpandGroupCommand(forwardGroup, true);
        }

        /// <summary>
        /// Group reopened by Forward: set when a group is opened, replaced by the group being left
        /// on Back, and cleared by a new search.
        /// </summary>
        MovieInfo forwardGroup = null;

        /// <summary>
        /// Leaves a group view: stops any running search, restores the parent parameters and the
        /// snapshotted list, and keeps the group's items in forwardPool. Example: after paging a
        /// YouTube channel with 200 pooled items, Forward shows all 200 rather than just the
        /// visible ones.
        /// </summary>
        public void ExecuteGoBackCommand(object parameter) {
            if (!IsGroupExpanded)
                return;
            forwardGroup = this.SelectedGroup;
            
            if (this.IsActive) {
                this.StopActiveSearch();
            }
            this.IsGroupExpanded = false;
            this.OnScrollTopRequest?.Invoke(this, new EventArgs());
            if (ParentGroupSearchParams != null)
                this.LastSearchParams = this.ParentGroupSearchParams;

            forwardPool = expandedPool.Count == 0 ? new List<MovieInfo>(Items.ToList()) : new List<MovieInfo>(expandedPool);
            this.expandedPool.Clear();
            this.Items.Clear();

            foreach (MovieInfo item in this._previousSearchItems) {
                this.Items.Add(item);
            }
            this.expandedChannelThumbnail = string.Empty;
            this.expandedChannelName = string.Empty;
            this.ActualSearchParameters = this.ParentGroupSearchParams;
            this.CanGoBack = false;
            this.CanGoForward = true;

            this.Status = string.Format(LocExtension.GetString("SearchResultsFound"), this.Items.Count.ToString());
        }

        /// <summary>
        /// Runs only when idle and when LastSearchParams still passes validation against the
        /// current keywords box.
        /// </summary>
        public void ExecuteMoreResultsCommand(object parameter) {
            if (!this.IsActive) {
                if (ValidateSearchParameters(LastSearchParams)) {
                    this.ContinueSearch();
                }
            }
        }

        /// <summary>
        /// Hands the first selected link to the GoBrowse subscribers.
        /// </summary>
        public void ExecuteOpenInBrowserCommand(object parameter) {
            if (this.SelectedItems != null && this.SelectedItems.Count > 0) {

                string url = this.SelectedItems[0].LinkUrl;
                UrlEventArgs args = new VD.Core.Models.UrlEventArgs { Url = url };
                this.GoBrowse?.Invoke(this, args);
            }
        }

        public void ExecuteOpenVideoCommand(object parameter) {
            if (this.SelectedItems != null && this.SelectedItems.Count > 0) {
                this.OnPlay(this.SelectedItems[0].LinkUrl);
            }
        }

        /// <summary>
        /// Plays single videos; a group goes down the double-click path and is opened instead.
        /// </summary>
        public void ExecutePlayVideoCommand(object parameter) {
            if (parameter != null && parameter is MovieInfo) {
                MovieInfo info = (MovieInfo)parameter;
                if (!info.IsGroup) {
                    this.OnPlay(info.LinkUrl);
                } else {
                    this.ExecuteDoubleClickCommand(info);
                }
            }
        }

        /// <summary>
        /// Clears the keywords and runs the search command, which then only clears the list because
        /// there is nothing to search for.
        /// </summary>
        public void ExecuteClearSearchCommand(object parameter) {
            this.FilterCriteria = null;
            this.ExecuteSearchCommand(null);
        }

        /// <summary>
        /// Plays the passed item or, with no parameter, the first selected one. A playlist is
        /// played as a whole with its name, size and site; user groups are ignored.
        /// </summary>
        public void ExecutePlayVideoExplicitCommand(object parameter) {
            if (parameter != null && parameter is MovieInfo) {
                MovieInfo info = (MovieInfo)parameter;
                if (!info.IsGroup) {
                    this.OnPlay(info.LinkUrl);
                } else {
                    if (!info.IsUser) {
                        var args = new UrlEventArgs { Url = info.LinkUrl, PlaylistName = info.VideoName, VideosNumber = int.Parse(info.GroupSize), SiteName = info.SiteAPI };
                        this.Play?.Invoke(this, args);

                    }
                }
            } else {
                if (this.SelectedItems != null && this.SelectedItems.Count > 0) {
                    if (!this.SelectedItems[0].IsGroup) {
                        this.OnPlay(this.SelectedItems[0].LinkUrl);
                    } else {
                        if (!SelectedItems[0].IsUser) {
                            var args = new UrlEventArgs { Url = this.SelectedItems[0].LinkUrl, PlaylistName = this.SelectedItems[0].VideoName, VideosNumber = int.Parse(this.SelectedItems[0].GroupSize), SiteName = SelectedItems[0].SiteAPI };
                            this.Play?.Invoke(this, args);
                        }
                    }
                }
            }
        }

        public void ExecutePublishToFacebookCommand(object parameter) {
            this.OnPublishToFacebook();
        }

        public void ExecutePublishToTwitterCommand(object parameter) {
            this.OnPublishToTwitter();
        }


        public void ClearCriteria() {
            this.FilterCriteria = string.Empty;
        }

        /// <summary>
        /// Entry point for a keyword search. Offline, it shows a message dialog and waits until it
        /// is closed. Otherwise it resets selection and navigation, falls back to Videos if the
        /// checked sites can't serve the target, stops any running search, raises SearchStarted and
        /// starts a new search when keywords exist. Being async void, callers don't wait for it.
        /// </summary>
        public async void ExecuteSearchCommand(object parameter) {
            if (NetworkManager.Instance.ConnectionState == ConnectionStates.DISCONNECTED) {
                var msgDialog = new MessageWindow();
                var msgDialogVM = (MessageWindowViewModel)msgDialog.ViewModel;

                msgDialogVM.Message = LocExtension.GetString("NoInternetActionMessage");
                msgDialogVM.ShowAbilityToDisableNotifications = false;
                msgDialogVM.CancelCaption = null;
                // OK closes the dialog through its host.
                msgDialogVM.OkPressed += async (object sender, EventArgs args) => {
                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                    await DialogManager.HideMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, vm.Host);
                };

                await DialogManager.ShowMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, msgDialog);
                await msgDialog.WaitUntilUnloadedAsync();
                return;
            }

            this.SelectedItems.Clear();
            NotifyPropertyChanged("SearchTypeShortVisible");
            NotifyPropertyChanged("SearchTypePlaylistVisible");
            NotifyPropertyChanged("SearchTypeUsernameVisible");
            NotifyPropertyChanged("AllSearchTypeVisible");

            this.CanGoForward = false;
            this.CanGoBack = false;

            // A new search ends any back and forward history.
            forwardGroup = null;
            forwardPool.Clear();
            this.expandedPool.Clear();

            if (!AllSearchTypeVisible && SearchTarget != SearchTargets.Videos) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Playlists && !SearchTypePlaylistVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Channels && !SearchTypeUsernameVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Shorts && !SearchTypeShortVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            }

            if (IsActive) {
                this.StopActiveSearch();
            }

            this.SearchStarted?.Invoke(this, new EventArgs());
            this.Items.Clear();
            if (!string.IsNullOrEmpty(this.FilterCriteria)) {
                SearchParameters searchParams = new SearchParameters { Keywords = this.FilterCriteria, Type = this.SearchTarget };
                searchParams.Sites = new List<string>();
                searchParams.SitesAPI = new List<string>();

                // Channel and playlist searches send only the checked sites that support them and
                // uncheck the rest. SelectedSites returns a new list, so unchecking inside the
                // loop doesn't alter the list being looped over; each uncheck still fires
                // Item_Checked.
                if (this.SearchTarget == SearchTargets.Channels) {
                    foreach (var site in SelectedSites) {
                        var siteObj = this.SearchableSiteItems.FirstOrDefault((s) => s.SiteName == site);
                        if (siteObj != null && siteObj.IsUsernameSearch) {
                            if (!searchParams.Sites.Contains(site)) {
                                searchParams.Sites.Add(site);
                                // The Header is added as it is here, while other targets send
                                // lower-cased headers through SelectedSitesAPI.
                                searchParams.SitesAPI.Add(siteObj.Header);
                            }
                        } else {
                            siteObj.IsChecked = false;
                        }
                    }
                } else if (this.SearchTarget == SearchTargets.Playlists) {
                    foreach (var site in SelectedSites) {
                        var siteObj = this.SearchableSiteItems.FirstOrDefault((s) => s.SiteName == site);
                        if (siteObj != null && siteObj.IsPlaylistSearch) {
                            if (!searchParams.Sites.Contains(site)) {
                                searchParams.Sites.Add(site);
                                searchParams.SitesAPI.Add(siteObj.Header);
                            }
                        } else {
                            siteObj.IsChecked = false;
                        }
                    }
                } else {
                    searchParams.Sites = this.SelectedSites;
                    searchParams.SitesAPI = this.SelectedSitesAPI;
                }

                searchParams.SearchStartIndex = 0;
                searchParams.MaxResultsAmount = this.SearchPageSize;

                this.SearchName = this.FilterCriteria;

                if (ValidateSearchParameters(searchParams)) {
                    this.Search(searchParams);
                }
            }
        }

        /// <summary>
        /// Adds the item after the last selected one in Items to the selection; nothing happens
        /// when that item is already last. Items are matched by reference.
        /// </summary>
        public void ExecuteSelectNextCommand(object parameter) {
            if (this.SelectedItems == null || this.SelectedItems.Count == 0) {
                return;
            }

            MovieInfo last = this.SelectedItems[this.SelectedItems.Count - 1];
            for (int c = 0; c < this.Items.Count; c++) {
                if (this.Items[c] == last && c < this.Items.Count - 1) {
                    this.SelectedItems.Add(this.Items[c + 1]);
                    break;
                }
            }
        }

        GridViewColumnHeader _curSortCol;
        SortAdorner _curAdorner;
        /// <summary>
        /// Sorts by the clicked column header's Tag. A second click on the same column while
        /// ascending switches to descending; any other click starts ascending. The arrow adorner
        /// moves to the clicked header, and PriorityIndex is added as a tie-breaker unless it is
        /// the sort key itself.
        /// </summary>
        public void ExecuteSortItemsViewCommand(object parameter) {
            GridViewColumnHeader column = (parameter as GridViewColumnHeader);
            string sortBy = column.Tag as string;
            if (_curSortCol != null) {
                AdornerLayer.GetAdornerLayer(_curSortCol).Remove(_curAdorner);
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            if (_curSortCol == column && _curAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            _curSortCol = column;
            _curAdorner = new SortAdorner(_curSortCol, newDir);
            AdornerLayer.GetAdornerLayer(_curSortCol).Add(_curAdorner);
            ItemsView.SortDescriptions.Clear();
            ItemsView.SortDescriptions.Add(new SortDescription(sortBy, newDir));

            if (sortBy != "PriorityIndex") {
                ItemsView.SortDescriptions.Add(new SortDescription("PriorityIndex", ListSortDirection.Ascending));
            }
        }

        #endregion

        /// <summary>
        /// Retries the site load after connectivity returns, but only if no sites were loaded and
        /// the worker is idle.
        /// </summary>
        public void OnConnectionAvailable() {
            if (this.SearchableSiteItems == null || this.SearchableSiteItems.Count == 0) {
                if (!bwSitesLoader.IsBusy)
                    bwSitesLoader.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Both integration properties are re-read from settings, so notifying is enough to refresh
        /// them.
        /// </summary>
        public void YoutubeIntegrationChanged(bool isAvailable) {
            NotifyPropertyChanged("IsIntegrationRequired");
            NotifyPropertyChanged("IsIntegrationEnabled");
        }

        protected virtual void Dispose(bool disposing) {
            if (bwSitesLoader != null) {
                bwSitesLoader.Dispose();
            }
        }

        /// <summary>
        /// With several items selected, all of them plus the clicked item are queued together; with
        /// one selected, the clicked item wins over the selection; with none, only the clicked item
        /// is downloaded.
        /// </summary>
        protected override void ExecuteDownloadVideoCommand(object parameter) {
            MovieInfo clickedItem = parameter as MovieInfo;
            if (this.SelectedItems.Count > 1) {
                List<MovieInfo> downloadItems = new List<MovieInfo>();
                foreach (MovieInfo item in this.SelectedItems) {
                    downloadItems.Add(item);
                }

                if (clickedItem != null && !downloadItems.Contains(clickedItem)) {
                    downloadItems.Add(clickedItem);
                }

                AddMultipleDownloadTasks(downloadItems, string.Empty, true, true, "");
            } else if (this.SelectedItems.Count > 0) {
                MovieInfo item = clickedItem ?? this.SelectedItems[0];
                this.InitDownload(item);
            } else if (clickedItem != null) {
                this.InitDownload(clickedItem);
            }
        }

        /// <summary>
        /// Quick download of the selection plus the clicked item. The task manager is suspended
        /// while tasks are added and resumed in finally; any exception during queuing is swallowed.
        /// </summary>
        protected override void ExecuteFlashDownloadVideoCommand(object parameter) {
            MovieInfo clickedItem = parameter as MovieInfo;
            List<MovieInfo> selection = new List<MovieInfo>();
            foreach (MovieInfo item in this.SelectedItems) {
                selection.Add(item);
            }

            if (clickedItem != null && !selection.Contains(clickedItem)) {
                selection.Add(clickedItem);
            }

            TaskManager.Instance.Suspend();
            List<MovieInfo> videos = new List<MovieInfo>();
            try {
                foreach (MovieInfo item in selection) {
                    // Channels are skipped; a group is queued as a playlist only if a playlist
                    // downloader type exists for its link and can be instantiated.
                    if (item.IsUser) {
                        continue;
                    }

                    if (item.IsGroup) {
                        PlaylistDownloadHandler handler = VideoDownloadExtension.GetPlaylistDownloader(item.LinkUrl);
                        if (handler == null) {
                            continue;
                        }

                        IPlaylistDownloader downloader = (IPlaylistDownloader)Activator.CreateInstance(handler.Type);
                        if (downloader == null) {
                            continue;
                        }

                        AddPlaylistForDownload(item.LinkUrl, item.VideoName, false);
                    } else {
                        videos.Add(item);
                        DispatcherHelper.DoEvents();
                    }
                }

                // One video goes out as a single automatic Download; several go to
                // AddMultipleDownloadTasks.
                if (videos.Count == 1) {
                    DownloadEventArgs args = new DownloadEventArgs { IsAutomaicDownloadTask = true, ConversionProfile = ConversionProfile, Url = videos[0].LinkUrl };
                    Download.Invoke(this, args);
                } else if (videos.Count > 1) {
                    AddMultipleDownloadTasks(videos, string.Empty, false, true, "");
                }
            } catch {
            } finally {
                TaskManager.Instance.Resume();
            }
        }

        public void StartSearch(string searchTerms, string domain = "") {
            this.ytPageToken = string.Empty;
            NotifyPropertyChanged("SearchTypeShortVisible");
            NotifyPropertyChanged("SearchTypePlaylistVisible");
            NotifyPropertyChanged("SearchTypeUsernameVisible");
            NotifyPropertyChanged("AllSearchTypeVisible");

            if (!AllSearchTypeVisible && SearchTarget != SearchTargets.Videos) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Playlists && !SearchTypePlaylistVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            } else if (SearchTarget == SearchTargets.Channels && !SearchTypeUsernameVisible) {
                this._searchTarget = SearchTargets.Videos;
                NotifyPropertyChanged("SearchTarget");
            }

            // The matching site is checked before the others are unchecked, so Item_Checked's
            // keep-one rule never re-checks a wrong site. If no site matches, every uncheck goes
            // through until the last site in the list, which that rule checks again.
            if (!string.IsNullOrEmpty(domain)) {
                var searchableDomain = domain.ToLower().Replace("www.", string.Empty);
                foreach (var item in this.SearchableSiteItems) {
                    if (item.SiteName.ToLower() == searchableDomain) {
                        item.IsChecked = true;
                        break;
                    }
                }
                foreach (var item in this.SearchableSiteItems) {
                    if (item.SiteName.ToLower() != searchableDomain) {
                        item.IsChecked = false;
                    }
                }
            }
            this.FilterCriteria = searchTerms;
            this.ExecuteSearchCommand(null);
        }

        public string MainButtonCaption {
            get {
                return LocalizationManager.ResourceManager.GetString("Download");
            }
        }
        /// <summary>
        /// The routed event args are passed as the parameter; they aren't a MovieInfo, so the
        /// download uses the current selection.
        /// </summary>
        public void MainButtonClick_Handler(object sender, RoutedEventArgs e) {
            ExecuteDownloadVideoCommand(e);
        }

        private enum MainActionOptions {
            DOWNLOAD = 0,
            FLASH_DOWNLOAD = 1,
        }

        /// <summary>
        /// One entry of the site menu: Header is the display title, SiteName the domain, and the
        /// three flags tell which extra search targets the site supports. Every IsChecked
        /// assignment raises Checked, even when the value doesn't change.
        /// </summary>
        public class SiteItem : VD.Core.Common.Notifier {
            public event EventHandler Checked;

            private string _header;
            private string _icon;
            private bool _isChecked;
            private string _siteName;
            /// <summary>
            /// Leaves SiteName null, which Item_Checked treats as the select-all entry.
            /// </summary>
            public SiteItem() {
            }

            /// <summary>
            /// Sets fields directly, so construction raises neither notifications nor Checked.
            /// </summary>
            public SiteItem(string header, string siteName, bool isChecked, bool isShortSearch, bool isPlaylistSearch, bool isUsernameSearch) {
                this._header = header;
                this._isChecked = isChecked;
                this._siteName = siteName;
                this.IsShortSearch = isShortSearch;
                this.IsPlaylistSearch = isPlaylistSearch;
                this.IsUsernameSearch = isUsernameSearch;
            }

            public string Header {
                get {
                    return this._header;
                }
                set {
                    this._header = value;
                    this.NotifyPropertyChanged("Header");
                }
            }

            public string Icon {
                get {
                    return this._icon;
                }
                set {
                    this._icon = value;
                    this.NotifyPropertyChanged("Icon");
                }
            }

            /// <summary>
            /// Raises Checked after the property notification, so handlers see the new value.
            /// </summary>
            public bool IsChecked {
                get {
                    return this._isChecked;
                }
                set {
                    this._isChecked = value;
                    this.NotifyPropertyChanged("IsChecked");
                    this.OnChecked();
                }
            }

            public bool IsShortSearch {
                get;
                set;
            }

            public bool IsPlaylistSearch {
                get;
                set;
            }

            public bool IsUsernameSearch {
                get;
                set;
            }

            public string SiteName {
                get {
                    return this._siteName;
                }
                set {
                    this._siteName = value;
                    this.NotifyPropertyChanged("SiteName");
                }
            }

            private void OnChecked() {
                this.Checked?.Invoke(this, new System.EventArgs());
            }
        }
    }
}
