/*
 * Backs a history tab that lists cached items (videos, playlists and channels), lets the user
 * drill into a playlist or channel, and turns selections into download, play and follow requests
 * raised as events. The visible list is Items, shown through the sorted and filtered HistoryList
 * view. Expanding a group saves the current Items in _previousSearchItems, then either searches
 * for the group's videos through VideoSearchManager or, when going forward, restores forwardPool.
 * Go Back puts the saved list back. SetItems must run before any search, filter or delete that
 * touches _historyList, because those steps read that view directly.
 */
#region Using directives
using GameAnalyticsSDK.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Search;
using PelsaRex.Integration.Search;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using VD.Core.Cache;
using VD.Core.Clipboard;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.Video.Search;
using VD.Core.YouTubeAPIv3;
#endregion
namespace PelsaRex.ViewModel {
  public class HistoryTabViewModel : BasicTabViewModel {
    #region Private enums
    /// <summary>
    /// Chosen by updateWarningMessage, which checks the conditions in a fixed order. Only NoWinPCap
    /// also sets WarningTag.
    /// </summary>
    private enum MessageStates {
      Hidden,
      FeatureDisabled,
      NoWinPCap,
      NoAdapter
    }
    /// <summary>
    /// Set by ExecuteSelectMainActionCommand and read by MainActionCaption and MainActionIcon to
    /// label the main button.
    /// </summary>
    private enum MainActionOptions {
      DOWNLOAD,
      FLASH_DOWNLOAD
    }
    #endregion

    #region Public delegates
    public delegate void NavigateFunction(String url);
    public delegate void DownloadFunction(String url);
    #endregion

    #region Public events
    /// <summary>
    /// Raised only by CreateFeeds, and only when at least one FeedInfo was built and a handler is
    /// attached.
    /// </summary>
    public event EventHandler<AddFeedsEventArgs> AddFeeds;
    /// <summary>
    /// Several commands call Download.Invoke without a null check, so a handler must be attached
    /// before those commands run.
    /// </summary>
    public event EventHandler<DownloadEventArgs> Download;
    public event EventHandler<EventArgs<String>> OpenSettings;
    public event EventHandler<UrlEventArgs> Play;
    /// <summary>
    /// Raised each time ActualSearchParameters is assigned, and a second time by
    /// ExecuteGoBackCommand.
    /// </summary>
    public event EventHandler ExpandedToggle;
    #endregion

    #region Private members
    /// <summary>
    /// Shown to the view through WarningTag, and only while the NoWinPCap warning state is active.
    /// </summary>
    private const string WINPCAP_URL = "http://downloads.example/get/winpcap";
    private ProfileGroup _profileGroup = null;
    private DataTemplate _boxViewItemTemplate;
    /// <summary>
    /// Holds every result of a YouTube group search, so that ContinueSearch can show them in slices
    /// of 50 without a new request. It is cleared on each new result set and on Go Back.
    /// </summary>
    private List<MovieInfo> expandedPool = new List<MovieInfo>();
    /// <summary>
    /// The list that Go Forward puts back into Items. ExecuteGoBackCommand fills it.
    /// </summary>
    private List<CacheItem> forwardPool = new List<CacheItem>();
    private DateTime? _dateFilterFrom;
    private DateTime? _dateFilterTo;
    private bool _filterSaved;
    private HistoryStates _historyFilter;
    private ListCollectionView _historyList;
    private string _keywordFilter;
    private bool _menuEnabled;
    private bool noSearchResults = false;
    private MainActionOptions mainAction = MainActionOptions.DOWNLOAD;
    private SearchParameters _actualSearchParameters;
    /// <summary>
    /// The last group passed to ExpandGroup. Go Forward expands it again.
    /// </summary>
    private CacheItem forwardGroup;
    private CacheItem _selectedItem;
    private bool canGoForward;
    private bool canGoBack;
    private string _warningCaption;
    private string _warningMessage;
    private object _warningTag;
    private Visibility _warningVisibility;
    private readonly VideoSearchManager _searchManager;
    /// <summary>
    /// The source that the SearchTarget setter filters by item type when it rebuilds Items.
    /// </summary>
    private readonly ObservableCollection<CacheItem> _allItems;
    private readonly bool keywordFilterApplied = false;
    private String _groupThumbnail;
    private bool _groupIsChannel = false;
    private int _groupSize = 0;
    /// <summary>
    /// The list that was showing before a group was expanded, kept so Go Back can restore it. While
    /// a group is open, new history items arriving through historyItems_CollectionChanged are added
    /// here instead of to Items.
    /// </summary>
    private readonly IList<CacheItem> _previousSearchItems;
    private bool _isGroupExpanded = false;
    private HistorySort _sortOrder = HistorySort.Date;
    #endregion

    #region Private & Public properties
    /// <summary>
    /// The same object is passed to the search manager, so ContinueSearch can request the next page
    /// by changing only its start index.
    /// </summary>
    private SearchParameters LastSearchParams { get; set; }
    private SearchParameters ParentGroupSearchParams { get; set; }
    private CacheItem _selectedGroup = null;

    /// <summary>
    /// A non-null value means a group is expanded. The setter keeps IsGroupExpanded in step, and
    /// HandleSearchResults and several commands branch on this value.
    /// </summary>
    private CacheItem SelectedGroup
    {
      get => _selectedGroup;
      set
      {
        _selectedGroup = value;
        IsGroupExpanded = _selectedGroup != null;
      }
    }

    public bool IsGroupExpanded
    {
      get => _isGroupExpanded;
      set
      {
        _isGroupExpanded = value;
        NotifyPropertyChanged(nameof(IsGroupExpanded));
      }
    }

    public ProfileGroup SelectedProfileGroupHistory
    {
      get => _profileGroup;
      set
      {
        // A premium profile group is accepted only if the quality feature is available. Otherwise
        // the assignment is dropped silently after the availability popup. A null value throws
        // here, because IsPremium is read first.
        if (value.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Quality_standard, showPopup: true))
          return;
        else
        {
          _profileGroup = value;
          // The chosen identity is saved at once, so InitializeProfileGroup restores the same
          // group on the next start.
          ApplicationSettings.Instance.ConversionProfileIdentify = _profileGroup.Identity;
          ApplicationSettings.Instance.Save();
          NotifyPropertyChanged(nameof(SelectedProfileGroupHistory));
        }
      }
    }

    private String _returnText;
    public String ReturnText
    {
      get => _returnText;
      set
      {
        _returnText = value;
        NotifyPropertyChanged(nameof(ReturnText));
      }
    }
    private String _downloadAllText;
    public String DownloadAllText
    {
      get => _downloadAllText;
      set
      {
        _downloadAllText = value;
        NotifyPropertyChanged(nameof(DownloadAllText));
      }
    }

    private String _groupName;
    public String GroupName
    {
      get => _groupName;
      set
      {
        _groupName = value;
        NotifyPropertyChanged(nameof(GroupName));
      }
    }
    private string _groupFollowCaption;
    public string GroupFollowCaption
    {
      get => _groupFollowCaption;
      set
      {
        _groupFollowCaption = value;
        NotifyPropertyChanged(nameof(GroupFollowCaption));
      }
    }

    private String _groupNewest;
    public String GroupNewest
    {
      get => _groupNewest;
      set
      {
        _groupNewest = value;
        NotifyPropertyChanged(nameof(GroupNewest));
      }
    }

    public int GroupSize
    {
      get => _groupSize;
      set
      {
        _groupSize = value;
        NotifyPropertyChanged(nameof(GroupSize));
      }
    }

    public String GroupThumbnail
    {
      get => _groupThumbnail;
      set
      {
        _groupThumbnail = value;
        NotifyPropertyChanged(nameof(GroupThumbnail));
      }
    }

    public bool GroupIsChannel
    {
      get => _groupIsChannel;
      set
      {
        _groupIsChannel = value;
        NotifyPropertyChanged(nameof(GroupIsChannel));
      }
    }

    public bool IsPullingResults { get; private set; } = false;

    private String _searchName;
    public String SearchName
    {
      get => _searchName;
      set
      {
        if (_searchName == value)
          return;

        _searchName = value;
        NotifyPropertyChanged(nameof(SearchName));
      }
    }

    /// <summary>
    /// Fewer than 5 selected sites give pages of 40 results; 5 or more give pages of 5.
    /// SelectedSites as shown returns an empty list, so the count is 0 and the size is 40.
    /// </summary>
    private int SearchPageSize => SelectedSites.Count < 5 ? 40 : 5;
    public Boolean SearchReady => true;
    public Boolean SearchSitesSelected => true;

    public ObservableCollection<CacheItem> SelectedItems { get; } = new ObservableCollection<CacheItem>();

    /// <summary>
    /// Fills the group header properties from the item. Assigning SelectedGroup first also sets
    /// IsGroupExpanded to true.
    /// </summary>
    private void SetGroupInfo(CacheItem info)
    {
      SelectedGroup = info;

      GroupName = info.Name;
      GroupSize = (int)info.Size;

      GroupThumbnail = info.Thumbnail;
      // Any converted date with a year of 1970 or earlier is shown as "Unknown". Later dates are
      // shown as year, abbreviated month and day.
      DateTime dt = Convert.ToDateTime(info.LastViewed);
      if (dt.Year > 1970)
        GroupNewest = String.Format("{0:yyyy, MMM d}", dt);
      else
        GroupNewest = "Unknown";

      GroupIsChannel = info.ItemType == ClipboardItemType.Channel;

      // The caption offers Unsubscribe when a feed already exists for the group's page URL, and
      // Follow otherwise.
      GroupFollowCaption = IsUrlFollowed(info.PageURL) ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
    }

    public ICommand FollowMenuCommand { get; private set; }
    public ICommand FollowChannelCommand { get; private set; }
    public ICommand PlayGroup { get; private set; }
    public ICommand FollowGroup { get; private set; }
    public ICommand DownloadGroupCommand { get; private set; }
    public ICommand DoubleClickCommand { get; private set; }
    public ICommand ApplyFilterCommand { get; private set; }
    public ICommand ChangeSelectionCommand { get; private set; }
    public ICommand ClearFilterCommand { get; private set; }
    public ICommand ContextMenuVisibilityChanged { get; private set; }
    public ICommand DeleteSelectedItemsCommand { get; private set; }
    public ICommand DeleteIgnoreSelectedItemsCommand { get; private set; }
    public ICommand DownloadItemCommand { get; private set; }
    public ICommand DownloadMenuCommand { get; private set; }
    public ICommand CopyUrlCommand { get; private set; }
    public ICommand ShareToFacebookCommand { get; private set; }
    public ICommand FlashDownloadCommand { get; private set; }
    public ICommand OpenSettingsCommand { get; private set; }
    public ICommand PlayItemCommand { get; private set; }
    public ICommand PlayMenuCommand { get; private set; }
    public ICommand ProcessKeyForDelete { get; private set; }
    public ICommand ClearCommand { get; private set; }
    public ICommand GoBackCommand { get; private set; }
    public ICommand GoForwardCommand { get; private set; }

    private SearchTargets _searchTarget;
    public SearchTargets SearchTarget
    {
      get => _searchTarget;
      set
      {
        // The comparison is made before the field changes. Setting the same target again only
        // sends the notification and leaves Items untouched.
        Boolean rebuildResults = _searchTarget != value;
        _searchTarget = value;
        NotifyPropertyChanged("SearchTarget");
        if (rebuildResults)
        {
          // Items is rebuilt one item at a time from the type-filtered copy of _allItems. Any
          // results that are in Items but not in _allItems are dropped.
          List<CacheItem> l = GetListFilteredByType(_allItems.ToList());
          Items.Clear();
          foreach (CacheItem ci in l)
          {
            Items.Add(ci);
            DispatcherHelper.DoEvents();
          }
        }
      }
    }

    /// <summary>
    /// With SearchTarget All, the input list itself is returned unfiltered, not a copy. Any other
    /// target produces a new list holding only that item type.
    /// </summary>
    private List<CacheItem> GetListFilteredByType(List<CacheItem> inputList)
    {
      List<CacheItem> result = inputList;
      if (SearchTarget == SearchTargets.Videos)
        result = result.Where(c => c.ItemType == ClipboardItemType.Video).ToList();
      else if (SearchTarget == SearchTargets.Playlists)
        result = result.Where(c => c.ItemType == ClipboardItemType.Playlist).ToList();
      else if (SearchTarget == SearchTargets.Channels)
        result = result.Where(c => c.ItemType == ClipboardItemType.Channel).ToList();
      if (keywordFilterApplied)
        result = result.Where(c => c.Name.ToLower().Contains(KeywordFilter.ToLower())).ToList();
      return result;
    }

    /// <summary>
    /// Initializes the profile group.
    /// </summary>
    private void InitializeProfileGroup()
    {
      // Makes sure an identity is stored before the lookup below. Otherwise the default profile id
      // is saved.
      if (String.IsNullOrEmpty(ApplicationSettings.Instance.ConversionProfileIdentify))
      {
        ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
        ApplicationSettings.Instance.Save();
      }
      // Searches all groups of all profiles for the saved identity. A group with that identity
      // must exist, because the property setter reads IsPremium on the result and a null would
      // throw.
      SelectedProfileGroupHistory = ConversionProfiles.Flatten(profile => profile.Groups).
        FirstOrDefault(profile => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));
      // At startup, a saved premium group that is no longer available is replaced by the default
      // group, with no popup.
      if (SelectedProfileGroupHistory.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Quality_standard, showPopup: false))
        SelectedProfileGroupHistory = ConversionProfiles.Flatten(profile => profile.Groups).
          FirstOrDefault(profile => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);
    }

    #endregion

    #region Constructors
    public HistoryTabViewModel(Window mainAppWindow) : base(mainAppWindow)
    {
      // Runs before anything else so that the conversion profile group is set when the commands
      // are created.
      InitializeProfileGroup();
      SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;

      // LHDT is written once, with the current time, when no value has been stored yet.
      if (ApplicationSettings.Instance.LHDT == null)
      {
        ApplicationSettings.Instance.LHDT = DateTime.Now;
        ApplicationSettings.Instance.Save();
      }

      // Items and _allItems are created before SearchTarget is assigned, because its setter reads
      // _allItems and clears Items.
      Items = new ObservableCollection<CacheItem>();
      _allItems = new ObservableCollection<CacheItem>();
      SearchTarget = SearchTargets.All;
      _searchManager = new VideoSearchManager();
      _previousSearchItems = new List<CacheItem>();

      // Enabled only while at least one selected item is a playlist or a channel; videos alone
      // cannot be followed from the menu.
      FollowMenuCommand = new RelayCommand(ExecuteFollowChannelCommand, param => SelectedItems.Count > 0 && SelectedItems.FirstOrDefault(i => i.IsPlaylist || i.IsChannel) != null);
      FollowChannelCommand = new RelayCommand(ExecuteFollowChannelCommand, param => true);
      DoubleClickCommand = new RelayCommand(ExecuteDoubleClickCommand, param => true);
      ClearFilterCommand = new RelayCommand(ExecuteClearFilterCommand, param => !String.IsNullOrEmpty(KeywordFilter));
      OpenSettingsCommand = new RelayCommand(ExecuteOpenSettingsCommand, param => true);
      DownloadItemCommand = new RelayCommand(ExecuteDownloadItemCommand, param => true);
      PlayItemCommand = new RelayCommand(ExecutePlayItemCommand, param => true);
      ApplyFilterCommand = new RelayCommand(ExecuteApplyFilterCommand, param => true);
      ClearCommand = new RelayCommand(ExecuteClearAllCommand, param => true);
      GoBackCommand = new RelayCommand(ExecuteGoBackCommand, param => true);
      GoForwardCommand = new RelayCommand(ExecuteGoForwardCommand, param => true);
      // Downloading and playing a whole group are allowed only when the expanded group is a
      // playlist. A channel group keeps both disabled.
      DownloadGroupCommand = new RelayCommand(ExecuteDownloadGroupCommand, param => SelectedGroup != null && SelectedGroup.ItemType == ClipboardItemType.Playlist);
      FollowGroup = new RelayCommand(ExecuteFollowGroup, param => true);
      PlayGroup = new RelayCommand(ExecutePlayGroup, param => SelectedGroup != null && SelectedGroup.ItemType == ClipboardItemType.Playlist);
      DownloadMenuCommand = new RelayCommand(ExecuteDownloadMenuCommand, param => true);
      PlayMenuCommand = new RelayCommand(ExecutePlayMenuCommand, param => true);
      FlashDownloadCommand = new RelayCommand(ExecuteFlashDownloadCommand, param => true);
      DeleteSelectedItemsCommand = new RelayCommand(ExecuteDeleteSelectedItemsCommand, param => true);
      DeleteIgnoreSelectedItemsCommand = new RelayCommand(ExecuteDeleteIgnoreSelectedItemsCommand, param => true);
      CopyUrlCommand = new RelayCommand(ExecuteCopyURLCommand, param => true);
      ShareToFacebookCommand = new RelayCommand(ExecuteShareToFacebookCommand, param => true);

      // Lets updateWarningMessage react when the history capture settings change.
      ApplicationSettings.Instance.PropertyChanged += Instance_PropertyChanged;
      WarningCaption = LocExtension.GetString("HistoryEmptyHeader");
      WarningMessage = LocExtension.GetString("HistoryEmptyWarning");
      WarningVisibility = Visibility.Visible;

      // Notifies the current view mode so that the bindings read the saved setting.
      ChangeViewMode();
    }

    /// <summary>
    /// Only the first selected item decides. For example, with a channel selected first and videos
    /// after it, CanDownload stays false.
    /// </summary>
    private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      CanDownload = SelectedItems.Count > 0 && !SelectedItems[0].IsChannel;
    }
    #endregion

    #region Public members

    /// <summary>
    /// Returns a new, empty list on every read. ExpandGroup uses it only when the item has no site
    /// name.
    /// </summary>
    private IList<string> SelectedSites
    {
      get
      {
        IList<string> sites = new List<string>();
        return sites;
      }
    }

    private IList<string> SelectedSitesAPI
    {
      get
      {
        IList<string> sites = new List<string>();
        return sites;
      }
    }

    public DataTemplate BoxViewItemTemplate
    {
      get => _boxViewItemTemplate;
      set
      {
        _boxViewItemTemplate = value;
        NotifyPropertyChanged("BoxViewItemTemplate");
      }
    }

    /// <summary>
    /// Both box view modes map to the same box view panel.
    /// </summary>
    public Visibility BoxViewVisibility => ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.BoxView || ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.PlaylistBoxView ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ContentViewVisibility => ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.ContentTableView ? Visibility.Visible : Visibility.Collapsed;

    public DateTime? DateFilterFrom
    {
      get => _dateFilterFrom;
      set
      {
        _dateFilterFrom = value;
        NotifyPropertyChanged("DateFilterFrom");
      }
    }

    public DateTime? DateFilterTo
    {
      get => _dateFilterTo;
      set
      {
        _dateFilterTo = value;
        NotifyPropertyChanged("DateFilterTo");
      }
    }

    public DownloadFunction DownloadProc { get; set; }

    public Boolean FilterSaved
    {
      get => _filterSaved;
      set
      {
        _filterSaved = value;
        NotifyPropertyChanged("FilterSaved");
      }
    }

    public Visibility GridViewVisibility => ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.GridView ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The filter is reapplied only when the value actually changes, which refreshes HistoryList
    /// and NoSearchResults.
    /// </summary>
    public HistoryStates HistoryFilter
    {
      get => _historyFilter;
      set
      {
        if (_historyFilter != value)
        {
          _historyFilter = value;
          NotifyPropertyChanged("HistoryFilter");
          ExecuteApplyFilterCommand(null);
        }
      }
    }
    public ObservableCollection<CacheItem> Items { get; private set; }

    /// <summary>
    /// Each new view takes the saved sort option. SortOrder skips an unchanged option only while the
    /// view already has its sort descriptions, so a new view gets them either way.
    /// </summary>
    public ListCollectionView HistoryList
    {
      get => _historyList;
      set
      {
        _historyList = value;
        // SortOrder reads HistoryList.SortDescriptions, so the field must be assigned before this
        // line. A null view would throw there.
        SortOrder = ApplicationSettings.Instance.HistorySortOption;
        NotifyPropertyChanged("HistoryList");
      }
    }

    public String KeywordFilter
    {
      get => _keywordFilter;
      set
      {
        _keywordFilter = value;
        NotifyPropertyChanged("KeywordFilter");
      }
    }

    /// <summary>
    /// Both the caption and the icon follow mainAction. ExecuteSelectMainActionCommand raises
    /// change notifications for both.
    /// </summary>
    public string MainActionCaption => (mainAction == MainActionOptions.DOWNLOAD) ? LocExtension.GetString("Download") : LocExtension.GetString("FlashDownload");

    public string MainActionIcon => (mainAction == MainActionOptions.DOWNLOAD) ? @"/TelmeLin;component/img/gui/icons/arrow_down_green.png" : @"/TelmeLin;component/img/gui/icons/flash_icon.png";

    public String MainButtonCaption => LocalizationManager.ResourceManager.GetString("Download");

    public Boolean MenuEnabled
    {
      get => _menuEnabled;
      set
      {
        _menuEnabled = value;
        NotifyPropertyChanged("MenuEnabled");
      }
    }

    public bool CanGoForward
    {
      get => canGoForward;
      set
      {
        canGoForward = value;
        NotifyPropertyChanged("CanGoForward");
      }
    }

    public bool CanGoBack
    {
      get => canGoBack;
      set
      {
        canGoBack = value;
        NotifyPropertyChanged("CanGoBack");
      }
    }

    /// <summary>
    /// True only while the list shows a group's contents. ContinueSearch refuses to page otherwise.
    /// </summary>
    public Boolean DisplayPlaylistButtons
    {
      get
      {
        return (ActualSearchParameters != null && ActualSearchParameters.Type == SearchTargets.PlaylistContent);
      }
    }

    /// <summary>
    /// Setting this also refreshes DisplayPlaylistButtons, which depends on it, and raises
    /// ExpandedToggle.
    /// </summary>
    private SearchParameters ActualSearchParameters
    {
      get => _actualSearchParameters;
      set
      {
        _actualSearchParameters = value;
        NotifyPropertyChanged("ActualSearchParameters");
        NotifyPropertyChanged("DisplayPlaylistButtons");

        ExpandedToggle?.Invoke(this, new EventArgs());
      }
    }

    public NavigateFunction NavigateProc { get; set; }

    public CacheItem SelectedItem
    {
      get => _selectedItem;
      set
      {
        // RenewCanDownload looks at SelectedItems, not at this property. The new value only
        // triggers the recheck.
        if (_selectedItem != value)
        {
          _selectedItem = value;
          NotifyPropertyChanged("SelectedItem");
          RenewCanDownload();
        }
      }
    }

    public String WarningCaption { get => _warningCaption; set { _warningCaption = value; NotifyPropertyChanged("WarningCaption"); } }

    public String WarningMessage { get => _warningMessage; set { _warningMessage = value; NotifyPropertyChanged("WarningMessage"); } }

    public Object WarningTag { get => _warningTag; set { _warningTag = value; NotifyPropertyChanged("WarningTag"); } }

    public Visibility WarningVisibility { get => _warningVisibility; set { _warningVisibility = value; NotifyPropertyChanged("WarningVisibility"); } }

    /// <summary>
    /// Gets the main action command conditions.
    /// </summary>
    /// <value>The main action command conditions.</value>
    override protected bool MainActionCommandConditions => true;

    /// <summary>
    /// Changing the option rebuilds the view's sort and saves it to the settings. HistoryList must
    /// be non-null whenever this setter runs.
    /// </summary>
    public HistorySort SortOrder
    {
      get => _sortOrder;
      set
      {
        // Skips the work only when the option is unchanged and the view already has a sort. A
        // fresh view with the same option is still sorted.
        if (_sortOrder == value && HistoryList.SortDescriptions.Count > 0)
          return;

        _sortOrder = value;
        NotifyPropertyChanged("SortOrder");
        HistoryList.SortDescriptions.Clear();
        // Date sorts newest first; duration, name and site sort in ascending order. A value not
        // listed leaves the view unsorted but is still saved.
        switch (_sortOrder)
        {
          case HistorySort.Date:
            HistoryList.SortDescriptions.Add(new SortDescription("LastViewed", ListSortDirection.Descending));
            break;
          case HistorySort.Duration:
            HistoryList.SortDescriptions.Add(new SortDescription("VideoLength", ListSortDirection.Ascending));
            break;
          case HistorySort.Name:
            HistoryList.SortDescriptions.Add(new SortDescription("Caption", ListSortDirection.Ascending));
            break;
          case HistorySort.Site:
            HistoryList.SortDescriptions.Add(new SortDescription("SiteName", ListSortDirection.Ascending));
            break;
        }
        ApplicationSettings.Instance.HistorySortOption = value;
        ApplicationSettings.Instance.Save();
      }
    }

    /// <summary>
    /// IsDetailsMode and IsTilesMode read one setting, so at most one of them is true.
    /// </summary>
    public bool IsDetailsMode
    {
      get => ApplicationSettings.Instance.ViewModeHistory == ExplorerMode.GridView;
      set
      {
        // Assigning false does not change the saved mode; only the notifications for both
        // properties are raised.
        if (value)
        {
          ApplicationSettings.Instance.ViewModeHistory = ExplorerMode.GridView;
          ApplicationSettings.Instance.Save();
        }
        ChangeViewMode();
      }
    }

    public bool IsTilesMode
    {
      get => ApplicationSettings.Instance.ViewModeHistory == ExplorerMode.BoxView;
      set
      {
        if (value)
        {
          ApplicationSettings.Instance.ViewModeHistory = ExplorerMode.BoxView;
          ApplicationSettings.Instance.Save();
        }
        ChangeViewMode();
      }
    }
    #endregion
    public void ChangeViewMode()
    {
      NotifyPropertyChanged(nameof(IsDetailsMode));
      NotifyPropertyChanged(nameof(IsTilesMode));
    }

    /// <summary>
    /// Plays the expanded group as a playlist. The size is cast to int for the video count.
    /// </summary>
    private void ExecutePlayGroup(object parameter)
    {
      if (SelectedGroup == null)
        return;

      UrlEventArgs args = new UrlEventArgs()
      {
        Url = SelectedGroup.PageURL,
        PlaylistName = SelectedGroup.Name,
        VideosNumber = (int)SelectedGroup.Size,
        SiteName = SelectedGroup.SiteName
      };
      Play?.Invoke(this, args);
    }

    /// <summary>
    /// Toggles the subscription for the expanded group and flips the header caption to match.
    /// </summary>
    private void ExecuteFollowGroup(object parameter)
    {
      if (SelectedGroup == null)
        return;
      // Once 3 or more feeds exist, adding or removing one needs the unlimited subscription
      // feature; the check shows its popup.
      if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
        if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AutoSubscription_noLimits, true))
          return;

      // CreateFeeds chooses the subscription type per item again, so this value is overridden
      // there.
      SubscriptionType sType = SelectedGroup.IsChannel ? SubscriptionType.Channel : SubscriptionType.Playlist;
      if (!IsUrlFollowed(SelectedGroup.PageURL))
      {
        List<CacheItem> list = new List<CacheItem>() { SelectedGroup };
        CreateFeeds(list, sType);
        GroupFollowCaption = LocExtension.GetString("Unsubscribe");
      }
      else
      {
        // The feed is found by its OriginalUrl, which CreateFeeds sets from the item's page URL.
        FeedDescription d = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == SelectedGroup.PageURL);
        if (d != null)
        {
          FeedsManager.Instance.FeedDescriptions.Remove(d);
          FeedsManager.Instance.Save();
        }
        GroupFollowCaption = LocExtension.GetString("FollowButton");
      }
    }


    /// <summary>
    /// Builds one FeedInfo per playlist or channel and raises a single AddFeeds event for all of
    /// them. The feed URL depends on which site name appears in the page URL. Videos are skipped.
    /// </summary>
    private void CreateFeeds(IList<CacheItem> items, SubscriptionType sType)
    {
      IList<FeedInfo> feedInfos = new List<FeedInfo>();
      foreach (CacheItem i in items)
      {
        String siteName = String.Empty;
        if (i.ItemType == ClipboardItemType.Video)
          continue;

        // The type is reassigned for each item, so the event carries the type of the last
        // non-video item. A mixed channel and playlist list is sent under one type.
        if (i.ItemType == ClipboardItemType.Channel)
          sType = SubscriptionType.Channel;
        else
          sType = SubscriptionType.Playlist;

        String url = String.Empty;
        // For YouTube, the group id is turned into a playlist request URL for 50 items, and any
        // page token is cut off.
        if (i.PageURL.Contains("youtube.com"))
        {
          siteName = "YouTube";
          String ytPlaylistID = i.GroupId;
          // A channel id starting with "UC" has that prefix replaced by "UU" before the URL is
          // built.
          if (i.IsChannel && ytPlaylistID.StartsWith("UC"))
            ytPlaylistID = "UU" + StringHelper.JustAfter(ytPlaylistID, "UC");

          url = YouTubeAPIv3.GetPlayListUrl(ytPlaylistID, 50);
          // An empty URL ends the whole method. Feeds built for earlier items are not sent either.
          if (String.IsNullOrEmpty(url))
            return;

          // Keeps only the part before "&pageToken=", so the feed always starts from the first
          // page.
          if (url.IndexOf("&pageToken=") != -1)
            url = StringHelper.JustBefore(url, "&pageToken=");
        }
        else if (i.PageURL.Contains("coub.com"))
        {
          siteName = "Coub";
          // The group id must contain the "_____" separator. The nick is the second part, and a
          // missing separator throws IndexOutOfRangeException.
          String[] splice = System.Text.RegularExpressions.Regex.Split(i.GroupId, "_____");
          String nick = splice[1];
          url = $"http://coub.com/api/v2/timeline/channel/{nick}?per_page=25&order_by=newestcoubs_type=simples";
        }
        else if (i.PageURL.Contains("vimeo.com"))
        {
          siteName = "Vimeo";
          string[] splice = System.Text.RegularExpressions.Regex.Split(i.GroupId, "_____");
          string nick = splice[1];
          // Only ids that start with "user" or "playlist" get a URL. Any other id leaves Url
          // empty, but the feed is still added.
          if (i.GroupId.StartsWith("user"))
            url = $"https://vimeo.com/{nick}/videos/rss";
          else if (i.GroupId.StartsWith("playlist"))
            url = $"https://vimeo.com/channels/{nick}/videos/rss";
        }
        else if (i.PageURL.Contains("soundcloud.com"))
        {
          siteName = "SoundCloud";
          // For SoundCloud, the group id is split on a single underscore, and the second part is
          // the user id placed into the feed URL.
          String[] splice = System.Text.RegularExpressions.Regex.Split(i.GroupId, "_");
          String nick = splice[1];
          url = $"http://feeds.soundcloud.com/users/soundcloud:users:{nick}/sounds.rss";
        }
        else if (i.PageURL.Contains("dailymotion.com"))
        {
          siteName = "DailyMotion";
          String[] splice = System.Text.RegularExpressions.Regex.Split(i.GroupId, "_____");
          String nick = splice[1];
          url = $"http://www.dailymotion.com/rss/user/{nick}";

        }

        // Only channel feeds carry a thumbnail; playlist feeds get an empty one.
        var thumb = i.ItemType == ClipboardItemType.Channel ? i.Thumbnail : String.Empty;
        feedInfos.Add(new FeedInfo()
        {
          Url = url,
          Caption = i.Name,
          ChannelThumbnail = thumb,
          OriginalUrl = i.PageURL
        });
      }
      // Nothing is sent when every item was a video, or when no handler is attached.
      if (feedInfos.Count > 0 && AddFeeds != null)
      {
        AddFeeds.Invoke(this, new AddFeedsEventArgs()
        {
          FeedInfos = feedInfos,
          FeedType = sType,
          SearchName = SearchName,
          AutoDownload = false,
          Disabled = false
        });

        // Every passed item is told to refresh its follow caption, including videos that were
        // skipped above.
        foreach (CacheItem ci in items)
          ci.NotifyPropertyChange("FollowActionCaption");
      }
    }

    /// <summary>
    /// A double-clicked video opens the download dialog. A playlist or channel is expanded in place
    /// instead.
    /// </summary>
    private void ExecuteDoubleClickCommand(object parameter)
    {
      if (parameter is CacheItem)
      {
        CacheItem item = (CacheItem)parameter;
        if (item.ItemType == ClipboardItemType.Video)
        {
          ExecuteDownloadVideoCommand(parameter);
        }
        else
        {
          ExecuteExpandGroupCommand(parameter);
        }
      }
    }

    /// <summary>
    /// Opens a group: it sets the return and download-all captions, enables Back, fills the header,
    /// then expands the group. The forward flag keeps CanGoForward as it is and makes ExpandGroup
    /// restore forwardPool instead of searching.
    /// </summary>
    public void ExecuteExpandGroupCommand(object parameter, bool forward = false)
    {
      NoSearchResults = false;
      // Ignored while a search is running, so the group's list cannot be replaced mid-search.
      if (IsActive)
        return;

      if (parameter is CacheItem)
      {
        CacheItem item = (CacheItem)parameter;
        if (item.ItemType == ClipboardItemType.Video)
          return;

        ReturnText = item.ItemType == ClipboardItemType.Channel ? LocExtension.GetString("ChannelReturn") : LocExtension.GetString("PlaylistReturn");
        DownloadAllText = item.ItemType == ClipboardItemType.Channel ? LocExtension.GetString("ChannelDownload") : LocExtension.GetString("PlaylistDownload");

        // Expanding normally clears the forward history. Only Go Forward passes true and keeps it.
        CanGoBack = true;
        if (forward == false)
          CanGoForward = false;
        SetGroupInfo(item);

        ExpandGroup(item);
      }
    }

    /// <summary>
    /// Loads more of the open group: first from expandedPool, else by requesting the next page from
    /// the search manager. It needs an expanded group, group-content parameters and no search in
    /// progress.
    /// </summary>
    public void ContinueSearch()
    {
      if (IsActive)
        return;

      if (SelectedGroup == null)
        return;

      if (!DisplayPlaylistButtons)
        return;

      // When results were preloaded, the next slice comes from the pool without any network
      // request.
      if (expandedPool.Count > 0)
      {
        IsPullingResults = true;

        Status = String.Empty;
        DispatcherHelper.DoEvents();

        // The slice is at most 50 items, starting after the ones already shown. For example, with
        // 120 pooled items: 50 shown gives 50 more, 100 shown gives 20 more, and 120 shown gives
        // 0, so nothing is added.
        int length = Items.Count + 50 <= expandedPool.Count ? 50 : expandedPool.Count - Items.Count;
        if (length > 0)
        {
          // GetRange starts at Items.Count, so Items must list the pool in the same order from
          // index 0.
          List<MovieInfo> range = expandedPool.GetRange(Items.Count, length);
          foreach (MovieInfo item in range)
          {
            CacheItem ci = new CacheItem()
            {
              Name = item.VideoName,
              ItemType = ClipboardItemType.Video,
              Thumbnail = item.ThumnailUrl,
              VideoLength = item.DurationFormatted,
              PageURL = item.LinkUrl,
              RefererURL = item.LinkUrl,
              SiteName = item.Site
            };
            Items.Add(ci);
            DispatcherHelper.DoEvents();
          }
        }
        // DecreaseActivity and the IsItemsEmpty notification run before the status text is
        // rebuilt.
        DecreaseActivity();
        NotifyPropertyChanged("IsItemsEmpty");

        String status = String.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
        // The suffix tells whether more pooled items remain beyond those now shown.
        if (expandedPool.Count > Items.Count)
          status += ". Scroll down for more.";
        else
          status += ". All videos displayed.";
        Status = status;
        IsPullingResults = false;
      }
      else
      {
        // With an empty pool, the next page arrives later through HandleSearchResults, which
        // resets IsActive.
        IncreaseActivity();
        // LastSearchParams is the object stored by Search, so this change persists. The next page
        // starts after the results already listed.
        LastSearchParams.SearchStartIndex = Items.Count;
        _searchManager.SearchVideos(LastSearchParams, HandleSearchResults);
      }
    }

    /// <summary>
    /// Downloads every video of the expanded group. The list is fetched on a worker task and queued
    /// on the UI thread.
    /// </summary>
    private void ExecuteDownloadGroupCommand(object parameter)
    {
      if (SelectedGroup == null)
        return;
      // Playlist downloads need the playlist feature. Without it, the popup is shown and nothing
      // is queued.
      if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Playlist_ACHPlaylist, showPopup: true))
        return;

      ShowExtractingPlaylistVideoNotification();

      // The downloader class is chosen by the group's page URL. An unsupported site gets no
      // handler and the command stops.
      PlaylistDownloadHandler h = VideoDownloadExtension.GetPlaylistDownloader(SelectedGroup.PageURL);
      if (h == null)
        return;

      // The handler's type is created through its parameterless constructor and used through
      // IPlaylistDownloader.
      IPlaylistDownloader loader = (IPlaylistDownloader)Activator.CreateInstance(h.Type);
      if (loader == null)
        return;

      // The group is kept here, as Go Back clears SelectedGroup while the videos are fetched.
      CacheItem group = SelectedGroup;
      // GetPlaylistVideos runs off the UI thread. An exception there ends the task, and no
      // downloads are added.
      System.Threading.Tasks.Task.Run(() => {
        List<MovieInfo> videos = loader.GetPlaylistVideos(group.PageURL, false).ToList();
        // AddMultipleDownloadTasks runs on the UI dispatcher, because it is reached from the
        // worker task.
        Application.Current.Dispatcher.Invoke(delegate
        {
          AddMultipleDownloadTasks(videos, group.Name, true, true);
        });
      });
    }

    /// <summary>
    /// Returns to the group that was open before Go Back, using the items kept in forwardPool
    /// instead of searching again.
    /// </summary>
    private void ExecuteGoForwardCommand(object parameter)
    {
      if (!CanGoForward)
        return;

      IsGroupExpanded = true;
      CanGoForward = false;
      // Passing true keeps forwardPool as the source, and ExpandGroup refills Items from it
      // without starting a search.
      ExecuteExpandGroupCommand(forwardGroup, true);
    }

    /// <summary>
    /// Leaves the open group and restores the list that was showing before it. The order matters:
    /// the group is cleared first, so new history items go back to Items; forwardPool is taken
    /// before _previousSearchItems is emptied.
    /// </summary>
    public void ExecuteGoBackCommand(object parameter)
    {
      if (SelectedGroup == null)
        return;

      SelectedGroup = null;
      expandedPool.Clear();
      Items.Clear();
      // Items is already empty at this point. If nothing was saved before the expansion,
      // forwardPool becomes an empty list.
      forwardPool = _previousSearchItems.Count == 0 ? new List<CacheItem>(Items.ToList()) : new List<CacheItem>(_previousSearchItems);
      foreach (CacheItem i in _previousSearchItems)
      {
        Items.Add(i);
      }
      _previousSearchItems.Clear();
      // Reapplies the history filter to the restored list.
      ExecuteApplyFilterCommand(null);
      // Restores the parameters of the parent level, which also raises ExpandedToggle and
      // refreshes DisplayPlaylistButtons.
      ActualSearchParameters = ParentGroupSearchParams;
      ExpandedToggle?.Invoke(this, new EventArgs());

      CanGoBack = false;
      CanGoForward = true;
    }

    /// <summary>
    /// Builds the group-content search for an item and runs it, or, in forward mode, refills Items
    /// from forwardPool. In both cases the current Items are saved first for Go Back.
    /// </summary>
    private void ExpandGroup(CacheItem expandableItem, bool forward = false)
    {
      // Line breaks and surrounding spaces are removed from the group id before it is used as the
      // search keywords.
      String sid = expandableItem.GroupId.Replace(Environment.NewLine, String.Empty).Trim();
      if (expandableItem.ItemType == ClipboardItemType.Channel && sid.StartsWith("UC"))
        sid = "UU" + StringHelper.JustAfter(sid, "UC");

      SearchParameters parameters = new SearchParameters()
      {
        Keywords = sid,
        Type = SearchTargets.PlaylistContent,
      };
      // The search is limited to the item's own site when it has a site name; otherwise the tab's
      // site lists are used.
      if (!String.IsNullOrEmpty(expandableItem.SiteName))
      {
        parameters.Sites = new List<string>() { expandableItem.SiteName };
        parameters.SitesAPI = new List<string>() { expandableItem.SiteName };
      }
      else
      {
        parameters.Sites = SelectedSites;
        parameters.SitesAPI = SelectedSitesAPI;
      }
      parameters.SearchStartIndex = 0;
      parameters.MaxResultsAmount = SearchPageSize;

      SearchName = expandableItem.Name;
      // Remembered so that Go Forward can open the same group again after Go Back.
      forwardGroup = expandableItem;
      expandedPool.Clear();
      // Must run before Items is replaced by either path, since it copies what is showing now.
      CloneItems();
      if (forward)
      {
        Items.Clear();
        foreach (CacheItem i in forwardPool)
        {
          Items.Add(i);
        }
      }
      else
        Search(parameters);
    }

    /// <summary>
    /// Copies the references currently in Items into _previousSearchItems, replacing what was
    /// there.
    /// </summary>
    private void CloneItems()
    {
      _previousSearchItems.Clear();
      foreach (CacheItem i in Items)
      {
        _previousSearchItems.Add(i);
      }
    }

    /// <summary>
    /// Starts an asynchronous search whose results reach HandleSearchResults. It clears Items, so
    /// _previousSearchItems must already hold anything that Go Back should restore.
    /// </summary>
    private void Search(SearchParameters searchParams)
    {
      DecreaseActivity();
      NotifyPropertyChanged("NoResults");

      ActualSearchParameters = searchParams;
      // A search that is not for group contents has no group to return from, so the saved list is
      // dropped.
      if (searchParams.Type != SearchTargets.PlaylistContent)
        _previousSearchItems.Clear();
      Items.Clear();

      // _historyList must already exist. SetItems is what creates it.
      _historyList.Refresh();
      HistoryList = _historyList;

      LastSearchParams = searchParams;

      NotifyPropertyChanged("ContextMenuEnabled");

      // IsActive stays true until HandleSearchResults resets it, which blocks ExpandGroup and
      // ContinueSearch in the meantime.
      IsActive = true;
      IsPullingResults = true;
      _searchManager.SearchVideos(searchParams, HandleSearchResults);
    }

    /// <summary>
    /// Turns search results into video items in Items. For a YouTube group, it pools all results
    /// and shows only the first 50. It then rebuilds the view through SetItems and sets the status.
    /// </summary>
    private void HandleSearchResults(VD.Core.Video.Search.SearchResult result)
    {
      if (result != null && result.Results != null && result.Results.Count > 0)
      {
        // The group size grows by each batch received; it is not reset here.
        GroupSize += result.Results.Count;
        List<MovieInfo> list = new List<MovieInfo>();
        expandedPool.Clear();
        // For example, 180 YouTube results put 180 in the pool and show 50; 30 results put 30 in
        // the pool and show all 30.
        if (SelectedGroup != null && result.Results[0].LinkUrl.Contains("youtube.com/")) //preload older videos only for YouTube playlists, otherwise we are hitting API limits
        {
          expandedPool.AddRange(result.Results);
          list.AddRange(expandedPool.Count >= 50 ? expandedPool.GetRange(0, 50) : expandedPool);
        }
        else
          list = result.Results.ToList();

        foreach (MovieInfo item in list)
        {
          // A result whose link URL is already listed is skipped, so overlapping pages do not add
          // duplicates.
          CacheItem ci = Items.FirstOrDefault(m => m.PageURL == item.LinkUrl);
          if (ci != null)
            continue;

          // After the search manager reports cancellation, the remaining results are skipped but
          // the status is still updated.
          if (_searchManager.Canceled)
            continue;

          // replace bad thumbnails
          string site = item.SiteAPI ?? "youtube";
          // A missing SiteAPI is treated as YouTube. Only user and channel results have their
          // thumbnails replaced.
          if (site.ToLower() == "youtube" && item.IsUser)
          {
            if (item.ThumnailUrl.StartsWith("https://i.ytimg.com/"))
            {
              item.ThumnailUrl = "https://api.media-assets.example/logos/yt-channel.png";
            }
          }
          else if (site.ToLower() == "vimeo" && item.IsUser)
          {
            if (String.IsNullOrEmpty(item.ThumnailUrl))
            {
              item.ThumnailUrl = "https://api.media-assets.example/logos/vimeo-channel.png";
            }
          }

          CacheItem itm = new CacheItem()
          {
            Name = item.VideoName,
            ItemType = ClipboardItemType.Video,
            Thumbnail = item.ThumnailUrl,
            VideoLength = item.DurationFormatted,
            PageURL = item.LinkUrl,
            RefererURL = item.LinkUrl,
            SiteName = item.Site
          };
          Items.Add(itm);

          DispatcherHelper.DoEvents();
        }
        // Rebuilds Items and HistoryList from the current list, which applies the sort and updates
        // the empty-list warning.
        SetItems(Items);
      }

      NotifyPropertyChanged("IsItemsEmpty");

      // With a group open, only the count is shown. Otherwise a hint tells whether pooled items
      // remain.
      if (SelectedGroup != null)
        Status = String.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
      else
      {
        String status = String.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
        if (expandedPool.Count > Items.Count)
          status += ". Scroll down for more.";
        else
          status += ". All videos displayed.";
        Status = status;
      }

      IsActive = false;
      IsPullingResults = false;
    }

    /// <summary>
    /// An empty list counts as empty only when it is not the result of a filter that matched
    /// nothing.
    /// </summary>
    public Boolean IsItemsEmpty => Items.Count < 1 && !NoSearchResults;
    public Boolean NoSearchResults
    {
      get => noSearchResults;
      set
      {
        noSearchResults = value;
        NotifyPropertyChanged("NoSearchResults");
        NotifyPropertyChanged("IsItemsEmpty");
      }
    }

    /// <summary>
    /// Raises one Download event per item with the current conversion profile. The task queue is
    /// suspended for the whole batch.
    /// </summary>
    public void ConvertItems(IList selectedHistoryItems, bool isAutomated = false)
    {
      if (selectedHistoryItems != null && selectedHistoryItems.Count > 0)
      {
        List<CacheItem> list = new List<CacheItem>();
        // Entries that are not CacheItem become null. Reading PageURL on them throws, and the
        // catch below ends the batch.
        foreach (Object o in selectedHistoryItems)
          list.Add(o as CacheItem);

        TaskManager.Instance.Suspend();
        try
        {
          foreach (CacheItem ci in list)
          {
            DownloadEventArgs args = new DownloadEventArgs()
            {
              IsAutomaicDownloadTask = isAutomated,
              Url = ci.PageURL,
              ConversionProfile = ConversionProfile
            };
            Download?.Invoke(this, args);
            DispatcherHelper.DoEvents();
          }
        }
        catch (Exception ex)
        {
          // The first failure stops the loop and is reported to GameAnalytics. The finally block
          // resumes the queue either way.
          GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "HistoryTabViewModel.ConvertItems: " + ex.Message);
        }
        finally
        {
          TaskManager.Instance.Resume();
        }
      }
    }

    public sealed override void Dispose()
    {
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Collects all item URLs of a playlist on a BackgroundWorker, then raises an automatic
    /// Download event for each one. The downloader and URL travel as a two-element object array.
    /// </summary>
    private void RunPlaylistVideoURLsExtraction(IPlaylistDownloader downloader, String playlistUrl)
    {
      BackgroundWorker worker = new BackgroundWorker()
      {
        WorkerSupportsCancellation = true,
        WorkerReportsProgress = true
      };
      // Runs on a worker thread; the array order must match the one built below, downloader first
      // and URL second.
      worker.DoWork += (sender, e) =>
      {
        // collect all URLs
        IPlaylistDownloader dwn = ((object[])e.Argument)[0] as IPlaylistDownloader;
        String url = ((object[])e.Argument)[1] as String;
        List<String> allUrls = dwn.GetPlaylistItems(url, false).ToList();
        e.Result = allUrls;
      };
      // When RunWorkerAsync is started from the UI thread, this handler runs back on the UI
      // thread, where raising Download is allowed.
      worker.RunWorkerCompleted += (sender, e) =>
      {
        // A failed extraction is logged as such, as reading e.Result would rethrow it here.
        if (e.Error != null)
        {
          LogManager.Instance.Add(new LogItem() { Type = LogItemType.Error, Occured = DateTime.Now, TaskEventType = TaskEventType.None, Description = e.Error.Message });
          return;
        }
        LogManager.Instance.Add(new LogItem() { Type = LogItemType.Success, Occured = DateTime.Now, TaskEventType = TaskEventType.None, Description = "Playlist videos extraction finished" });
        List<String> allUrls = e.Result as List<String>;
        // Each URL becomes a separate automatic download with the current conversion profile.
        foreach (String url in allUrls)
        {
          DownloadEventArgs eventArgs = new DownloadEventArgs()
          {
            IsAutomaicDownloadTask = true,
            ConversionProfile = ConversionProfile,
            Url = url
          };
          Download.Invoke(this, eventArgs);
          DispatcherHelper.DoEvents();
        }
      };
      // Element 0 is the downloader and element 1 is the playlist URL, as DoWork reads them.
      Object[] args = new Object[2] { downloader, playlistUrl };
      LogManager.Instance.Add(new LogItem() { Type = LogItemType.Info, Occured = DateTime.Now, TaskEventType = TaskEventType.None, Description = "Extracting playlist videos. Please, wait..." });
      worker.RunWorkerAsync(args);
    }

    /// <summary>
    /// Toggles subscriptions for the passed item or, without one, for all selected items. Items not
    /// yet followed get feeds, and followed ones have their feeds removed.
    /// </summary>
    public void ExecuteFollowChannelCommand(object parameter)
    {
      // Two limits apply: 3 or more feeds in total need the unlimited feature with a popup, and 3
      // or more auto-download feeds need it without a popup.
      if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
        if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AutoSubscription_noLimits, true))
          return;

      List<FeedDescription> list = FeedsManager.Instance.FeedDescriptions.Where(f => f.AutoDownload).ToList();
      if (list != null && list.Count >= 3)
      {
        if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AutoSubscription_noLimits, showPopup: false))
          return;
      }

      SubscriptionType sType = SubscriptionType.Playlist;

      List<CacheItem> items = new List<CacheItem>();
      // A CacheItem parameter takes priority over the selection; any other parameter falls back to
      // a copy of SelectedItems.
      if (parameter != null && parameter is CacheItem)
        items.Add(parameter as CacheItem);
      else
        items = new List<CacheItem>(SelectedItems);

      List<CacheItem> notFollowed = new List<CacheItem>();
      List<CacheItem> followed = new List<CacheItem>();
      foreach (CacheItem i in items)
      {
        if (IsUrlFollowed(i.PageURL))
          followed.Add(i);
        else
          notFollowed.Add(i);
      }

      // CreateFeeds receives only the items not followed yet.
      if (notFollowed.Count > 0)
      {
        CreateFeeds(notFollowed, sType);
      }

      // Feeds are matched by OriginalUrl and removed one by one, then the feed list is saved once
      // after the loop.
      if (followed.Count > 0)
      {
        foreach (CacheItem i in followed)
        {
          FeedDescription d = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == i.PageURL);
          if (d != null)
          {
            FeedsManager.Instance.FeedDescriptions.Remove(d);
          }
          i.NotifyPropertyChange("FollowActionCaption");
        }
        FeedsManager.Instance.Save();
      }
    }

    /// <summary>
    /// For a selection, the task queue is suspended first so that queued downloads do not start one
    /// by one.
    /// </summary>
    public void ExecuteFlashDownloadCommand(object parameter)
    {
      // A single item is downloaded without a dialog: a video directly, or a playlist or channel
      // by first extracting its URLs in the background.
      if (parameter is CacheItem)
      {
        CacheItem item = parameter as CacheItem;
        // Any non-video item whose page URL has a playlist downloader goes through URL extraction,
        // which raises one Download event per URL it finds.
        if (item.ItemType != ClipboardItemType.Video)
        {
          PlaylistDownloadHandler h = VideoDownloadExtension.GetPlaylistDownloader(item.PageURL);
          if (h == null)
            return;

          IPlaylistDownloader loader = (IPlaylistDownloader)Activator.CreateInstance(h.Type);
          if (loader == null)
            return;

          RunPlaylistVideoURLsExtraction(loader, item.PageURL);
        }
        else
        {
          // A video goes straight to the Download event as an automatic task.
          DownloadEventArgs eventArgs = new DownloadEventArgs()
          {
            IsAutomaicDownloadTask = true,
            Url = item.PageURL,
            ConversionProfile = ConversionProfile
          };
          Download.Invoke(this, eventArgs);
        }
      }
      else
      {
        // The finally resumes the queue on every way out of the loop.
        TaskManager.Instance.Suspend();
        try
        {
          // Without a CacheItem parameter, all selected items are processed: videos are downloaded
          // and other items have their URLs extracted.
          foreach (CacheItem item in SelectedItems)
          {
            if (item.ItemType == ClipboardItemType.Video)
            {
              DownloadEventArgs eventArgs = new DownloadEventArgs()
              {
                IsAutomaicDownloadTask = true,
                Url = item.PageURL,
                ConversionProfile = ConversionProfile
              };
              Download.Invoke(this, eventArgs);
              DispatcherHelper.DoEvents();
            }
            else
            {
              PlaylistDownloadHandler h = VideoDownloadExtension.GetPlaylistDownloader(item.PageURL);
              // A non-video item with no downloader ends the whole loop, so later selected items
              // are not processed. The finally block still resumes the queue.
              if (h == null)
                return;

              IPlaylistDownloader loader = (IPlaylistDownloader)Activator.CreateInstance(h.Type);
              if (loader == null)
                return;

              RunPlaylistVideoURLsExtraction(loader, item.PageURL);
            }
          }
        }
        catch { }
        finally { TaskManager.Instance.Resume(); }
      }
    }

    /// <summary>
    /// The parameter is used as the URL. A non-string parameter gives a null URL.
    /// </summary>
    public void ExecuteFlashSingleCommand(object parameter)
    {
      string item = parameter as String;
      DownloadEventArgs eventArgs = new DownloadEventArgs()
      {
        IsAutomaicDownloadTask = true,
        Url = item,
        ConversionProfile = ConversionProfile
      };
      Download?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Only "download" and "flash" change the action. Other strings leave it as it is but still
    /// raise the notifications.
    /// </summary>
    public void ExecuteSelectMainActionCommand(object parameter)
    {
      if (parameter == null || !(parameter is String))
        return;
      String action = parameter as String;
      if (action == "download")
        mainAction = MainActionOptions.DOWNLOAD;
      else if (action == "flash")
        mainAction = MainActionOptions.FLASH_DOWNLOAD;
      NotifyPropertyChanged("MainActionIcon");
      NotifyPropertyChanged("MainActionCaption");
    }

    public void NotifySelectedItems()
    {
      NotifyPropertyChanged("SelectedItemsExist");
    }

    /// <summary>
    /// Replaces Items with a copy of the given collection and builds a new sorted view over it. The
    /// given collection keeps a handler, so later additions to it reach
    /// historyItems_CollectionChanged. A null argument only raises HasItems and sets FilterSaved.
    /// </summary>
    public void SetItems(ObservableCollection<CacheItem> historyItems)
    {
      if (historyItems != null)
      {
        historyItems.CollectionChanged += historyItems_CollectionChanged;
        // Items becomes a new collection. Code holding the previous Items instance keeps the old
        // one.
        Items = new ObservableCollection<CacheItem>(historyItems);
        // Assigning the view applies the saved sort option through SortOrder, because a new view
        // has no sort descriptions.
        HistoryList = new ListCollectionView(Items);
        HistoryList.Refresh();
        // Added after the saved option's description, so it orders only items that tie on it. When
        // the saved option is Date, it repeats the same key.
        HistoryList.SortDescriptions.Add(new SortDescription("LastViewed", ListSortDirection.Descending));
        // Uses the filtered view count to decide which empty-list warning, if any, to show.
        updateWarningMessage(_historyList.Count);
      }
      NotifyPropertyChanged("HasItems");
      FilterSaved = true;
    }

    /// <summary>
    /// Downloads through the dialog flow: a single CacheItem opens the download dialog, and a list
    /// is split into playlists and videos. Channels are skipped in both cases.
    /// </summary>
    protected override void ExecuteDownloadVideoCommand(object parameter)
    {
      if (parameter != null)
      {
        if (parameter is IList)
        {
          IList selectedObjects = parameter as IList;
          // A one-item list is handled as that single item, so it gets the dialog.
          if (selectedObjects.Count == 1)
          {
            ExecuteDownloadVideoCommand((parameter as IList)[0]);
          }
          else if (selectedObjects.Count > 1)
          {
            List<CacheItem> playlists = new List<CacheItem>();
            List<MovieInfo> videos = new List<MovieInfo>();
            // Every element must be a CacheItem, because the foreach casts each element and would
            // throw otherwise.
            foreach (CacheItem item in selectedObjects)
            {
              if (item.ItemType == ClipboardItemType.Playlist)
                playlists.Add(item);
              else if (item.ItemType == ClipboardItemType.Video)
              {
                MovieInfo mi = new MovieInfo()
                {
                  VideoName = item.Name,
                  ThumnailUrl = item.Thumbnail,
                  DurationFormatted = item.VideoLength,
                  LinkUrl = item.PageURL
                };
                videos.Add(mi);
              }
            }
            // The playlist feature is checked once for the whole batch; refusing it skips every
            // playlist but still queues the videos.
            if (playlists.Count > 0 && FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Playlist_ACHPlaylist, showPopup: true))
            {
              foreach (CacheItem i in playlists)
                AddPlaylistForDownload(i.PageURL, i.Name);
            }
            if (videos.Count > 0)
            {
              AddMultipleDownloadTasks(videos, String.Empty);
            }
          }
        }
        else if (parameter is CacheItem)
        {
          CacheItem item = parameter as CacheItem;
          DownloadEventArgs args = new DownloadEventArgs
          {
            ShowDialog = true,
            ConversionProfile = ConversionProfile
          };
          if (item.ItemType == ClipboardItemType.Playlist)
          {
            if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Playlist_ACHPlaylist, showPopup: true))
              return;
            AddPlaylistForDownload(item.PageURL, item.Name);
          }
          else if (item.ItemType == ClipboardItemType.Video)
          {
            args.Url = item.PageURL;
            args.UserData = item.Name;
            // The item's name goes in UserData alongside the URL, and ShowDialog is true.
            Download.Invoke(this, args);
          }
        }
      }
    }

    /// <summary>
    /// Same split as ExecuteDownloadVideoCommand, but with no dialog and no playlist feature check;
    /// playlists and videos are queued with false passed as the extra argument.
    /// </summary>
    protected override void ExecuteFlashDownloadVideoCommand(object parameter)
    {
      if (parameter != null)
      {
        if (parameter is IList)
        {
          IList selectedObjects = parameter as IList;
          if (selectedObjects.Count == 1)
          {
            ExecuteFlashDownloadVideoCommand((parameter as IList)[0]);
          }
          else if (selectedObjects.Count > 1)
          {
            List<CacheItem> playlists = new List<CacheItem>();
            List<MovieInfo> videos = new List<MovieInfo>();
            foreach (CacheItem item in selectedObjects)
            {
              if (item.ItemType == ClipboardItemType.Playlist)
                playlists.Add(item);
              else if (item.ItemType == ClipboardItemType.Video)
              {
                MovieInfo mi = new MovieInfo()
                {
                  VideoName = item.Name,
                  ThumnailUrl = item.Thumbnail,
                  DurationFormatted = item.VideoLength,
                  LinkUrl = item.PageURL
                };
                videos.Add(mi);
              }
            }
            foreach (CacheItem i in playlists)
            {
              AddPlaylistForDownload(i.PageURL, i.Name, false);
            }
            if (videos.Count > 0)
            {
              AddMultipleDownloadTasks(videos, String.Empty, false);
            }
          }
        }
        else if (parameter is CacheItem)
        {
          CacheItem item = parameter as CacheItem;
          DownloadEventArgs args = new DownloadEventArgs
          {
            ShowDialog = false,
            IsAutomaicDownloadTask = true,
            ConversionProfile = ConversionProfile
          };
          if (item.ItemType == ClipboardItemType.Playlist)
          {
            AddPlaylistForDownload(item.PageURL, item.Name, false);
          }
          else if (item.ItemType == ClipboardItemType.Video)
          {
            args.Url = item.PageURL;
            args.UserData = item.Name;
            Download.Invoke(this, args);
          }
        }
      }
    }

    /// <summary>
    /// Assigning Filter makes the view re-evaluate HistoryFilterPredicate for each item.
    /// NoSearchResults then reflects whether anything passed.
    /// </summary>
    private void ExecuteApplyFilterCommand(Object param)
    {
      if (HistoryList != null)
      {
        HistoryList.Filter = HistoryFilterPredicate;
        NoSearchResults = (HistoryList.Count == 0);
      }
    }

    /// <summary>
    /// After confirmation, removes every cached item from the view and the cache and adds each URL
    /// to the ignored list, so the items stay out of the history.
    /// </summary>
    private async void ExecuteClearAllCommand(Object param)
    {
      var result = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("ClearHistoryWarning"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
      if (result == PelsaRex.UI.Windows.DialogResult.Negative)
        return;

      // The cache is copied into an array first, so the loop can remove items without changing the
      // collection it iterates.
      CacheItem[] selectedItems = new CacheItem[(System.Windows.Application.Current as App).CacheManager.CachedItems.Count];
      (System.Windows.Application.Current as App).CacheManager.CachedItems.CopyTo(selectedItems, 0);
      foreach (CacheItem historyItem in selectedItems)
      {
        SelectedItems.Remove(historyItem);
        // Removing through the view also removes the item from Items, its source collection.
        _historyList.Remove(historyItem);
        ApplicationSettings.Instance.IgnoredHistoryUrls.Add(historyItem.PageURL);
      }
      Items.Clear();
      _historyList.Refresh();
      HistoryList = _historyList;
      (System.Windows.Application.Current as App).CacheManager.CachedItems.Clear();
      (System.Windows.Application.Current as App).CacheManager.SaveCache();
      SelectedItems.Clear();
      ApplicationSettings.Instance.Save(); // saving items to Ignored list
    }

    /// <summary>
    /// Resets the keyword and both date bounds, then refilters. The type filter in HistoryFilter is
    /// kept.
    /// </summary>
    private void ExecuteClearFilterCommand(Object param)
    {
      KeywordFilter = String.Empty;
      FilterSaved = true;
      DateFilterFrom = null;
      DateFilterTo = null;
      ExecuteApplyFilterCommand(null);
    }

    /// <summary>
    /// After confirmation, removes each selected item from the view and the cache. The cache is
    /// saved after every removal, and save errors are ignored.
    /// </summary>
    private async void ExecuteDeleteSelectedItemsCommand(Object param)
    {
      var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("DeleteFeedConfirmation"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
      if (res == PelsaRex.UI.Windows.DialogResult.Negative)
        return;

      // SelectedItems is copied first, because the loop removes from it.
      CacheItem[] selectedItems = new CacheItem[SelectedItems.Count];
      SelectedItems.CopyTo(selectedItems, 0);
      foreach (CacheItem historyItem in selectedItems)
      {
        SelectedItems.Remove(historyItem);
        _historyList.Remove(historyItem);
        try
        {
          (System.Windows.Application.Current as App).CacheManager.CachedItems.Remove(historyItem);
          (System.Windows.Application.Current as App).CacheManager.SaveCache();
        }
        catch { }
      }
      _historyList.Refresh();
      HistoryList = _historyList;
    }

    /// <summary>
    /// Works like ExecuteDeleteSelectedItemsCommand without the confirmation, and also adds each
    /// URL to the ignored list. The settings are saved once at the end.
    /// </summary>
    public void ExecuteDeleteIgnoreSelectedItemsCommand(Object param)
    {
      CacheItem[] selectedItems = new CacheItem[SelectedItems.Count];
      SelectedItems.CopyTo(selectedItems, 0);
      foreach (CacheItem historyItem in selectedItems)
      {
        SelectedItems.Remove(historyItem);
        _historyList.Remove(historyItem);
        try
        {
          (System.Windows.Application.Current as App).CacheManager.CachedItems.Remove(historyItem);
          (System.Windows.Application.Current as App).CacheManager.SaveCache();
        }
        catch { }
        ApplicationSettings.Instance.IgnoredHistoryUrls.Add(historyItem.PageURL);
      }
      _historyList.Refresh();
      HistoryList = _historyList;
      ApplicationSettings.Instance.Save();
    }

    private void ExecuteDownloadItemCommand(Object param)
    {
      ExecuteDownloadVideoCommand(param);
    }

    /// <summary>
    /// Copies the page URL of every selected item to the clipboard, each followed by a line break.
    /// Two items give two lines plus a trailing break.
    /// </summary>
    private void ExecuteCopyURLCommand(Object param)
    {
      if (SelectedItems != null && SelectedItems.Count > 0)
      {
        String urls = String.Empty;
        foreach (CacheItem item in SelectedItems)
        {
          urls += item.PageURL + Environment.NewLine;
        }
        System.Windows.Clipboard.SetText(urls);
      }
    }

    /// <summary>
    /// Only the first selected item's URL is shared.
    /// </summary>
    public void ExecuteShareToFacebookCommand(Object param)
    {
      if (SelectedItems.Count == 0)
        return;

      var url = SelectedItems[0].PageURL;
      PelsaRex.UI.Helpers.IntegrationHelper.ShareVideoOnFaceBook(url);
    }

    private void ExecuteDownloadMenuCommand(Object param)
    {
      // With exactly one selection, a playlist is queued after the feature check and anything else
      // opens the download dialog. Zero or several selections go to ExecuteDownloadVideoCommand as
      // a list.
      if (SelectedItems.Count == 1)
      {
        CacheItem item = SelectedItems[0];
        if (item.ItemType == ClipboardItemType.Playlist)
        {
          if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Playlist_ACHPlaylist, showPopup: true))
            return;
          AddPlaylistForDownload(item.PageURL, item.Name);
        }
        else
        {
          DownloadEventArgs args = new DownloadEventArgs()
          {
            IsAutomaicDownloadTask = false,
            Url = SelectedItems[0].PageURL,
            ConversionProfile = ConversionProfile,
            ShowDialog = true
          };
          Download.Invoke(this, args);
        }
      }
      else
        ExecuteDownloadVideoCommand(SelectedItems);
    }

    /// <summary>
    /// Asks the host to open the settings, passing an empty string.
    /// </summary>
    private void ExecuteOpenSettingsCommand(Object param)
    {
      OpenSettings?.Invoke(this, new EventArgs<String>(String.Empty));
    }

    private async void ExecutePlayItemCommand(Object param)
    {
      // The parameter must be a CacheItem; the cast throws otherwise.
      CacheItem itemFile = (CacheItem)param;
      if (!String.IsNullOrEmpty(itemFile.PageURL))
      {
        if (itemFile.IsVideo)
        {
          Play?.Invoke(this, new UrlEventArgs() { Url = itemFile.PageURL });
        }
        else if (itemFile.IsPlaylist)
        {
          UrlEventArgs args = new UrlEventArgs()
          {
            Url = itemFile.PageURL,
            PlaylistName = itemFile.Name,
            VideosNumber = (int)itemFile.Size
          };
          Play?.Invoke(this, args);
        }
        else
        {
          // Channels, and items without a page URL, cannot be played; a notification is shown
          // instead.
          await UIHelper.ShowNotificationMessage(LocExtension.GetString("CantBePlayer"));
        }
      }
      else
      {
        await UIHelper.ShowNotificationMessage(LocExtension.GetString("CantBePlayer"));
      }
    }

    private void ExecutePlayMenuCommand(Object param)
    {
      if (SelectedItems.Count == 0)
        return;

      CacheItem itemFile = SelectedItems[0];
      if (itemFile != null)
      {
        if (!String.IsNullOrEmpty(itemFile.PageURL))
        {
          // Every item that is not a playlist, channels included, is played by its URL alone.
          // Playlists also pass their name, size and site.
          if (!itemFile.IsPlaylist)
          {
            Play?.Invoke(this, new UrlEventArgs() { Url = itemFile.PageURL });
          }
          else
          {
            UrlEventArgs args = new UrlEventArgs()
            {
              Url = itemFile.PageURL,
              PlaylistName = itemFile.Name,
              VideosNumber = (int)itemFile.Size,
              SiteName = itemFile.SiteName
            };
            Play?.Invoke(this, args);
          }
        }
      }
    }

    /// <summary>
    /// Asks the user for an output file named after the conversion profile's format. Returns the
    /// chosen path, or null if the dialog is not confirmed.
    /// </summary>
    private String getConversionFileName()
    {
      System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
      {
        Title = LocExtension.GetString("SaveFileDialogTitle"),
        DefaultExt = ConversionProfile.FileFormat,
        AddExtension = true,
        Filter = String.Format(LocExtension.GetString("VideoFilesFilter"), ConversionProfile.FileFormat)
      };
      String convProfileLocation = ConversionProfile.FileLocation;
      // The initial folder is the profile's location when it exists on disk, otherwise the default
      // directory if one is set.
      if (!String.IsNullOrEmpty(convProfileLocation) && System.IO.Directory.Exists(convProfileLocation))
      {
        sfd.InitialDirectory = convProfileLocation;
      }
      else if (!String.IsNullOrEmpty(ApplicationSettings.Instance.DefaultDirectory))
      {
        sfd.InitialDirectory = ApplicationSettings.Instance.DefaultDirectory;
      }

      System.Windows.Forms.DialogResult rslt = sfd.ShowDialog();
      return rslt == System.Windows.Forms.DialogResult.OK ? sfd.FileName : null;
    }

    /// <summary>
    /// Decides whether a history item is visible: it must match the type filter, the date range and
    /// the keyword. Anything that is not a CacheItem is hidden.
    /// </summary>
    private Boolean HistoryFilterPredicate(Object item)
    {
      var i = item as CacheItem;
      if (i != null)
      {
        // HistoryStates values not listed here do not filter by type.
        switch (HistoryFilter)
        {
          case HistoryStates.Videos:
            if (i.ItemType != ClipboardItemType.Video)
              return false;
            break;
          case HistoryStates.Channels:
            if (i.ItemType != ClipboardItemType.Channel)
              return false;
            break;
          case HistoryStates.Playlists:
            if (i.ItemType != ClipboardItemType.Playlist)
              return false;
            break;
        }
        // These bounds accept every non-negative size.
        long minSize = 0;
        long maxSize = long.MaxValue;

        // With both dates set, the range must be in order and either the first or the last view
        // must fall inside it. For example, with a range from day 10 to day 20, an item first
        // viewed on day 5 and last viewed on day 12 passes. A range whose end comes before its
        // start hides everything. With one bound set, either date only has to lie on the correct
        // side of it.
        Boolean dateMatch = (DateFilterFrom != null || DateFilterTo != null) ?
         (DateFilterFrom != null && DateFilterTo != null) ?
          (DateFilterTo >= DateFilterFrom && (i.FirstViewed >= DateFilterFrom && i.FirstViewed <= DateFilterTo || (i.LastViewed >= DateFilterFrom && i.LastViewed <= DateFilterTo))) :
            DateFilterFrom != null ?
            (i.FirstViewed >= DateFilterFrom || i.LastViewed >= DateFilterFrom) :
            (i.FirstViewed <= DateFilterTo || i.LastViewed <= DateFilterTo) : true;

        if (String.IsNullOrEmpty(KeywordFilter))
          return dateMatch && (i.Size >= minSize && i.Size <= maxSize);
        else
        {
          var caption = String.IsNullOrEmpty(i.Caption) ? String.Empty : i.Caption;
          // The keyword is trimmed and matched against the caption ignoring case; a missing
          // caption matches only an empty keyword.
          return dateMatch && (i.Size >= minSize && i.Size <= maxSize && caption.ToLower().Contains(KeywordFilter.Trim().ToLower()));
        }
      }
      else
        return false;
    }


    /// <summary>
    /// Follows the collection passed to SetItems. It updates the warning from that collection's
    /// count and routes each added item to Items, or to _previousSearchItems while a group is open,
    /// so the item appears after Go Back. Any other change only refreshes the view.
    /// </summary>
    private void historyItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      updateWarningMessage((sender as ObservableCollection<CacheItem>).Count);
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        if (e.NewItems != null && e.NewItems.Count > 0)
        {
          foreach (Object i in e.NewItems)
          {
            CacheItem ci = i as CacheItem;
            if (SelectedGroup == null)
            {
              Items.Add(ci);
            }
            else
            {
              _previousSearchItems.Add(ci);
            }
          }
        }
      }
      // Reassigning the view re-runs the SortOrder check and notifies the binding.
      _historyList.Refresh();
      HistoryList = _historyList;
      NoSearchResults = false;
      NotifyPropertyChanged("IsItemsEmpty");
      NotifyPropertyChanged("HasItems");
    }

    /// <summary>
    /// Only changes to the three history capture settings can change the warning, so other settings
    /// are ignored.
    /// </summary>
    private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (HistoryList != null &&
        (e.PropertyName == "DeviceListened" || e.PropertyName == "WinPCapStartSuccess" || e.PropertyName == "EnableHistoryCatcher"))
      {
        updateWarningMessage(HistoryList.Count);
      }
    }

    private void NotifyViewModeChanged()
    {
      NotifyPropertyChanged("IsTilesMode");
      NotifyPropertyChanged("IsDetailsMode");
    }

    /// <summary>
    /// Same rule as SelectedItems_CollectionChanged: only the first selected item is checked for
    /// being a channel.
    /// </summary>
    private void RenewCanDownload()
    {
      CanDownload = SelectedItems.Count > 0 && !SelectedItems[0].IsChannel;
    }

    public Boolean HasItems => Items.Count > 0;
    /// <summary>
    /// Each state sets the visibility, the texts and the tag together, so the warning shown never
    /// mixes states. Hidden leaves the texts as they were.
    /// </summary>
    private void setWarningMessageState(MessageStates state)
    {
      switch (state)
      {
        case MessageStates.Hidden:
          WarningVisibility = Visibility.Collapsed;
          WarningTag = null;
          break;
        case MessageStates.FeatureDisabled:
          WarningCaption = LocExtension.GetString("HistoryEmptyHeader");
          WarningMessage = LocExtension.GetString("HistoryEmptyWarning");
          WarningVisibility = Visibility.Visible;
          WarningTag = null;
          break;
        case MessageStates.NoWinPCap:
          WarningCaption = LocExtension.GetString("HistoryEmptyHeader");
          WarningMessage = LocExtension.GetString("HistoryNoWinPCapWarning");
          WarningVisibility = Visibility.Visible;
          WarningTag = WINPCAP_URL;
          break;
        case MessageStates.NoAdapter:
          WarningCaption = LocExtension.GetString("HistoryEmptyHeader");
          WarningMessage = LocExtension.GetString("HistoryNoAdapter");
          WarningVisibility = Visibility.Visible;
          WarningTag = null;
          break;
      }
    }

    /// <summary>
    /// Only an empty list shows a warning. The first failing condition wins: capture disabled, then
    /// capture not started, then no device listened to. An empty list with all three in order shows
    /// no warning.
    /// </summary>
    private void updateWarningMessage(int itemsCount)
    {
      if (itemsCount == 0)
      {
        if (!ApplicationSettings.Instance.EnableHistoryCatcher)
        {
          setWarningMessageState(MessageStates.FeatureDisabled);
        }
        else if (!ApplicationSettings.Instance.WinPCapStartSuccess)
        {
          setWarningMessageState(MessageStates.NoWinPCap);
        }
        else if (ApplicationSettings.Instance.DeviceListened == 0)
        {
          setWarningMessageState(MessageStates.NoAdapter);
        }
        else
        {
          setWarningMessageState(MessageStates.Hidden);
        }
      }
      else
      {
        setWarningMessageState(MessageStates.Hidden);
      }
    }
  }
}
