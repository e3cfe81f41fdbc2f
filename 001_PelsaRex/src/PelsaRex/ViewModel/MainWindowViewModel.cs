/*
 * Acts as the main window's view model: it creates seven tab controls, pairs each with its own tab
 * view model, wires their events to handlers here, and switches between tabs through
 * ActiveTabIndex. Download requests from the tabs pass through Tab_Download or HistoryVM_Download
 * into DownloadUrl. DownloadUrl either starts a single task, queues a playlist, opens a playlist
 * view or runs a keyword search. Dialogs are shown over the MetroWindow and kept in a stack, so
 * HideCurrentDialog can bring back the dialog underneath. Feed subscriptions, batch and merge
 * downloads, the settings flyout, broadcasts and shared log visibility are also coordinated here.
 * InitContents must run before any tab is selected, because positions in _contents are the tab
 * indices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using VD.Core.Broadcasts;
using VD.Core.Cache;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using ResourceLocation = VD.Core.Models.ResourceLocation;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.YouTubeAPIv3;
using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Integration;
using static PelsaRex.Licensing.LicenseFactory;
using PelsaRex.UI;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using Logger = VD.Core.ErrorManagement.Logger;

namespace PelsaRex.ViewModel
{
    /// <summary>
    /// Changes are published with NotifyPropertyChanged and the property name written as a string,
    /// so each string must match the bound property name exactly.
    /// </summary>
    public class MainWindowViewModel : Notifier
    {
        #region Fields

        private BrowserTabViewModel _browserVM;
        /// <summary>
        /// Holds the tab content controls in the order InitContents adds them, so an item's
        /// position is its tab index: 0 browser, 1 search, 2 clipboard, 3 download, 4 feeds, 5
        /// disk, 6 history.
        /// </summary>
        private IList<ContentControl> _contents;
        private MahApps.Metro.Controls.Dialogs.BaseMetroDialog _currentDialog;
        private DiskTabViewModel _diskVM;
        private DownloadTabViewModel _downloadVM;
        private HistoryTabViewModel _historyVM;
        private bool _inResizeMode;
        private bool _isActive;
        /// <summary>
        /// Holds the content that was visible before the settings flyout opened, so
        /// ExecuteToggleSettingsCommand can put it back when the flyout closes.
        /// </summary>
        private ContentControl _prevContent;
        private SearchTabViewModel _searchVM;
        private FeedsTabViewModel _feedsVM;
        private ClipboardTabViewModel _clipboardVM;
        private ContentControl _selectedContent;
        private bool _settingsShown;
        private SettingsViewModel _vmSetting;
        private int _activeTabIndex = 0;
        /// <summary>
        /// The top of this stack is always the dialog in CurrentDialog. ShowCustomDialog and
        /// ShowCustomDialogAsync push onto it, and HideCurrentDialog pops it and shows the next one
        /// down.
        /// </summary>
        private readonly Stack<MahApps.Metro.Controls.Dialogs.BaseMetroDialog> _dialogHierarchy = new Stack<MahApps.Metro.Controls.Dialogs.BaseMetroDialog>();
        private static readonly Logger logger = Logger.Instance;
        /// <summary>
        /// Set the first time the three-day history check fires, so that check runs at most once
        /// for the life of this view model.
        /// </summary>
        bool premiumFeaturesHistoryShown = false;
        private string _lblVideoDownloadWarning;


        /// <summary>
        /// Kept as a field so the SearchStarted handler can reset this control's scroll position.
        /// </summary>
        private PelsaRex.UI.SearchTab searchTab;

        
        private bool _isHamburgerMenuOpen = true; // Hamburger menü açık mı?

        // Sayfa index'i
        private int _settingsTabIndex;
        #endregion
        
        #region Constructor
        /// <summary>
        /// The window must be stored before InitContents, because every tab view model receives it.
        /// The initial SelectedContent is assigned directly rather than through ActiveTabIndex, so
        /// the profile sync and tab-entry checks in that setter do not run at startup.
        /// </summary>
        public MainWindowViewModel(Window mainAppWindow)
        {
            MainAppWindow = mainAppWindow;
            InitContents();
            InitCommands();
            
            // Shows the browser tab (index 0) first.
            SelectedContent = _contents[0];
            ApplicationSettings.Instance.PropertyChanged += ApplicationSettings_PropertyChanged;
            MainAppWindow.GotFocus += MainWindow_GotFocus;
            
        }

        private void MainWindow_GotFocus(object sender, EventArgs e)
        {
        }
        #endregion

        #region Properties
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                // Both flags are computed before the field is overwritten, so only a real change
                // counts as entering a tab. For example, going from 3 to 5 sets enteredDiskTab,
                // while setting 5 again while on 5 sets nothing.
                var enteredDiskTab = value != _activeTabIndex && value == 5;
                var enteredHistoryTab = value != _activeTabIndex && value == 6;
                _activeTabIndex = value;
                // An index at or beyond the number of contents selects nothing instead of
                // throwing.
                if (_contents.Count > _activeTabIndex)
                    SelectedContent = _contents[_activeTabIndex];
                else
                    SelectedContent = null;
                // Any tab change closes the settings flyout. This uses the plain setter, so
                // _prevContent is not restored here.
                SettingsShown = false;

              
                NotifyPropertyChanged("ActiveTabIndex");

                if (enteredDiskTab)
                {
                    // If the disk tab already has a selected first item, that view is refreshed.
                    // Otherwise its root items are loaded by passing null.
                    if (_diskVM.SelectedItemFirst != null)
                        _diskVM.RefreshView();
                    else
                        _diskVM.SetRootItems(null);
                }
                else if (enteredHistoryTab)
                {
                    // Passing true lets the availability check notify the user when it runs.
                    CheckHistoryAvailability(true);
                }

                // Finds the current conversion profile by the identity stored in settings, or
                // DEFAULT_PROFILE_ID when that identity is null. The search covers the groups that
                // Flatten yields over each group's Groups. The result is null when nothing
                // matches.
                var selectedProfile = ConversionProfileManager.Instance.Groups.Flatten(d => d.Groups).FirstOrDefault(profile => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));
                // Only the tab just activated is brought in line with the settings profile. Each
                // case writes that tab's own selected-profile property and, if AddContent found
                // the tab's combo box, its SelectedItem. Comparing first avoids a redundant
                // selection change.
                switch (_activeTabIndex)
                {
                    case 0:
                        if(selectedProfile != _browserVM.SelectedProfileGroupBrowser)
                        {
                            _browserVM.SelectedProfileGroupBrowser = selectedProfile;
                            if (_browserVM.ProfileComboBox != null)
                                _browserVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                    case 1:
                        if (selectedProfile != _searchVM.SelectedProfileGroupSearch)
                        {
                            _searchVM.SelectedProfileGroupSearch = selectedProfile;
                            if (_searchVM.ProfileComboBox != null)
                                _searchVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                    case 2:
                        if (selectedProfile != _clipboardVM.SelectedProfileGroupClipboard)
                        {
                            _clipboardVM.SelectedProfileGroupClipboard = selectedProfile;
                            if (_clipboardVM.ProfileComboBox != null)
                                _clipboardVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                    case 3:
                        if (selectedProfile != _downloadVM.SelectedProfileGroupDownload)
                        {
                            _downloadVM.SelectedProfileGroupDownload = selectedProfile;
                            if (_downloadVM.ProfileComboBox != null)
                                _downloadVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                    case 4:
                        if (selectedProfile != _feedsVM.SelectedProfileGroupFeeds)
                        {
                            _feedsVM.SelectedProfileGroupFeeds = selectedProfile;
                            if (_feedsVM.ProfileComboBox != null)
                                _feedsVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                    case 5:
                        if (selectedProfile != _diskVM.SelectedProfileGroupDisk)
                        {
                            _diskVM.SelectedProfileGroupDisk = selectedProfile;
                            if (_diskVM.ProfileComboBox != null)
                                _diskVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                    case 6:
                        if (selectedProfile != _historyVM.SelectedProfileGroupHistory)
                        {
                            _historyVM.SelectedProfileGroupHistory = selectedProfile;
                            if (_historyVM.ProfileComboBox != null)
                                _historyVM.ProfileComboBox.SelectedItem = selectedProfile;
                        }
                        break;
                }
            }
        }

        
        /// <summary>
        /// Open playlist in view playlist window
        /// </summary>
        /// <param name="playlistUrl">Playlist URL</param>
        public void ViewPlaylist(string playlistUrl)
        {
            // Switches to the clipboard tab (index 2) before handing the URL to its view model, so
            // the playlist appears on the visible tab.
            SetWorkAreaState(WorkAreaState.Clipboard);
            _clipboardVM.ViewPlaylist(playlistUrl);
        }
        #region History Notify
        /// <summary>
        /// Does something only when the LHDT setting is set and the cache holds at least one item.
        /// For example, if LHDT is four days ago and the flag is unset, the flag is set and the
        /// HistoryFeature availability check runs. If LHDT is two days ago, nothing happens.
        /// </summary>
        private void CheckHistoryAvailability(bool doNotify = false)
        {
            var appSettings = ApplicationSettings.Instance;
            var cache = VDApp.CacheManager;
            if (appSettings.LHDT != null && cache.CachedItems != null && cache.CachedItems.Count > 0)
            {
                // LHDT is converted with Convert.ToDateTime, so the value in settings must be
                // parseable as a date or this line throws.
                if ((DateTime.Now - Convert.ToDateTime(appSettings.LHDT)).TotalDays >= 3 && !premiumFeaturesHistoryShown)
                {
                    premiumFeaturesHistoryShown = true;
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.HistoryFeature, doNotify))
                    { return; }
                }
            }
        }

        /// <summary>
        /// True only for the Premium version with no trial activated. A Premium version running on
        /// a trial reports false.
        /// </summary>
        public bool IsAppLicensed
        {
            get { return FunctionalityManagementCore.Instance.Version == ApplicationVersion.Premium && 
                    !LicenseHelper.IsTrialActivated; }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Assigned in InitProxyHandler from the application's cache manager.
        /// </summary>
        private ICache ApplicationFileCache { get; set; }
        /// <summary>
        /// Assigned in InitContents. InResizeMode dereferences it, so it must not be set before the
        /// contents exist.
        /// </summary>
        private BrowserTab BrowserTabControl { get; set; }
        private Window MainAppWindow { get; set; }
        #endregion


        /// <summary>
        /// Looked up again from settings on every read, so it always reflects the profile identity
        /// currently saved.
        /// </summary>
        public VideoConversionProfile ConversionProfile
        {
            get { return ConversionProfileManager.Instance.FindById(ApplicationSettings.Instance.ConversionProfileIdentify); }
        }


        /// <summary>
        /// Only ShowCustomDialog, ShowCustomDialogAsync and HideCurrentDialog change this, through
        /// the private setter. Change notifications are raised only when the value differs.
        /// </summary>
        public MahApps.Metro.Controls.Dialogs.BaseMetroDialog CurrentDialog
        {
            get { return _currentDialog; }
            private set
            {
                if (_currentDialog != value)
                {
                    _currentDialog = value;
                    NotifyPropertyChanged("CurrentDialog");
                }
            }
        }

        /// <summary>
        /// Returns null until the download tab view model exists. After that, it returns whatever
        /// address that tab holds.
        /// </summary>
        public string CurrentUrl
        {
            get
            {
                if (_downloadVM != null)
                    return _downloadVM.CurrentUrl;
                return null;
            }
        }

        public Cursor Cursor { get; set; }

        /// <summary>
        /// While the window is in resize mode, refreshing of the browser tab is disabled. The flag
        /// is passed through only when the value actually changes.
        /// </summary>
        public bool InResizeMode
        {
            get { return _inResizeMode; }
            set
            {
                if (_inResizeMode != value)
                {
                    _inResizeMode = value;
                    BrowserTabControl.DisableRefresh = _inResizeMode;
                    NotifyPropertyChanged("InResizeMode");
                }
            }
        }

        /// <summary>
        /// Set by UpdateActivityState from the combined activity of the tabs.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                    try
                    {
                        // The window's resize mode follows the search view model's IsActive alone,
                        // not the combined flag. Invoke runs the change on the window's dispatcher
                        // thread. Any exception is swallowed, so the property change has already
                        // been announced either way.
                        MainAppWindow.Dispatcher.Invoke(() => { MainAppWindow.ResizeMode = _searchVM.IsActive ? ResizeMode.NoResize : ResizeMode.CanResize; });
                    }
                    catch
                    {
                        ;
                    }
                }
            }
        }

        public DownloadTabViewModel DownloadViewModel
        {
            get
            {
                return _downloadVM;
            }
        }

        /// <summary>
        /// Passes straight through to the browser tab view model and notifies only when the value
        /// changes.
        /// </summary>
        public bool IsBrowserControlShown
        {
            get
            {
                return _browserVM.IsBrowserShown;
            }
            set
            {
                if (_browserVM.IsBrowserShown != value)
                {
                    _browserVM.IsBrowserShown = value;
                    NotifyPropertyChanged("IsBrowserControlShown");
                }
            }
        }

        /// <summary>
        /// A null value means no tab content is shown. This happens while settings are open or
        /// after an out-of-range tab index.
        /// </summary>
        public ContentControl SelectedContent
        {
            get { return _selectedContent; }
            set
            {
                _selectedContent = value;
                NotifyPropertyChanged("SelectedContent");
            }
        }

        public bool SettingsShown
        {
            get { return _settingsShown; }
            set
            {
                _settingsShown = value;
                NotifyPropertyChanged("SettingsShown");
            }
        }

        /// <summary>
        /// Also copies the index onto MainWindow, so MainAppWindow must actually be a MainWindow or
        /// the cast throws.
        /// </summary>
        public int SettingsTabIndex
        {
            get { return _settingsTabIndex; }
            set
            {
                if (_settingsTabIndex != value)
                {
                    _settingsTabIndex = value;
                    NotifyPropertyChanged("SettingsTabIndex");
                    ((MainWindow)MainAppWindow).SettingsTabIndex = _settingsTabIndex;
                }
            }
        }

        public ICommand OpenUpgradeWindow { get; private set; }

        public ICommand ToggleSettingsCommand { get; private set; }

        public ICommand ContactSuportCommand { get; private set; }

        public ICommand RunTestCommand {get; private set;}

        /// <summary>
        /// Creates the settings view model on first read and subscribes to its language, history
        /// catcher and account token events. Later reads return the same instance.
        /// </summary>
        public SettingsViewModel VMSetting
        {
            get
            {
                if (_vmSetting == null)
                {
                    try
                    {
                        _vmSetting = new SettingsViewModel((MainWindow)MainAppWindow);
                        _vmSetting.LanguageChanged += LanguageChanged;
                        _vmSetting.HistoryCatcherSettingsChanged += HistoryCatcherSettingsChanged;
                        _vmSetting.YoutubeTokenReceived += YoutubeTokenReceived;
                        _vmSetting.YoutubeTokenRevoked += YoutubeTokenRevoked;
                        _vmSetting.FacebookTokenReceived += FacebookTokenReceived;
                    }
                    catch (Exception exc)
                    {
                        Debug.WriteLine(exc.Message); 
                    }
                    // Forwards the settings view model's SettingsShown notifications, so bindings
                    // on this view model update too.
                    _vmSetting.PropertyChanged += VMSetting_PropertyChanged;
                }

                return _vmSetting;
            }
        }

        private void FacebookTokenReceived(object sender, EventArgs e) 
        {
        }
        /// <summary>
        /// The null check covers a token event that arrives before the search tab view model has
        /// been created.
        /// </summary>
        private void YoutubeTokenRevoked(object sender, EventArgs e)
        {
            if (_searchVM != null)
                _searchVM.YoutubeIntegrationChanged(false);
        }
        private void YoutubeTokenReceived(object sender, EventArgs e)
        {
            if (_searchVM != null)
                _searchVM.YoutubeIntegrationChanged(true);
        }

        /// <summary>
        /// Re-applies the history catcher configuration through the App after settings change it.
        /// </summary>
        protected void HistoryCatcherSettingsChanged(object sender, EventArgs e) 
        {
            logger.Trace("wSettings_HistoryCatcherSettingsChanged");
            VDApp.ProcessHistoryCatcherSettings();
        }


        /// <summary>
        /// Asks whether to restart after a language change. On Positive, RelaunchAllowed is saved
        /// first, so the new process started from the entry assembly can read it, and then the
        /// current process is killed. On Negative, the new language is kept without restarting. On
        /// ThirdResult, the language reverts to LastSelectedLanguage. Any other result changes
        /// nothing.
        /// </summary>
        private async void LanguageChanged(object sender, EventArgs e)
        {
            var dialogResult = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("LanguageChange"), false, LocExtension.GetString("RestartNow"), LocExtension.GetString("Ok"), LocExtension.GetString("Cancel"));
            if (dialogResult == PelsaRex.UI.Windows.DialogResult.Positive)
            {
                ApplicationSettings.Instance.RelaunchAllowed = true;
                ApplicationSettings.Instance.Save();
                Process.Start(Assembly.GetEntryAssembly().Location);
                Process.GetCurrentProcess().Kill();
            }
            else if (dialogResult == PelsaRex.UI.Windows.DialogResult.Negative)
            {
                _vmSetting.SaveChangeLanguage();
            }
            //third option
            else if (dialogResult == PelsaRex.UI.Windows.DialogResult.ThirdResult)
            {
                _vmSetting.CancelChangeLanguage(_vmSetting.LastSelectedLanguage);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends a plain URL to the end of the detected list. The overload below puts a
        /// ready-made item at the front instead.
        /// </summary>
        public void AddDetectedUrls(string url)
        {
            _downloadVM.DetectedUrls.Add(new DetectedItemViewModel { Url = url });
        }

        public void AddDetectedUrls(DetectedItemViewModel detectedItem)
        {
            _downloadVM.DetectedUrls.Insert(0, detectedItem);
        }
        /// <summary>
        /// Does nothing when the download tab has no conversion profile selected.
        /// </summary>
        public void Download(string url, bool showFileDialog, string path)
        {
            if (_downloadVM.ConversionProfile != null)
                Download(url, showFileDialog, path, _downloadVM.ConversionProfile);
        }

        /// <summary>
        /// The last argument marks the task automatic exactly when no file dialog is requested. For
        /// example, showFileDialog true gives false, and showFileDialog false gives true. The wait
        /// cursor is shown only around the synchronous call that adds the task.
        /// </summary>
        public void Download(string url, bool showFileDialog, string path, VideoConversionProfile conversionProfile)
        {
            if (conversionProfile != null)
            {
                Cursor = Cursors.Wait;
                _downloadVM.AddDownloadTask(url, null, showFileDialog, path, conversionProfile, null, !showFileDialog);
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Always asks for a file dialog, with no preset path.
        /// </summary>
        public void Download(string url)
        {
            Download(url, true, null);
        }

        public void DownloadCurrentUrl()
        {
            Download(_downloadVM.CurrentUrl);
        }

        /// <summary>
        /// Always switches to the search tab. A search runs only when startSearch is true.
        /// </summary>
        public void ChangeToSearchWithKeyword(string searchCriteria, bool startSearch = false)
        {
            SetWorkAreaState(WorkAreaState.Search);
            if (startSearch)
            {
                if (!_searchVM.IsSearchedAtLeastOnce)
                    _searchVM.StartSearch(searchCriteria, string.Empty);
                _searchVM.StartSearch(searchCriteria, string.Empty);
            }
        }


        /// <summary>
        /// Routes a URL or free text. If it has no video handler, no playlist handler and is not a
        /// well-formed absolute URI, it becomes a search keyword. If both handlers match, the URL's
        /// contents and a prompt decide. If only a playlist handler matches, a feature check runs
        /// before the playlist is queued. Any other case starts a single download task. As async
        /// void, callers continue at the first await.
        /// </summary>
        public async void DownloadUrl(string url, string title, bool showFileDialog, string path, 
            DownloadStartNotification notificationProcedure, VideoConversionProfile conversionProfile, bool isAutomaticTask)
        {
            VideoDownloadHandler handler = VideoDownloadExtension.GetHandlerByURL(url);
            PlaylistDownloadHandler playlistHandler = VideoDownloadExtension.GetPlaylistDownloader(url);
            // For example, typing "funny cats" matches no handler and is not an absolute URI, so
            // the search tab opens and searches for that text.
            if (handler == null && playlistHandler == null && !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                ChangeToSearchWithKeyword(url, true);
                return;
            }
            
            // Setting the cursor is wrapped so that a failure here cannot stop the download
            // routing.
            try
            {
                Cursor = Cursors.Wait;
            }
            catch
            {

            }
            var cp = conversionProfile == null ? _downloadVM.ConversionProfile : conversionProfile;
            // Automatic tasks never show a file dialog. When a profile is passed in, its
            // InitTimeline and DurationTimeline are cleared on that profile object before the task
            // is added.
            if (isAutomaticTask == true)
            {
                showFileDialog = false;
                if (conversionProfile != null)
                {
                    conversionProfile.InitTimeline = string.Empty;
                    conversionProfile.DurationTimeline = string.Empty;
                }
            }
            
            if (handler != null && playlistHandler != null)
            {
                PelsaRex.UI.Windows.DialogResult result;

                // A playlist is recognised by "list=" or "playlist" in the URL, and a single video
                // by "v=" or "video=". For example, a URL with both "v=abc" and "list=xyz" sets
                // both flags and leads to the four-choice prompt.
                var IsURLContainPlaylist = url.Contains("list=");
                if (IsURLContainPlaylist == false)
                    IsURLContainPlaylist = url.Contains("playlist");
                var IsURLContainVideo = url.Contains("v=") || url.Contains("video=");
                // For URLs containing "vimeo", the page is fetched synchronously before any await,
                // and its page_type value is read with JustAfter. "Video" sets the video flag, and
                // the playlist flag is always forced on, so such URLs always lead to one of the
                // prompts.
                if (url.Contains("vimeo"))
                {
                    var httpProvider = new VD.Core.Helpers.HttpHelper();
                    string pageData = httpProvider.GetData(new ResourceLocation(url), 35000, USERAGENTS.CHROME_WINDOWS);

                    var urlType = pageData.JustAfter("\"page_type\":\"", "\"");
                    if (urlType == "Video")
                        IsURLContainVideo = true;

                    IsURLContainPlaylist = true;
                }

                // With both flags set, Positive downloads the single video, Negative queues the
                // whole playlist through the search tab, and ThirdResult opens the playlist view.
                // Any other result does nothing.
                if (IsURLContainPlaylist && IsURLContainVideo)
                {
                    result = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("PlaylistVideoUrl"), false, LocExtension.GetString("DownloadVideo"), LocExtension.GetString("DownloadPlaylist"), LocExtension.GetString("ViewPlaylist"), LocExtension.GetString("Cancel"));
                    
                    if (result == PelsaRex.UI.Windows.DialogResult.Positive)
                        _downloadVM.AddDownloadTask(url, title, showFileDialog, path, conversionProfile, notificationProcedure, isAutomaticTask);
                    else if (result == PelsaRex.UI.Windows.DialogResult.Negative)
                    {
                        _searchVM.AddPlaylistForDownload(url, playlistHandler.Name, showFileDialog, "");
                        
                    }
                    else if (result == PelsaRex.UI.Windows.DialogResult.ThirdResult)
                        ViewPlaylist(url);
                }
                else if (IsURLContainPlaylist)
                {
                    // With only the playlist flag, Positive queues the playlist and Negative opens
                    // the playlist view.
                    result = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("PlaylistURL"), false, LocExtension.GetString("DownloadPlaylist"), LocExtension.GetString("ViewPlaylist"), LocExtension.GetString("Cancel"));
                    if (result == PelsaRex.UI.Windows.DialogResult.Positive)
                        _searchVM.AddPlaylistForDownload(url, playlistHandler.Name, showFileDialog, "");
                    else if (result == PelsaRex.UI.Windows.DialogResult.Negative)
                        ViewPlaylist(url);
                    
                }
                else
                {

                    // Neither flag is set, so the URL is handled as a single video even though a
                    // playlist handler also matched.
                    _downloadVM.AddDownloadTask(url, title, showFileDialog, path, conversionProfile, notificationProcedure, isAutomaticTask);
                }
                    
                return;
            }
            // When only a playlist handler matches, the PlaylistFeature check runs first and may
            // notify the user. The playlist is then queued with its dialog flag forced to true,
            // whatever showFileDialog was.
            if (playlistHandler != null)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.PlaylistFeature, true))
                    return;
                _searchVM.AddPlaylistForDownload(url, playlistHandler.Name, true, "");
            }
            else
            {

                _downloadVM.AddDownloadTask(url, title, showFileDialog, path, conversionProfile, notificationProcedure, isAutomaticTask);
            }

            try
            {
                Cursor = Cursors.Arrow;
            }
            catch
            {

            }
        }

        public void ExecuteOpenUpgradeWindow(object obj)
        {
            // Setting the main window as Owner ties the modal license window to it. ShowDialog
            // blocks until that window closes.
            WindowLicense upgradeWindow = new WindowLicense((MainWindow)MainAppWindow);
            upgradeWindow.Owner = MainAppWindow;
            upgradeWindow.ShowDialog();
        }

        /// <summary>
        /// Fetches the page synchronously first, then builds an RSS or API feed URL from the host.
        /// YouTube channel and user paths go through YouTubeAPIv3.GetPlayListUrl. Vimeo channels
        /// and Dailymotion users get an RSS URL built from the path segment. SoundCloud is resolved
        /// to a numeric user id first. Any other URL leaves feedUrl empty, so nothing is added.
        /// </summary>
        public void ExecuteFollowChannelCommand(string url)
        {
            var feed = new FeedInfo();
            var args = new AddFeedsEventArgs();
            string feedUrl = string.Empty;
            string feedName = string.Empty;
            var httpProvider = new VD.Core.Helpers.HttpHelper();
            string pageData = httpProvider.GetData(new ResourceLocation(url), 35000, USERAGENTS.CHROME_WINDOWS);

            if (url.StartsWith("https://www.youtube.com/"))
            {
                // The id is the text JustAfter returns between "/channel/" and "/". An empty
                // playlist URL from the API helper stops the method before any feed is added.
                if (url.Contains("/channel/"))
                {
                    var channelID = url.JustAfter("/channel/", "/");
                    feedUrl = YouTubeAPIv3.GetPlayListUrl(channelID, maxResult: 50, channelID: channelID);
                    if (string.IsNullOrEmpty(feedUrl))
                        return;
                    args.FeedType = VD.Core.Enums.SubscriptionType.Channel;
                    // The feed caption comes from the page's title meta tag, read with JustAfter.
                    feedName = pageData.JustAfter("meta name=\"title\" content=\"", "\"");
                }
                else if (url.Contains("/user"))
                {
                    var userID = url.JustAfter("/user/", "/");
                    feedUrl = YouTubeAPIv3.GetPlayListUrl(userID, maxResult: 50, userID: userID);
                    if (string.IsNullOrEmpty(feedUrl))
                        return;
                    args.FeedType = VD.Core.Enums.SubscriptionType.Channel;
                    feedName = pageData.JustAfter("meta name=\"title\" content=\"", "\"");
                }
            }
            else if (url.StartsWith("https://vimeo.com/channels/"))
            {
                // The channel segment taken after "/channels/" is put into Vimeo's videos RSS
                // pattern. The caption is the title attribute of the page's alternate link
                // element.
                var channelID = url.JustAfter("/channels/", "/");
                feedUrl = string.Format("https://vimeo.com/{0}/videos/rss", channelID);
                feedName = StringHelper.JustAfter(pageData.JustAfter("<link rel=\"alternate\""), "title=\"", "\"");
                args.FeedType = VD.Core.Enums.SubscriptionType.Channel;
            }
            else if (url.Contains("www.dailymotion.com/"))
            {
                // FeedType is left at the default of AddFeedsEventArgs here. The caption is the
                // page title up to its first space.
                var channelID = url.JustAfter("dailymotion.com/", "/");
                feedUrl = string.Format("http://www.dailymotion.com/rss/user/{0}", channelID);
                feedName = pageData.JustAfter("<title>", "</title>").JustBefore(" ");
            }
            else if (url.StartsWith("https://soundcloud.com"))
            {
                var channelID = url.JustAfter("soundcloud.com/", "/");
                string cliendID = "YOUR_SOUNDCLOUD_CLIENT_ID";
                string api_url = "http://api.soundcloud.com/resolve?url=https://soundcloud.com/" + channelID + "&client_id=" + cliendID;
                string page = httpProvider.GetData(new ResourceLocation(api_url), 35000, USERAGENTS.CHROME_WINDOWS);
                // The resolve response is searched for the first "id" value, and an empty result
                // leaves feedUrl empty so nothing is followed.
                string userID = page.JustAfter("\"id\":", ",");
                if (!string.IsNullOrEmpty(userID))
                {
                    feedUrl = string.Format("http://feeds.soundcloud.com/users/soundcloud:users:{0}/sounds.rss", userID);
                    feedName = "SoundCloud channel - " + pageData.JustAfter("<title>", "</title>").JustBefore(" ");
                }
            }

            // The feed is added only when a feed URL was derived. It is added through
            // panelSearch_AddFeeds with auto-download off.
            if (!string.IsNullOrEmpty(feedUrl))
            {
                feed.Url = feedUrl;
                feed.Caption = feedName;
                args.FeedInfos = new List<FeedInfo> { feed };
                args.AutoDownload = false;
                panelSearch_AddFeeds(this, args);
            }
            
        }

        /// <summary>
        /// Subscribes to a search as a feed. The terms are URL-encoded into a YouTube Data API v3
        /// search query for up to 50 video results and also used as the caption. The feed is added
        /// through AddFeeds, which does not copy OriginalUrl.
        /// </summary>
        public void FollowSearch(string searchTerms)
        {
            string feedUrl = string.Format("https://www.googleapis.com/youtube/v3/search?part=snippet&q={0}&maxResults=50&pageToken=&type=video", System.Net.WebUtility.UrlEncode(searchTerms));
            var feed = new FeedInfo();
            var args = new AddFeedsEventArgs();

            feed.Url = feedUrl;
            feed.Caption = searchTerms;
            args.FeedInfos = new List<FeedInfo> { feed };
            args.AutoDownload = false;
            AddFeeds(this, args);

        }
        /// <summary>
        /// Hides the top dialog, pops it and shows the one beneath, or null if the stack is now
        /// empty. For example, after showing A and then B, one call hides B and makes A current. If
        /// hiding throws, the stack is left unchanged. Because it is async void, callers do not
        /// wait for the hide to finish.
        /// </summary>
        public async void HideCurrentDialog()
        {

            try
            {
                await MahApps.Metro.Controls.Dialogs.DialogManager.HideMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)MainAppWindow, _currentDialog);
                _dialogHierarchy.Pop();
                CurrentDialog = _dialogHierarchy.Count > 0 ? _dialogHierarchy.Peek() : null;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Only sets the browser address. It does not switch to the browser tab.
        /// </summary>
        public void NavigateBrowser(string url)
        {
            _browserVM.Location = url;
        }

        public void SetHistoryItems(IList<CacheItem> cacheItems)
        {
        }

        /// <summary>
        /// Maps each work area to its tab index. Any state not listed falls back to 0, the browser.
        /// Assigning through ActiveTabIndex means the profile sync and tab-entry checks run as
        /// well.
        /// </summary>
        public void SetWorkAreaState(WorkAreaState state)
        {
            var tabIndex = 0;
            switch (state)
            {
                case WorkAreaState.Browser:
                    tabIndex = 0;
                    break;
                case WorkAreaState.Search:
                    tabIndex = 1;
                    break;
                case WorkAreaState.Clipboard:
                    tabIndex = 2;
                    break;
                case WorkAreaState.Download:
                    tabIndex = 3;
                    break;
                case WorkAreaState.Rss:
                    tabIndex = 4;
                    break;
                case WorkAreaState.Disk:
                    tabIndex = 5;
                    break;
                case WorkAreaState.History:
                    tabIndex = 6;
                    break;
            }
            ActiveTabIndex = tabIndex;
        }

        /// <summary>
        /// Hooks OK and Cancel on the dialog's view model to HideCurrentDialog, pushes the dialog,
        /// shows it, and then waits until it unloads. So pressing OK hides the dialog, unloading
        /// ends the wait, and the view model's Result is returned. The settings argument is not
        /// passed on to the dialog manager.
        /// </summary>
        public async System.Threading.Tasks.Task<PelsaRex.UI.Windows.DialogResult> ShowCustomDialog(BaseCustomDialog dialog, MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = null)
        {
            if (dialog.ViewModel != null)
            {
                if (dialog.ViewModel is IOkCancelViewModel)
                    ((IOkCancelViewModel) dialog.ViewModel).OkPressed += SaveVideo_OkPressed;
                if (dialog.ViewModel is ICancelViewModel)
                    ((ICancelViewModel) dialog.ViewModel).CancelPressed += SaveVideo_CancelPressed;
            }
            CurrentDialog = dialog;
            _dialogHierarchy.Push(dialog);
            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)MainAppWindow, dialog);
            await dialog.WaitUntilUnloadedAsync();
            return dialog.ViewModel.Result;
        }

        /// <summary>
        /// Same setup as ShowCustomDialog, but it returns as soon as the dialog is shown. The
        /// caller must close it later through HideCurrentDialog, as the batch progress code does.
        /// </summary>
        public async System.Threading.Tasks.Task ShowCustomDialogAsync(BaseCustomDialog dialog, MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = null)
        {
            if (dialog.ViewModel is IOkCancelViewModel)
                ((IOkCancelViewModel) dialog.ViewModel).OkPressed += SaveVideo_OkPressed;
            if (dialog.ViewModel is ICancelViewModel)
                ((ICancelViewModel) dialog.ViewModel).CancelPressed += SaveVideo_CancelPressed;

            CurrentDialog = dialog;
            _dialogHierarchy.Push(dialog);
            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)MainAppWindow, dialog);
        }
        internal void OnConnectionAvailable()
        {
            _searchVM.OnConnectionAvailable();
        }

        protected void panel_ActivityChange(object sender, EventArgs e)
        {
            UpdateActivityState();
        }

        /// <summary>
        /// Binds the control to its view model and, for tab view models, looks up the element named
        /// "outputProfilesControl" as the profile combo box. The control is added to _contents even
        /// when it is null, so later tab indices stay aligned.
        /// </summary>
        private void AddContent(ContentControl contentControl, object dataContext)
        {
            if (contentControl != null)
            {
                contentControl.DataContext = dataContext;
                var tabVM = dataContext as BasicTabViewModel;
                if (tabVM != null)
                    tabVM.ProfileComboBox = contentControl.FindName("outputProfilesControl") as PelsaRex.UI.Controls.HierarchicalComboBox;
            }
            _contents.Add(contentControl);
        }

        /// <summary>
        /// Adds each valid feed once, using the download tab's profile and a default folder. That
        /// folder is the settings directory, or else the shell's "My Video" folder with a fallback
        /// to My Videos under Personal. Feeds without a caption or URL are logged as errors, and
        /// duplicates are logged as warnings. Settings are saved once after the loop, even if
        /// nothing was added.
        /// </summary>
        private void AddFeeds(object sender, AddFeedsEventArgs e)
        {
            var conversionProfile = _downloadVM.ConversionProfile;
            if (conversionProfile == null || e.FeedInfos == null)
                return;
            var description = new FeedDescription();
            var settings = ApplicationSettings.Instance;
            var defaultFolder = !string.IsNullOrEmpty(settings.DefaultDirectory) ? settings.DefaultDirectory : PelsaRex.Instrumentation.Common.ReadShellFolderPath("My Video", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Videos"));
            foreach (FeedInfo feed in e.FeedInfos)
            {
                if (!string.IsNullOrEmpty(feed.Caption) && !string.IsNullOrEmpty(feed.Url))
                {
                    string customLayoutName = null;
                    switch (e.FeedType)
                    {
                        case VD.Core.Enums.SubscriptionType.Search:
                            // Search subscriptions are named after SearchName when it has visible
                            // text, and otherwise after the feed caption.
                            customLayoutName = !string.IsNullOrWhiteSpace(e.SearchName) ? e.SearchName : feed.Caption;
                            break;
                        default:
                            customLayoutName = feed.Caption;
                            break;
                    }

                    // A feed counts as new only if no description has its URL and
                    // FeedsManager.FeedExists also reports it absent. SingleOrDefault throws if
                    // two descriptions already share this URL.
                    var existingFeed = FeedsManager.Instance.FeedDescriptions.SingleOrDefault(f => f.Url == feed.Url);
                    if (!FeedsManager.FeedExists(feed.Url) && existingFeed == null)
                    {
                        // DownloadSince is set to 1970-01-01, so the date check in
                        // ProcessNewRSSDownloads lets every item created after that date through.
                        FeedsManager.Instance.FeedDescriptions.Add(new FeedDescription
                        {
                            Name = customLayoutName,
                            Location = new ResourceLocation(feed.Url),
                            ConversionProfileIdentity = conversionProfile.Identity,
                            AutoUpdate = !e.Disabled,
                            AutoDownload = e.AutoDownload,
                            DownloadSince = new DateTime(1970, 1, 1),
                            DefaultLocation = defaultFolder,
                            FeedType = e.FeedType,
                            ChannelThumbnail = feed.ChannelThumbnail
                        });
                    }
                    else
                    {
                        LogManager.Instance.Add(new LogItem
                        {
                            Type = LogItemType.Warning,
                            Occured = DateTime.Now,
                            TaskEventType = TaskEventType.None,
                            Description = string.Format(LocExtension.GetString("FeedAlreadyExists"), customLayoutName)
                        });
                    }
                }
                else
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Error,
                        Occured = DateTime.Now,
                        TaskEventType = TaskEventType.None,
                        Description = string.Format(LocExtension.GetString("FeedInvalid"), feed.Caption)
                    });
                }
            }
            FeedsManager.Instance.Save();
        }

        private void ApplicationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// An empty path is ignored. If the file cannot be opened, a notification is shown instead.
        /// </summary>
        private async void diskVM_OpenFile(object sender, string e)
        {
            if (!string.IsNullOrEmpty(e))
            {
                var res = OpenFile(e);
                if (!res)
                {

                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("UnableToPlayFile"));
                }
            }
        }

        private void diskVM_SwitchToDownloadPanel(object sender, EventArgs e)
        {
            SetWorkAreaState(WorkAreaState.Download);
        }

        /// <summary>
        /// Shows the batch dialog prefilled with the given URL. After Positive, it either adds each
        /// line as its own download task or builds a merged output file from all the lines. Any
        /// other dialog result does nothing.
        /// </summary>
        public async void DownloadBatch(string playlistUrl, VideoConversionProfile conversionProfile)
        {
            if (!string.IsNullOrEmpty(playlistUrl))
            {
                var batchDownload = new BatchDownloadWindow(playlistUrl, conversionProfile);

                var result = await ShowCustomDialog(batchDownload);

                var vm = (BatchDownloadViewModel)batchDownload.ViewModel;
                if (result == PelsaRex.UI.Windows.DialogResult.Positive)
                {
                    if (!vm.MergeFiles)
                    {
                        Exception x;
                        try
                        {
                            var batchVM = (BatchDownloadViewModel)batchDownload.ViewModel;
                            var batchProgress = new BatchAddProcessWindow();
                            var urlText = batchVM.UrlText;
                            // Text containing "\r" is split on CRLF, and other text on LF, with
                            // empty entries dropped. For example, "a\r\nb\r\n" gives a and b.
                            var txts = urlText.Contains("\r") ? urlText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) : urlText.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                            // In the Free version, when the downgrade message has not been shown,
                            // a warning is displayed. Positive opens registration and ends the
                            // whole batch. Negative opens the features page in the browser.
                            if (FunctionalityManagementCore.Instance.Version == ApplicationVersion.Free &&
                                !FunctionalityManagementCore.Instance.DowngradeMessageShown)
                            {
                                var dResult = await UIHelper.ShowPlusFeaturesWarning(VD.Core.Enums.PlusFeatureWarnings.DowngradeMessageAppVersion, vm => { }, vm => { });

                                if (dResult == PelsaRex.UI.Windows.DialogResult.Positive)
                                {
                                    var mainWindow =
                                        (MainWindow) VDApp.MainWindow;
                                    if (mainWindow != null)
                                    {
                                        mainWindow.Register();
                                        return;
                                    }
                                }
                                else if (dResult == PelsaRex.UI.Windows.DialogResult.Negative)
                                    System.Diagnostics.Process.Start("https://www.vendor.example/features");

                                FunctionalityManagementCore.Instance.DowngradeMessageShown = false;

                                // The cap applies only inside this block. For example, 15 lines
                                // become the first 10, so only 10 tasks are added.
                                if (txts.Length > 10)
                                {
                                    txts = txts.Take(10).ToArray();
                                    var outUrls = string.Empty;
                                    foreach (string txt in txts)
                                        outUrls += txt + "\r\n";
                                    urlText = outUrls;
                                }
                            }

                            var batchProgressVM = (BatchAddProcessViewModel)batchProgress.ViewModel;
                            // The progress dialog is shown without waiting, and its range is set
                            // to 0 through the number of lines.
                            await ShowCustomDialogAsync(batchProgress);
                            var taskManager = TaskManager.Instance;
                            batchProgressVM.ProgressMin = 0;
                            batchProgressVM.ProgressMax = txts.Length;
                            // The task manager stays suspended while tasks are added. The finally
                            // block resumes it and hides the progress dialog even on cancel or
                            // error.
                            taskManager.Suspend();
                            try
                            {
                                for (var i = 0; i < txts.Length; ++i)
                                {
                                    // DoEvents lets the dialog repaint and register a Cancel
                                    // click. Cancel is checked before each line, so lines after it
                                    // are never added.
                                    DispatcherHelper.DoEvents();
                                    if (batchProgressVM.IsCanceled)
                                        break;
                                    // The status shows a one-based position, so with three lines
                                    // it reads position 1 of 3, then 2, then 3.
                                    batchProgressVM.ProgressInfo = string.Format(LocExtension.GetString("BatchProcessState"), i + 1, txts.Length);
                                    try
                                    {
                                        // Blank entries are skipped but still advance the
                                        // progress. An exception from one line is logged and the
                                        // loop continues, but the progress is not advanced for
                                        // that line.
                                        if (!string.IsNullOrEmpty(txts[i]))
                                            taskManager.AddDownloadTask(txts[i], vm.OutputFolder, conversionProfile);
                                        batchProgressVM.ProgressValue ++; 
                                       
                                    }
                                    catch (Exception exc)
                                    {
                                        x = exc;
                                        var ex = x;
                                        LogManager.Instance.Add(new LogItem
                                        {
                                            Type = LogItemType.Error,
                                            Description = LocExtension.GetString("BatchTaskError"),
                                            Occured = DateTime.Now,
                                            Exception = ex
                                        });
                                    }
                                    DispatcherHelper.DoEvents();
                                }
                            }
                            finally
                            {
                                taskManager.Resume();
                                HideCurrentDialog();
                            }
                        }
                        catch (Exception exc)
                        {
                            // Failures outside the per-line loop are written to both the debug
                            // logger and the user-visible log.
                            x = exc;
                            var ex = x;
                            logger.DebugException("btnOk_Click", ex);
                            LogManager.Instance.Add(new LogItem
                            {
                                Type = LogItemType.Error,
                                Description = ex.Message,
                                Occured = DateTime.Now,
                                Exception = ex
                            });
                        }
                    }
                    else
                    {
                        // The merge path saves the KeepOriginals choice to settings first. It then
                        // fixes the merged file's extension: the profile's FileFormat, or mp4 when
                        // the target device is Computer. For example, "clip" becomes "clip.mp4",
                        // and a name containing a dot keeps the text JustBefore returns for "."
                        // plus the new extension.
                        ApplicationSettings.Instance.KeepOriginalVideos = vm.KeepOriginals;
                        ApplicationSettings.Instance.Save();

                        var batchProgress = new BatchAddProcessWindow();
                        var ext = vm.SelectedProfile.FileFormat;
                        if (vm.SelectedProfile.TargetDevice == VideoConversionProfile.TargetDevices.Computer)
                            ext = "mp4";

                        if (vm.MergedFile.Contains("."))
                            vm.MergedFile = vm.MergedFile.JustBefore(".") + "." + ext;
                        else
                            vm.MergedFile += "." + ext;

                        MergeBatchList(vm.UrlText, vm.OutputFolder, vm.MergedFile, vm.SelectedProfile);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the URL list on CRLF or LF, shows the progress dialog without waiting, and hands
        /// the remaining URLs to a single merge task. The task's signaller advances the progress
        /// and reports whether the user cancelled.
        /// </summary>
        private async void MergeBatchList(string batchUrls, string targetDir, string mergeFile, VideoConversionProfile conversionProfile)
        {
            var batchProgress = new BatchAddProcessWindow();
            var batchProgressViewModel = (BatchAddProcessViewModel)batchProgress.ViewModel;
            var txts = batchUrls.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            
            if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ConversionFeature, false))
            {
                if (txts.Length > 3)
                    txts = txts.Take(10).ToArray();
            }

            // Progress starts at 1, and each signal adds one. For example, with 4 URLs, three
            // signals bring the value to 4, and the dialog is then hidden.
            batchProgressViewModel.ProgressMax = txts.Length;
            batchProgressViewModel.ProgressValue = 1;

            await ShowCustomDialogAsync(batchProgress);

            var taskManager = TaskManager.Instance;

            IList<string> urls = new List<string>(txts);
            string nonURL;
            // Removes entries that are empty or whitespace only, one per pass, until none remain.
            // For example, ["a", "  ", "b"] becomes ["a", "b"].
            do
            {
                nonURL = urls.FirstOrDefault(url => string.IsNullOrEmpty(url) || (url != null && url.Trim() == string.Empty));
                if (nonURL != null)
                    urls.Remove(nonURL);
            }
            while (nonURL != null);

            // The merged output goes to the merge file name combined with the target directory.
            taskManager.AddMergeTask(urls, Path.Combine(targetDir, mergeFile), targetDir, conversionProfile,
                new PelsaRex.Instrumentation.VideoConverter(), new TaskProcessingSignaller((processingStatus, e) =>
                {
                    // Invoke runs the progress update on the window's dispatcher thread, whatever
                    // thread calls the signaller.
                    MainAppWindow.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        batchProgressViewModel.ProgressValue++;
                        DispatcherHelper.DoEvents();
                        if (batchProgressViewModel.ProgressValue == batchProgressViewModel.ProgressMax)
                            HideCurrentDialog();
                    }));
                    // Returning the cancel flag lets the merge task learn that the user pressed
                    // Cancel in the progress dialog.
                    return batchProgressViewModel.IsCanceled;
                }));
        }

        private void ExecuteContactSupportCommand(object obj)
        {
            // Opens the support page through the shell's default handler.
            Process.Start("https://licensing.vendor.example/support");
        }

        /// <summary>
        /// While the flyout is open and validation fails, the errors are shown joined by blank
        /// lines and the flyout stays open. Otherwise the flyout toggles. Opening saves and clears
        /// the current content. Closing restores it and then saves the settings and proxy settings.
        /// _vmSetting is used directly, so VMSetting must have been read before the flyout is
        /// closed.
        /// </summary>
        private void ExecuteToggleSettingsCommand(object obj)
        {
            List<string> errors;
            
            if (SettingsShown && !_vmSetting.ValidateSettings(out errors))
            {
                UIHelper.ShowNotificationMessage(string.Join("\n\n", errors));
            }
            else
            {
                var mainWindow = (MainWindow)MainAppWindow;
                mainWindow.settingsFlyout.Margin = IsHamburgerMenuOpen == true ? new Thickness(200, -24, 0, 0) : new Thickness(45, -24, 0, 0);

                SettingsShown = !SettingsShown;
                if (SettingsShown)
                {
                    _prevContent = SelectedContent;
                    SelectedContent = null;
                }
                else
                {
                    SelectedContent = _prevContent;
                    _vmSetting.SaveSettings.Execute(null);
                    _vmSetting.AutoSaveProxySettings();
                }

                // For example, with the menu open and a window 1200 wide, the settings tab control
                // gets 1200 − 240 = 960. With the menu closed it gets 1120.
                double menuWidth = IsHamburgerMenuOpen ? 240 : 80;
                mainWindow.SettingsTabControl.Width = MainAppWindow.ActualWidth - menuWidth;
            }
        }

        /// <summary>
        /// Applies the same flyout margin and width as the toggle command, but only when the value
        /// actually changes, so resizing follows the menu as it opens and closes.
        /// </summary>
        public bool IsHamburgerMenuOpen
        {
            get => _isHamburgerMenuOpen;
            set
            {
                if (_isHamburgerMenuOpen != value)
                { 
                    _isHamburgerMenuOpen = value; 
                    NotifyPropertyChanged("IsHamburgerMenuOpen");

                    var mainWindow = (MainWindow)MainAppWindow;
                    mainWindow.settingsFlyout.Margin = _isHamburgerMenuOpen == true ? new Thickness(200, -24, 0, 0) : new Thickness(45, -24, 0, 0);

                    double menuWidth = IsHamburgerMenuOpen ? 240 : 80;
                    mainWindow.SettingsTabControl.Width = MainAppWindow.ActualWidth - menuWidth;
                }
            }
        }
        /// <summary>
        /// UserData becomes the title only if it is a string. SilentDownload is inverted to decide
        /// whether to show the file dialog, and a missing folder is passed as an empty string.
        /// </summary>
        void HistoryVM_Download(object sender, DownloadEventArgs e)
        {
            DownloadUrl(e.Url, e.UserData as string, !e.SilentDownload, !string.IsNullOrEmpty(e.DefaultFolder) ? e.DefaultFolder : string.Empty, e.DownloadStartNotification, e.ConversionProfile, e.IsAutomaicDownloadTask);
        }

        /// <summary>
        /// All four commands can always execute.
        /// </summary>
        private void InitCommands()
        {
            OpenUpgradeWindow = new RelayCommand(ExecuteOpenUpgradeWindow, param => true);
            ToggleSettingsCommand = new RelayCommand(ExecuteToggleSettingsCommand, param => true);
            ContactSuportCommand = new RelayCommand(ExecuteContactSupportCommand, param => true);
            RunTestCommand = new RelayCommand(ExecuteRunTestCommand, param => true);
        }

        /// <summary>
        /// Raises a second notification named VDWarning alongside its own, so anything bound to
        /// that name also re-reads.
        /// </summary>
        public string lblVideoDownloadWarning
        {
            get { return _lblVideoDownloadWarning; }
            set
            {
                _lblVideoDownloadWarning = value;
                NotifyPropertyChanged("lblVideoDownloadWarning");
                NotifyPropertyChanged("VDWarning");
            }
        }

        private void ExecuteRunTestCommand(object obj)
        {
            ShowLanguageDialogTest();
        }
        /// <summary>
        /// Shows the subtitle language dialog with a single entry for the current culture. Its
        /// Cancel closes the dialog through HideCurrentDialog.
        /// </summary>
        protected async void ShowLanguageDialogTest()
        {
            List<SupportedLanguage> languages = new List<SupportedLanguage>();
            languages.Add(new SupportedLanguage("Test", System.Globalization.CultureInfo.CurrentCulture));
            var lngDialog = new PelsaRex.UI.Windows.SubtitleLanguageWindow(languages);

            var vm = lngDialog.DataContext as SubtitleLanguageWindowViewModel;
            
            vm.CancelPressed += (sender, e) => { HideCurrentDialog(); };
            await ShowCustomDialog(lngDialog);
        }
        /// <summary>
        /// Creation order fixes each tab's index, so inserting or reordering tabs here also means
        /// changing SetWorkAreaState and the switch in ActiveTabIndex. Each view model's events are
        /// wired before its control is added.
        /// </summary>
        private void InitContents()
        {
            _contents = new List<ContentControl>();
            //BrowserTab...
            var browserTab = new PelsaRex.UI.BrowserTab();
            BrowserTabControl = browserTab;
            _browserVM = new BrowserTabViewModel(browserTab.Browser, VDApp.CacheManager, MainAppWindow);
            _browserVM.Download += Tab_Download;
            _browserVM.PropertyChanged += Tab_PropertyChanged;
            AddContent(browserTab, _browserVM);
            // SearchTab...
            searchTab = new SearchTab();
            _searchVM = new SearchTabViewModel(MainAppWindow);
            
            _searchVM.Download += Tab_Download;
            _searchVM.Play += Tab_Play;
            _searchVM.AddFeeds += _searchVM_AddFeeds;
            _searchVM.PropertyChanged += Tab_PropertyChanged;
            _searchVM.ActivityChange += panel_ActivityChange;
            _searchVM.PublishToTwitter += Panel_PublishToTwitter;
            _searchVM.SearchStarted += _searchVM_SearchStarted;
            AddContent(searchTab, _searchVM);
            // ClipboardTab...
            _clipboardVM = new ClipboardTabViewModel(MainAppWindow);
            _clipboardVM.Download += Tab_Download;
            _clipboardVM.Play += Tab_Play;
            _clipboardVM.AddFeeds += _clipboardVM_AddFeeds;
            _clipboardVM.PropertyChanged += Tab_PropertyChanged;
            _clipboardVM.ActivityChange += panel_ActivityChange;
            AddContent(new PelsaRex.UI.ClipboardTab(), _clipboardVM);
            // DownloadTab...
            _downloadVM = new DownloadTabViewModel(MainAppWindow);
            _downloadVM.Download += Tab_Download;
            _downloadVM.Redownload += Tab_Redownload;
            _downloadVM.Play += Tab_Play;
            _downloadVM.PropertyChanged += Tab_PropertyChanged;
            // The guard is needed because the disk view model is created after this handler is
            // attached.
            _downloadVM.DownloadComplete += (ev, args) =>
            {
                if (_diskVM != null)
                    _diskVM.RefreshView();
            };
            _downloadVM.ActivityChange += panel_ActivityChange;
            // The batch window takes the playlist typed in the address box.
            _downloadVM.OnBatchDownload += (ev, args) => DownloadBatch(_downloadVM.CurrentUrl, _downloadVM.ConversionProfile);
            AddContent(new PelsaRex.UI.DownloadTab(), _downloadVM);
            // FeedsTab...
            var FeedsTab = new PelsaRex.UI.FeedsTab();
            _feedsVM = new FeedsTabViewModel(MainAppWindow);
            _feedsVM.Download += Tab_Download;
            _feedsVM.Play += Tab_Play;
            _feedsVM.PropertyChanged += Tab_PropertyChanged;
            _feedsVM.ActivityChange += panel_ActivityChange;
            _feedsVM.Browse += panelSearch_Browse;
            _feedsVM.PublishToFacebook += Panel_PublishToFacebook;
            _feedsVM.PublishToTwitter += Panel_PublishToTwitter;
            _feedsVM.OpenSettings += Panel_OpenSettings;
            _feedsVM.NewDownloadTasks += FeedsPanel_NewDownloadTasks;
            _feedsVM.ActivityChange += panel_ActivityChange;
            AddContent(FeedsTab, _feedsVM);
            // DiskTab...
            _diskVM = new DiskTabViewModel(MainAppWindow);
            _diskVM.SwitchToDownloadPanel += diskVM_SwitchToDownloadPanel;
            _diskVM.OpenFile += diskVM_OpenFile;
            _diskVM.PropertyChanged += Tab_PropertyChanged;
            AddContent(new PelsaRex.UI.DiskTab(), _diskVM);
            // HistoryTab...
            _historyVM = new HistoryTabViewModel(MainAppWindow);
            _historyVM.Download += HistoryVM_Download;
            _historyVM.Play += Tab_Play;
            // History follow requests use the same handler as the search tab.
            _historyVM.AddFeeds += _searchVM_AddFeeds;
            _historyVM.PropertyChanged += Tab_PropertyChanged;
            // History items are loaded before the history control is added, so the tab opens
            // already filled.
            InitProxyHandler();
            AddContent(new PelsaRex.UI.HistoryTab(), _historyVM);
        }

        private void _searchVM_SearchStarted(object sender, EventArgs e)
        {
            if (searchTab != null)
                searchTab.ResetScroll();
        }

        /// <summary>
        /// Sends the broadcast to all seven tab view models. HideBroadcast clears it from the same
        /// seven.
        /// </summary>
        public void ShowBroadcast(Broadcast message)
        {      
            _searchVM.ToggleBroadcast(true, message);
            _browserVM.ToggleBroadcast(true, message);
            _downloadVM.ToggleBroadcast(true, message);
            _clipboardVM.ToggleBroadcast(true, message);
            _feedsVM.ToggleBroadcast(true, message);
            _diskVM.ToggleBroadcast(true, message);
            _historyVM.ToggleBroadcast(true, message);
        }
        public void HideBroadcast()
        {
            _searchVM.ToggleBroadcast(false);
            _browserVM.ToggleBroadcast(false);
            _downloadVM.ToggleBroadcast(false);
            _clipboardVM.ToggleBroadcast(false);
            _feedsVM.ToggleBroadcast(false);
            _diskVM.ToggleBroadcast(false);
            _historyVM.ToggleBroadcast(false);
        }

        /// <summary>
        /// Raises a change for FollowActionCaption on every item in the search, clipboard and
        /// history tabs, so follow buttons re-read their caption after a subscription change.
        /// </summary>
        public void RefreshSubscriptionState()
        {
            foreach (VD.Core.Models.MovieInfo movie in _searchVM.Items)
            {
                movie.NotifyPropertyChange("FollowActionCaption");
            }
            foreach (VD.Core.Models.MovieInfo movie in _clipboardVM.Items)
            {
                movie.NotifyPropertyChange("FollowActionCaption");
            }
            foreach (CacheItem movie in _historyVM.Items)
            {
                movie.NotifyPropertyChange("FollowActionCaption");
            }
            
        }

        /// <summary>
        /// Clipboard follow requests are passed on with this view model as sender, into the variant
        /// that keeps OriginalUrl.
        /// </summary>
        private void _clipboardVM_AddFeeds(object sender, AddFeedsEventArgs e)
        {
            panelSearch_AddFeeds(this, e);
        }

        private void _searchVM_AddFeeds(object sender, AddFeedsEventArgs e)
        {
            panelSearch_AddFeeds(this, e);
        }

        /// <summary>
        /// Browse 
        /// </summary>
        protected void panelSearch_Browse(object sender, UrlEventArgs e)
        {
            // HTML mode resolves the playable URL and title, then builds a page with a single
            // autoplaying video element. The title is HTML-encoded, and the URL is decoded and
            // then HTML-encoded so it can sit in the src attribute. Either way, the browser tab is
            // selected after navigating.
            if (e.IsHtml)
            {
                string url; 
                string title;
                ResourceLocation[] urls;
                UIHelper.InitVideoUrl(e.Url, out title, out url, out urls);
                var html = @"<!doctype html><html><head><meta http-equiv='X-UA-Compatible' content='IE=9'><title>{0}</title><link rel='stylesheet' href='http://releases.flowplayer.org/6.0.5/skin/functional.css'></head><body><div class='flowplayer' data-ratio='0.4167'><video controls autoplay><source type='video/mp4' src='{1}'></video></div></body></html>";
                var htmlContent = html.Replace("{0}", WebUtility.HtmlEncode(title)).Replace("{1}", WebUtility.HtmlEncode(WebUtility.UrlDecode(url)));
                _browserVM.NavigateBrowser(htmlContent, true);
            }
            else
                _browserVM.NavigateBrowser(e.Url, false);
            SetWorkAreaState(WorkAreaState.Browser);
        }

        protected void FeedsPanel_NewDownloadTasks(object sender, EventArgs<IList<FeedItemInfo>> e)
        {
            IList<FeedItemInfo> tasks = e.Value;
            ProcessNewRSSDownloads(tasks);
        }

        /// <summary>
        /// Starts downloads for new feed items, at most three per call. For example, with five
        /// eligible items, the first three start and the other two stay unmarked for a later call.
        /// Feed state is saved afterwards. A balloon tip listing the started titles appears only
        /// when that setting is on and at least one download started.
        /// </summary>
        private void ProcessNewRSSDownloads(IList<FeedItemInfo> tasks)
        {

            bool newDownloadsAvailable = false;
            if (tasks != null && tasks.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine(LocExtension.GetString("NewRSSDownloadsNotification"));
                int totalDownloads = 0;
                foreach (FeedItemInfo task in tasks)
                {

                    if (totalDownloads > 2)
                        break;

                    DownloadedFeedItems fitem = null;
                    // A link not seen before gets a new record dated today. A known link is
                    // handled only if a record for it is still not downloaded. Otherwise it is
                    // skipped.
                    DownloadedFeedItems existingFeed = task.Feed.FeedItems.FirstOrDefault(f => f.Url == task.LinkUrl);
                    var feedExisted = false;
                    if (existingFeed == null)
                    {
                        var newItem = new DownloadedFeedItems { Url = task.LinkUrl, VideoName = task.VideoName, Created = DateTime.Now.Date };
                        task.Feed.FeedItems.Add(newItem);
                        fitem = newItem;
                    }
                    else
                    {
                        fitem = task.Feed.FeedItems.FirstOrDefault(f => f.Url == task.LinkUrl && f.Downloaded == false);
                        feedExisted = fitem == null;
                    }
                    
                    if (feedExisted || fitem == null)
                        continue;
                    // Items created on or before the feed's DownloadSince date are skipped. For
                    // example, DownloadSince of today skips an item created today, while the 1970
                    // default lets it through.
                    if (fitem.Created != null && task.Feed.DownloadSince != null && Convert.ToDateTime(task.Feed.DownloadSince).Date >= Convert.ToDateTime(fitem.Created))
                        continue;

                    VideoConversionProfile videoProfile = null;
                    try
                    {
                        // If no profile matches, or the lookup throws, the exception is swallowed
                        // and the download goes ahead with a null profile.
                        videoProfile = VD.Core.Conversion.ConversionProfileManager.Instance.Profiles.FirstOrDefault(i => i.Identity.Equals(task.Feed.ConversionProfileIdentity));
                        videoProfile.FeedFileNameFormat = task.Feed.DownloadFileNameFormat;
                    }
                    catch {}

                    DownloadUrl(task.LinkUrl, task.VideoName, false, task.Feed.DefaultLocation, null, videoProfile, true);
                    // The item is marked as downloaded right after DownloadUrl returns, which for
                    // async void happens at its first await, before the download itself finishes.
                    fitem.Downloaded = true;
                    fitem.IsNew = false;
                    newDownloadsAvailable = true;
                    totalDownloads++;
                    sb.AppendLine(task.VideoName);
                }

                FeedsManager.Instance.Save();
                if (ApplicationSettings.Instance.ShowNotificationNewRSSDownloads)
                    if (newDownloadsAvailable == true)
                        VDApp.DisplayBalloonTip(LocExtension.GetString("ApplicationName"), sb.ToString(), System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        private void Panel_PublishToTwitter(object sender, EventArgs<IList<MovieInfo>> e)
        {
            if (e != null && e.Value != null)
                PublishToFaceBook(e.Value);
        }

        /// <summary>
        /// Ignores events that carry no video list.
        /// </summary>
        private void Panel_PublishToFacebook(object sender, EventArgs<IList<MovieInfo>> e)
        {
            if (e != null && e.Value != null)
                PublishToFaceBook(e.Value);
        }

        /// <summary>
        /// If no Facebook access token is saved, the user is asked, and Negative stops. Otherwise
        /// the authentication window opens modally. If it returns false, it is closed and nothing
        /// is shared. Otherwise its response data goes to the Facebook integration option. Each
        /// video's link is then shared.
        /// </summary>
        private async void PublishToFaceBook(IList<MovieInfo> videos)
        {
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
            {
                var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("NoTwitterIntegration"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
                if (res == UI.Windows.DialogResult.Negative)
                    return;

                var authBroker = new WebAuthenticationBroker(VD.Core.Enums.WebAuthenticationType.Facebook);
                authBroker.ShowDialog();
                if (authBroker.DialogResult == false)
                {
                    authBroker.Close();
                    return;
                }
                var authLogic = (WABViewModel)authBroker.DataContext;

                var fbIntegration = IntegrationSettings.Instance.GetIntegrationOption<FacebookIntegrationOption>();
                if (fbIntegration != null)
                {
                    fbIntegration.ProcessToken(authLogic.ResponseData, authLogic);
                }
                authBroker.Close();
            }
            foreach (var info in videos)
            {
                PelsaRex.UI.Helpers.IntegrationHelper.ShareVideoOnFaceBook(info.LinkUrl);
            }
        }

        /// <summary>
        /// Unlike the toggle command, this neither stores the current content nor clears
        /// SelectedContent.
        /// </summary>
        private void Panel_OpenSettings(object sender, EventArgs<string> e)
        {
            SettingsShown = true;
        }

        /// <summary>
        /// When any tab changes ShowLog, the new value is copied to the browser, search, download,
        /// disk and history view models only.
        /// </summary>
        private void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowLog")
            {
                var show = ((BasicTabViewModel)sender).ShowLog;
                _browserVM.ShowLog = show;
                _searchVM.ShowLog = show;
                _downloadVM.ShowLog = show;
                _diskVM.ShowLog = show;
                _historyVM.ShowLog = show;
            }
        }

        /// <summary>
        /// Loads the application cache's items into the history tab. Any failure is swallowed and
        /// leaves history empty.
        /// </summary>
        private void InitProxyHandler()
        {
            try
            {
                ApplicationFileCache = VDApp.CacheManager;
                if (ApplicationFileCache != null && ApplicationFileCache.CachedItems != null)
                    _historyVM.SetItems(ApplicationFileCache.CachedItems);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hands the path to the shell to open. It returns false for an empty path or when starting
        /// the process throws.
        /// </summary>
        private bool OpenFile(string filePath)
        {

            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    Process.Start(filePath);

                    return true;
                }
                else
                    throw new ArgumentNullException("filePath");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same rules as AddFeeds, but it also stores the feed's OriginalUrl. Follow requests from
        /// the search, clipboard and history tabs and from channel following go through here.
        /// </summary>
        private void panelSearch_AddFeeds(object sender, AddFeedsEventArgs e)
        {
            var conversionProfile = _downloadVM.ConversionProfile;

            if (conversionProfile == null || e.FeedInfos == null)
                return;

            var description = new FeedDescription();
            var settings = ApplicationSettings.Instance;
            var defaultFolder = !string.IsNullOrEmpty(settings.DefaultDirectory) ? settings.DefaultDirectory : PelsaRex.Instrumentation.Common.ReadShellFolderPath("My Video", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Videos"));

            foreach (FeedInfo feed in e.FeedInfos)
            {
                if (!string.IsNullOrEmpty(feed.Caption) && !string.IsNullOrEmpty(feed.Url))
                {
                    string customLayoutName = null;
                    switch (e.FeedType)
                    {
                        case VD.Core.Enums.SubscriptionType.Search:
                            customLayoutName = !string.IsNullOrWhiteSpace(e.SearchName) ? e.SearchName : feed.Caption;
                            break;
                        default:
                            customLayoutName = feed.Caption;
                            break;
                    }

                    var existingFeed = FeedsManager.Instance.FeedDescriptions.SingleOrDefault(f => f.Url == feed.Url);
                    if (!FeedsManager.FeedExists(feed.Url) && existingFeed == null)
                    {
                        FeedsManager.Instance.FeedDescriptions.Add(new FeedDescription
                        {
                            Name = customLayoutName,
                            Location = new ResourceLocation(feed.Url),
                            ConversionProfileIdentity = conversionProfile.Identity,
                            AutoUpdate = !e.Disabled,
                            AutoDownload = e.AutoDownload,
                            DownloadSince = new DateTime(1970, 1, 1),
                            DefaultLocation = defaultFolder,
                            FeedType = e.FeedType,
                            ChannelThumbnail = feed.ChannelThumbnail,
                            OriginalUrl = feed.OriginalUrl
                        });
                    }
                    else
                    {
                        LogManager.Instance.Add(new LogItem
                        {
                            Type = LogItemType.Warning,
                            Occured = DateTime.Now,
                            TaskEventType = TaskEventType.None,
                            Description = string.Format(LocExtension.GetString("FeedAlreadyExists"), customLayoutName)
                        });
                    }

                }
                else
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Error,
                        Occured = DateTime.Now,
                        TaskEventType = TaskEventType.None,
                        Description = string.Format(LocExtension.GetString("FeedInvalid"), feed.Caption)
                    });
                }
            }
            FeedsManager.Instance.Save();
        }

        /// <summary>
        /// OK and Cancel on dialogs shown through ShowCustomDialog both close the top dialog.
        /// </summary>
        private void SaveVideo_OkPressed(object sender, EventArgs e)
        {
            HideCurrentDialog();
        }

        private void Tab_Download(object sender, DownloadEventArgs e)
        {
            // Multi-video requests are added on the sending tab when it is a tab view model, and
            // on the download tab otherwise.
            var vm = sender is BasicTabViewModel ? sender as BasicTabViewModel : _downloadVM;
            // A URL goes through DownloadUrl's routing. Without a URL, a non-empty video list is
            // queued as multiple tasks. If there is neither, nothing happens.
            if (!string.IsNullOrEmpty(e.Url))
            {
                DownloadUrl(e.Url, e.UserData as string, !e.SilentDownload, !string.IsNullOrEmpty(e.DefaultFolder) ? e.DefaultFolder : string.Empty, e.DownloadStartNotification, e.ConversionProfile, e.IsAutomaicDownloadTask);
            }
            else if (e.Videos != null && e.Videos.Count > 0)
                vm.AddMultipleDownloadTasks(e.Videos, e.PlaylistName, e.ShowDialog);
        }

        private void UpdateActivityState()
        {
            // Only the download, browser, search and clipboard tabs count toward the window's
            // activity.
            IsActive = _downloadVM.IsActive || _browserVM.IsActive || _searchVM.IsActive || _clipboardVM.IsActive;
        }

        private void VMSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SettingsShown")
                NotifyPropertyChanged("SettingsShown");
        }

        #endregion

        #region VD App Helpers

        /// <summary>
        /// Returns the current WPF Application cast to App, fetched again on every use.
        /// </summary>
        private App VDApp
        {
            get
            {
                return (App) System.Windows.Application.Current;
            }
        }
        #endregion
        /// <summary>
        /// Plain auto-properties raise no change notification, so bindings read these ad flags only
        /// when they first bind.
        /// </summary>
        public bool ShowBottomAd { get; set; }

        public bool ShowRightAd { get; set; }

        private void SaveVideo_CancelPressed(object sender, System.EventArgs e)
        {
            
            HideCurrentDialog();
        }
        /// <summary>
        /// A failed task is downloaded again from its page URL with the file dialog, and its old
        /// file name becomes the path. A task in any other state is restarted in place with the
        /// given profile.
        /// </summary>
        protected void Tab_Redownload(object sender, RedownloadEventArgs e)
        {
            if (e.Task != null)
            {
                DownloadTask downloadTask = e.Task;
                if (e.Task.Status == VD.Core.Enums.TaskStatus.Failed)
                    Download(downloadTask.VideoPageUrl, true, e.Task.FileName, e.ConversionProfile);
                else
                    TaskManager.Instance.RestartTask(e.Task, e.ConversionProfile);
            }
        }
        /// <summary>
        /// Without a playlist name the URL opens in the single-video player. Otherwise the playlist
        /// viewer opens with the given videos.
        /// </summary>
        protected async void Tab_Play(object sender, UrlEventArgs e)
        {

            if (string.IsNullOrEmpty(e.PlaylistName))
            {
                var dialogViewer = new PelsaRex.UI.Windows.VideoPlayer(e.Url);
                await ShowVideoPlayer(dialogViewer);
                
            }
            else
            {
                var dialogViewer = new PelsaRex.UI.Windows.ViewerPlaylist(e.Url, e.PlaylistName, e.VideosNumber, e.Movies);
                await ShowViewerDialog(dialogViewer);
            }

            
        }
        /// <summary>
        /// The dialog is shown through the window's DataContext, cast to this view model type. The
        /// result is true only when the dialog ends with Positive.
        /// </summary>
        protected async System.Threading.Tasks.Task<bool> ShowViewerDialog(PelsaRex.UI.Windows.BaseCustomDialog dialogWindow)
        {
            var vm = dialogWindow.DataContext as ViewerViewModel;

            var dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings { FirstAuxiliaryButtonText = 
                    LocExtension.GetString("Close"), AnimateShow = true, AnimateHide = true };

            PelsaRex.UI.Windows.DialogResult res = await ((MainWindowViewModel)((MainWindow)MainAppWindow).DataContext).ShowCustomDialog(dialogWindow, dialogSettings);
            return res == PelsaRex.UI.Windows.DialogResult.Positive;
        }
        /// <summary>
        /// Waits until the player dialog unloads and returns true only for a Positive result.
        /// </summary>
        protected async System.Threading.Tasks.Task<bool> ShowVideoPlayer(PelsaRex.UI.Windows.BaseCustomDialog dialogWindow)
        {
            var dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                FirstAuxiliaryButtonText =
                    LocExtension.GetString("Close"),
                AnimateShow = true,
                AnimateHide = true
            };

            PelsaRex.UI.Windows.DialogResult res = await ShowCustomDialog(dialogWindow, dialogSettings);
            return res == PelsaRex.UI.Windows.DialogResult.Positive;
        }
    }
}
