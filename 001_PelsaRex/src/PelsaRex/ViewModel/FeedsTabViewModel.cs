/*
 * Drives the feeds tab: it shows one card per stored feed description, lets the user expand a card
 * into its videos and go back, filters and sorts the list, and turns selections into download,
 * play, browse and publish events. Feed data comes from FeedsManager through GetFeedItems, which
 * fetches a feed's items, records unseen ones as new, trims and saves the stored records, and
 * returns the list to background workers; their completion merges the list into Items on the UI
 * thread. Items holds either the feed cards or, while IsExpanded, one feed's videos, and the cards
 * wait in _bufferFeeds until ExecuteGoBackCommand restores them. A repeating timer re-runs the
 * feeds checker, and each refreshed feed starts a scan whose new auto-download videos are marked
 * read and queued as download tasks. KeywordFilterCriteria also serves as status text while the
 * checker runs, and it is cleared on completion, which re-applies the filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Integration;
using PelsaRex.UI;
using PelsaRex.UI.Controls.VistaDialogs;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

namespace PelsaRex.ViewModel
{
    public class FeedsTabViewModel : BasicTabViewModel
    {
        #region fields
        /// <summary>
        /// Backs BtnDownloadDisable. It starts true, so PrimaryImageVisibility reports "Visible"
        /// until SetGroupInfo sets the flag from the expanded group's size.
        /// </summary>
        private bool btnDisbale = true;
        private bool canGoBack;
        private bool canGoForward;

        private ProfileGroup _profileGroup = null;
        private bool _displayWarning;
        private IList<FeedDescription> _feedDescriptions;

        private FeedDescription _feedFilterCriteria;

        private double _descColWidth = 0d;
        private double _durationColWidth = 0d;
        private bool _expandedFeed;
        private FeedItemInfo _expandedFeedGroup;
        private BackgroundWorker _feedsChecker;

        private Timer _feedsCheckerTimer;

        private BackgroundWorker _feedsFilterWorker;
        private BackgroundWorker _newDownloadsWorker;
        /// <summary>
        /// Sentinel first entry of FeedDescriptions that means "no feed filter". SetFilter, the
        /// clear-filter command and its can-execute test compare FeedFilterCriteria to this exact
        /// instance with ==, so the same object has to be used everywhere for the whole lifetime of
        /// the view model.
        /// </summary>
        private readonly FeedDescription _emptyFeedDescription = new FeedDescription() { Name = LocExtension.GetString("AllFeeds") };
        private Timer _feedsSearchTimer;
        /// <summary>
        /// The group that was expanded when ExecuteGoBackCommand last ran. ExecuteGoForwardCommand
        /// re-expands it, and it stays set after that, so Forward can be used again after the next
        /// Back.
        /// </summary>
        private FeedItemInfo forwardGroup;
        private string _groupIcon;
        private bool _groupIsChannel = false;
        private string _groupLastUpdated;
        private string _groupName;
        private string _groupNewest;
        private int _groupSize = 0;
        private string _groupThumbnail;
        private bool _isExpanded;
        /// <summary>
        /// Feed cards held aside while a group is expanded, and null while the card list is
        /// showing. AddFeedToList and RefreshFeed look here instead of in Items while expanded, so
        /// cards added or refreshed during expansion survive the return to the list.
        /// </summary>
        private ObservableCollection<FeedItemInfo> _bufferFeeds;
        /// <summary>
        /// Together with _curSortCol, this tracks the header that is currently sorted and its arrow
        /// adorner. ExecuteSortItemsViewCommand removes this adorner before it attaches a new one,
        /// so only one arrow shows at a time.
        /// </summary>
        private SortAdorner _curAdorner;
        private GridViewColumnHeader _curSortCol;
        private string _keywordFilterCriteria;

        private Timer _newDownloadsTimer;
        /// <summary>
        /// 120 is the new-items column width that ExecuteGoBackCommand restores in list view.
        /// Expanding a group sets it to 0 so the column is hidden while videos are listed.
        /// </summary>
        private double _newItemsColWidth = 120d;
        private ObservableCollection<FeedItemInfo> _selectedItems;
        private bool searchEnabled = true;
        private bool noSearchResults = false;
        private FeedsFilter _feedTypes;
        /// <summary>
        /// Pending auto-download videos. _newDownloadsTimer_Elapsed drains them one at a time, and
        /// ExecuteRemoveFeedsCommand clears the list.
        /// </summary>
        private List<FeedItemInfo> videosToDownload = new List<FeedItemInfo>();

        /// <summary>
        /// Backing field for SelectedRefreshOption. The setter writes it only while a group is
        /// expanded.
        /// </summary>
        public ProfileGroup _selectedRefreshOption = null;

        #endregion



        #region constructor

        public FeedsTabViewModel(Window mainAppWindow) : base(mainAppWindow)
        {
            InitializeProfileGroup();
            InitRefreshOptions();
            // This runs before any worker exists. The CheckFeeds call inside FillFeedDescriptions
            // and the StartFilter call made by the FeedFilterCriteria setter both find a null
            // worker and do nothing. The real first check is the CheckFeeds call at the end of the
            // constructor.
            PrepareFeedDescriptions();
            this.SelectedItems = new ObservableCollection<FeedItemInfo>();
            // Subscribing keeps CanDownload in step with items that are added to or removed from
            // the selection, not only with replacement of the whole collection through the setter.
            SelectedItems.CollectionChanged += _selectedItems_CollectionChanged;
            this.Items = new ObservableCollection<FeedItemInfo>();
            this.OpenSettingsCommand = new RelayCommand(this.ExecuteOpenSettingsCommand, param => true);
            // Clear is enabled when a keyword is typed, when a specific feed is chosen (anything
            // other than the sentinel), or when a group is expanded, because clearing also
            // collapses the group.
            this.ClearFilterCommand = new RelayCommand(this.ExecuteClearFilterCommand, param => !(string.IsNullOrWhiteSpace(this.KeywordFilterCriteria) && this.FeedFilterCriteria == _emptyFeedDescription) || this.IsExpanded);
            this.CopyURLCommand = new RelayCommand(this.ExecuteCopyURLCommand, param => true);
            this.ExpandGroupCommand = new RelayCommand(this.ExecuteExpandGroupCommand, param => true);
            this.DownloadVideoCommand = new RelayCommand(ExecuteDownloadVideoCommand, param => true);
            this.PlayVideoCommand = new RelayCommand(ExecutePlayVideoCommand, param => true);
            this.OpenVideoCommand = new RelayCommand(this.ExecuteOpenVideoCommand, param => true);
            this.SortItemsViewCommand = new RelayCommand(this.ExecuteSortItemsViewCommand, param => true);
            this.GoBackCommand = new RelayCommand(this.ExecuteGoBackCommand, param => true);
            this.GoForwardCommand = new RelayCommand(ExecuteGoForwardCommand, param => true);
            this.DownloadExpandedGroupCommand = new RelayCommand(this.ExecuteDownloadGroupCommand, param => true);
            // Publishing needs at least one selected item and an expanded group, so only videos,
            // not feed cards, can be published.
            this.PublishToFacebookCommand = new RelayCommand(this.ExecutePublishToFacebookCommand, param => _selectedItems.Count > 0 && this.IsExpanded);
            this.PublishToTwitterCommand = new RelayCommand(ExecutePublishToTwitterCommand, param => _selectedItems.Count > 0 && this.IsExpanded);
            this.StartFilterCommand = new RelayCommand(this.ExecuteStartFilterCommand, param => !string.IsNullOrEmpty(this.KeywordFilterCriteria));
            this.PlayGroupCommand = new RelayCommand(this.ExecutePlayGroupCommand, param => Items != null && Items.Count > 0);
            this.GetMoreResultsCommand = new RelayCommand(this.ExecuteGetMoreResultsCommand, param => IsExpanded);
            // Removing feeds is allowed only in list view, where the selected items are feed
            // cards. Refreshing is allowed either in expanded mode or with a selection.
            this.RemoveFeedsCommand = new RelayCommand(this.ExecuteRemoveFeedsCommand, param => !IsExpanded);
            this.RefreshFeedsCommand = new RelayCommand(this.ExecuteRefreshFeedsCommand, param => this.IsExpanded || _selectedItems.Count > 0);
            this.RefreshExpandedFeedCommand = new RelayCommand(this.ExecuteRefreshExpandedFeedCommand, param => this.IsExpanded);
            this.ChooseFolderCommand = new RelayCommand(this.ExecuteChooseFolderCommad, param => true);
            this.SetOutputProfileCommand = new RelayCommand(this.ExecuteSetOutputProfileCommand, param => true);
            AutoDownloadToggleCommand = new RelayCommand(ExecuteAutoDownloadToggleCommand, param => true);
            FollowChannelCommand = new RelayCommand(ExecuteFollowChannelCommand, param => true);

            // The view wraps Items before PreLoadFeeds fills it, so every card added later goes
            // through the same sort descriptions and filter.
            this.ItemsView = new ListCollectionView(Items);
            ChangeViewMode();
            PreLoadFeeds();
            // The workers and timers are created here, in this order, before the final CheckFeeds
            // call, which needs _feedsChecker. The checker timer starts counting as soon as
            // InitCheckerTimer runs.
            InitFeedsChecker();
            InitFeedsFilterWorker();
            InitCheckerTimer();
            InitSearchTimer();
            CheckFeeds();
        }


        #endregion
        #region events
        public event EventHandler<UrlEventArgs> Browse;

        public event EventHandler<DownloadEventArgs> Download;

        /// <summary>
        /// Raised by _newDownloadsTimer_Elapsed with a single queued video each time.
        /// </summary>
        public event EventHandler<EventArgs<IList<FeedItemInfo>>> NewDownloadTasks;

        public event EventHandler<EventArgs<string>> OpenSettings;

        public event EventHandler<UrlEventArgs> Play;

        public event EventHandler<EventArgs<IList<MovieInfo>>> PublishToFacebook;

        public event EventHandler<EventArgs<IList<MovieInfo>>> PublishToTwitter;

        /// <summary>
        /// Raised by SetGroupInfo once the header properties describe a newly expanded group, so
        /// the view can adapt to the feed type.
        /// </summary>
        public event EventHandler SelectedFeedRefreshOptionSet;

        #endregion

        public ObservableCollection<FeedItemInfo> Items { get; }

        public ProfileGroup SelectedProfileGroupFeeds
        {
            get
            {
                return _profileGroup;
            }
            set
            {
                // Premium groups are refused unless DownloadQueue is available. A refused value
                // leaves the current group unchanged and saves nothing. An accepted group has its
                // identity written to ApplicationSettings and saved at once.
                if (value.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.DownloadQueue))
                {
                    return;
                }

                _profileGroup = value;
                ApplicationSettings.Instance.ConversionProfileIdentify = _profileGroup.Identity;
                ApplicationSettings.Instance.Save();
                this.NotifyPropertyChanged("SelectedProfileGroupFeeds");
            }
        }

        public ObservableCollection<FeedItemInfo> SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value;
                // CanDownload is true when at least one selected item is a playlist or is not a
                // group. For example, selecting two channel cards gives false, and adding one
                // playlist card makes it true.
                this.CanDownload = _selectedItems.Where(f => f.IsPlaylist || !f.IsGroup).ToList().Count > 0;
                this.NotifyPropertyChanged("SelectedItems");
            }
        }

        public bool IsGroup
        {
            get
            {
                // True if any selected item is a group (a feed card), even when videos are also
                // selected.
                return _selectedItems.Where(f => f.IsGroup).FirstOrDefault() != null;
            }
        }

        public FeedDescription Feed
        {
            get
            {
                // Takes the first selected item that is a playlist, a channel or a plain video,
                // and returns the feed description it belongs to.
                FeedItemInfo chosen = _selectedItems.Where(f => f.IsPlaylist || f.IsChannel || !f.IsGroup).FirstOrDefault();
                return chosen.Feed;
            }
        }

        void InitializeProfileGroup()
        {
            // An empty stored identity is replaced with the default profile id and saved, so that
            // the lookup below always has an identity to match.
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.ConversionProfileIdentify))
            {
                ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
                ApplicationSettings.Instance.Save();
            }

            // The lookup goes through the whole flattened tree of profile groups, because a stored
            // identity may name a nested group rather than a top-level one.
            this.SelectedProfileGroupFeeds = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));

            // If the stored choice is a premium group whose function is not available, the default
            // group is selected instead.
            if (this.SelectedProfileGroupFeeds.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.DownloadQueue, false))
            {
                this.SelectedProfileGroupFeeds = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);
            }
        }

        private void _selectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CanDownload = _selectedItems.Where(f => f.IsPlaylist || !f.IsGroup).ToList().Count > 0;
        }

        public double DescriptionColumnWidth
        {
            get => _descColWidth;
            set
            {
                _descColWidth = value;
                this.NotifyPropertyChanged("DescriptionColumnWidth");
            }
        }

        public bool DisplayWarning
        {
            get => _displayWarning;
            set
            {
                _displayWarning = value;
                this.NotifyPropertyChanged("DisplayWarning");
            }
        }

        public FeedsFilter FeedTypes
        {
            get
            {
                return _feedTypes;
            }
            set
            {
                // The value is stored and the filter re-applied only when it actually changes.
                // SetFilter is posted to the dispatcher so that it runs after the current binding
                // update finishes.
                if (_feedTypes != value)
                {
                    _feedTypes = value;
                    NotifyPropertyChanged("FeedTypes");
                    Application.Current.Dispatcher.BeginInvoke((Action)SetFilter, null);
                }
            }
        }

        public double DurationColumnWidth
        {
            get => _durationColWidth;
            set
            {
                _durationColWidth = value;
                this.NotifyPropertyChanged("DurationColumnWidth");
            }
        }

        public IList<FeedDescription> FeedDescriptions
        {
            get => _feedDescriptions;
            set
            {
                _feedDescriptions = value;
                this.NotifyPropertyChanged("FeedDescriptions");
            }
        }

        public FeedDescription FeedFilterCriteria
        {
            get => _feedFilterCriteria;
            set
            {
                // Every assignment restarts the filter through the filter worker, even if the same
                // feed is assigned again.
                _feedFilterCriteria = value;
                this.NotifyPropertyChanged("FeedFilterCriteria");
                StartFilter();
            }
        }

        public string GroupIcon
        {
            get => _groupIcon;
            set
            {
                _groupIcon = value;
                this.NotifyPropertyChanged("GroupIcon");
            }
        }

        public bool GroupIsChannel
        {
            get => _groupIsChannel;
            set
            {
                _groupIsChannel = value;
                this.NotifyPropertyChanged("GroupIsChannel");
            }
        }

        public string GroupLastUpdated
        {
            get => _groupLastUpdated;
            set
            {
                _groupLastUpdated = value;
                this.NotifyPropertyChanged("GroupLastUpdated");
            }
        }

        public string GroupName
        {
            get => _groupName;
            set
            {
                _groupName = value;
                this.NotifyPropertyChanged("GroupName");
            }
        }

        public string GroupNewest
        {
            get => _groupNewest;
            set
            {
                _groupNewest = value;
                this.NotifyPropertyChanged("GroupNewest");
            }
        }

        public int GroupSize
        {
            get => _groupSize;
            set
            {
                _groupSize = value;
                this.NotifyPropertyChanged("GroupSize");
            }
        }

        public string GroupThumbnail
        {
            get => _groupThumbnail;
            set
            {
                _groupThumbnail = value;
                this.NotifyPropertyChanged("GroupThumbnail");
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                this.NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsItemsEmpty
        {
            // Counts Items, not the filtered view. It is false while NoSearchResults is set, which
            // lets the UI tell "no feeds yet" apart from "search found nothing". Because it is
            // computed, other code has to raise its change notification.
            get { return Items.Count < 1 && !this.NoSearchResults; }
        }

        public bool NoSearchResults
        {
            get { return noSearchResults; }
            // Raises IsItemsEmpty as well, since IsItemsEmpty depends on this flag.
            set { noSearchResults = value; NotifyPropertyChanged("NoSearchResults"); NotifyPropertyChanged("IsItemsEmpty"); }
        }

        public bool IsLargeTilesMode
        {
            get => ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.LargeTiles;
        }

        public ListCollectionView ItemsView { get; private set; }

        public string KeywordFilterCriteria
        {
            get => _keywordFilterCriteria;
            set
            {
                _keywordFilterCriteria = value;
                this.NotifyPropertyChanged("KeywordFilterCriteria");
                // Only clearing the keyword re-applies the filter at once. A non-empty keyword
                // takes effect when StartFilterCommand or the filter worker runs, so typing does
                // not refilter on every keystroke.
                if (string.IsNullOrEmpty(_keywordFilterCriteria))
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)this.SetFilter, null);
                }
            }
        }

        public double NewItemsColumnWidth
        {
            get => _newItemsColWidth;
            set
            {
                _newItemsColWidth = value;
                this.NotifyPropertyChanged("NewItemsColumnWidth");
            }
        }

        public List<ProfileGroup> OutputFormats
        {
            get
            {
                // Offers only top-level groups that have child groups. The flattened list is used
                // only to find the profile of the current selection.
                var groups = ConversionProfileManager.Instance.Groups.ToList();
                var allGroups = ConversionProfileManager.Instance.Groups.Flatten(f => f.Groups).ToList();
                var finalGroup = new List<ProfileGroup>();
                foreach (var group in groups)
                {
                    if (group.Groups != null && group.Groups.Count > 0)
                    {
                        finalGroup.Add(group);
                    }
                }

                ProfileGroup profileGroup;
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    // The first selected item's feed profile is looked up anywhere in the tree. If
                    // found, it is marked selected and put first. For example, with groups [A, B]
                    // and a selected feed whose profile is B's child C, the result is [C, A, B].
                    var profileId = SelectedItems[0].Feed.ConversionProfileIdentity;
                    profileGroup = allGroups.FirstOrDefault(g => g.Identity == profileId);
                    if (profileGroup != null)
                    {
                        profileGroup.IsSelected = true;
                        finalGroup.Insert(0, profileGroup);
                    }
                }

                return finalGroup;
            }
        }

        public void NotifyProperty(string propertyName)
        {
            // Lets code outside this class raise change notifications through the base class.
            base.NotifyPropertyChanged(propertyName);
        }

        public List<ProfileGroup> RefreshOptions { get; private set; }

        public ProfileGroup SelectedRefreshOption
        {
            get => _selectedRefreshOption;
            set
            {
                // Changes apply only when the value differs and a group is expanded. Otherwise
                // even the backing field keeps its old value, so collapsing, which sets
                // ExpandedFeedGroup to null, leaves the last option in place.
                if (_selectedRefreshOption != value && ExpandedFeedGroup != null)
                {
                    _selectedRefreshOption = value;
                    try
                    {
                        // The branch is chosen by comparing the localized Caption with the same
                        // resource strings that InitRefreshOptions used to build the options.
                        var resName = _selectedRefreshOption.Caption;
                        if (resName == LocExtension.GetString("FeedAutoRefresh"))
                        {
                            // Choosing auto-refresh also clears auto-download. Either choice
                            // clears Disabled.
                            ExpandedFeedGroup.Feed.Disabled = false;
                            ExpandedFeedGroup.Feed.AutoUpdate = true;
                            ExpandedFeedGroup.Feed.AutoDownload = false;
                        }
                        else if (resName == LocExtension.GetString("FeedAutoDownload"))
                        {
                            ExpandedFeedGroup.Feed.Disabled = false;
                            ExpandedFeedGroup.Feed.AutoDownload = true; //there's no point in disabling autoupdate, since auto download does an auto-update as well
                        }
                        else
                        {
                            // Any other option, in practice "Disabled", sets only Disabled and
                            // leaves the AutoUpdate and AutoDownload values as they were.
                            ExpandedFeedGroup.Feed.Disabled = true;
                        }

                        // The expanded feed is saved at once. Any exception from the flag changes
                        // or the save is swallowed, and the change notification below is raised
                        // anyway.
                        SaveFeeds(new List<FeedItemInfo> { ExpandedFeedGroup });
                    }
                    catch
                    {
                        //nothing special
                    }
                    this.NotifyPropertyChanged("SelectedRefreshOption");
                }
            }
        }

        void SetSelectedRefreshOption()
        {
            // Re-derives the option from the feed's own flags. Because the setter writes those
            // flags back and saves, expanding a group also normalises and saves them.
            var option = Feed2RefreshOption(ExpandedFeedGroup);
            SelectedRefreshOption = option;
        }

        private ProfileGroup Feed2RefreshOption(FeedItemInfo feedGroup)
        {
            // The result starts at AutoRefresh. AutoDownload overrides it, and Disabled overrides
            // both. For example, a feed with AutoDownload and Disabled both true maps to
            // "Disabled". A null group maps to AutoRefresh.
            var resString = "AutoRefresh";
            if (feedGroup != null)
            {
                if (feedGroup.Feed.AutoDownload)
                {
                    resString = "AutoDownload";
                }
                if (feedGroup.Feed.Disabled)
                {

                    resString = "Disabled";
                }
            }
            // Matches on the CaptionId values set in InitRefreshOptions. The result is null if
            // RefreshOptions has not been built yet.
            var res = RefreshOptions?.FirstOrDefault(ro => ro.CaptionId == resString);
            return res;
        }

        public bool SearchEnabled
        {
            get { return searchEnabled; }
            set { searchEnabled = value; NotifyPropertyChanged("SearchEnabled"); }
        }

        public FeedItemInfo ExpandedFeedGroup
        {
            get => _expandedFeedGroup;
            set
            {
                // The field is set before SetSelectedRefreshOption runs, because the
                // refresh-option setter checks ExpandedFeedGroup for null.
                _expandedFeedGroup = value;
                NotifyPropertyChanged("ExpandedFeedGroup");
                SetSelectedRefreshOption();
            }
        }

        public bool CanGoForward
        {
            get
            {
                return canGoForward;
            }
            set
            {
                canGoForward = value;
                NotifyPropertyChanged(nameof(CanGoForward));
            }
        }

        public bool CanGoBack
        {
            get
            {
                return canGoBack;
            }
            set
            {
                canGoBack = value;
                NotifyPropertyChanged(nameof(CanGoBack));
            }
        }

        public bool BtnDownloadDisable
        {
            get
            {
                return btnDisbale;
            }
            set
            {
                btnDisbale = value;
                NotifyPropertyChanged(nameof(BtnDownloadDisable));
                // The two visibility strings are computed from this flag, so they are re-notified
                // with it.
                NotifyPropertyChanged(nameof(PrimaryImageVisibility));
                NotifyPropertyChanged(nameof(SecondaryImageVisibility));
            }
        }

        public string PrimaryImageVisibility
        {
            get
            {
                // Returns Visibility names as strings, opposite to SecondaryImageVisibility, so
                // exactly one of the two images is visible.
                var result = btnDisbale ? "Visible" : "Collapsed";
                return result;
            }
        }

        public string SecondaryImageVisibility
        {
            get
            {
                var result = btnDisbale ? "Collapsed" : "Visible";
                return result;
            }
        }

        public bool ShowBackButton
        {
            // Computed from ExpandedFeedGroup, so the code that changes the group raises
            // ShowBackButton itself.
            get => ExpandedFeedGroup != null;
        }

        #region Commands

        public ICommand AutoDownloadToggleCommand { get; private set; }

        public ICommand ChooseFolderCommand { get; private set; }

        public ICommand ClearFilterCommand { get; private set; }

        public ICommand CopyURLCommand { get; private set; }

        public ICommand DownloadExpandedGroupCommand { get; private set; }

        public ICommand DownloadVideoCommand { get; private set; }

        public ICommand ExpandGroupCommand { get; private set; }

        public ICommand GetMoreResultsCommand { get; private set; }

        public ICommand GoBackCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }

        public ICommand OpenSettingsCommand { get; private set; }

        public ICommand OpenVideoCommand { get; private set; }

        public ICommand PlayGroupCommand { get; private set; }

        public ICommand PlayVideoCommand { get; private set; }

        public ICommand PublishToFacebookCommand { get; private set; }

        public ICommand PublishToTwitterCommand { get; private set; }

        public ICommand RefreshFeedsCommand { get; private set; }

        public ICommand RefreshExpandedFeedCommand { get; private set; }

        public ICommand RemoveFeedsCommand { get; private set; }

        public ICommand SetOutputProfileCommand { get; private set; }

        public ICommand SortItemsViewCommand { get; private set; }

        public ICommand StartFilterCommand { get; private set; }

        public ICommand FollowChannelCommand { get; private set; }

        public string MainButtonCaption { get => LocalizationManager.ResourceManager.GetString("Download"); }

        protected override bool MainActionCommandConditions
        {
            // The main action is available whenever anything is selected, whether feed cards or
            // videos.
            get => _selectedItems.Count > 0;
        }

        public bool IsDetailsMode
        {
            get => ApplicationSettings.Instance.ViewModeFollow == ExplorerMode.Details;
            set
            {
                // Only a true value is stored and saved. A false value changes nothing stored, but
                // both mode properties are still re-notified so that radio-style bindings read the
                // stored mode again.
                if (value)
                {
                    ApplicationSettings.Instance.ViewModeFollow = ExplorerMode.Details;
                    ApplicationSettings.Instance.Save();
                }

                this.ChangeViewMode();
            }
        }

        public bool IsTilesMode
        {
            get => ApplicationSettings.Instance.ViewModeFollow == ExplorerMode.Tiles;
            set
            {
                if (value)
                {
                    ApplicationSettings.Instance.ViewModeFollow = ExplorerMode.Tiles;
                    ApplicationSettings.Instance.Save();
                }

                this.ChangeViewMode();
            }
        }
        public void ChangeViewMode()
        {
            NotifyPropertyChanged("IsDetailsMode");
            NotifyPropertyChanged("IsTilesMode");
        }
        #endregion

        public override void Dispose()
        {
        }

        #region Methods

        IList<FeedItemInfo> Parameter2SelectedFeedItemInfo(object parameter)
        {
            IList<FeedItemInfo> result = new List<FeedItemInfo>();
            // Normalises a command parameter: a single item, a typed list, or a multi-selection
            // collection of objects. Any other value, including null or a string, gives an empty
            // list, so callers fall back to SelectedItems.
            if (parameter is FeedItemInfo)
            {
                result.Add(parameter as FeedItemInfo);
            }
            else if (parameter is IList<FeedItemInfo>)
            {
                Utils.Add(result, (IList<FeedItemInfo>)parameter);
            }
            else if (parameter is ObservableCollection<object>)
            {
                // Each element is cast directly, so an element that is not a FeedItemInfo throws
                // InvalidCastException.
                foreach (var obj in (ObservableCollection<object>)parameter)
                {
                    result.Add((FeedItemInfo)obj);
                }
            }
            return result;
        }

        public void ExecuteAutoDownloadToggleCommand(object parameter)
        {
            // The parameter is ignored. The expanded group is the target; when nothing is expanded
            // the helper returns an empty list and the current selection is used instead.
            IList<FeedItemInfo> selectedGroups = Parameter2SelectedFeedItemInfo(ExpandedFeedGroup);
            if(selectedGroups == null || selectedGroups.Count == 0)
            {
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    selectedGroups = SelectedItems;
                }
            }
            if(selectedGroups.Count > 0)
            {
                // The flags are saved as they already stand, since no flag arguments are given.
                // The checker then runs only if it is idle, to pick up the changed feeds.
                SaveFeeds(selectedGroups);
                if(!_feedsChecker.IsBusy)
                {
                    SearchEnabled = false;
                    _feedsChecker.RunWorkerAsync();
                }
            }

        }

        public void ExecuteFollowChannelCommand(object parameter)
        {
            // Once three or more feeds exist, going further needs AddUnlimitedSubscriptions. A
            // second gate applies when three or more feeds have auto-download enabled.
            if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AddUnlimitedSubscriptions))
                {
                    return;
                }
            }

            var autoDownloadedFeeds = FeedsManager.Instance.FeedDescriptions.Where(f => f.AutoDownload).ToList();

            if (autoDownloadedFeeds != null && autoDownloadedFeeds.Count >= 3)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AddUnlimitedSubscriptions, false))
                {
                    return;
                }
            }

            // For a feed that IsUrlFollowed reports as already followed, this removes its
            // description from the manager and its card from the buffer, saves, and returns to the
            // list.
            if (IsUrlFollowed(ExpandedFeedGroup.Feed.OriginalUrl))
            {
                FeedDescription toDelete = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == ExpandedFeedGroup.Feed.OriginalUrl);
                if (toDelete != null)
                {
                    // Removing the description raises FeedDescriptions_CollectionChanged, which
                    // rebuilds the feed drop-down and drops the card from Items. The buffer has to
                    // be pruned separately, because ExecuteGoBackCommand repopulates Items from
                    // it.
                    FeedsManager.Instance.FeedDescriptions.Remove(toDelete);
                    var feed = _bufferFeeds.FirstOrDefault(x => x.Feed.OriginalUrl == ExpandedFeedGroup.Feed.OriginalUrl);
                    if (feed != null)
                    {
                        _bufferFeeds.Remove(feed);

                    }
                    FeedsManager.Instance.Save();
                    ExecuteGoBackCommand(null);
                }
            }
        }



        public void ExecuteChooseFolderCommad(object parameter)
        {
            string folder = string.Empty;
            // Nothing changes if the folder dialog is cancelled. Otherwise every target item and
            // its feed description get the chosen folder, and a failed save is ignored.
            if (this.GetFolderVista(ApplicationSettings.Instance.DefaultDirectory, out folder))
            {
                var allItems = Parameter2SelectedFeedItemInfo(parameter);
                foreach (var feed in allItems)
                {
                    feed.DefaultDownloadLocation = folder;
                    feed.Feed.DefaultLocation = folder;
                }
                try
                {
                    FeedsManager.Instance.Save();
                }
                catch
                {
                    //bad luck
                }
            }
        }

        public void ExecuteClearFilterCommand(object parameter)
        {
            // A group is collapsed first, so that the cleared filters are applied to the restored
            // feed cards and not to the videos.
            if (this.IsExpanded)
            {
                this.ExecuteGoBackCommand(null);
            }
            this.KeywordFilterCriteria = string.Empty;
            this.FeedFilterCriteria = this._emptyFeedDescription;
        }

        public void ExecuteCopyURLCommand(object parameter)
        {
            IList<FeedItemInfo> sI = new List<FeedItemInfo>();
            // A null parameter means the toolbar was used, so the current selection is the target.
            if (parameter == null)
            {
                sI = SelectedItems;
            }
            else
            {
                sI = Parameter2SelectedFeedItemInfo(parameter);
            }
            if (sI.Count > 0)
            {
                try
                {
                    // Only the first item's link is copied. Clipboard failures are ignored.
                    System.Windows.Clipboard.SetText(sI[0].LinkUrl);
                }
                catch { }
            }
        }

        public void ExecuteDownloadGroupCommand(object parameter)
        {
            // Works only in expanded mode and queues every video in Items, not just the ones
            // visible through the filter, under the group's name.
            if (!this.IsExpanded)
            {
                return;
            }

            var selectedVideos = new List<MovieInfo>();
            foreach (var item in Items)
            {
                selectedVideos.Add(item);
            }

            if (selectedVideos.Count == 0)
            {
                return;
            }

            // The group's videos are marked read before queuing, so the new-item badge clears at
            // once.
            MarkAllVideosAsRead(ExpandedFeedGroup);

            AddMultipleDownloadTasks(selectedVideos, ExpandedFeedGroup.VideoName);
        }

        public async void ExecuteExpandGroupCommand(object parameter)
        {
            NoSearchResults = false;
            FeedItemInfo group = null;
            if (parameter != null && parameter is FeedItemInfo)
            {
                group = parameter as FeedItemInfo;
            }

            // A non-group parameter is a single video and is sent to download instead of being
            // expanded.
            if (group.IsGroup)
            {
                // Disabled feeds and feeds still being refreshed are not opened. The user is only
                // notified.
                if (group.Feed.Disabled)
                {
                    var message = group.Feed.IsYouTubeWatchLaterPlaylist ? LocExtension.GetString("FeedWatchLaterDisabled") : LocExtension.GetString("FeedDisabledWarning");
                    await UIHelper.ShowNotificationMessage(message);
                    return;
                }
                if (group.Feed.IsLoading)
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("FeedsLoadingWarning"));
                    return;
                }

                // Forward is disabled because the new expansion replaces the forward target.
                this.CanGoForward = false;

                IsExpanded = true;
                this.ExpandedFeedGroup = group;
                // The cards are saved only if nothing is buffered yet. On a refresh or forward
                // move while already expanded, Items holds videos, and the original card list has
                // to be kept.
                if (_bufferFeeds == null) _bufferFeeds = new ObservableCollection<FeedItemInfo>(Items);
                Items.Clear();

                // Column widths switch to the video layout: duration and description are shown,
                // and the new-items column is hidden.
                DurationColumnWidth = 100d;
                DescriptionColumnWidth = 300d;
                NewItemsColumnWidth = 0d;
                // Pumps the dispatcher so that the cleared list and the new layout render before
                // the fetch starts.
                DispatcherHelper.DoEvents();

                IsActive = true;

                SearchEnabled = false;
                MarkAllVideosAsRead(group);

                // The worker fetches the items in the background, while SetGroupInfo fills the
                // header on the UI thread right away.
                RunFeedExpansionWorker();
                SetGroupInfo(group);
            }
            else
            {
                ExecuteDownloadVideoCommand(parameter);
            }
        }

        private void RunFeedExpansionWorker()
        {
            // A fresh worker is used for each expansion. It shares the progress and completion
            // handlers of _feedsChecker, so its results are merged by
            // feedsChecker_RunWorkerCompleted like any other check.
            var worker =
            new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true,
            };
            worker.ProgressChanged += this.feedsChecker_ProgressChanged;
            worker.RunWorkerCompleted += this.feedsChecker_RunWorkerCompleted;
            worker.DoWork += this.feedExpansion_DoWork;

            worker.RunWorkerAsync();
        }


        public void ExecuteGetMoreResultsCommand(object parameter)
        {
            if (this.ExpandedFeedGroup == null)
            {
                return;//never gonna happen due to command conditions
            }

            // Returns without doing anything if a check is already running. Otherwise it re-runs
            // the checker, whose DoWork fetches the expanded group's items again because
            // IsExpanded is true.
            if (_feedsChecker.IsBusy)
            {
                return;
            }
            IsActive = true;
            this.KeywordFilterCriteria = LocExtension.GetString("UpdatingFeeds");
            this.SearchEnabled = false;

            _feedsChecker.RunWorkerAsync();
        }

        private void ExecuteGoForwardCommand(object parameter)
        {
            // forwardGroup is set by ExecuteGoBackCommand. If the user has never gone back, there
            // is nothing to go forward to.
            if (forwardGroup == null) return;
            CanGoForward = false;
            ExecuteExpandGroupCommand(forwardGroup);
        }
        private void ExecuteGoBackCommand(object parameter)
        {
            // A running check is cancelled even when nothing is expanded. GetFeedItems polls
            // CancellationPending and returns an empty list.
            if (_feedsChecker.IsBusy)
            {
                _feedsChecker.CancelAsync();
            }
            if (!IsExpanded)
                return;

            IsExpanded = false;
            CanGoForward = true;
            NoSearchResults = false;

            // Copies thumbnail, date and icon from the current Items onto buffered cards with the
            // same LinkUrl, and takes the expanded card's new-item count from its feed
            // description.
            if (_bufferFeeds != null)
            {
                foreach (var feed in Items)
                {
                    var bufferFeed = _bufferFeeds.FirstOrDefault(f => f.LinkUrl == feed.LinkUrl);
                    if (bufferFeed != null)
                    {
                        bufferFeed.ThumnailUrl = feed.ThumnailUrl;
                        bufferFeed.Published = feed.Published;
                        bufferFeed.SiteIconUrl = feed.SiteIconUrl;
                    }
                }
                if (ExpandedFeedGroup != null)
                {
                    var expandedFeed = _bufferFeeds.FirstOrDefault(f => f.LinkUrl == ExpandedFeedGroup.LinkUrl);
                    if (expandedFeed != null)
                        expandedFeed.NewItemsNumber = expandedFeed.Feed.NewItemsNumber;
                }
            }

            Items.Clear();

            DurationColumnWidth = 0d;
            DescriptionColumnWidth = 0d;
            NewItemsColumnWidth = 120d;

            // Cards are restored one at a time, pumping the dispatcher after each add. Cards
            // already in Items are skipped.
            if (_bufferFeeds != null)
            {
                foreach (FeedItemInfo i in _bufferFeeds)
                {
                    if (!Items.Contains(i))
                    {
                        Items.Add(i);
                        DispatcherHelper.DoEvents();
                    }
                }
                _bufferFeeds = null;
                _expandedFeed = false;
            }
            else
            {
                // With no buffer to restore, a feed check is started instead. IsExpanded is
                // already false at this point, so its DoWork takes the refresh branch.
                this.KeywordFilterCriteria = LocExtension.GetString("UpdatingFeeds");
                SearchEnabled = false;
                _feedsChecker.RunWorkerAsync();
            }
            // The group is stored for Forward before it is cleared. Setting ExpandedFeedGroup to
            // null leaves the refresh option alone, because that setter ignores changes when no
            // group is expanded.
            forwardGroup = ExpandedFeedGroup;
            ExpandedFeedGroup = null;
            NotifyPropertyChanged("ShowBackButton");
            NotifyPropertyChanged("IsItemsEmpty");

            // The filter is re-applied directly, because the restored cards need the FeedTypes and
            // keyword rules that are skipped while a group is expanded.
            SetFilter();
        }
        public void ExecuteOpenSettingsCommand(object parameter)
        {
            this.OpenSettings?.Invoke(this, new EventArgs<string>(string.Empty));
        }

        public void ExecuteOpenVideoCommand(object parameter)
        {
            IList<FeedItemInfo> sI = new List<FeedItemInfo>();
            if (parameter == null)
            {
                sI = SelectedItems;
            }
            else
            {
                sI = Parameter2SelectedFeedItemInfo(parameter);
            }
            if (sI.Count > 0)
            {
                OnBrowse(sI[0].LinkUrl);
            }
        }

        public void ExecutePublishToFacebookCommand(object parameter)
        {
            var items = Parameter2SelectedFeedItemInfo(parameter);
            // The event is raised only if someone is subscribed and at least one item resolved.
            // The items are passed as MovieInfo.
            if (this.PublishToFacebook != null && items.Count > 0)
            {
                this.PublishToFacebook(this, new EventArgs<IList<MovieInfo>>(items.Cast<MovieInfo>().ToList()));
            }
        }

        public void ExecutePublishToTwitterCommand(object parameter)
        {
            IList<FeedItemInfo> items = Parameter2SelectedFeedItemInfo(parameter);

            if (this.PublishToTwitter != null && items != null)
            {
                this.PublishToTwitter(this, new EventArgs<IList<MovieInfo>>(items.Cast<MovieInfo>().ToList()));
            }
        }

        private void ExecuteRefreshExpandedFeedCommand(object parameter)
        {
            // Re-expanding the current group reloads its videos and keeps the buffered card list.
            ExecuteExpandGroupCommand(ExpandedFeedGroup);
        }

        public async void ExecuteRefreshFeedsCommand(object parameter)
        {
            IList<FeedItemInfo> selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);

            if (selectedFeeds == null || selectedFeeds.Count < 1)
            {
                selectedFeeds = SelectedItems;
            }

            if (selectedFeeds == null || selectedFeeds.Count < 1)
            {
                await UIHelper.ShowNotificationMessageSync("No feeds selected for update", null, LocExtension.GetString("Ok"));
                return;
            }

            // Feeds are refreshed one at a time, each on the thread pool, and each is awaited
            // before the next one starts.
            foreach (var feed in selectedFeeds)
            {
                await Task.Run((() =>
                {
                    RefreshFeed(feed.Feed);
                }));
            }
        }

        public async void ExecuteRemoveFeedsCommand(object parameter)
        {
            var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("DeleteFeedConfirmation"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
            // Only an explicit negative answer cancels. Any other dialog result goes on to remove
            // the feeds.
            if (res == DialogResult.Negative) return;

            var selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);

            if (selectedFeeds == null || selectedFeeds.Count == 0)
            {
                selectedFeeds = SelectedItems.ToList();
            }

            if (selectedFeeds.Count < 1)
            {
                return;
            }

            foreach (var feed in selectedFeeds)
            {
                try
                {
                    // Descriptions are matched by Id. Each removal raises
                    // FeedDescriptions_CollectionChanged, which drops the card from Items. A
                    // failure on one feed is ignored and the loop continues with the next.
                    FeedDescription originalFeed = FeedsManager.Instance.FeedDescriptions.Where(f => f.Id == feed.Feed.Id).FirstOrDefault();
                    if (originalFeed != null)
                    {
                        FeedsManager.Instance.FeedDescriptions.Remove(originalFeed);
                        // The UI thread is blocked for 200 ms after each removal, so removing five
                        // feeds pauses for about one second.
                        Thread.Sleep(200);
                    }
                }
                catch { }
            }

            FeedsManager.Instance.Save();

            // Pending auto-download videos are discarded, because some of them may belong to the
            // removed feeds.
            videosToDownload.Clear();
            MainAppWindow.Dispatcher.Invoke(new Action(() =>
            {
                (MainAppWindow as MainWindow).UpdateNewRSSVideos();
            }));
        }

        public void ExecuteDisableFeedsCommand(object parameter)
        {
            IList<FeedItemInfo> selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);
            SaveFeeds(selectedFeeds, disable: true);
        }

        public void ExecuteEnableAutorefreshFeedsCommand(object parameter)
        {
            IList<FeedItemInfo> selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);
            SaveFeeds(selectedFeeds, autorefresh: true);
        }

        public void SaveFeeds(IList<FeedItemInfo> feeds, bool? disable = null, bool? autorefresh = null, bool? autoDownload = null)
        {
            // Only flags given a value are written. For example, SaveFeeds(list, disable: true)
            // sets Disabled and leaves AutoUpdate and AutoDownload as they are. With no flags, the
            // call only saves.
            if (feeds != null && feeds.Count > 0)
            {
                foreach (var feed in feeds)
                {
                    if (disable.HasValue)
                    {
                        feed.Feed.Disabled = disable.Value;
                    }

                    if (autorefresh.HasValue)
                    {
                        feed.Feed.AutoUpdate = autorefresh.Value;
                    }

                    if (autoDownload.HasValue)
                    {
                        feed.Feed.AutoDownload = autoDownload.Value;
                    }
                }
            }
            // The save is attempted even for a null or empty list. Failures are swallowed.
            try
            {
                FeedsManager.Instance.Save();
            }
            catch
            {
                //a pity we couldn't save
            }
        }

        public void ExecuteSetOutputProfileCommand(object parameter)
        {
            IList<FeedItemInfo> selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);
            var prof = parameter as string;
            // The menu passes the profile's identity, which names no feed: the selected feeds take it.
            if (selectedFeeds.Count == 0)
                selectedFeeds = SelectedItems;
            foreach (var feedItem in selectedFeeds)
            {
                // Both the item's preferred profile, which OnDownloadNew reads, and the stored
                // feed profile, which OutputFormats reads, are set to the menu's identity.
                feedItem.PreferedConversionProfileIdentity = prof;
                feedItem.Feed.ConversionProfileIdentity = prof;
            }
            SaveFeeds(selectedFeeds);
        }


        public void ExecuteSortItemsViewCommand(object parameter)
        {
            GridViewColumnHeader header = parameter as GridViewColumnHeader;
            // The header's Tag holds the property name to sort by.
            string sortBy = header.Tag as string;

            if (_curSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(_curSortCol).Remove(_curAdorner);
            }

            // The direction flips to descending only when the same header is clicked while it is
            // already ascending. For example, clicking "Published" sorts ascending, clicking it
            // again sorts descending, a third click sorts ascending again, and clicking another
            // header always starts ascending.
            ListSortDirection newDir = ListSortDirection.Ascending;
            if ((_curSortCol == header) && (_curAdorner.Direction == newDir))
                newDir = ListSortDirection.Descending;
            _curSortCol = header;
            _curAdorner = new SortAdorner(_curSortCol, newDir);
            AdornerLayer.GetAdornerLayer(_curSortCol).Add(_curAdorner);
            ItemsView.SortDescriptions.Clear();
            ItemsView.SortDescriptions.Add(new SortDescription(sortBy, newDir));
            // PriorityIndex is added as an ascending tie-breaker unless it is already the primary
            // key.
            if (sortBy != "PriorityIndex")
            {
                ItemsView.SortDescriptions.Add(new SortDescription("PriorityIndex", ListSortDirection.Ascending));
            }
        }
        public void ExecuteStartFilterCommand(object parameter)
        {
            // Applies the current keyword through the dispatcher. This is the path that makes a
            // typed keyword take effect.
            Application.Current.Dispatcher.BeginInvoke((Action)this.SetFilter, null);
        }

        public void RunChecker()
        {
            // Public entry point for starting a check. It does nothing while a check is already
            // running.
            if (!this._feedsChecker.IsBusy)
            {
                this.SearchEnabled = false;
                this._feedsChecker.RunWorkerAsync();
            }
        }

        protected void feedExpansion_DoWork(object sender, DoWorkEventArgs e)
        {
            // If the user collapsed the group before the worker started, Result stays null, and
            // the completion handler's type test skips it.
            if (!IsExpanded || this.ExpandedFeedGroup == null)
            {
                return;
            }

            e.Result = GetFeedItems(this.ExpandedFeedGroup);
        }

        protected void feedsChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Cancel)
                return;

            // In list view, one fire-and-forget task refreshes each feed, and DoWork returns at
            // once without a Result. The completion handler therefore runs before those refreshes
            // finish, and each feed reports through RefreshFeed.
            if (!IsExpanded)
            {
                if (e.Argument == null)
                {
                    // Every RunWorkerAsync call here passes no argument, so all stored feeds are
                    // refreshed.
                    foreach (var feed in FeedsManager.Instance.FeedDescriptions)
                    {
                        Task.Run((() =>
                        {
                            RefreshFeed(feed);
                        }));
                    }
                }
                else
                {
                    IList<FeedItemInfo> myFeeds = (IList<FeedItemInfo>)e.Argument;
                    foreach (var myFeed in myFeeds)
                    {
                        Task.Run((() =>
                        {
                            RefreshFeed(myFeed.Feed);
                        }));
                    }
                }
            }
            else
            {
                // In expanded mode, the check fetches only the expanded group's items, which the
                // completion handler merges into Items.
                if (this.ExpandedFeedGroup != null)
                {
                    e.Result = GetFeedItems(this.ExpandedFeedGroup);
                }
                else
                {
                    return;//never gonna happen due to command conditions
                }
            }
        }

        protected void feedsChecker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The view counts as busy until progress reaches 100 percent.
            IsActive = e.ProgressPercentage < 100;
        }

        protected void feedsChecker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the keyword removes the status text put there when the check started, and
            // through its setter it also re-applies the filter.
            KeywordFilterCriteria = string.Empty;
            SearchEnabled = true;

            try
            {
                // Reading Result throws again any exception raised in DoWork. The catch below
                // absorbs it, so a failed check just ends quietly.
                if (e.Result is IList<FeedItemInfo>)
                {
                    var results = (List<FeedItemInfo>)e.Result;
                    // An empty result while expanded is logged as a warning when nothing is listed
                    // (an empty feed) and as information when videos are already listed (no more
                    // items). In both cases NoSearchResults is set.
                    if (results.Count == 0 && this.ExpandedFeedGroup != null)
                    {
                        if (this.Items.Count == 0)
                        {
                            LogManager.Instance.Add(new LogItem
                            {
                                Description = "RSS feed \"" + this.ExpandedFeedGroup.VideoName + "\" is empty",
                                Occured = DateTime.Now,
                                Type = LogItemType.Warning,
                                TaskEventType = TaskEventType.General
                            });
                        }
                        else
                        {
                            LogManager.Instance.Add(new LogItem
                            {
                                Description = "There are no more items in the RSS feed \"" + this.ExpandedFeedGroup.VideoName + "\"",
                                Occured = DateTime.Now,
                                Type = LogItemType.Information,
                                TaskEventType = TaskEventType.General
                            });
                        }
                        this.NoSearchResults = true;
                        this.IsActive = false;
                    }

                    // Non-empty results are posted to the dispatcher for merging, so the merge
                    // runs after this handler returns.
                    if (results.Count > 0)
                        Application.Current.Dispatcher.BeginInvoke((Action<List<FeedItemInfo>>)this.ProcessDownloadedResults, results);
                }
            }
            catch { }
        }

        protected void feedsCheckerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Called on a timer thread. CheckFeeds skips the tick if a check is still running.
            CheckFeeds();
        }

        protected void feedsFilterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The filter worker only posts SetFilter to the dispatcher, because the view's Filter
            // has to be set on the UI thread.
            Application.Current.Dispatcher.BeginInvoke((Action)this.SetFilter, null);
        }

        protected void feedsSearchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StartFilter();
        }


        private void MarkVideoAsRead(FeedItemInfo item)
        {
            try
            {
                // Every stored record with this video's URL is marked as seen.
                var downloadedVideos = item.Feed.FeedItems.Where(i => i.Url == item.LinkUrl).ToList();

                foreach (var video in downloadedVideos)
                {
                    video.IsNew = false;

                }
                // The card's badge is refreshed, the change is saved, and the main window's
                // new-video count is updated. Any failure is swallowed.
                item.UpdateNewItemsUI();
                FeedsManager.Instance.Save();
                (MainAppWindow as MainWindow).UpdateNewRSSVideos();
            }
            catch
            {
                //well, not marked as read then
            }
        }

        private void MarkAllVideosAsRead(FeedItemInfo info)
        {
            try
            {
                // Clears the new flag on every stored record of the feed, not only on the ones
                // currently listed.
                foreach (var video in info.Feed.FeedItems)
                {
                    video.IsNew = false;

                }
                info.UpdateNewItemsUI();
                FeedsManager.Instance.Save();
                (MainAppWindow as MainWindow).UpdateNewRSSVideos();
            }
            catch
            {
                //well, not marked as read then
            }
        }

        protected override void ExecuteDownloadVideoCommand(object parameter)
        {
            if (parameter != null)
            {
                IList<FeedItemInfo> selectedFeeds;
                // For a single item, a playlist is queued as a whole playlist and a plain video
                // goes to the Download event with the dialog shown. Groups that are not playlists,
                // such as channels or keyword feeds, do nothing.
                if (parameter is FeedItemInfo)
                {
                    var feedInfo = parameter as FeedItemInfo;
                    var downloadEventArgs = new DownloadEventArgs
                    {
                        ShowDialog = true,
                        ConversionProfile = ConversionProfile,
                    };

                    if (feedInfo.IsPlaylist)
                    {

                        MarkAllVideosAsRead(feedInfo);
                        AddPlaylistForDownload(feedInfo.Feed.OriginalUrl, feedInfo.VideoName, playlistUrl: feedInfo.Feed.OriginalUrl);
                    }
                    else if (!feedInfo.IsGroup)
                    {
                        // The video is marked read before the Download event, so the badge drops
                        // even if the download is cancelled.
                        MarkVideoAsRead(feedInfo);
                        downloadEventArgs.Url = feedInfo.LinkUrl;
                        downloadEventArgs.UserData = feedInfo.VideoName;
                        this.Download(this, downloadEventArgs);
                    }
                }
                else
                {
                    selectedFeeds = this.Parameter2SelectedFeedItemInfo(parameter);
                    if (selectedFeeds != null && selectedFeeds.Count > 0)
                    {
                        // A single-item collection takes the single-item path above.
                        if (selectedFeeds.Count == 1)
                        {
                            ExecuteDownloadVideoCommand(selectedFeeds[0]);
                        }

                        else if (selectedFeeds.Count > 1)
                        {
                            // Several items are split up: playlists are queued one by one, plain
                            // videos go out as one batch, and other groups are dropped. For
                            // example, one playlist, two videos and one channel give one playlist
                            // task and one batch of two, and the channel is ignored.
                            var listOfPlaylists = new List<FeedItemInfo>();
                            var listOfVideos = new List<MovieInfo>();

                            foreach (var feedItem in selectedFeeds)
                            {
                                if (feedItem.IsPlaylist)
                                {
                                    listOfPlaylists.Add(feedItem);
                                }
                                else if (!feedItem.IsGroup)
                                {
                                    listOfVideos.Add(feedItem);
                                }
                            }

                            foreach (var feedItem in listOfPlaylists)
                            {
                                MarkAllVideosAsRead(feedItem);
                                AddPlaylistForDownload(feedItem.Feed.OriginalUrl, feedItem.VideoName, playlistUrl: feedItem.Feed.OriginalUrl);
                            }

                            if (listOfVideos.Count > 0)
                            {
                                this.AddMultipleDownloadTasks(listOfVideos);
                            }
                        }
                    }
                }
            }
            else if (SelectedItems != null && SelectedItems.Count > 0)
            {
                // With a null parameter, the selection is handled the same way as a collection
                // parameter.
                if (SelectedItems.Count == 1)
                {
                    this.ExecuteDownloadVideoCommand(SelectedItems[0]);
                }
                else if (SelectedItems.Count > 1)
                {
                    var listOfPlaylists = new List<FeedItemInfo>();
                    var listOfVideos = new List<MovieInfo>();

                    foreach (var feedItem in SelectedItems)
                    {
                        if (feedItem.IsPlaylist)
                        {
                            listOfPlaylists.Add(feedItem);
                        }
                        else if (!feedItem.IsGroup)
                        {
                            listOfVideos.Add(feedItem);
                        }
                    }

                    foreach (var feedItem in listOfPlaylists)
                    {
                        MarkAllVideosAsRead(feedItem);
                        AddPlaylistForDownload(feedItem.Feed.OriginalUrl, feedItem.VideoName, playlistUrl: feedItem.Feed.OriginalUrl);
                    }

                    if (listOfVideos.Count > 0)
                    {
                        AddMultipleDownloadTasks(listOfVideos);
                    }
                }
            }

        }

        protected void ExecuteDownloadVideoCommand1(object parameter)
        {
            IList<FeedItemInfo> selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);
            // FeedItemInfo items are MovieInfo too, so a single item goes straight to
            // InitDownload. A feed card there downloads only its new videos.
            if (parameter != null && parameter is MovieInfo)
            {
                InitDownload(parameter as MovieInfo);
            }
            else
            {
                if (selectedFeeds.Count == 0)
                {
                    return;
                }

                // When more than one selected video (non-group item) is present, every selected
                // item plus the clicked one is downloaded with the auto-download flag. Otherwise
                // only the first resolved item is downloaded.
                if (selectedFeeds.Where(i => !i.IsGroup).ToList().Count > 1)
                {
                    var selectedItem = parameter as FeedItemInfo;
                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                    }

                    List<MovieInfo> allItemsSelected = new List<MovieInfo>();
                    foreach (var item in selectedFeeds)
                    {
                        allItemsSelected.Add(item);
                    }

                    if (selectedItem != null && !allItemsSelected.Contains(selectedItem))
                    {
                        allItemsSelected.Add(selectedItem);
                    }

                    foreach (MovieInfo i in allItemsSelected)
                    {
                        InitDownload(i, true);

                    }
                }
                else
                {
                    InitDownload(selectedFeeds[0]);
                }
            }

        }

        /// <summary>
        /// Works like ExecuteDownloadVideoCommand, but single videos are flagged as automatic
        /// download tasks, and playlists and batches are queued with the different arguments shown
        /// below.
        /// </summary>
        protected override void ExecuteFlashDownloadVideoCommand(object parameter)
        {
            if (parameter != null)
            {
                IList<FeedItemInfo> selectedFeeds;
                if (parameter is FeedItemInfo)
                {
                    var feedInfo = parameter as FeedItemInfo;
                    var downloadEventArgs = new DownloadEventArgs
                    {
                        ShowDialog = true,
                        ConversionProfile = ConversionProfile,
                    };

                    if (feedInfo.IsPlaylist)
                    {
                        MarkAllVideosAsRead(feedInfo);
                        // A single playlist keeps its URL as playlistUrl. The multi-selection
                        // paths below pass an empty string instead.
                        AddPlaylistForDownload(feedInfo.Feed.OriginalUrl, feedInfo.VideoName, false, playlistUrl: feedInfo.Feed.OriginalUrl);
                    }
                    else if (!feedInfo.IsGroup)
                    {
                        MarkVideoAsRead(feedInfo);
                        downloadEventArgs.Url = feedInfo.LinkUrl;
                        downloadEventArgs.UserData = feedInfo.VideoName;
                        downloadEventArgs.IsAutomaicDownloadTask = true;
                        this.Download(this, downloadEventArgs);
                    }
                }
                else
                {
                    selectedFeeds = this.Parameter2SelectedFeedItemInfo(parameter);
                    if (selectedFeeds != null && selectedFeeds.Count > 0)
                    {
                        if (selectedFeeds.Count == 1)
                        {
                            this.ExecuteFlashDownloadVideoCommand(selectedFeeds[0]);
                        }
                        else if (selectedFeeds.Count > 1)
                        {
                            var listOfPlaylists = new List<FeedItemInfo>();
                            var listOfVideos = new List<MovieInfo>();

                            foreach (var feedItem in selectedFeeds)
                            {
                                if (feedItem.IsPlaylist)
                                {
                                    listOfPlaylists.Add(feedItem);
                                }
                                else if (!feedItem.IsGroup)
                                {
                                    listOfVideos.Add(feedItem);
                                }
                            }

                            foreach (var feedItem in listOfPlaylists)
                            {
                                MarkAllVideosAsRead(feedItem);
                                AddPlaylistForDownload(feedItem.Feed.OriginalUrl, feedItem.VideoName, false, "");
                            }

                            if (listOfVideos.Count > 0)
                            {
                                this.AddMultipleDownloadTasks(listOfVideos, string.Empty, false, true, "");
                            }
                        }
                    }
                }
            }
            else if (SelectedItems != null && SelectedItems.Count > 0)
            {
                if (SelectedItems.Count == 1)
                {
                    this.ExecuteFlashDownloadVideoCommand(SelectedItems[0]);
                }
                else if (SelectedItems.Count > 1)
                {
                    var listOfPlaylists = new List<FeedItemInfo>();
                    var listOfVideos = new List<MovieInfo>();

                    foreach (var feedItem in SelectedItems)
                    {
                        if (feedItem.IsPlaylist)
                        {
                            listOfPlaylists.Add(feedItem);
                        }
                        else if (!feedItem.IsGroup)
                        {
                            listOfVideos.Add(feedItem);
                        }
                    }

                    foreach (var feedItem in listOfPlaylists)
                    {
                        MarkAllVideosAsRead(feedItem);
                        AddPlaylistForDownload(feedItem.Feed.OriginalUrl, feedItem.VideoName, false, "");
                    }

                    if (listOfVideos.Count > 0)
                    {
                        this.AddMultipleDownloadTasks(listOfVideos, string.Empty, false, true, "");
                    }
                }
            }
        }

        protected void ExecuteFlashDownloadVideoCommand1(object parameter)
        {
            IList<FeedItemInfo> selectedFeeds = Parameter2SelectedFeedItemInfo(parameter);
            var feedInfo = parameter as MovieInfo;

            List<MovieInfo> allItemsSelected = new List<MovieInfo>();
            foreach (var item in selectedFeeds)
            {
                allItemsSelected.Add(item);
            }

            if (feedInfo != null)
            {
                if (!allItemsSelected.Contains(feedInfo))
                {
                    allItemsSelected.Add(feedInfo);
                }
            }

            // The task manager is suspended while all tasks are queued. The finally block resumes
            // it even if queuing throws, and an exception stops the remaining items.
            TaskManager.Instance.Suspend();
            try
            {
                foreach (MovieInfo i in allItemsSelected)
                {
                    InitDownload(i, true);

                }
            }
            catch (Exception)
            {

            }
            finally
            {
                TaskManager.Instance.Resume();
            }

        }

        protected void ProcessDownloadedResults(List<FeedItemInfo> results)
        {
            try
            {
                _expandedFeed = IsExpanded;
                NotifyPropertyChanged("ShowBackButton");
                // A collapsed view receiving video results (the first item is not a group) means
                // the user went back before an expansion finished, so those stale results are
                // discarded.
                if (!this.ShowBackButton && results.Count > 0 && !results[0].IsGroup)
                {
                    return;
                }

                foreach (FeedItemInfo newFeed in results)
                {
                    if (!this.ShowBackButton && results.Count > 0 && !results[0].IsGroup)
                    {
                        return;
                    }

                    // Items are merged by LinkUrl: an existing entry is updated in place, so
                    // selection and bindings survive, and an unknown entry is appended.
                    FeedItemInfo x = Items.FirstOrDefault(f => f.LinkUrl == newFeed.LinkUrl);

                    if (x != null)
                    {
                        x.ThumnailUrl = newFeed.ThumnailUrl;
                        x.Published = newFeed.Published;
                        x.SiteIconUrl = newFeed.SiteIconUrl;
                        x.NewItemsNumber = newFeed.NewItemsNumber;
                        x.LastChecked = newFeed.LastChecked;
                        x.LastManualUpdate = newFeed.LastManualUpdate;
                        x.IsHD = newFeed.IsHD;
                    }
                    else
                    {
                        Items.Add(newFeed);
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are reported to the analytics service instead of being rethrown from this
                // dispatcher callback.
                GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(
                    GameAnalyticsSDK.Net.EGAErrorSeverity.Error,
                    "FeedTabViewModel.ProcessDownloadedResults: " + ex.Message);
            }
            finally
            {
                // Always runs, so the busy indicator stops and the empty-state binding updates
                // even after an error.
                NotifyPropertyChanged("IsItemsEmpty");
                IsActive = false;
            }
        }

        protected void ProcessNewVideosResults(List<FeedItemInfo> results)
        {
            if (results.Count > 0)
            {
                foreach (var video in results)
                {
                    // Videos are marked read before they are queued. The next new-download scan
                    // picks only records still flagged new, so the same videos are not queued
                    // twice.
                    MarkVideoAsRead(video);
                }

                List<MovieInfo> bulk = results.Cast<MovieInfo>().ToList();

                this.AddMultipleDownloadTasks(bulk, string.Empty, false, false, "");
            }
        }

        private void _newDownloadsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick does nothing if the queue is empty or if any download task is running,
            // pending or stopped. Auto-downloads therefore start only when the download queue is
            // idle.
            if (videosToDownload.Count == 0)
            {

                return;
            }
            // A stopped download task also blocks this tick.
            var potentialDTask = TaskManager.Instance.Tasks.FirstOrDefault(t => t is DownloadTask && ((t.Status == VD.Core.Enums.TaskStatus.Running || t.Status == VD.Core.Enums.TaskStatus.Pending) || t.Status == VD.Core.Enums.TaskStatus.Stopped));
            if (potentialDTask != null)
            {
                return;// do nothing
            }

            // remove duplicates
            videosToDownload = videosToDownload.GroupBy(x => x.LinkUrl).Select(x => x.First()).ToList();
            // do not accept non-auto download entries
            videosToDownload = videosToDownload.Where(x => x.Feed.AutoDownload).ToList();


            // Only one video is taken per tick. For example, the queue [A, A, B (feed without
            // auto-download), C] becomes [A, C], A is raised, and C waits for a later tick.
            List<FeedItemInfo> autoDownload = videosToDownload.Take(1).ToList();

            if (videosToDownload.Count > 0)
            {
                videosToDownload.RemoveAt(0);
            }


            foreach (var item in autoDownload)
            {
                MarkVideoAsRead(item);
            }
            NewDownloadTasks?.Invoke(this, new EventArgs<IList<FeedItemInfo>>(autoDownload));
        }

        private void AddFeedToList(FeedDescription feedDescription, bool toSelect = false)
        {
            // A feed whose URL already has a card is not added again.
            FeedItemInfo fItem = Items.FirstOrDefault(f => f.LinkUrl == feedDescription.Location.URL);
            if (fItem != null)
            {
                return;
            }

            var bitmapSource = string.Empty;

            // The site icon is chosen from the URL host by substring. A stored channel thumbnail,
            // or failing that the feed thumbnail, overrides it.
            if (feedDescription.Location.URL.Contains("googleapis.com"))
            {
                bitmapSource = "/TelmeLin;component/images/Sites/feeds/youtube-color.png";
            }
            else if (feedDescription.Location.URL.Contains("dailymotion.com"))
            {
                bitmapSource = "/TelmeLin;component/images/Sites/feeds/dailymotion-color.png";
            }
            else if (feedDescription.Location.URL.Contains("vimeo.com"))
            {
                bitmapSource = "/TelmeLin;component/images/Sites/feeds/vimeo-color.png";
            }
            else if (feedDescription.Location.URL.Contains("soundcloud.com"))
            {
                bitmapSource = "/TelmeLin;component/img/sites/feeds/soundcloud-color.png";
            }

            if (!string.IsNullOrEmpty(feedDescription.ChannelThumbnail))
                bitmapSource = feedDescription.ChannelThumbnail;
            else if (!string.IsNullOrEmpty(feedDescription.Thumbnail))
                bitmapSource = feedDescription.Thumbnail;

            FeedItemInfo feedItem = new FeedItemInfo
            {
                Feed = feedDescription,
                GroupID = feedDescription.Id,
                GroupSize = feedDescription.ItemsNumber.ToString(),
                IsUser = feedDescription.FeedType == SubscriptionType.YouTubeUserChannel,
                NewItemsNumber = feedDescription.NewItemsNumber,
                VideoName = feedDescription.Name,
                LinkUrl = feedDescription.Location.URL,
                ThumnailUrl = bitmapSource,
                FeedType = feedDescription.FeedType,
                LastChecked = feedDescription.LastChecked,
                Published = feedDescription.LastUpdated
            };

            // While expanded, new cards go to the buffer so that they appear when the user returns
            // to the list. Otherwise they go straight into Items.
            if (IsExpanded && _bufferFeeds != null)
                _bufferFeeds.Add(feedItem);
            else
                Items.Add(feedItem);

            if (toSelect)
            {
                feedItem.IsSelected = true;
            }
        }

        private void CheckFeeds()
        {
            if (this._feedsChecker != null && !this._feedsChecker.IsBusy)
            {
                // The status text is placed in the search box and stays there until
                // feedsChecker_RunWorkerCompleted clears it.
                this.KeywordFilterCriteria = "Loading feeds...";
                this.SearchEnabled = false;
                this._feedsChecker.RunWorkerAsync();
            }
        }

        private void ExecutePlayGroupCommand(object parameter)
        {
            // Plays every item in Items as one playlist, with the name and size shown in the group
            // header.
            List<MovieInfo> list = Items.Cast<MovieInfo>().ToList();
            UrlEventArgs eventArgs = new UrlEventArgs
            {
                Movies = list,
                PlaylistName = this.GroupName,
                VideosNumber = this.GroupSize,
                Url = string.Empty
            };

            EventHandler<UrlEventArgs> play = this.Play;
            if (play == null)
                return;
            play(this, eventArgs);
        }

        private void ExecutePlayVideoCommand(object parameter)
        {
            if (parameter is FeedItemInfo feed)
            {
                // User channels open as an expanded group instead of being played.
                if (feed.IsUser)
                {
                    ExecuteExpandGroupCommand(feed);
                    return;
                }

                if (feed.IsGroup)
                {
                    // Other groups play the feed's URL as a playlist. GroupSize was set from
                    // ItemsNumber.ToString() in AddFeedToList, so it parses back as a number.
                    UrlEventArgs urlEventArgs1 = new UrlEventArgs
                    {
                        Url = feed.Feed.OriginalUrl,
                        PlaylistName = feed.VideoName,
                        VideosNumber = int.Parse(feed.GroupSize),
                        SiteName = feed.SiteAPI
                    };
                    MarkAllVideosAsRead(feed);
                    this.Play?.Invoke(this, urlEventArgs1);
                    return;
                }

                MarkVideoAsRead(feed);
                this.OnPlay(feed.LinkUrl);
            }
        }

        private void FeedDescriptions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Remove action yields an old feed, and only its first item is used. Actions
            // other than Add and Remove just refresh the subscription state and clear
            // NoSearchResults.
            FeedDescription oldFeed = e.Action == NotifyCollectionChangedAction.Remove ? (FeedDescription)e.OldItems[0] : null;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object feed in e.NewItems)
                {
                    if (feed is FeedDescription)
                    {
                        List<FeedDescription> list = new List<FeedDescription>();
                        list.Add(feed as FeedDescription);
                        // An added feed gets its card straight away and is then refreshed on the
                        // thread pool.
                        PreLoadFeeds(list);

                        Task.Run((() =>
                        {
                            RefreshFeed(feed as FeedDescription);
                        }));
                    }
                }
            }
            else if (oldFeed != null)
            {
                this.FillFeedDescriptions(oldFeed);
            }
            // Runs for every action, including removals and resets.
            this.MainWindowViewModel.RefreshSubscriptionState();
            this.NoSearchResults = false;
            NotifyPropertyChanged("IsItemsEmpty");
        }

        private void FillFeedDescriptions(FeedDescription feedDescription = null)
        {
            // The sentinel "all feeds" entry always comes first, followed by every stored
            // description.
            List<FeedDescription> list = new List<FeedDescription> { _emptyFeedDescription };
            FeedDescriptions.Clear();
            if (FeedsManager.Instance == null) return;
            list.AddRange(FeedsManager.Instance.FeedDescriptions);
            FeedDescriptions = list;

            if (feedDescription == null)
            {
                if (_feedsChecker != null && _feedsChecker.IsBusy)
                {
                    // A full refill waits for a running check by pumping the dispatcher, then
                    // starts a new check.
                    while (_feedsChecker.IsBusy)
                    {
                        DispatcherHelper.DoEvents();
                    }
                }

                CheckFeeds();
            }
            else
            {
                // Count minus one leaves out the sentinel. When no feeds are left, RemoveFeed
                // clears Items completely.
                RemoveFeed(FeedDescriptions.Count - 1, feedDescription);
                this.FeedFilterCriteria = _emptyFeedDescription;
                NotifyPropertyChanged("IsItemsEmpty");
                MainAppWindow.Dispatcher.Invoke(new Action(() =>
                {
                    (MainAppWindow as MainWindow).UpdateNewRSSVideos();
                }));
            }
        }

        private List<FeedItemInfo> GetFeedItems(FeedItemInfo feed, bool onlyNew = false)
        {
            // The description is found by feed URL. An unknown URL returns null before anything is
            // fetched or timestamped.
            FeedDescription description = FeedsManager.Instance.FeedDescriptions
                .FirstOrDefault(f => f.Location.URL == feed.LinkUrl);
            if (description == null)
                return null;

            try
            {
                bool apiError;
                List<FeedItemInfo> videos = RetrieveAllFeedItems(description, out apiError);
                // An API error with nothing fetched is logged and gives an empty list. The finally
                // block still stamps LastChecked.
                if (apiError && (videos == null || videos.Count == 0))
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Description = "There seems to be a problem with your feed or it's empty. Please try again later",
                        Occured = DateTime.Now,
                        Type = LogItemType.Warning,
                        TaskEventType = TaskEventType.General
                    });

                    return new List<FeedItemInfo>();
                }

                int noOfNewItems = 0;
                var newFeeds = false;
                var newItems = new List<FeedItemInfo>();
                foreach (FeedItemInfo feedItem in videos)
                {
                    // Cancelling _feedsChecker stops any fetch loop, whichever worker started it.
                    // The records already added remain in the description.
                    if (_feedsChecker.CancellationPending)
                        return new List<FeedItemInfo>();

                    var downloadedVideo = description.FeedItems.FirstOrDefault(f =>
                       f.Url == feedItem.LinkUrl);
                    // A video with no stored record is new: it gets a record flagged new and dated
                    // today, and is counted once in newItems, even if its URL appears twice.
                    if (downloadedVideo == null)
                    {
                        newFeeds = true;
                        var newDownloadedVideo = new DownloadedFeedItems
                        {
                            Url = feedItem.LinkUrl,
                            IsNew = true,
                            VideoName = feedItem.VideoName,
                            Created = DateTime.Now.Date
                        };
                        feedItem.IsNew = true;
                        description.FeedItems.Add(newDownloadedVideo);
                        noOfNewItems++;
                        var preVid = newItems.FirstOrDefault(v => v.LinkUrl == feedItem.LinkUrl);
                        if (preVid == null)
                        {
                            var newVid = new FeedItemInfo
                            {
                                LinkUrl = feedItem.LinkUrl,
                                VideoName = feedItem.VideoName
                            };
                            newItems.Add(newVid);
                        }
                    }
                }

                // Videos are sorted newest first, so a playlist's thumbnail becomes its newest
                // video's thumbnail.
                if (videos.Count > 0 && feed.FeedType == SubscriptionType.YouTubePlaylist)
                    feed.ThumnailUrl = feed.Feed.Thumbnail = videos[0].ThumnailUrl;

                var maxV = videos.OrderByDescending(i => i.Published).FirstOrDefault();
                if (maxV != null)
                {
                    feed.Published = maxV.Published;
                }

                // Stored records are capped per site: 15 for Google API feeds and 25 for Vimeo.
                // Other sites are not capped. For example, 20 records on a Google API feed are cut
                // to the 15 most recently created.
                var ytFeedsOrganized = description.FeedItems.OrderByDescending(f => f.Created).ToList();
                var storedCount = 0;

                if (description.Url.Contains("googleapis.com")) storedCount = 15;
                else if (description.Url.Contains("vimeo.com")) storedCount = 25;

                if (storedCount > 0 && description.FeedItems.Count > storedCount)
                {
                    ytFeedsOrganized = ytFeedsOrganized.Take(storedCount).ToList();
                    description.FeedItems = new SerializableList<DownloadedFeedItems>(ytFeedsOrganized);
                }

                // The new count is taken from the stored records and then capped at the number
                // fetched. For example, 10 new records with 6 videos fetched shows 6.
                feed.NewItemsNumber = description.NewItemsNumber = description.FeedItems.Count(f => f.IsNew);

                if (feed.NewItemsNumber > videos.Count)
                {
                    feed.NewItemsNumber = videos.Count;
                }

                // ItemsNumber counts stored records, not fetched videos, so it follows the cap
                // above.
                description.ItemsNumber = description.FeedItems.Count;
                if (noOfNewItems > 0)
                {
                    // The newest video's date becomes the feed's last-updated date only when
                    // something new arrived.
                    description.LastUpdated = videos[0].Published;
                }

                FeedsManager.Instance.Save();

                // A tray balloon is shown only when at least one unseen video was found.
                if (newFeeds)
                {
                    MainAppWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        ((App)System.Windows.Application.Current).DisplayBalloonTip(LocExtension.GetString("ApplicationName"), LocExtension.GetString("NewRSSItemsNotification"), System.Windows.Forms.ToolTipIcon.Info);
                    }));
                }

                MainAppWindow.Dispatcher.Invoke(new Action(() =>
                {
                    (MainAppWindow as MainWindow).UpdateNewRSSVideos();
                }));

                // onlyNew returns only the videos first seen in this call. A second call right
                // after finds them already recorded and returns an empty list.
                return onlyNew ? newItems : videos;
            }
            finally
            {
                // Both timestamps are set even when the fetch throws.
                description.LastChecked = DateTime.Now;
                feed.LastChecked = DateTime.Now;
            }
        }

        private void RefreshFeed(FeedDescription description)
        {
            // IsLoading makes ExecuteExpandGroupCommand refuse to open this feed until the refresh
            // ends. A feed with no card is reset and skipped.
            description.IsLoading = true;

            FeedItemInfo feedGroup = null;
            // While expanded, the card is looked up in the buffer, because Items holds videos at
            // that point.
            if (IsExpanded && _bufferFeeds != null) feedGroup = _bufferFeeds.FirstOrDefault(f => f.LinkUrl == description.Location.URL);
            else feedGroup = Items.FirstOrDefault(f => f.LinkUrl == description.Location.URL);

            if (feedGroup == null)
            {
                description.IsLoading = false;
                return;
            }

            // The card is refreshed from the current description before the fetch, so its name,
            // URL and type match what GetFeedItems looks up.
            feedGroup.LastManualUpdate = DateTime.Now;
            feedGroup.Feed = description;
            feedGroup.GroupID = description.Id;
            feedGroup.VideoName = description.Name;
            feedGroup.LinkUrl = description.Location.URL;
            feedGroup.FeedType = description.FeedType;
            feedGroup.IsUser = feedGroup.FeedType == SubscriptionType.YouTubeUserChannel;

            GetFeedItems(feedGroup);

            description.IsLoading = false;

            try
            {
                FeedsManager.Instance.Save();
            }
            catch { }

            // The worker is created inside the dispatcher call, so its RunWorkerCompleted is
            // raised on the UI thread. A refreshed feed starts a new-download scan only when none
            // is already running.
            MainAppWindow.Dispatcher.Invoke(new Action(() =>
            {
                (MainAppWindow as MainWindow).UpdateNewRSSVideos();
                if (_newDownloadsWorker != null && _newDownloadsWorker.IsBusy)
                {
                    return;
                }
                var worker = new BackgroundWorker();
                _newDownloadsWorker = worker;
                worker.DoWork += this.TaskNewDownloads_DoWork;
                worker.RunWorkerCompleted += this.TaskNewDownloads_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }));
        }

        private bool GetFolderVista(string defaultLocation, out string output)
        {
            VistaFolderBrowserDialog vistaFolderBrowserDialog = new VistaFolderBrowserDialog();
            vistaFolderBrowserDialog.Description = "Please select a folder.";
            vistaFolderBrowserDialog.UseDescriptionForTitle = true; // This applies to the Vista style dialog only, not the old dialog.
            // Value is read directly from the dialog's nullable result. The chosen path is
            // returned only on OK, and an empty string otherwise.
            bool res = vistaFolderBrowserDialog.ShowDialog().Value;
            output = res ? vistaFolderBrowserDialog.SelectedPath : string.Empty;
            return res;
        }
        private void InitCheckerTimer()
        {
            this._feedsCheckerTimer = new Timer();
            this._feedsCheckerTimer.Elapsed += this.feedsCheckerTimer_Elapsed;
            // The setting is in minutes. For example, 30 gives 30 × 60 × 1000 = 1,800,000 ms, and
            // 0 falls back to 5 minutes (300,000 ms).
            double interval = ApplicationSettings.Instance.FeedsUpdateRegularity * 60 * 1000;
            if(interval==0)
            {
                interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
            }
            this._feedsCheckerTimer.Interval = interval;
            this._feedsCheckerTimer.AutoReset = true;
            this._feedsCheckerTimer.Start();
        }

        private void InitDownload(MovieInfo item, bool isAutoDownload = false)
        {
            if (item == null)
            {
                return;
            }

            // Groups download only their new videos through OnDownloadNew. Anything else goes
            // through OnDownload.
            if (item.IsGroup)
            {
                OnDownloadNew(item as FeedItemInfo, isAutoDownload);
            }
            else
            {
                OnDownload(item as FeedItemInfo, isAutoDownload);
            }

        }

        private void InitFeedsChecker()
        {
            // Cancellation is supported so that ExecuteGoBackCommand can stop a check.
            // RunFeedExpansionWorker attaches the same progress and completion handlers to its own
            // workers.
            this._feedsChecker =
                new BackgroundWorker
                {
                    WorkerSupportsCancellation = true,
                    WorkerReportsProgress = true,
                };
            this._feedsChecker.ProgressChanged += this.feedsChecker_ProgressChanged;
            this._feedsChecker.RunWorkerCompleted += this.feedsChecker_RunWorkerCompleted;
            this._feedsChecker.DoWork += this.feedsChecker_DoWork;
        }

        private void InitFeedsFilterWorker()
        {
            this._feedsFilterWorker = new BackgroundWorker();
            this._feedsFilterWorker.DoWork += this.feedsFilterWorker_DoWork;
        }

        private void InitNewDownloadsTimer()
        {

            _newDownloadsTimer = new Timer();
            _newDownloadsTimer.Elapsed += _newDownloadsTimer_Elapsed;
            // Polls the auto-download queue every 5 seconds. Each tick releases at most one video.
            _newDownloadsTimer.Interval = TimeSpan.FromSeconds(5).TotalMilliseconds;
            _newDownloadsTimer.AutoReset = true;
            _newDownloadsTimer.Start();
        }

        private void InitRefreshOptions()
        {
            // The CaptionId values must match the strings in Feed2RefreshOption, and the Caption
            // values the comparisons in the SelectedRefreshOption setter.
            this.RefreshOptions = new List<ProfileGroup>();
            ProfileGroup profileGroup = new ProfileGroup()
            {
                Tag = "AutoRefresh",
                Icon = ProfileGroupIcons.retweet,
                Caption = LocExtension.GetString("FeedAutoRefresh"),
                CaptionId = "AutoRefresh",
                IsSelectable = true
            };
            this.RefreshOptions.Add(profileGroup);
            profileGroup = new ProfileGroup()
            {
                Tag = "AutoDownload",
                Icon = ProfileGroupIcons.download,
                Caption = LocExtension.GetString("FeedAutoDownload"),
                CaptionId = "AutoDownload",
                IsSelectable = true
            };
            this.RefreshOptions.Add(profileGroup);
            profileGroup = new ProfileGroup()
            {
                Tag = "Disabled",
                Icon = ProfileGroupIcons.ban,
                Caption = LocExtension.GetString("FeedDisabled"),
                CaptionId = "Disabled",
                IsSelectable = true
            };
            this.RefreshOptions.Add(profileGroup);
        }

        private void InitSearchTimer()
        {
            // One-shot 55 ms timer: AutoReset is false, so each Start gives a single StartFilter
            // call.
            this._feedsSearchTimer = new Timer(55.0);
            this._feedsSearchTimer.AutoReset = false;
            this._feedsSearchTimer.Elapsed += this.feedsSearchTimer_Elapsed;
        }

        private void OnBrowse(string url)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate. OnPlay and other raisers follow
            // the same pattern.
            EventHandler<UrlEventArgs> browse = this.Browse;
            if (browse == null)
                return;
            browse(this, new UrlEventArgs()
            {
                Url = url
            });
        }

        private void OnDownload(FeedItemInfo feed, bool isAutoDownload = false)
        {
            EventHandler<DownloadEventArgs> download = this.Download;
            if (download == null)
                return;

            // Expanded items are single videos and are sent by URL. A card in list view is fetched
            // synchronously, and all its videos are sent along with the feed URL.
            if (IsExpanded)
            {
                download(this, new DownloadEventArgs()
                {
                    Url = feed.LinkUrl,
                    IsAutomaicDownloadTask = isAutoDownload,
                    ConversionProfile = this.ConversionProfile
                });
            }
            else
            {
                var itemsFeed = GetFeedItems(feed);
                var collection = new List<MovieInfo>();
                foreach (var info in itemsFeed)
                {
                    collection.Add(info);
                }
                download(this, new DownloadEventArgs()
                {
                    Url = feed.LinkUrl,
                    Videos = collection,
                    ConversionProfile = this.ConversionProfile
                });
            }
        }

        private async void OnDownloadNew(FeedItemInfo feed, bool isAutoDownload)
        {
            // Only videos first seen by this fetch are downloaded. If there are none, the user is
            // told there are no new videos.
            var itemsFeed = GetFeedItems(feed, true);
            if (itemsFeed == null || itemsFeed.Count == 0)
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("NoNewVideos"));
                return;
            }
            // The profile is chosen by the card's preferred identity. With no match, the event
            // carries a null profile.
            VideoConversionProfile prof = ConversionProfileManager.Instance.Profiles.FirstOrDefault(p => p.Identity == feed.PreferedConversionProfileIdentity);
            List<MovieInfo> newVideos = new List<MovieInfo>();
            foreach (var item in itemsFeed)
            {
                newVideos.Add(item);
            }
            Download(this, new DownloadEventArgs
            {
                Url = string.Empty,
                Videos = newVideos,
                IsAutomaicDownloadTask = isAutoDownload,
                ConversionProfile = prof
            });
        }

        private void OnNewDownloadTasks(List<FeedItemInfo> movieInfos)
        {
            this.NewDownloadTasks?.Invoke(this, new EventArgs<IList<FeedItemInfo>>(movieInfos));
        }

        private void OnPlay(string url)
        {
            EventHandler<UrlEventArgs> play = this.Play;
            if (play == null)
                return;
            play(this, new UrlEventArgs()
            {
                Url = url
            });
        }

        private void PreLoadFeeds(List<FeedDescription> feedDescriptions = null)
        {
            // The one-time format migration runs before any card is built, so cards get the
            // corrected feed types.
            if (!ApplicationSettings.Instance.FeedsFormatUpdated)
            {
                UpdateFeedsFormat();
            }

            var feeds = feedDescriptions == null ? FeedsManager.Instance.FeedDescriptions.ToList() : feedDescriptions;
            for (int i = 0; i < feeds.Count; i++)
            {

                this.AddFeedToList(feeds[i]);
            }

            NotifyPropertyChanged("IsItemsEmpty");
        }

        private void PrepareFeedDescriptions()
        {
            FeedDescriptions = new List<FeedDescription>();
            FillFeedDescriptions();
            FeedFilterCriteria = _emptyFeedDescription;
            // The handler is attached after the initial fill, so building the list does not fire
            // it.
            FeedsManager.Instance.FeedDescriptions.CollectionChanged += FeedDescriptions_CollectionChanged;
        }

        private void RemoveFeed(int countFeedDescriptions, FeedDescription feedDescription)
        {
            // A zero count clears Items completely. Otherwise, Items is rebuilt without the cards
            // of that description, and nothing changes if none matched.
            if (countFeedDescriptions == 0)
            {
                Items.Clear();
            }
            else
            {
                List<FeedItemInfo> filteredFeeds = Items.Where(item => !(item.Feed == feedDescription)).ToList();
                if (filteredFeeds.Count == Items.Count)
                    return;

                Items.Clear();
                Utils.Add(Items, filteredFeeds);
            }
        }

        private List<FeedItemInfo> RetrieveAllFeedItems(FeedDescription sFeed, out bool apiError)
        {
            var continuadasToken = string.Empty;
            var token = string.Empty;

            // Only the first page is requested: the continuation token starts empty and is not
            // used after the call.
            List<FeedItemInfo> videos = FeedsManager.DownloadFeedItemData(sFeed, token, ref continuadasToken, out apiError, false).ToList();

            // Newest first. GetFeedItems relies on this order for the playlist thumbnail and the
            // last-updated date.
            return videos.OrderByDescending(video => video.Published).ToList();
        }

        private void SetFilter()
        {
            if (this.ItemsView == null)
            {
                return;
            }

            // With no feed and no keyword, an expanded group shows every video. Otherwise cards
            // are filtered by FeedTypes, and any other FeedTypes value shows all cards.
            if (this.FeedFilterCriteria == this._emptyFeedDescription && string.IsNullOrEmpty(this.KeywordFilterCriteria))
            {
                this.ItemsView.Filter = new Predicate<object>((obj =>
                {
                    if (this.ExpandedFeedGroup != null)
                    {
                        return true;
                    }
                    FeedItemInfo f = obj as FeedItemInfo;
                    IsActive = false;
                    switch (FeedTypes)
                    {
                        case FeedsFilter.Playlists:
                            return f.FeedType == SubscriptionType.YouTubePlaylist;
                        case FeedsFilter.Channels:
                            return f.FeedType == SubscriptionType.YouTubeUserChannel;
                        case FeedsFilter.Keywords:
                            return f.FeedType == SubscriptionType.Keyword;
                        default:
                            return true;
                    }
                }));
            }
            else
            {
                this.ItemsView.Filter = new Predicate<object>((obj =>
                {
                    this.IsActive = true;
                    bool flag = false;
                    FeedItemInfo feedItemInfo = obj as FeedItemInfo;
                    if (feedItemInfo != null)
                    {
                        FeedItemInfo feedItem = feedItemInfo;
                        // A keyword matches the name or the description, ignoring case under the
                        // invariant culture. With a specific feed chosen, only that feed's items
                        // can match. Items that are not FeedItemInfo never match.
                        if (this.FeedFilterCriteria == _emptyFeedDescription)
                        {
                            flag = TextUtil.Contains(feedItem.VideoName, this.KeywordFilterCriteria, StringComparison.InvariantCultureIgnoreCase);
                            if (!flag)
                            {
                                flag = TextUtil.Contains(feedItem.Description, this.KeywordFilterCriteria, StringComparison.InvariantCultureIgnoreCase);
                            }
                        }
                        else if (feedItem.Feed == this.FeedFilterCriteria)
                        {
                            flag = TextUtil.Contains(feedItem.VideoName, this.KeywordFilterCriteria, StringComparison.InvariantCultureIgnoreCase);
                            if (!flag)
                            {
                                flag = TextUtil.Contains(feedItem.Description, this.KeywordFilterCriteria, StringComparison.InvariantCultureIgnoreCase);
                            }
                        }
                    }
                    this.IsActive = false;
                    return flag;
                }));
            }

        }
        private void SetGroupInfo(FeedItemInfo info)
        {
            ExpandedFeedGroup = info;
            GroupName = info.VideoName;
            GroupSize = info.Feed.ItemsNumber;
            GroupThumbnail = info.ThumnailUrl;
            GroupIcon = info.SiteIconUrl;
            // The flag is true when the group has at least one item and false when it is empty.
            BtnDownloadDisable = GroupSize == 0 ? false : true;
            DateTime published = Convert.ToDateTime(info.Published);
            // Years up to 1970 count as unset. For example, a null date converts to
            // DateTime.MinValue, whose year is 1, so "Unknown" is shown. Real dates use a
            // year-first short format.
            if (published.Year > 1970)
            {
                GroupNewest = published.ToString("yyyy, MMM d");
            }
            else
            {
                GroupNewest = "Unknown";
            }
            published = Convert.ToDateTime(info.LastChecked);
            if (published.Year > 1970)
            {
                GroupLastUpdated = published.ToString("yyyy, MMM d");
            }
            else
            {
                GroupLastUpdated = "Unknown";
            }

            GroupIsChannel = info.IsChannel;
            SelectedFeedRefreshOptionSet?.Invoke(this, new EventArgs()); //notify the view that the feed type has changed and the content needs to reflect this
            NotifyPropertyChanged("ShowBackButton");
        }

        private void StartFilter()
        {
            // Does nothing while a filter pass is still queued. The worker only posts SetFilter
            // back to the UI thread.
            if (this._feedsFilterWorker != null && !this._feedsFilterWorker.IsBusy)
            {
                this._feedsFilterWorker.RunWorkerAsync();
            }
        }
        private void TaskNewDownloads_DoWork(object sender, DoWorkEventArgs e)
        {
            SerializableList<FeedDescription> feeds = FeedsManager.Instance.FeedDescriptions;

            IList<FeedDescription> errors = new List<FeedDescription>();
            List<FeedItemInfo> bulkResults = new List<FeedItemInfo>();
            for (int i = 0; i < feeds.Count; i++)
            {
                // Only enabled feeds with auto-download are scanned.
                if (feeds[i].Disabled || !feeds[i].AutoDownload)
                {
                    continue;
                }

                try
                {
                    bool apiError;
                    IList<FeedItemInfo> videos = RetrieveAllFeedItems(feeds[i], out apiError);

                    List<FeedItemInfo> freshItems = new List<FeedItemInfo>();
                    foreach (FeedItemInfo feedItem in videos)
                    {
                        // A fetched video counts only if its stored record is still flagged new.
                        // Records are created by GetFeedItems, which RefreshFeed runs before
                        // starting this scan.
                        var downloadedVideo = feeds[i].FeedItems.FirstOrDefault(f =>
                            f.Url == feedItem.LinkUrl && f.IsNew);
                        if (downloadedVideo != null)
                            freshItems.Add(feedItem);
                    }

                    // Duplicate URLs within one feed are collapsed to their first occurrence. A
                    // failing feed is skipped and does not stop the scan.
                    videos = freshItems.GroupBy(x => x.LinkUrl)
                                           .Select(x => x.First()).ToList();

                    bulkResults.AddRange(videos);
                }
                catch
                {
                    errors.Add(feeds[i]);
                }

            }
            try
            {
                FeedsManager.Instance.Save();
            }
            catch
            {
                //it's no biggie
            }
            // Results from all feeds are merged and ordered newest first.
            e.Result = bulkResults.OrderByDescending(video => video.Published).ToList();
        }

        private void TaskNewDownloads_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result is IList<FeedItemInfo>)
                {
                    var newItems = (List<FeedItemInfo>)e.Result;
                    // The worker was created on the UI thread, so this runs there too, and Invoke
                    // calls ProcessNewVideosResults synchronously. Errors go to the analytics
                    // service.
                    Application.Current.Dispatcher.Invoke(new Action<List<FeedItemInfo>>(this.ProcessNewVideosResults), newItems);
                }
            }
            catch (Exception ex)
            {
                GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(
                    GameAnalyticsSDK.Net.EGAErrorSeverity.Error,
                    "FeedTabViewModel.TaskNewDownloads_RunWorkerCompleted: " + ex.Message);
            }

        }

        private void UpdateFeedsFormat()
        {
            bool anyChange = false;
            foreach (var f in FeedsManager.Instance.FeedDescriptions)
            {
                // Migrates feeds stored as keywords whose URL is a playlist-items query. A
                // playlistId starting with "PL" becomes a playlist, and any other value becomes a
                // user channel. For example, playlistId=PLabc gives YouTubePlaylist, and
                // playlistId=XYabc gives YouTubeUserChannel.
                if (f.Url.Contains("playlistItems?") && f.FeedType == SubscriptionType.Keyword)
                {
                    var playId = VD.Core.Helpers.StringHelper.JustAfter(f.Url, "playlistId=", "&");
                    f.FeedType = playId.StartsWith("PL") ? SubscriptionType.YouTubePlaylist : SubscriptionType.YouTubeUserChannel;
                    anyChange = true;
                }
            }
            if (anyChange)
            {
                try
                {
                    FeedsManager.Instance.Save();
                }
                catch
                {
                    //bad luck
                }
            }
            // The flag is saved even when nothing changed, so the migration runs only once.
            ApplicationSettings.Instance.FeedsFormatUpdated = true;
            VD.Core.Settings.ApplicationSettings.Instance.Save();
        }

        private void UpdateMyFeeds()
        {
            // Personal subscriptions are marked only when a YouTube integration option exists. The
            // flag is saved either way.
            var integrationOption = IntegrationSettings.Instance.GetIntegrationOption<YouTubeIntegrationOption>();
            if (integrationOption != null)
            {
                integrationOption.MarkPersonalSubscriptionsFeeds();
            }
            ApplicationSettings.Instance.MyFeedsFormatUpdated = true;
            ApplicationSettings.Instance.Save();
        }
        #endregion

        private enum MainActionOptions
        {
            DOWNLOAD,
            FLASH_DOWNLOAD
        }

        /// <summary>
        /// Groups items by the full name of their runtime type. A null item goes into a group named
        /// "THIS".
        /// </summary>
        class MyGroupDescription : GroupDescription
        {
            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                return item != null ? item.GetType().ToString() : "THIS";
            }
        }
    }
}
