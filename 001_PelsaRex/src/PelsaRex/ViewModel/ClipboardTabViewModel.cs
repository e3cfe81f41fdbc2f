/*
 * Backs the clipboard-history tab by mirroring ClipboardManager's entries into a master list
 * (_allItems) and a filterable, sortable list (Items, wrapped by ItemsView), and turning user
 * commands into events such as Download, Play, AddFeeds and BatchDownload for subscribers to act
 * on. Double-clicking a playlist or channel expands it: the current Items are saved to
 * _previousSearchItems, a PlaylistContent search runs through VideoSearchManager, and
 * HandleSearchResults fills Items. Large YouTube result sets are held in expandedPool and paged in
 * 50 at a time by ContinueSearch. Going back restores the saved list and keeps the expanded items
 * in forwardPool for a later forward step. Clipboard additions and removals arrive through a
 * CollectionChanged handler and are saved back, while follow actions add or remove FeedsManager
 * feed descriptions.
 */
using GameAnalyticsSDK.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Collections.Specialized;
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
using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Integration;
using PelsaRex.Instrumentation.Search;
using PelsaRex.Integration.Search;
using PelsaRex.UI;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;

namespace PelsaRex.ViewModel
{
	/// <summary>
	/// Many properties only raise change notifications. Derived properties such as IsItemsEmpty,
	/// ShowMoreResultsButton and AddFeedPanelCaption are re-notified from the setters of the values
	/// they read, so a new derived property needs the same extra notification in those setters.
	/// </summary>
	public class ClipboardTabViewModel : BasicTabViewModel
	{
		public event EventHandler<AddFeedsEventArgs> AddFeeds;
		public event EventHandler<VD.Core.Common.EventArgs<string>> OpenSettings;
		public event EventHandler<BatchDownloadEventArgs> BatchDownload;
		public event EventHandler<DownloadEventArgs> Download;
		public event EventHandler<UrlEventArgs> GoBrowse;
		public event EventHandler OnScrollTopRequest;
		public event EventHandler<UrlEventArgs> Play;
		public event EventHandler<VD.Core.Common.EventArgs<IList<MovieInfo>>> PublishToTwitter;
		public event EventHandler SearchStarted;
		public event EventHandler ExpandedToggle;

		public string ActionButtonCaption
		{
			get { return !IsActive ? LocExtension.GetString("Search") : LocExtension.GetString("Cancel"); }
		}

		public ICommand AddFeedCommand { get; }

		public ICommand RemoveCommand { get; private set; }
		public ICommand DownloadSingleCommand { get; private set; }

		public ICommand ClearCommand { get; private set; }

		/// <summary>
		/// An explicit, non-blank caption wins. HandleSearchResults assigns one after every search,
		/// so the expanded-group and keyword fallbacks apply only before that or after the caption
		/// is set blank. The user/playlist choice reads isUserExpanded, which only the double-click
		/// command sets.
		/// </summary>
		public string AddFeedPanelCaption
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(_addFeedPanelCaption))
				{
					return _addFeedPanelCaption;
				}
				else if (IsGroupExpanded)
				{
					return isUserExpanded ? LocExtension.GetString("AddFeedUser") : LocExtension.GetString("AddFeedPlaylist");
				}
				else
				{
					return string.Format(LocExtension.GetString("AddFeedKeywordResult"), SearchName);
				}
			}
			set
			{
				_addFeedPanelCaption = value;
				NotifyPropertyChanged("AddFeedPanelCaption");
			}
		}

		public bool AllowKeyword
		{
			get
			{
				return SearchType != "MyVideos";
			}
		}

		public ICommand ApplyFilterCommand { get; private set; }

		public ICommand CopyUrlCommand { get; }

		/// <summary>
		/// Parses the SearchType string into the enum; for MyVideos the sub-type in SearchTypeEx is
		/// parsed instead. Enum.Parse throws when the string names no member or SearchTypeEx is
		/// null, so both strings must hold enum member names.
		/// </summary>
		public SearchType CurrentSearchType
		{
			get
			{
				SearchType result = (SearchType)Enum.Parse(typeof(SearchType), SearchType);
				if (result == VD.Core.Enums.SearchType.MyVideos)
				{
					result = (SearchType)Enum.Parse(typeof(SearchType), SearchTypeEx);
				}

				return result;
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

		public bool DisplayPlaylistButtons
		{
			get { return ActualSearchParameters != null && ActualSearchParameters.Type == SearchTargets.PlaylistContent; }
		}

		public ICommand DoubleClickCommand { get; }

		/// <summary>
		/// Only the first selected item decides; channels (IsUser) can't be played, while videos
		/// and playlists can.
		/// </summary>
		public bool CanMenuPlay()
		{
			return SelectedItems.Count > 0 && !SelectedItems[0].IsUser;
		}

		/// <summary>
		/// Same site rule as the FollowGroup command: any Vimeo or YouTube group qualifies, while
		/// SoundCloud, Dailymotion and Coub groups qualify only as users. These are the sites
		/// CreateFeeds can build a feed URL for.
		/// </summary>
		public bool CanMenuFollow()
		{
			return SelectedItems.Count > 0 && SelectedItems[0].IsGroup && !string.IsNullOrEmpty(SelectedItems[0].LinkUrl) &&
				   (
					   SelectedItems[0].LinkUrl.Contains("vimeo.com") || SelectedItems[0].LinkUrl.Contains("youtube.com") ||
					   (SelectedItems[0].LinkUrl.Contains("soundcloud.com") && SelectedItems[0].IsUser) ||
					   (SelectedItems[0].LinkUrl.Contains("dailymotion.com") && SelectedItems[0].IsUser) ||
					   (SelectedItems[0].LinkUrl.Contains("coub.com") && SelectedItems[0].IsUser)
				   )
				;
		}

		public string DownloadAllText
		{
			get => _downloadAllText;
			set
			{
				_downloadAllText = value;
				NotifyPropertyChanged("DownloadAllText");
			}
		}

		public ICommand DownloadGroup { get; private set; }

		public double DurationColumnWidth
		{
			get => _durationColWidth;
			set { _durationColWidth = value; NotifyPropertyChanged("DurationColumnWidth"); }
		}

		public string FeedDownloadOption
		{
			get => _feedDownloadOption;
			set
			{
				_feedDownloadOption = value;
				NotifyPropertyChanged("FeedDownloadOption");
			}
		}

		public string FeedDownloadOptionMessage
		{
			get { return LocExtension.GetString("FeedDownloadOptionMessage"); }
		}

		public string FilterCriteria
		{
			get { return _filterCriteria; }
			set
			{
				_filterCriteria = value;
				NotifyPropertyChanged("FilterCriteria");
			}
		}

		public ICommand FollowChannelCommand { get; private set; }
		public ICommand FollowSingleChannelCommand { get; private set; }
		public ICommand FollowGroup { get; private set; }
		public ICommand GoBackCommand { get; private set; }
		public ICommand GoForwardCommand { get; private set; }

		public string GroupIcon
		{
			get => _groupIcon;
			set
			{
				_groupIcon = value;
				NotifyPropertyChanged("GroupIcon");
			}
		}

		public bool GroupIsChannel
		{
			get => _groupIsChannel;
			set
			{
				_groupIsChannel = value;
				NotifyPropertyChanged("GroupIsChannel");
			}
		}

		public string GroupLastUpdated
		{
			get => _groupLastUpdated;
			set
			{
				_groupLastUpdated = value;
				NotifyPropertyChanged("GroupLastUpdated");
			}
		}

		public string GroupName
		{
			get => _groupName;
			set
			{
				_groupName = value;
				NotifyPropertyChanged("GroupName");
			}
		}

		public string GroupFollowCaption
		{
			get => _groupFollowCaption;
			set
			{
				_groupFollowCaption = value;
				NotifyPropertyChanged("GroupFollowCaption");
			}
		}

		public string GroupNewest
		{
			get => _groupNewest;
			set
			{
				_groupNewest = value;
				NotifyPropertyChanged("GroupNewest");
			}
		}

		public int GroupSize
		{
			get => _groupSize;
			set
			{
				_groupSize = value;
				NotifyPropertyChanged("GroupSize");
			}
		}

		public string GroupThumbnail
		{
			get => _groupThumbnail;
			set
			{
				_groupThumbnail = value;
				NotifyPropertyChanged("GroupThumbnail");
			}
		}

		/// <summary>
		/// Setting false stores nothing; another mode's setter has to be set true instead. Unlike
		/// IsDetailsMode and IsTilesMode this writes ViewExplorerMode without saving, and
		/// NotifyViewModeChanged doesn't re-notify it; ChangeViewMode does.
		/// </summary>
		public bool IsContentMode
		{
			get { return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.ContentMode; }
			set
			{
				if (value)
				{
					ApplicationSettings.Instance.ViewExplorerMode = ExplorerMode.ContentMode;
				}
				NotifyViewModeChanged();
			}
		}

		public bool IsIntegrationEnabled
		{
			get
			{
				// Enabled only means a YouTube integration option exists; IsIntegrationRequired
				// additionally demands a non-empty access token.
				CommonIntegrationOption googleOption = IntegrationSettings.Instance.GetIntegrationOption<YouTubeIntegrationOption>();
				return googleOption != null;
			}
		}

		public bool IsIntegrationRequired
		{
			get
			{
				var googleOption = IntegrationSettings.Instance.GetIntegrationOption<YouTubeIntegrationOption>();
				return googleOption == null || string.IsNullOrEmpty(googleOption.AccessToken);
			}
		}

		/// <summary>
		/// True only for an empty list that isn't in the no-results state, so the view can tell an
		/// untouched list from a search that found nothing.
		/// </summary>
		public bool IsItemsEmpty
		{
			get { return Items.Count < 1 && !NoSearchResults; }
		}

		public bool NoSearchResults
		{
			get => noSearchResults;
			set
			{
				noSearchResults = value;
				NotifyPropertyChanged("NoSearchResults");
				// IsItemsEmpty reads this flag, so it is re-notified here.
				NotifyPropertyChanged("IsItemsEmpty");
			}
		}

		public bool IsLargeTilesMode
		{
			get { return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.LargeTilesMode; }

			set
			{
				if (value)
				{
					ApplicationSettings.Instance.ViewExplorerMode = ExplorerMode.LargeTilesMode;
				}
				NotifyViewModeChanged();
			}
		}

		public ObservableCollection<MovieInfo> Items { get; private set; }

		public ListCollectionView ItemsView { get; }

		public string KeywordFilter
		{
			get => _keywordFilter;
			set
			{
				_keywordFilter = value;
				NotifyPropertyChanged("KeywordFilter");
			}
		}

		public bool LastSearchHasMore
		{
			get => _lastSearchHasMore;
			set
			{
				_lastSearchHasMore = value;
				NotifyPropertyChanged("LastSearchHasMore");
				NotifyPropertyChanged("ShowMoreResultsButton");
			}
		}

		public ICommand MoreResultsCommand { get; }

		public string NoResults
		{
			// isSearched is set by Search, so before any search the empty-list warning is shown
			// instead of the no-results text.
			get { return isSearched ? LocExtension.GetString("NoSearchResults") : LocExtension.GetString("SearchEmptyWarning"); }
		}

		public ICommand OpenInBrowserCommand { get; }

		public ICommand OpenSettingsCommand { get; private set; }

		public ICommand OpenVideoCommand { get; }

		public ICommand PlayGroup { get; private set; }

		public ICommand PlayVideoCommand { get; }

		public ICommand PlayVideoExplicitCommand { get; }

		public ICommand PublishToFacebookCommand { get; }

		public ICommand PublishToTwitterCommand { get; }

		public string ReturnText
		{
			get => _returnText;
			set
			{
				_returnText = value;
				NotifyPropertyChanged("ReturnText");
			}
		}

		public ICommand SearchCommand { get; }

		public string SearchName
		{
			get => _searchName;
			set
			{
				// The early return skips redundant notifications. AddFeedPanelCaption is
				// re-notified because its keyword fallback formats SearchName.
				if (_searchName == value)
				{
					return;
				}

				_searchName = value;
				NotifyPropertyChanged("SearchName");
				NotifyPropertyChanged("AddFeedPanelCaption");
			}
		}

		public bool SearchReady
		{
			get { return true; }
		}

		public bool SearchSitesSelected
		{
			get { return true; }
		}

		public void SetInitialSearchTarget(SearchTargets target)
		{
			_searchTarget = target;
			NotifyPropertyChanged("SearchTarget");
		}

		/// <summary>
		/// The notification is raised on every set, but Items is rebuilt only when the value
		/// changes. It is refilled from _allItems through GetListFilteredByType, which also
		/// reapplies an active keyword filter. DispatcherHelper.DoEvents after each add keeps the
		/// UI pumping during long rebuilds. The constructor assigns this, so Items and _allItems
		/// must exist before that assignment.
		/// </summary>
		public SearchTargets SearchTarget
		{
			get { return _searchTarget; }
			set
			{
				bool changed = (_searchTarget != value);

				_searchTarget = value;
				NotifyPropertyChanged("SearchTarget");

				if (changed)
				{
					List<MovieInfo> filteredList = GetListFilteredByType(_allItems.ToList());
					Items.Clear();
					foreach (MovieInfo item in filteredList)
					{
						Items.Add(item);
						DispatcherHelper.DoEvents();
					}
				}
			}
		}

		/// <summary>
		/// Choosing MyVideos clears the keyword and immediately raises SearchStarted through
		/// ExecuteSearchCommand; other types only refresh the dependent properties.
		/// </summary>
		public string SearchType
		{
			get { return _searchType; }
			set
			{
				_searchType = value;
				NotifyPropertyChanged("SearchType");
				NotifyPropertyChanged("IsIntegrationEnabled");
				NotifyPropertyChanged("IsIntegrationRequired");
				NotifyPropertyChanged("WarningMessage");
				NotifyPropertyChanged("SearchTypeExVisible");

				if (_searchType == "MyVideos")
				{
					FilterCriteria = string.Empty;
					ExecuteSearchCommand(null);
				}

				NotifyPropertyChanged("AllowKeyword");
			}
		}

		public string SearchTypeEx
		{
			get
			{
				return _searchTypeEx;
			}
			set
			{
				_searchTypeEx = value;
				NotifyPropertyChanged("SearchTypeEx");
			}
		}

		public bool SearchTypeExVisible
		{
			get
			{
				return SearchType == "MyVideos" && !IsIntegrationRequired;
			}
		}

		public bool SearchTypeMyVideosVisible
		{
			get
			{
				return false;
			}
		}

		public bool SearchTypePlaylistVisible => false;

		public bool SearchTypeUsernameVisible => false;

		public ObservableCollection<MovieInfo> SelectedItems { get; }
		public ICommand SelectNextCommand { get; }

		/// <summary>
		/// Needs at least one feed from the last search and the SaveSearchFeeds function to be
		/// available.
		/// </summary>
		public bool ShowFeedCaption
		{
			get { return SearchResultFeeds.Count > 0 && FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.SaveSearchFeeds, false); }
		}

		public bool ShowMoreResultsButton
		{
			get { return LastSearchHasMore && Items.Count > 0; }
		}

		public ICommand SortItemsViewCommand { get; }

		public string WarningMessage
		{
			get { return !IsIntegrationRequired ? LocExtension.GetString("SearchEmptyWarning") : LocExtension.GetString("IntegrationLogInRequired"); }
		}
		/// <summary>
		/// Same rule as CanMenuPlay: a selection whose first item isn't a channel.
		/// </summary>
		protected override bool MainActionCommandConditions
		{
			get { return SelectedItems.Count > 0 && !SelectedItems[0].IsUser; }
		}
		/// <summary>
		/// Every assignment raises ExpandedToggle, so both Search and ExecuteGoBackCommand tell
		/// listeners the expanded state may have changed. DisplayPlaylistButtons is re-notified
		/// because it reads Type.
		/// </summary>
		private SearchParameters ActualSearchParameters
		{
			get { return _actualSearchParameters; }
			set
			{
				_actualSearchParameters = value;
				NotifyPropertyChanged("ActualSearchParameters");
				NotifyPropertyChanged("DisplayPlaylistButtons");
				ExpandedToggle?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Stored by Search and reused by ContinueSearch, which moves its SearchStartIndex forward.
		/// ExecuteGoBackCommand swaps in ParentGroupSearchParams when that is set.
		/// </summary>
		private SearchParameters LastSearchParams { get; set; }

		private SearchParameters ParentGroupSearchParams { get; set; }

		/// <summary>
		/// Fewer than five selected sites give pages of 40 results, five or more give 5.
		/// HandleSearchResults compares a result count against this to decide whether more results
		/// may exist.
		/// </summary>
		private int SearchPageSize
		{
			get { return SelectedSites.Count < 5 ? 40 : 5; }
		}

		private ObservableCollection<FeedInfo> SearchResultFeeds { get; set; }

		/// <summary>
		/// Non-null while a group is expanded. Items_CollectionChanged reads it to keep new
		/// clipboard entries out of the expanded list, and GoBack requires it.
		/// </summary>
		private MovieInfo SelectedGroup
		{
			get { return selectedGroup; }
			set
			{
				selectedGroup = value;
				NotifyPropertyChanged("IsGroupPlaylist");
			}
		}

		public bool IsGroupPlaylist
		{
			get { return SelectedGroup != null && SelectedGroup.IsPlaylist; }
		}

		private IList<string> SelectedSites
		{
			get
			{
				IList<string> result = new List<string>();
				return result;
			}
		}

		private IList<string> SelectedSitesAPI
		{
			get
			{
				IList<string> result = new List<string>();
				return result;
			}
		}

		/// <summary>
		/// Equal values return early, so nothing is re-sorted or saved. Otherwise the view's sort
		/// descriptions are replaced by one key on a MovieInfo property and the choice is saved.
		/// Published holds the clipboard copy date (see GetMovieInfoFromClipboardItem), so Newest
		/// orders by when a link was copied. A value outside the listed cases keeps the current
		/// sorting but is still saved.
		/// </summary>
		public VD.Core.Enums.ClipboardSort SortOrder
		{
			get => _sortOrder;
			set
			{
				if (_sortOrder == value)
				{
					return;
				}

				_sortOrder = value;
				NotifyPropertyChanged("SortOrder");

				switch (_sortOrder)
				{
					case VD.Core.Enums.ClipboardSort.Default:
						ItemsView.SortDescriptions.Clear();
						break;

					case VD.Core.Enums.ClipboardSort.Newest:
						ItemsView.SortDescriptions.Clear();
						ItemsView.SortDescriptions.Add(new SortDescription("Published", ListSortDirection.Descending));
						break;

					case VD.Core.Enums.ClipboardSort.Duration:
						ItemsView.SortDescriptions.Clear();
						ItemsView.SortDescriptions.Add(new SortDescription("Duration", ListSortDirection.Ascending));
						break;

					case VD.Core.Enums.ClipboardSort.Name:
						ItemsView.SortDescriptions.Clear();
						ItemsView.SortDescriptions.Add(new SortDescription("VideoName", ListSortDirection.Ascending));
						break;

					case VD.Core.Enums.ClipboardSort.Site:
						ItemsView.SortDescriptions.Clear();
						ItemsView.SortDescriptions.Add(new SortDescription("Site", ListSortDirection.Ascending));
						break;
				}

				ApplicationSettings.Instance.ClipboardSortOption = value;
				ApplicationSettings.Instance.Save();
			}
		}

		/// <summary>
		/// Looks in the visible Items first, then asks ClipboardManager whether the URL is a
		/// playlist it holds. In that case a MovieInfo is built from the clipboard item and
		/// inserted at the top before expanding. A URL the manager rejects shows a notification and
		/// stops. A null playlist reaching ExecuteExpandGroupCommand is ignored, since only a
		/// MovieInfo is expanded.
		/// </summary>
		public async void ViewPlaylist(string playlistUrl)
		{
			MovieInfo playlist = Items.FirstOrDefault(i => i.LinkUrl == playlistUrl);
			if (playlist == null)
			{
				ClipboardItem clipboardItem = null;
				if (!ClipboardManager.Instance.IsPlaylistUrl(playlistUrl, ref clipboardItem))
				{
					await UIHelper.ShowNotificationMessage("Unable to find this playlist in your clipboard history", null, null);
					return;
				}

				if (clipboardItem != null)
				{
					MovieInfo newItem = new MovieInfo
					{
						LinkUrl = clipboardItem.ItemURL,
						VideoName = clipboardItem.ItemTitle,
						ThumnailUrl = clipboardItem.ItemImageURL,
						SiteAPI = clipboardItem.TalviNiaAPISiteName,
						SiteIconUrl = clipboardItem.SiteIconSmallUrl,
						GroupID = clipboardItem.TalviNiaAPIGroupId
					};
					Items.Insert(0, newItem);
					playlist = Items[0];
					ExecuteExpandGroupCommand(playlist, false);
				}
			}

			ExecuteExpandGroupCommand(playlist, false);
		}

		/// <summary>
		/// Refreshes all four mode flags, whereas NotifyViewModeChanged covers only tiles and
		/// details.
		/// </summary>
		public void ChangeViewMode()
		{
			NotifyPropertyChanged("IsContentMode");
			NotifyPropertyChanged("IsDetailsMode");
			NotifyPropertyChanged("IsTilesMode");
			NotifyPropertyChanged("IsLargeTilesMode");
		}

		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region datamembers

		public bool IsGroupExpanded
		{
			get { return isGroupExpanded; }
			set
			{
				isGroupExpanded = value;
				NotifyPropertyChanged("IsGroupExpanded");
			}
		}

		/// <summary>
		/// Guarantees a stored profile id, then picks the matching profile from the flattened
		/// conversion profile groups. A premium profile that AdvancedVideoOptions doesn't allow is
		/// replaced by the default profile. If no profile matches, FirstOrDefault gives null and
		/// the IsPremium check throws, so the stored id must name an existing profile.
		/// </summary>
		private void InitializeProfileGroup()
		{
			if (string.IsNullOrEmpty(ApplicationSettings.Instance.ConversionProfileIdentify))
			{
				ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
				ApplicationSettings.Instance.Save();
			}


			SelectedProfileGroupClipboard = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));

			if (SelectedProfileGroupClipboard.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AdvancedVideoOptions, false))
			{
				SelectedProfileGroupClipboard = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);
			}
		}
		/// <summary>
		/// Full result list of an expanded YouTube group. Items shows a prefix of it that
		/// ContinueSearch grows 50 at a time, and InitDownload batches the whole pool.
		/// </summary>
		List<MovieInfo> expandedPool = new List<MovieInfo>();
		/// <summary>
		/// Items to show again on GoForward, captured by ExecuteGoBackCommand together with
		/// forwardGroup, the group they belong to.
		/// </summary>
		List<MovieInfo> forwardPool = new List<MovieInfo>();
		private MovieInfo forwardGroup;
		private bool canGoForward;
		private bool canGoBack;
		private SearchParameters _actualSearchParameters;
		private string _addFeedPanelCaption;
		/// <summary>
		/// Arrow adorner and header of the column last sorted by ExecuteSortItemsViewCommand, kept
		/// so the arrow can be removed on the next click.
		/// </summary>
		private SortAdorner _curAdorner;
		private GridViewColumnHeader _curSortCol;
		private string _downloadAllText;
		private string _feedDownloadOption;
		private ProfileGroup _profileGroup = null;
		private double _durationColWidth = 100.0;
		private string _filterCriteria = "";
		private string _groupIcon;
		private string _groupLastUpdated;
		private string _groupName;
		private string _groupFollowCaption;
		private bool _groupIsChannel = false;
		private string _groupNewest;
		private int _groupSize = 0;
		private bool _scrollTopRequired;
		private readonly VideoSearchManager _searchManager;
		private string _groupThumbnail;
		private string _keywordFilter;
		private bool _lastSearchHasMore;
		/// <summary>
		/// Items shown before a group was expanded, restored by ExecuteGoBackCommand.
		/// Items_CollectionChanged prepends new clipboard entries here while a group is open.
		/// </summary>
		private readonly IList<MovieInfo> _previousSearchItems;
		private string _returnText;
		private string _searchName;
		private SearchTargets _searchTarget;
		private string _searchType = "Keyword";
		private string _searchTypeEx;
		/// <summary>
		/// Name and channel thumbnail of the expanded group, copied onto the first search feed by
		/// ExecuteAddFeedCommand and cleared by GoBack.
		/// </summary>
		private string expandedChannelName, expandedChannelThumbnail;
		/// <summary>
		/// Unfiltered mirror of the clipboard history, newest first. Filter changes rebuild Items
		/// from it.
		/// </summary>
		private readonly ObservableCollection<MovieInfo> _allItems;
		private VD.Core.Enums.ClipboardSort _sortOrder;
		private bool noSearchResults = false;
		private bool isGroupExpanded = false;
		private bool isSearched = false;
		private bool isUserExpanded = false;
		/// <summary>
		/// Remembers that a keyword filter was applied, so GetListFilteredByType keeps it when
		/// SearchTarget later changes.
		/// </summary>
		private bool keywordFilterApplied = false;
		private MovieInfo selectedGroup = null;

		#endregion

		/// <summary>
		/// Order matters here. The collections exist before SearchTarget is assigned, because its
		/// setter rebuilds Items from _allItems. ItemsView wraps this Items instance, so Items must
		/// not be replaced later. The ClipboardManager subscription comes before LoadInitialData,
		/// so entries added afterwards reach Items_CollectionChanged.
		/// </summary>
		public ClipboardTabViewModel(Window mainAppWindow) : base(mainAppWindow)
		{
			InitializeProfileGroup();
			SelectedItems = new ObservableCollection<MovieInfo>();
			SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
			Items = new ObservableCollection<MovieInfo>();
			_allItems = new ObservableCollection<MovieInfo>();
			SearchTarget = SearchTargets.All;
			_searchManager = new VideoSearchManager();
			Items.CollectionChanged += _items_CollectionChanged;
			_previousSearchItems = new List<MovieInfo>();
			SearchResultFeeds = new ObservableCollection<FeedInfo>();
			ItemsView = new ListCollectionView(Items);
			ItemsView.GroupDescriptions.Add(new MyGroupDescription());
			NotifyPropertyChanged("NoResults");

			// RemoveCommand is disabled while playlist contents are shown
			// (DisplayPlaylistButtons), so only clipboard entries can be removed. FollowGroup
			// repeats the CanMenuFollow site rule for the expanded group.
			ApplyFilterCommand = new RelayCommand(ExecuteApplyFilterCommand, param => true);
			DownloadSingleCommand = new RelayCommand(ExecuteDownloadVideoCommand, param => true);
			ClearCommand = new RelayCommand(ExecuteClearCommand, param => !IsItemsEmpty);
			RemoveCommand = new RelayCommand(ExecuteRemoveCommand, param => SelectedItems != null && SelectedItems.Count > 0 && !DisplayPlaylistButtons);
			OpenSettingsCommand = new RelayCommand(ExecuteOpenSettings, param => true);
			DownloadGroup = new RelayCommand(ExecuteDownloadGroup, param => SelectedGroup != null);
			FollowGroup = new RelayCommand(ExecuteFollowGroup, param => SelectedGroup != null && (SelectedGroup.LinkUrl.Contains("vimeo.com") || SelectedGroup.LinkUrl.Contains("youtube.com") || (SelectedGroup.LinkUrl.Contains("soundcloud.com") && SelectedGroup.IsUser) || (SelectedGroup.LinkUrl.Contains("dailymotion.com") && SelectedGroup.IsUser) || (SelectedGroup.LinkUrl.Contains("coub.com") && SelectedGroup.IsUser)));
			PlayGroup = new RelayCommand(ExecutePlayGroup, param => SelectedGroup != null && !SelectedGroup.IsUser);
			AddFeedCommand = new RelayCommand(ExecuteAddFeedCommand, param => true);
			CopyUrlCommand = new RelayCommand(ExecuteCopyUrlCommand, param => SelectedItems.Count > 0);
			PlayVideoCommand = new RelayCommand(ExecutePlayVideoCommand, param => true);
			PlayVideoExplicitCommand = new RelayCommand(ExecutePlayVideoExplicitCommand, param => CanMenuPlay());
			FollowSingleChannelCommand = new RelayCommand(ExecuteFollowChannelCommand, param => true);
			FollowChannelCommand = new RelayCommand(ExecuteFollowChannelCommand, param => CanMenuFollow());
			OpenInBrowserCommand = new RelayCommand(ExecuteOpenInBrowserCommand, param => true);
			DoubleClickCommand = new RelayCommand(ExecuteDoubleClickCommand, param => true);
			OpenVideoCommand = new RelayCommand(ExecuteOpenVideoCommand, param => SelectedItems.Count > 0);
			PublishToFacebookCommand = new RelayCommand(ExecutePublishToFacebookCommand, param => SelectedItems.Count > 0);
			PublishToTwitterCommand = new RelayCommand(ExecutePublishToTwitterCommand, param => SelectedItems.Count > 0);
			SearchCommand = new RelayCommand(ExecuteSearchCommand, param => !string.IsNullOrEmpty(FilterCriteria) && SearchSitesSelected);
			GoBackCommand = new RelayCommand(ExecuteGoBackCommand, param => true);
			GoForwardCommand = new RelayCommand(ExecuteGoForwardCommand, param => true);
			MoreResultsCommand = new RelayCommand(ExecuteMoreResultsCommand, param => true);
			SortItemsViewCommand = new RelayCommand(ExecuteSortItemsViewCommand, param => true);
			SelectNextCommand = new RelayCommand(ExecuteSelectNextCommand, param => true);

			NotifyViewModeChanged();

			ClipboardManager.Instance.Items.CollectionChanged += Items_CollectionChanged;

			LoadInitialData();
		}

		/// <summary>
		/// A premium profile without AdvancedVideoOptions availability is rejected and the previous
		/// profile stays. Accepted values are persisted immediately. A null value throws at the
		/// IsPremium check.
		/// </summary>
		public ProfileGroup SelectedProfileGroupClipboard
		{
			get => _profileGroup;
			set
			{
				if (value.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.AdvancedVideoOptions, true))
				{
					return;
				}

				_profileGroup = value;
				ApplicationSettings.Instance.ConversionProfileIdentify = _profileGroup.Identity;
				ApplicationSettings.Instance.Save();
				NotifyPropertyChanged("SelectedProfileGroupClipboard");
			}
		}

		/// <summary>
		/// Runs on every change to Items, refreshing Status with the count. While a group is
		/// expanded the NoSearchResults flag is left as it is.
		/// </summary>
		private void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Status = string.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());

			if (IsGroupExpanded)
			{
				return;
			}

			NoSearchResults = false;
			NotifyPropertyChanged("IsItemsEmpty");
		}

		/// <summary>
		/// Snapshot of Items taken by ExpandGroup before the group's results replace them.
		/// </summary>
		private void CloneItems()
		{
			_previousSearchItems.Clear();
			foreach (MovieInfo item in Items)
			{
				_previousSearchItems.Add(item);
			}
		}

		/// <summary>
		/// Builds one FeedInfo per group item and raises AddFeeds once for the batch. The sType
		/// argument is overwritten per group, so the event carries the type of the last group
		/// processed. Non-group items are skipped; with no groups or no AddFeeds subscriber,
		/// nothing is raised.
		/// </summary>
		private void CreateFeeds(IList<MovieInfo> items, SubscriptionType sType)
		{
			IList<FeedInfo> feedInfos = new List<FeedInfo>();
			foreach (var item in items)
			{
				string typeName = string.Empty;
				if (!item.IsGroup)
				{
					continue;
				}

				if (item.IsUser)
				{
					sType = SubscriptionType.Channel;
				}
				else
				{
					sType = SubscriptionType.Playlist;
				}

				string url = string.Empty;
				if (item.LinkUrl.Contains("youtube.com"))
				{
					typeName = "YouTube";
					string playlistID = item.GroupID;
					// A user id beginning with UC has that prefix replaced by UU before the
					// playlist URL is built; for example UCabc becomes UUabc.
					if (item.IsUser && playlistID.StartsWith("UC"))
					{
						playlistID = "UU" + playlistID.JustAfter("UC");
					}

					// An empty URL from the YouTube helper ends the whole method, so no feeds are
					// raised at all, including those already collected.
					url = YouTubeAPIv3.GetPlayListUrl(playlistID, 50, false);
					if (string.IsNullOrEmpty(url))
					{
						return;
					}

					// Only the part before a pageToken parameter is kept, so the stored feed URL
					// points at the first page.
					if (url.IndexOf("&pageToken=") != -1)
					{
						url = url.JustBefore("&pageToken=");
					}
				}
				else if (item.LinkUrl.Contains("coub.com"))
				{
					typeName = "Coub";
					// GroupID is split on five underscores and the second part taken: a GroupID of
					// user_____123 yields 123. Without the separator, index 1 is out of range and
					// the split throws.
					string channelID = Regex.Split(item.GroupID, "_____")[1];
					url = string.Format("http://coub.com/api/v2/timeline/channel/{0}?per_page=25&order_by=newestcoubs_type=simples", channelID);
				}
				else if (item.LinkUrl.Contains("vimeo.com"))
				{
					typeName = "Vimeo";
					string vimeoId = Regex.Split(item.GroupID, "_____")[1];
					// Vimeo GroupIDs starting with user map to a user RSS feed, those starting
					// with playlist to a channel feed; any other prefix leaves the URL empty.
					if (item.GroupID.StartsWith("user"))
					{
						url = string.Format("https://vimeo.com/{0}/videos/rss", vimeoId);
					}
					else if (item.GroupID.StartsWith("playlist"))
					{
						url = string.Format("https://vimeo.com/channels/{0}/videos/rss", vimeoId);
					}
				}
				else if (item.LinkUrl.Contains("soundcloud.com"))
				{
					typeName = "SoundCloud";
					// SoundCloud ids are split on a single underscore instead.
					string soundCloudID = Regex.Split(item.GroupID, "_")[1];
					url = string.Format("http://feeds.soundcloud.com/users/soundcloud:users:{0}/sounds.rss", soundCloudID);
				}
				else if (item.LinkUrl.Contains("dailymotion.com"))
				{
					typeName = "DailyMotion";
					string dailyMotionId = Regex.Split(item.GroupID, "_____")[1];
					url = string.Format("http://www.dailymotion.com/rss/user/{0}", dailyMotionId);
				}

				// Only channels carry a thumbnail into the feed.
				string thumbnail = item.IsUser ? item.ThumnailUrl : string.Empty;
				feedInfos.Add(new FeedInfo
				{
					Url = url,
					Caption = item.VideoName,
					ChannelThumbnail = thumbnail,
					OriginalUrl = item.LinkUrl
				});
			}

			if ((feedInfos.Count > 0) && (AddFeeds != null))
			{
				AddFeeds.Invoke(this, new AddFeedsEventArgs
				{
					FeedInfos = feedInfos,
					FeedType = sType,
					SearchName = SearchName,
					AutoDownload = FeedDownloadOption == "Auto",
					Disabled = false
				});

				// Each passed item refreshes its FollowActionCaption, since following changes that
				// label.
				foreach (var removeItem in items)
					removeItem.NotifyPropertyChange("FollowActionCaption");
			}
		}

		/// <summary>
		/// Rebuilds Items from the full history. KeywordFilter is matched case-insensitively as a
		/// substring of VideoName, then the SearchTarget filter is applied. An empty result sets
		/// NoSearchResults so the view shows the no-results state.
		/// </summary>
		private void ExecuteApplyFilterCommand(object param)
		{
			keywordFilterApplied = !string.IsNullOrEmpty(KeywordFilter);
			List<MovieInfo> itemsList = string.IsNullOrEmpty(KeywordFilter)
				? new List<MovieInfo>(_allItems.ToList())
				: new List<MovieInfo>(_allItems.ToList().Where(c => c.VideoName.ToLower().Contains(KeywordFilter.ToLower())).ToList());
			itemsList = GetListFilteredByType(itemsList);
			Items.Clear();
			foreach (MovieInfo item in itemsList)
			{
				Items.Add(item);
				DispatcherHelper.DoEvents();
			}
			NoSearchResults = Items.Count == 0;

		}

		private async void ExecuteClearCommand(object parameter)
		{
			DialogResult res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("ClearClipboardWarning"), false, LocExtension.GetString("DeleteFromList"), LocExtension.GetString("Cancel"));

			if (res == DialogResult.Negative) return;

			// The visible and stored lists are cleared directly, since clearing the history raises
			// a reset rather than a removal.
			Items.Clear();
			_allItems.Clear();
			ClipboardManager.Instance.Items.Clear();
			ClipboardManager.Instance.Save();
		}

		/// <summary>
		/// Removes the matching entries from ClipboardManager only. Items and _allItems are updated
		/// by Items_CollectionChanged when the manager raises the removals. A snapshot of the
		/// selection is iterated, so selection changes during those updates don't affect the loop.
		/// Selected items with no clipboard entry are skipped.
		/// </summary>
		private async void ExecuteRemoveCommand(object parameter)
		{

			if (SelectedItems.Count == 0) return;

			DialogResult res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("DeleteFeedConfirmation"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
			if (res == DialogResult.Negative)
			{
				return;
			}

			List<MovieInfo> items = new List<MovieInfo>(SelectedItems.ToList());
			foreach (MovieInfo clip in items)
			{
				ClipboardItem existing = ClipboardManager.Instance.Items.FirstOrDefault(i => i.ItemURL == clip.LinkUrl);
				if (existing != null)
				{
					ClipboardManager.Instance.Items.Remove(existing);
				}
			}
			ClipboardManager.Instance.Save();

			NotifyPropertyChanged("IsItemsEmpty");
		}

		/// <summary>
		/// Two independent steps. With a selection in a Channel or Playlist search, the selected
		/// items are followed first. Then any feeds returned by the last search are offered through
		/// AddFeeds.
		/// </summary>
		public void ExecuteAddFeedCommand(object parameter)
		{
			if ((SelectedItems.Count > 0) && ((CurrentSearchType == VD.Core.Enums.SearchType.Channel) || (CurrentSearchType == VD.Core.Enums.SearchType.Playlist)))
			{
				ExecuteFollowChannelCommand(null);
			}

			if ((SearchResultFeeds != null) && (SearchResultFeeds.Count > 0) && (AddFeeds != null))
			{
				if (FunctionalityManagementCore.Instance.Version == VD.Core.FunctionalityManagement.ApplicationVersion.Standard)
					throw new NotImplementedException();

				IList<FeedDescription> feeds = FeedsManager.Instance.FeedDescriptions.Where(f => f.AutoDownload).ToList();
				// Stops when three or more feeds already auto-download and FreeAccountAutoDowaload
				// isn't available.
				if (feeds != null && feeds.Count >= 3 && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.FreeAccountAutoDowaload, false))
				{
					return;
				}

				SubscriptionType feedType = SubscriptionType.Keyword;
				// While a group is expanded, the feed type follows isUserExpanded, and the first
				// feed takes the expanded group's name and channel thumbnail when those are set.
				if (IsGroupExpanded)
				{
					feedType = isUserExpanded ? SubscriptionType.Channel : SubscriptionType.Playlist;
					if (!string.IsNullOrEmpty(expandedChannelThumbnail))
					{
						SearchResultFeeds[0].ChannelThumbnail = expandedChannelThumbnail;
					}

					if (!string.IsNullOrEmpty(expandedChannelName))
					{
						SearchResultFeeds[0].Caption = expandedChannelName;
					}
				}

				AddFeeds.Invoke(this, new AddFeedsEventArgs
				{
					FeedInfos = SearchResultFeeds,
					FeedType = feedType,
					SearchName = SearchName,
					AutoDownload = FeedDownloadOption == "Auto",
					Disabled = FeedDownloadOption == "Disabled"
				});
			}
		}

		/// <summary>
		/// Only the first selected item's link is copied.
		/// </summary>
		public void ExecuteCopyUrlCommand(Object parameter)
		{
			if (SelectedItems != null && SelectedItems.Count > 0)
			{
				string url = SelectedItems[0].LinkUrl;
				Clipboard.SetText(url);
			}
		}

		/// <summary>
		/// Drops the most recently added selection but keeps at least one item selected; the
		/// counterpart of ExecuteSelectNextCommand.
		/// </summary>
		public void ExecuteDeselectPreviousCommand(object parameter)
		{
			if (SelectedItems == null || SelectedItems.Count < 2)
			{
				return;
			}

			SelectedItems.Remove(SelectedItems[SelectedItems.Count - 1]);
		}

		/// <summary>
		/// An explicit MovieInfo parameter wins over the selection. Groups are expanded, recording
		/// isUserExpanded first because SelectedItems_CollectionChanged and AddFeedPanelCaption
		/// read it; anything else is downloaded.
		/// </summary>
		public void ExecuteDoubleClickCommand(object parameter)
		{
			MovieInfo item = null;
			if ((parameter != null) && (parameter is MovieInfo))
			{
				item = parameter as MovieInfo;
			}
			else if ((SelectedItems != null) && (SelectedItems.Count > 0))
			{
				item = SelectedItems[0];
			}

			if (item == null)
			{
				return;
			}

			if (item.IsGroup)
			{
				isUserExpanded = item.IsUser;
				ExecuteExpandGroupCommand(item, false);
			}
			else
			{
				ExecuteDownloadVideoCommand(item);
			}
		}

		/// <summary>
		/// Queues every currently visible item, not the whole expandedPool. OnDownloadPlaylist sets
		/// the conversion profile again before raising BatchDownload.
		/// </summary>
		public void ExecuteDownloadExpandedGroupCommand(object parameter)
		{
			IList<string> itms = new List<string>(Items.Count);
			foreach (MovieInfo item in Items)
			{
				itms.Add(item.LinkUrl);
			}

			OnDownloadPlaylist(new BatchDownloadEventArgs
			{
				ConversionProfile = ConversionProfile,
				DefaultFolder = null,
				DownloadStartNotification = null,
				SilentDownload = false,
				Urls = itms
			});
		}

		/// <summary>
		/// Downloads the expanded group as a whole, once BatchDownload is available.
		/// </summary>
		public void ExecuteDownloadGroup(object parameter)
		{
			if (SelectedGroup == null)
			{
				return;
			}

			if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.BatchDownload, true))
			{
				return;
			}

			InitDownload(SelectedGroup);
		}

		/// <summary>
		/// Ignored while a search is active or when the parameter isn't a group MovieInfo. A normal
		/// expansion clears CanGoForward, while forward navigation keeps it. SetGroupInfo sets
		/// SelectedGroup, which GoBack, the download paths and Items_CollectionChanged read to know
		/// a group is open.
		/// </summary>
		public void ExecuteExpandGroupCommand(object parameter, bool forward = false)
		{
			NoSearchResults = false;
			if (!IsActive)
			{
				if (parameter is MovieInfo)
				{
					MovieInfo info = (MovieInfo)parameter;

					if (info.IsGroup)
					{
						expandedChannelName = info.VideoName;

						if (info.IsUser)
						{
							expandedChannelThumbnail = info.ThumnailUrl;
						}
						else
						{
							expandedChannelThumbnail = string.Empty;
						}

						CanGoBack = true;
						if (!forward)
							CanGoForward = false;
						CanDownload = true;
						ReturnText = info.IsUser ? LocExtension.GetString("ChannelReturn") : LocExtension.GetString("PlaylistReturn");
						DownloadAllText = info.IsUser ? LocExtension.GetString("ChannelDownload") : LocExtension.GetString("PlaylistDownload");
						SetGroupInfo(info);
						ExpandGroup(info, forward);
					}
				}
			}
		}

		/// <summary>
		/// Collects the selection plus the parameter without duplicates and queues each one.
		/// Channels are skipped, playlists have their video URLs extracted in the background, and
		/// single videos raise Download directly. TaskManager is suspended while queuing and
		/// resumed in finally. An exception ends the loop, drops the remaining items and is
		/// reported to GameAnalytics as an error event.
		/// </summary>
		public void ExecuteFlashDownloadCommand(object parameter)
		{
			MovieInfo item = parameter as MovieInfo;
			List<MovieInfo> items = new List<MovieInfo>();
			foreach (MovieInfo movieInfo in SelectedItems)
			{
				items.Add(movieInfo);
			}

			if (item != null)
			{
				if (!items.Contains(item))
				{
					items.Add(item);
				}
			}

			TaskManager.Instance.Suspend();

			try
			{
				foreach (MovieInfo info in items)
				{
					if (info.IsUser)
					{
					}
					else if (info.IsGroup)
					{
						// The playlist downloader type is looked up from the URL and created by
						// reflection; URLs without a handler are skipped.
						PlaylistDownloadHandler downloaderTypeInfo = info.LinkUrl.GetPlaylistDownloader();
						if (downloaderTypeInfo == null)
						{
							continue;
						}
						IPlaylistDownloader downloader = (IPlaylistDownloader)Activator.CreateInstance(downloaderTypeInfo.Type);
						if (downloader == null)
						{
							continue;
						}
						RunPlaylistVideoURLsExtraction(downloader, info.LinkUrl);
					}
					else
					{
						DownloadEventArgs args = new DownloadEventArgs { IsAutomaicDownloadTask = true, ConversionProfile = ConversionProfile, Url = info.LinkUrl };
						Download.Invoke(this, args);
						DispatcherHelper.DoEvents();
					}
				}
			}
			catch (Exception e)
			{
				GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error,
					$"ClipboardTabViewModel.ExecuteFlashDownloadCommand {e.Message}");
			}
			finally
			{
				TaskManager.Instance.Resume();
			}
		}

		/// <summary>
		/// Expects a MovieInfo parameter; anything else leaves item null and throws at LinkUrl.
		/// </summary>
		public void ExecuteFlashSingleCommand(object parameter)
		{
			MovieInfo item = parameter as MovieInfo;
			DownloadEventArgs args = new DownloadEventArgs { IsAutomaicDownloadTask = true, Url = item.LinkUrl, ConversionProfile = ConversionProfile };
			Download.Invoke(this, args);
		}

		/// <summary>
		/// Acts as a per-item toggle: already followed URLs are unfollowed and the rest are
		/// followed. Two limits come first. With three or more feeds overall, the
		/// FreeAccountAutoDowaload check is made with true. With three or more auto-download feeds,
		/// it is made with false. A failed check stops the whole command.
		/// </summary>
		public void ExecuteFollowChannelCommand(object parameter)
		{
			if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
			{
				if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.FreeAccountAutoDowaload, true))
				{
					return;
				}
			}

			IList<FeedDescription> feeds = FeedsManager.Instance.FeedDescriptions.Where(f => f.AutoDownload).ToList();
			if (feeds != null && feeds.Count >= 3 && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.FreeAccountAutoDowaload, false))
			{
				return;
			}

			SubscriptionType sType = SubscriptionType.Playlist;

			IList<MovieInfo> items = new List<MovieInfo>();
			if (parameter != null && parameter is MovieInfo)
			{
				items.Add(parameter as MovieInfo);
			}
			else
			{
				items = new List<MovieInfo>(SelectedItems);
			}

			IList<MovieInfo> itemsToFollow = new List<MovieInfo>();
			IList<MovieInfo> itemsToUnfollow = new List<MovieInfo>();
			foreach (MovieInfo item in items)
			{
				if (IsUrlFollowed(item.LinkUrl))
				{
					itemsToUnfollow.Add(item);
				}
				else
				{
					itemsToFollow.Add(item);
				}
			}

			if (itemsToFollow.Count > 0)
			{
				CreateFeeds(items, sType);
			}

			if (itemsToUnfollow.Count > 0)
			{
				foreach (MovieInfo item in itemsToUnfollow)
				{
					// Feeds are matched on OriginalUrl, which CreateFeeds sets to the item's
					// LinkUrl. Settings are saved once after all removals.
					var feedItemToBeRemoved = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == item.LinkUrl);
					if (feedItemToBeRemoved != null)
					{
						FeedsManager.Instance.FeedDescriptions.Remove(feedItemToBeRemoved);
					}

					item.NotifyPropertyChange("FollowActionCaption");
				}
				FeedsManager.Instance.Save();
			}
		}

		/// <summary>
		/// Re-expands the group left by GoBack with forward set, so ExpandGroup restores
		/// forwardPool instead of searching again.
		/// </summary>
		private void ExecuteGoForwardCommand(object parameter)
		{
			if (!CanGoForward)
				return;

			IsGroupExpanded = true;
			CanGoForward = false;
			ExecuteExpandGroupCommand(forwardGroup, true);
		}

		/// <summary>
		/// Acts only while a group is open. The current group and its items are captured for
		/// GoForward before anything is cleared: expandedPool when it holds a YouTube result set,
		/// otherwise the visible Items. IsGroupExpanded is set false before Items is refilled, so
		/// _items_CollectionChanged goes on to reset NoSearchResults. The saved pre-expansion list
		/// is then restored into Items and emptied.
		/// </summary>
		public void ExecuteGoBackCommand(object parameter)
		{
			if (SelectedGroup == null)
				return;

			forwardGroup = SelectedGroup;
			IsGroupExpanded = false;
			OnScrollTopRequest?.Invoke(this, new EventArgs());
			if (ParentGroupSearchParams != null)
				LastSearchParams = ParentGroupSearchParams;
			SelectedGroup = null;
			forwardPool = expandedPool.Count == 0 ? new List<MovieInfo>(Items.ToList()) : new List<MovieInfo>(expandedPool);

			expandedPool.Clear();
			Items.Clear();
			foreach (MovieInfo previousSearchItem in _previousSearchItems)
				Items.Add(previousSearchItem);
			_previousSearchItems.Clear();
			expandedChannelThumbnail = string.Empty;
			expandedChannelName = string.Empty;
			ActualSearchParameters = ParentGroupSearchParams;
			ExpandedToggle?.Invoke(this, new EventArgs());
			CanGoBack = false;
			CanGoForward = true;
			CanDownload = false;
			Status = string.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
		}

		/// <summary>
		/// Runs only when no search is active and the last parameters pass
		/// ValidateSearchParameters.
		/// </summary>
		public void ExecuteMoreResultsCommand(object parameter)
		{
			if (!IsActive && ValidateSearchParameters(LastSearchParams))
			{
				ContinueSearch();
			}
		}

		public bool IsPullingMoreResults { get; private set; }

		/// <summary>
		/// Pages more results into an expanded group only. With a cached YouTube pool, the next
		/// slice is copied locally. Otherwise the search manager is asked again, starting after the
		/// items already shown, and HandleSearchResults receives the page.
		/// </summary>
		public void ContinueSearch()
		{
			if (IsActive)
				return;

			if (!IsGroupExpanded)
				return;

			IncreaseActivity();
			if (expandedPool.Count > 0)
			{
				IsPullingMoreResults = true;
				Status = string.Empty;
				DispatcherHelper.DoEvents();
				// Takes up to 50 more pool entries after those shown. With 50 shown and 120
				// pooled, 50+50 ≤ 120 gives 50; with 100 shown, 150 > 120 gives the remaining 20.
				// GetRange relies on Items being an unchanged prefix of expandedPool.
				int rangeCount = Items.Count + 50 <= expandedPool.Count ? 50 : expandedPool.Count - Items.Count;

				if (rangeCount > 0)
				{
					List<MovieInfo> range = expandedPool.GetRange(Items.Count, rangeCount);
					foreach (var item in range)
					{
						Items.Add(item);
						DispatcherHelper.DoEvents();
					}
				}
				DecreaseActivity();
				NotifyPropertyChanged("HasSearchResults");

				string statusMessage = string.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
				if (expandedPool.Count > Items.Count)
					statusMessage += ". Scroll down for more.";
				else
					statusMessage += ". All videos displayed.";

				Status = statusMessage;
			}
			else
			{
				LastSearchHasMore = false;
				// LastSearchParams must be set, which Search does. The next page starts at the
				// count already shown, so 40 items shown means index 40.
				LastSearchParams.SearchStartIndex = Items.Count;
				_searchManager.SearchVideos(LastSearchParams, HandleSearchResults);
			}
		}

		/// <summary>
		/// Null parameters fail. Types named Keyword, Playlist or Username need a non-blank
		/// FilterCriteria; every other type passes.
		/// </summary>
		private bool ValidateSearchParameters(SearchParameters searchParams)
		{
			if (searchParams == null)
			{
				return false;
			}

			string searchType = searchParams.Type.ToString();
			return !(searchType == "Keyword" || searchType == "Playlist" || searchType == "Username") || !string.IsNullOrWhiteSpace(FilterCriteria);
		}

		public void ExecuteOpenInBrowserCommand(object parameter)
		{
			if (SelectedItems != null && SelectedItems.Count > 0)
			{
				string res = SelectedItems[0].LinkUrl;
				UrlEventArgs args = new UrlEventArgs { Url = res };
				GoBrowse?.Invoke(this, args);
			}
		}

		public void ExecuteOpenVideoCommand(object parameter)
		{
			if (SelectedItems != null && SelectedItems.Count > 0)
			{
				OnPlay(SelectedItems[0].LinkUrl);
			}
		}

		public void ExecutePlayVideoCommand(object parameter)
		{
			ExecutePlayVideoExplicitCommand(parameter);
		}

		/// <summary>
		/// A MovieInfo parameter wins over the selection. Single videos go through OnPlay,
		/// playlists raise Play with their name and video count, and channels are ignored.
		/// </summary>
		public void ExecutePlayVideoExplicitCommand(object parameter)
		{
			if (parameter != null && parameter is MovieInfo)
			{
				MovieInfo info = (MovieInfo)parameter;
				if (!info.IsGroup)
				{
					OnPlay(info.LinkUrl);
				}
				else
				{
					if (!info.IsUser)
					{
						// A missing GroupSize counts as 0; a non-numeric one throws.
						UrlEventArgs args = new UrlEventArgs { Url = info.LinkUrl, PlaylistName = info.VideoName, VideosNumber = int.Parse(info.GroupSize == null ? "0" : info.GroupSize) };
						Play?.Invoke(this, args);
					}
				}
			}
			else if (SelectedItems != null && SelectedItems.Count > 0)
			{
				if (!SelectedItems[0].IsGroup)
				{
					OnPlay(SelectedItems[0].LinkUrl);
				}
				else
				{
					if (!SelectedItems[0].IsUser)
					{
						UrlEventArgs args = new UrlEventArgs { Url = SelectedItems[0].LinkUrl, PlaylistName = SelectedItems[0].VideoName, VideosNumber = int.Parse(SelectedItems[0].GroupSize == null ? "0" : SelectedItems[0].GroupSize) };
						Play?.Invoke(this, args);
					}
				}
			}
		}

		/// <summary>
		/// Only the first selected item is shared.
		/// </summary>
		public void ExecutePublishToFacebookCommand(object parameter)
		{
			if (SelectedItems.Count == 0)
			{
				return;
			}

			string url = SelectedItems[0].LinkUrl;
			IntegrationHelper.ShareVideoOnFaceBook(url);
		}

		/// <summary>
		/// Unlike the Facebook command, this hands the whole selection on through
		/// OnPublishToTwitter.
		/// </summary>
		public void ExecutePublishToTwitterCommand(object parameter)
		{
			OnPublishToTwitter();
		}

		/// <summary>
		/// Only raises SearchStarted; nothing is searched in this method.
		/// </summary>
		public void ExecuteSearchCommand(object parameter)
		{
			SearchStarted?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Adds the item after the last selected one, in Items order rather than the sorted
		/// ItemsView order. Nothing happens when the last selected item is the final one or isn't
		/// in Items.
		/// </summary>
		public void ExecuteSelectNextCommand(object parameter)
		{
			if (SelectedItems == null || SelectedItems.Count == 0)
			{
				return;
			}

			MovieInfo refer = SelectedItems[SelectedItems.Count - 1];

			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i] == refer)
				{
					if (i < (Items.Count - 1))
					{
						SelectedItems.Add(Items[i + 1]);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Expects a GridViewColumnHeader whose Tag names the MovieInfo property to sort by; a null
		/// parameter throws at Tag. Clicking the current ascending column flips it to descending,
		/// and any other click sorts ascending, so three clicks on Duration go ascending,
		/// descending, ascending. PriorityIndex is added as a second key to order ties. Unlike
		/// SortOrder, this isn't saved.
		/// </summary>
		public void ExecuteSortItemsViewCommand(object parameter)
		{
			GridViewColumnHeader column = parameter as GridViewColumnHeader;
			string sortBy = column.Tag as string;

			if (_curSortCol != null)
			{
				// The arrow adorner is removed from the previous column before a new one is added
				// to the clicked header.
				AdornerLayer.GetAdornerLayer(_curSortCol).Remove(_curAdorner);
			}
			ListSortDirection direction = ListSortDirection.Ascending;

			if ((_curSortCol == column) && (_curAdorner.Direction == ListSortDirection.Ascending))
			{
				direction = ListSortDirection.Descending;

			}

			_curSortCol = column;
			_curAdorner = new SortAdorner(_curSortCol, direction);
			AdornerLayer.GetAdornerLayer(_curSortCol).Add(_curAdorner);
			ItemsView.SortDescriptions.Clear();
			ItemsView.SortDescriptions.Add(new SortDescription(sortBy, direction));

			if (sortBy != "PriorityIndex")
			{
				ItemsView.SortDescriptions.Add(new SortDescription("PriorityIndex", ListSortDirection.Ascending));
			}
		}

		/// <summary>
		/// Stores the terms as FilterCriteria and raises SearchStarted.
		/// </summary>
		public void StartSearch(string searchTerms, string domain = "")
		{
			FilterCriteria = searchTerms;
			ExecuteSearchCommand(null);
		}

		/// <summary>
		/// Only refreshes the integration-dependent bindings.
		/// </summary>
		public void YoutubeIntegrationChanged(bool isAvailable)
		{
			NotifyPropertyChanged("IsIntegrationRequired");
			NotifyPropertyChanged("IsIntegrationEnabled");
			NotifyPropertyChanged("SearchTypeMyVideosVisible");
		}

		#region inner classes

		/// <summary>
		/// Groups by the item's runtime type name, so all MovieInfo items share one group; a null
		/// item falls into the THIS group.
		/// </summary>
		private class MyGroupDescription : GroupDescription
		{
			public override object GroupNameFromItem(object item, int level, CultureInfo culture)
			{
				return item != null ? item.GetType().ToString() : "THIS";
			}
		}

		private enum MainActionOptions
		{
			DOWNLOAD = 0,
			FLASH_DOWNLOAD = 1,
		}

		#endregion

		#region protected implementation

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Chooses by selection size. Several selected items, plus the parameter if it isn't among
		/// them, go out as one batch of tasks. With one item selected, the parameter wins over it;
		/// with none, the parameter is downloaded alone; with neither, the expanded group is
		/// downloaded if BatchDownload is available.
		/// </summary>
		protected override void ExecuteDownloadVideoCommand(object parameter)
		{
			MovieInfo itemToDownload = parameter as MovieInfo;
			if (SelectedItems.Count > 1)
			{
				List<MovieInfo> items = new List<MovieInfo>();
				foreach (MovieInfo movieInfo in SelectedItems)
				{
					items.Add(movieInfo);
				}

				if (itemToDownload != null)
				{
					if (!items.Contains(itemToDownload))
					{
						items.Add(itemToDownload);
					}
				}

				AddMultipleDownloadTasks(items, string.Empty, true, true, "");
			}
			else if (SelectedItems.Count > 0)
			{
				MovieInfo item = itemToDownload ?? SelectedItems[0];
				InitDownload(item);
			}
			else if (itemToDownload != null)
			{
				InitDownload(itemToDownload);
			}
			else
			{
				if (SelectedGroup == null)
				{
					return;
				}

				if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.BatchDownload, true))
				{
					return;
				}

				InitDownload(SelectedGroup);
			}
		}

		/// <summary>
		/// Like ExecuteFlashDownloadCommand, but playlists are queued through
		/// AddPlaylistForDownload once a downloader type resolves. Single videos are gathered
		/// first: exactly one raises Download, two or more become one batch. Channels are skipped,
		/// and TaskManager stays suspended until finally runs.
		/// </summary>
		protected override void ExecuteFlashDownloadVideoCommand(object parameter)
		{
			MovieInfo item = parameter as MovieInfo;
			List<MovieInfo> items = new List<MovieInfo>();
			foreach (MovieInfo movieInfo in SelectedItems)
			{
				items.Add(movieInfo);
			}

			if (item != null)
			{
				if (!items.Contains(item))
				{
					items.Add(item);
				}
			}


			TaskManager.Instance.Suspend();
			List<MovieInfo> batchedItems = new List<MovieInfo>();

			try
			{
				foreach (MovieInfo info in items)
				{
					if (info.IsUser)
					{
					}
					else if (info.IsGroup)
					{
						PlaylistDownloadHandler downloaderTypeInfo = info.LinkUrl.GetPlaylistDownloader();
						if (downloaderTypeInfo == null)
						{
							continue;
						}
						IPlaylistDownloader downloader = (IPlaylistDownloader)Activator.CreateInstance(downloaderTypeInfo.Type);
						if (downloader == null)
						{
							continue;
						}
						AddPlaylistForDownload(info.LinkUrl, info.VideoName, false, info.LinkUrl);
					}
					else
					{
						batchedItems.Add(info);
						DispatcherHelper.DoEvents();
					}
				}

				if (batchedItems.Count == 1)
				{
					DownloadEventArgs args = new DownloadEventArgs { IsAutomaicDownloadTask = true, ConversionProfile = ConversionProfile, Url = batchedItems[0].LinkUrl };
					Download.Invoke(this, args);
				}
				else if (batchedItems.Count > 1)
				{
					AddMultipleDownloadTasks(batchedItems, string.Empty, false, true, "");
				}
			}
			catch (Exception e)
			{
				GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error,
					$"ClipboardTabViewModel.ExecuteFlashDownloadVideoCommand {e.Message}");
			}
			finally
			{
				TaskManager.Instance.Resume();
			}
		}

		#endregion

		#region private implementation

		/// <summary>
		/// Toggles following of the expanded group and switches the button caption to match.
		/// Removal saves FeedsManager right away; adding hands the feed to the AddFeeds
		/// subscribers.
		/// </summary>
		private void ExecuteFollowGroup(object parameter)
		{
			if (SelectedGroup == null)
			{
				return;
			}

			if (FeedsManager.Instance.FeedDescriptions.Count >= 3)
			{
				if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.FreeAccountAutoDowaload, true))
				{
					return;
				}
			}

			SubscriptionType sType = SelectedGroup.IsUser ? SubscriptionType.Channel : SubscriptionType.Playlist;

			if (!IsUrlFollowed(SelectedGroup.LinkUrl))
			{
				List<MovieInfo> items = new List<MovieInfo> { SelectedGroup };
				CreateFeeds(items, sType);
				GroupFollowCaption = LocExtension.GetString("Unsubscribe");
			}
			else
			{
				var feedItemToBeRemoved = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == SelectedGroup.LinkUrl);
				if (feedItemToBeRemoved != null)
				{
					FeedsManager.Instance.FeedDescriptions.Remove(feedItemToBeRemoved);
					FeedsManager.Instance.Save();
				}
				GroupFollowCaption = LocExtension.GetString("FollowButton");
			}
		}

		private void ExecuteOpenSettings(object param)
		{
			OpenSettings?.Invoke(this, new VD.Core.Common.EventArgs<string>(string.Empty));
		}

		/// <summary>
		/// Plays the expanded group as a playlist; a null GroupSize counts as 0 and a non-numeric
		/// one throws.
		/// </summary>
		private void ExecutePlayGroup(object parameter)
		{
			if (SelectedGroup == null)
			{
				return;
			}

			UrlEventArgs args = new UrlEventArgs { Url = SelectedGroup.LinkUrl, PlaylistName = SelectedGroup.VideoName, VideosNumber = int.Parse(SelectedGroup.GroupSize == null ? "0" : SelectedGroup.GroupSize) };
			Play?.Invoke(this, args);
		}

		/// <summary>
		/// Builds a PlaylistContent search for the group. Newlines are stripped from GroupID, and a
		/// user's UC prefix becomes UU as in CreateFeeds. The search is limited to the item's own
		/// site when it has one. CloneItems snapshots the current Items before anything replaces
		/// them. A forward step then shows forwardPool without searching, leaving expandedPool
		/// empty.
		/// </summary>
		private void ExpandGroup(MovieInfo expandableItem, bool forward = false)
		{
			string groupId = expandableItem.GroupID.Replace(Environment.NewLine, string.Empty).Trim();
			if (expandableItem.IsUser && groupId.StartsWith("UC"))
			{
				groupId = "UU" + groupId.JustAfter("UC");
			}
			SearchParameters searchParams = new SearchParameters
			{
				Keywords = groupId,
				Type = SearchTargets.PlaylistContent
			};

			if (!string.IsNullOrEmpty(expandableItem.Site))
			{
				searchParams.Sites = new List<string> { expandableItem.Site };
				searchParams.SitesAPI = new List<string> { expandableItem.SiteAPI };
			}
			else
			{
				searchParams.Sites = SelectedSites;
				searchParams.SitesAPI = SelectedSitesAPI;
			}

			IsGroupExpanded = true;
			expandedPool.Clear();
			searchParams.SearchStartIndex = 0;

			searchParams.MaxResultsAmount = SearchPageSize;

			SearchName = expandableItem.VideoName;
			CloneItems();

			if (forward)
			{
				Items.Clear();
				foreach (MovieInfo m in forwardPool)
					Items.Add(m);
			}
			else
				Search(searchParams);
		}

		/// <summary>
		/// Resets the list state and starts an asynchronous search whose results arrive in
		/// HandleSearchResults. The duration column is hidden (width 0) for playlist and channel
		/// lists. _previousSearchItems survives only a PlaylistContent search, so GoBack can still
		/// leave an expanded group. IsActive stays true until HandleSearchResults clears it, which
		/// blocks expansion and paging in the meantime.
		/// </summary>
		private void Search(SearchParameters searchParams)
		{
			DecreaseActivity();
			isSearched = true;

			if (searchParams.Type == SearchTargets.Playlists || searchParams.Type == SearchTargets.Channels)
			{
				DurationColumnWidth = 0;
			}
			else
			{
				DurationColumnWidth = 100;
			}

			ActualSearchParameters = searchParams;
			if (searchParams.Type != SearchTargets.PlaylistContent)
			{
				_previousSearchItems.Clear();
			}

			IsGroupExpanded = searchParams.Type == SearchTargets.PlaylistContent;
			NotifyPropertyChanged("AddFeedPanelCaption");

			Items.Clear();
			LastSearchHasMore = false;
			SearchResultFeeds.Clear();
			LastSearchParams = searchParams;
			NotifyPropertyChanged("ContextMenuEnabled");
			IsActive = true;
			_searchManager.SearchVideos(searchParams, HandleSearchResults);
		}

		/// <summary>
		/// Clears IsActive first, then adds only results whose LinkUrl isn't already in Items, and
		/// none once the search manager reports cancellation.
		/// </summary>
		private void HandleSearchResults(SearchResult result)
		{
			IsActive = false;
			if (result != null && result.Results != null && result.Results.Count > 0)
			{
				GroupSize += result.Results.Count;

				List<MovieInfo> resultItems = new List<MovieInfo>();
				expandedPool.Clear();

				// YouTube results for an expanded group are cached whole in expandedPool, and only
				// the first 50 are shown; ContinueSearch pages in the rest. For example, 180
				// results show 50, and the status says more can be scrolled in.
				if (IsGroupExpanded && result.Results[0].LinkUrl.Contains("youtube.com/"))
				{
					expandedPool.AddRange(result.Results);
					resultItems.AddRange(expandedPool.Count >= 50 ? expandedPool.GetRange(0, 50) : expandedPool);
				}
				else
					resultItems = result.Results.ToList();

				foreach (MovieInfo item in resultItems)
				{
					var existingItem = Items.FirstOrDefault(m => m.LinkUrl == item.LinkUrl);
					if (existingItem != null)
					{
						continue;
					}

					if (!_searchManager.Canceled)
					{

						// A missing SiteAPI is treated as YouTube. YouTube channels whose
						// thumbnail comes from the YouTube image host get a generic channel logo,
						// and Vimeo channels without a thumbnail get one as well.
						string site = item.SiteAPI != null ? item.SiteAPI : "youtube";
						if (site.ToLower() == "youtube" && item.IsUser)
						{
							if (item.ThumnailUrl.StartsWith("https://i.ytimg.com/"))
							{
								item.ThumnailUrl = "https://api.talvinia.com/logos/yt-channel.png";
							}
						}
						else if (site.ToLower() == "vimeo" && item.IsUser)
						{
							if (string.IsNullOrEmpty(item.ThumnailUrl))
							{
								item.ThumnailUrl = "https://api.talvinia.com/logos/vimeo-channel.png";
							}
						}

						Items.Add(item);
						DispatcherHelper.DoEvents();
					}
				}

				if (result.Feeds != null)
				{
					foreach (FeedInfo feed in result.Feeds)
					{
						SearchResultFeeds.Add(feed);
					}
				}

				// A full page, at least SearchPageSize results, is taken to mean more may exist,
				// which shows the more-results button.
				if (result.Results.Count >= SearchPageSize)
				{
					LastSearchHasMore = true;
				}
			}
			// Each completed search resets the feed download option to Manual and sets an explicit
			// AddFeedPanelCaption.
			FeedDownloadOption = "Manual";

			NotifyPropertyChanged("IsItemsEmpty");

			AddFeedPanelCaption = string.Format(LocExtension.GetString("AddFeedKeywordResult"), SearchName);
			if (_scrollTopRequired)
			{
				OnScrollTopRequest?.Invoke(this, new EventArgs());
				_scrollTopRequired = false;
			}


			// Expanded groups also report whether the pool holds more than is shown.
			if (!IsGroupExpanded)
				Status = string.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
			else
			{
				string statusMessage = string.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
				if (expandedPool.Count > Items.Count)
					statusMessage += ". Scroll down for more.";
				else
					statusMessage += ". All videos displayed.";

				Status = statusMessage;
			}
		}

		/// <summary>
		/// All keeps every item; Videos keeps non-groups, Playlists keeps playlists and Channels
		/// keeps users. The keyword filter is added when ExecuteApplyFilterCommand last had a
		/// non-empty KeywordFilter.
		/// </summary>
		private List<MovieInfo> GetListFilteredByType(List<MovieInfo> inputList)
		{
			List<MovieInfo> filteredList = inputList;

			if (SearchTarget == SearchTargets.Videos)
			{
				filteredList = filteredList.Where(c => !c.IsGroup).ToList();
			}
			else if (SearchTarget == SearchTargets.Playlists)
			{
				filteredList = filteredList.Where(c => c.IsPlaylist).ToList();
			}
			else if (SearchTarget == SearchTargets.Channels)
			{
				filteredList = filteredList.Where(c => c.IsUser).ToList();
			}
			if (keywordFilterApplied)
			{
				filteredList = filteredList.Where(c => c.VideoName.ToLower().Contains(KeywordFilter.ToLower())).ToList();
			}
			return filteredList;
		}

		/// <summary>
		/// RSS feed clipboard entries become channels (IsUser). VideoLength is read as seconds, so
		/// 90 becomes one and a half minutes. Published takes the copy date, which the Newest sort
		/// orders by. Site and SiteAPI both take the same site name.
		/// </summary>
		private MovieInfo GetMovieInfoFromClipboardItem(ClipboardItem item)
		{
			MovieInfo info = new MovieInfo
			{
				VideoName = item.ItemTitle,
				IsUser = item.ItemType == ClipboardItemType.RssFeed,
				GroupID = item.TalviNiaAPIGroupId,
				Duration = TimeSpan.FromSeconds(item.VideoLength),
				DurationFormatted = item.VideoLengthFormatted,
				ThumnailUrl = item.ItemImageURL,
				LinkUrl = item.ItemURL,
				SiteIconUrl = item.SiteIconSmallUrl,
				Published = item.ItemCopiedDate,
				Site = item.TalviNiaAPISiteName,
				SiteAPI = item.TalviNiaAPISiteName
			};

			return info;
		}

		/// <summary>
		/// Channels and playlists with a loaded pool download the whole pool as one batch. A
		/// playlist with no pool is queued as a playlist URL. Everything else raises a single
		/// Download whose callback records success on the item. isAutoDownload is inverted before
		/// it is passed to the batch and playlist helpers.
		/// </summary>
		private void InitDownload(MovieInfo item, bool isAutoDownload = false)
		{
			if ((item.IsUser || item.IsPlaylist) && (expandedPool != null && expandedPool.Count > 0))
			{
				AddMultipleDownloadTasks(expandedPool, item.VideoName, !isAutoDownload, false, item.LinkUrl);
			}
			else if (item.IsPlaylist && (expandedPool == null || expandedPool.Count == 0))
			{
				AddPlaylistForDownload(item.LinkUrl, item.VideoName, !isAutoDownload, item.LinkUrl);
			}
			else
			{
				DownloadStartNotification result1 = new DownloadStartNotification(delegate (bool successful, Exception e)
				{
					item.SuccessfullyDownloaded = successful;
				});
				Download?.Invoke(this, new DownloadEventArgs
				{
					Url = item.LinkUrl,
					ConversionProfile = ConversionProfile,
					IsAutomaicDownloadTask = isAutoDownload,
					DownloadStartNotification = result1
				});
			}
		}

		/// <summary>
		/// Mirrors ClipboardManager changes into the lists. Only Add and Remove are handled, and
		/// the manager is saved after each handled batch.
		/// </summary>
		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ClipboardItem item in e.NewItems)
				{
					// Duplicates are found by URL with newlines removed, so a re-copied link isn't
					// listed twice. New entries go to the top of _allItems and, while a group is
					// open, to the top of the saved pre-expansion list, so GoBack shows them.
					MovieInfo info = _allItems.FirstOrDefault(i => i.LinkUrl == item.ItemURL.Replace(Environment.NewLine, string.Empty));
					if (info == null)
					{
						MovieInfo newItem = GetMovieInfoFromClipboardItem(item);
						_allItems.Insert(0, newItem);
						if (SelectedGroup != null)
							_previousSearchItems.Insert(0, newItem);

						// Items itself gets the entry only when no group is expanded and the entry
						// passes the current SearchTarget.
						switch (SearchTarget)
						{
							case SearchTargets.All:
								{
									if (SelectedGroup == null)
										Items.Insert(0, newItem);
									break;
								}
							case SearchTargets.Videos:
								{
									if (!newItem.IsGroup)
									{
										if (SelectedGroup == null)
											Items.Insert(0, newItem);
									}
									break;
								}
							case SearchTargets.Playlists:
								{
									if (newItem.IsPlaylist)
									{
										if (SelectedGroup == null)
											Items.Insert(0, newItem);
									}
									break;
								}
							case SearchTargets.Channels:
								{
									if (newItem.IsUser)
									{
										if (SelectedGroup == null)
											Items.Insert(0, newItem);
									}
									break;
								}
						}
					}
				}
				ClipboardManager.Instance.Save();
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				// Removal matches the exact ItemURL in both lists.
				foreach (ClipboardItem item in e.OldItems)
				{
					MovieInfo info = Items.FirstOrDefault(i => i.LinkUrl == item.ItemURL);
					if (info != null)
					{
						Items.Remove(info);
					}

					info = _allItems.FirstOrDefault(i => i.LinkUrl == item.ItemURL);
					if (info != null)
					{
						_allItems.Remove(info);
					}
				}
				ClipboardManager.Instance.Save();
			}
		}

		/// <summary>
		/// Duplicate URLs keep the first entry in the manager's order, and the result is ordered
		/// newest copy first. Items and _allItems receive the same instances. The saved sort option
		/// is applied last; if it equals the field's current value, the SortOrder setter returns
		/// early and no sort is added.
		/// </summary>
		private void LoadInitialData()
		{
			List<ClipboardItem> items = ClipboardManager.Instance.Items.ToList();
			items = items.GroupBy(n => n.ItemURL).Select(nl => nl.First()).OrderByDescending(ns => ns.ItemCopiedDate).ToList();

			foreach (ClipboardItem item in items)
			{
				MovieInfo info = GetMovieInfoFromClipboardItem(item);
				_allItems.Add(info);
				Items.Add(info);
				DispatcherHelper.DoEvents();
			}

			Status = string.Format(LocExtension.GetString("SearchResultsFound"), Items.Count.ToString());
			SortOrder = ApplicationSettings.Instance.ClipboardSortOption;
		}

		/// <summary>
		/// Unlike the content and large-tile flags, this reads and saves ViewModeClipboard; setting
		/// false stores nothing.
		/// </summary>
		public bool IsDetailsMode
		{
			get
			{
				return ApplicationSettings.Instance.ViewModeClipboard == VD.Core.Enums.ExplorerMode.DetailsMode;
			}
			set
			{
				if (value)
				{
					ApplicationSettings.Instance.ViewModeClipboard = ExplorerMode.DetailsMode;
					ApplicationSettings.Instance.Save();
				}

				NotifyViewModeChanged();
			}
		}

		public bool IsTilesMode
		{
			get
			{
				return ApplicationSettings.Instance.ViewModeClipboard == VD.Core.Enums.ExplorerMode.TilesMode;
			}
			set
			{
				if (value)
				{
					ApplicationSettings.Instance.ViewModeClipboard = ExplorerMode.TilesMode;
					ApplicationSettings.Instance.Save();
				}

				NotifyViewModeChanged();
			}
		}

		private void NotifyViewModeChanged()
		{
			NotifyPropertyChanged("IsTilesMode");
			NotifyPropertyChanged("IsDetailsMode");
		}

		/// <summary>
		/// Overrides any profile the caller put in the arguments with the current
		/// ConversionProfile.
		/// </summary>
		private void OnDownloadPlaylist(BatchDownloadEventArgs batchArgs)
		{
			batchArgs.ConversionProfile = ConversionProfile;
			BatchDownload?.Invoke(this, batchArgs);
		}

		private void OnPlay(string url)
		{
			Play?.Invoke(this, new UrlEventArgs { Url = url });
		}

		/// <summary>
		/// Sends the whole selection, not just its first item.
		/// </summary>
		private void OnPublishToTwitter()
		{
			PublishToTwitter?.Invoke(this, new VD.Core.Common.EventArgs<IList<MovieInfo>>(SelectedItems));
		}

		/// <summary>
		/// Fetches a playlist's video URLs on a BackgroundWorker and raises one automatic Download
		/// per URL on completion. The downloader and URL travel as a two-element object array
		/// because DoWork receives a single argument. When started from the WPF UI thread,
		/// RunWorkerCompleted runs back on that thread, so the Download events are raised there.
		/// </summary>
		private void RunPlaylistVideoURLsExtraction(IPlaylistDownloader downloader, string playlistUrl)
		{
			BackgroundWorker worker = new BackgroundWorker();

			worker.WorkerSupportsCancellation = true;
			worker.WorkerReportsProgress = true;

			worker.DoWork += (sender, e) =>
			{
				IPlaylistDownloader sh = (e.Argument as object[])[0] as IPlaylistDownloader;
				string url = (e.Argument as object[])[1] as string;
				var playlistUrls = sh.GetPlaylistItems(url, false).ToList();
				e.Result = playlistUrls;
			};

			worker.RunWorkerCompleted += (sender, e) =>
			{
				// A failed extraction is logged as such, as reading e.Result would throw it here.
				if (e.Error != null)
				{
					LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Occured = DateTime.Now, TaskEventType = TaskEventType.Start, Description = e.Error.Message });
					return;
				}
				LogManager.Instance.Add(new LogItem { Type = LogItemType.Information, Occured = DateTime.Now, TaskEventType = TaskEventType.Start, Description = "Playlist videos extraction finished" });
				List<string> items = e.Result as List<string>;
				foreach (string url in items)
				{
					DownloadEventArgs args = new DownloadEventArgs { IsAutomaicDownloadTask = true, ConversionProfile = ConversionProfile, Url = url };
					this.Download.Invoke(this, args);
					DispatcherHelper.DoEvents();
				}
			};

			object[] arguments = { downloader, playlistUrl };

			LogManager.Instance.Add(new LogItem
			{
				Type = LogItemType.Warning,
				Occured = DateTime.Now,
				TaskEventType = TaskEventType.Start,
				Description = "Extracting playlist videos. Please, wait..."
			});

			worker.RunWorkerAsync(arguments);
		}

		/// <summary>
		/// Recomputes CanDownload on each selection change. While a channel is expanded
		/// (isUserExpanded), downloading stays off. Otherwise, an empty selection allows
		/// downloading the open group, and a selection allows it unless the first item is a
		/// channel.
		/// </summary>
		private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			MovieInfo info = SelectedGroup;
			if (!isUserExpanded)
			{
				if ((SelectedItems == null || SelectedItems.Count() == 0) && SelectedGroup != null)
					CanDownload = true;
				else
					CanDownload = SelectedItems != null && SelectedItems.Count > 0 && !SelectedItems[0].IsUser;
			}
			else
			{
				CanDownload = false;
			}
		}

		/// <summary>
		/// Fills the group header. A null GroupSize counts as 0. A newest date in 1970 or earlier
		/// shows Unknown; later dates are shown as year, short month and day.
		/// </summary>
		private void SetGroupInfo(MovieInfo info)
		{
			SelectedGroup = info;
			GroupName = info.VideoName;
			GroupSize = int.Parse(info.GroupSize == null ? "0" : info.GroupSize);
			GroupThumbnail = info.ThumnailUrl;
			GroupIcon = info.SiteIconUrl;

			DateTime newestTime = Convert.ToDateTime(info.Published);
			if (newestTime.Year > 1970)
			{
				GroupNewest = newestTime.ToString("yyyy, MMM d");
			}
			else
			{
				GroupNewest = "Unknown";
			}

			GroupIsChannel = info.IsUser;

			GroupFollowCaption = IsUrlFollowed(info.LinkUrl) ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
		}

		/// <summary>
		/// Pulses a drop-shadow blur on the button from 0 to 15. The Duration is 5000 ticks (0.5
		/// ms), and SpeedRatio 0.001 stretches it a thousandfold to 0.5 s. It plays twice and holds
		/// the final blur. The Storyboard is new, so the Children check always passes.
		/// </summary>
		private void StartDownloadAnimation(System.Windows.Media.Color color, Button animationTarget)
		{
			animationTarget.Effect = new DropShadowEffect
			{
				BlurRadius = 0,
				ShadowDepth = 0,
				Color = color
			};

			Storyboard sb = new Storyboard();

			if (sb.Children.Count == 0)
			{
				DoubleAnimation da = new DoubleAnimation(0, 15, new Duration(new TimeSpan(5000)))
				{
					SpeedRatio = 0.001,
					FillBehavior = FillBehavior.HoldEnd,
					RepeatBehavior = new RepeatBehavior(2),
					BeginTime = new TimeSpan(0, 0, 0)
				};
				sb.Children.Add(da);
				Storyboard.SetTarget(da, animationTarget);
				Storyboard.SetTargetProperty(da, new PropertyPath("Effect.BlurRadius"));
			}
			sb.Begin();
		}

		#endregion

		public string MainButtonCaption
		{
			get
			{
				return VD.Core.Localization.LocalizationManager.ResourceManager.GetString("Download");
			}
		}

		/// <summary>
		/// Passes the RoutedEventArgs as the parameter. It isn't a MovieInfo, so
		/// ExecuteDownloadVideoCommand falls back to the selection or the expanded group.
		/// </summary>
		public void MainButtonClick_Handler(object sender, RoutedEventArgs e)
		{
			ExecuteDownloadVideoCommand(e);
		}
	}
}
