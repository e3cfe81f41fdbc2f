/*
 * Backs a browser tab built on a WebView2 control. It keeps navigation state (back, forward,
 * location, loading indicator and status text) in bindable properties, turns typed text into
 * either a URL or a search, and decides whether the current page can be downloaded. WebView2
 * navigation events arrive in the three handlers wired in InitBrowser. These handlers marshal onto
 * the control's dispatcher, refresh CanGoBack and CanGoForward, and update Location and Status.
 * When a source change lands on a new address, a history entry is also recorded in the background
 * if the setting allows it. Downloads are raised through the Download event with the current
 * Location, and the selected conversion profile is saved to application settings each time the
 * setter accepts one.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using VD.Core.Cache;
using VD.Core.Clipboard;
using VD.Core.Conversion;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using ResourceLocation = VD.Core.Models.ResourceLocation;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Helpers;
using GameAnalyticsSDK.Net;

namespace PelsaRex.ViewModel
{
    public class BrowserTabViewModel : BasicTabViewModel
    {
        #region <<  Fields  >>
        private Microsoft.Web.WebView2.Wpf.WebView2 _browser = null;
        /// <summary>
        /// The format slots are filled as follows: {0} is Plus or Free, {1} is the current version,
        /// and {2} is the UI two-letter language. HomePageUrl then appends a cb parameter.
        /// </summary>
        const string DEFAULT_BROWSER_PAGE_TEMPLATE = "https://start-page.example/tabs/browse/v5/index.php?source=desktop&vname={0}&vnumber={1}&lang={2}";
        /// <summary>
        /// Only {0} is filled, and it receives the raw typed text without URL encoding.
        /// </summary>
        const string GOOGLE_SEARCH_TEMPLATE = "https://www.google.com/search?q={0}";
        private const string BROWSER_BLANK_URL = "about:blank";
        private readonly ICache _cacheManager = null;
        private bool _canGoBack;
        private bool _canGoForward;
        private string _location;
        /// <summary>
        /// Backs IsBrowserLoading. It is set to Visible when a navigation starts and to Hidden when
        /// one completes.
        /// </summary>
        private Visibility _isBrowserLoaded;
        #endregion

        #region <-  Profile methods  ->

        /// <summary>
        /// Settles the profile at construction. An empty saved identity is replaced by the default
        /// and saved. The saved identity is then looked up in the flattened profile tree, falling
        /// back to the default when nothing matches. Finally, a premium result is swapped for the
        /// default when custom presets are not available. Each assignment goes through the setter,
        /// so an accepted group is saved again.
        /// </summary>
        private void InitializeProfileGroup()
        {
            if (string.IsNullOrEmpty(VD.Core.Settings.ApplicationSettings.Instance.ConversionProfileIdentify))
            {
                VD.Core.Settings.ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
                VD.Core.Settings.ApplicationSettings.Instance.Save();
            }
            // Flatten follows the Groups children, so nested groups are searched as well as
            // top-level ones.
            var savedProfileGroup = ConversionProfiles.Flatten<ProfileGroup>((VD.Core.Conversion.ProfileGroup profile) => profile.Groups).FirstOrDefault((VD.Core.Conversion.ProfileGroup profile) => profile.Identity == (VD.Core.Settings.ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));


            // The saved identity may match no profile in the flattened tree. In that case the
            // default is looked up there too.
            SelectedProfileGroupBrowser = savedProfileGroup ?? ConversionProfiles.Flatten<ProfileGroup>((VD.Core.Conversion.ProfileGroup profile) => profile.Groups).FirstOrDefault((VD.Core.Conversion.ProfileGroup p) => p.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);

            if (SelectedProfileGroupBrowser.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ConvertToCustomPresets))
                SelectedProfileGroupBrowser = ConversionProfiles.Flatten<ProfileGroup>((VD.Core.Conversion.ProfileGroup profile) => profile.Groups).FirstOrDefault((VD.Core.Conversion.ProfileGroup profile) => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);

        }
        /// <summary>
        /// Backing field for SelectedProfileGroupBrowser. It stays null until the setter accepts a
        /// value.
        /// </summary>
        private VD.Core.Conversion.ProfileGroup _profileGroup = null;

        #endregion
        #region <<  Propeties  >>

        /// <summary>
        /// Raised by OnDownload with the URL, the ConversionProfile, and whether the task is
        /// automatic. Nothing is raised when no handler is attached or the URL is empty.
        /// </summary>
        public event EventHandler<DownloadEventArgs> Download;

        public VD.Core.Conversion.ProfileGroup SelectedProfileGroupBrowser
        {
            get
            {
                return _profileGroup;
            }
            set
            {
                // When custom presets are unavailable, a premium group is rejected with a popup,
                // and the previous group and saved identity stay unchanged.
                if (value.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ConvertToCustomPresets, showPopup: true))
                    return;

                _profileGroup = value;
                VD.Core.Settings.ApplicationSettings.Instance.ConversionProfileIdentify = _profileGroup.Identity;
                VD.Core.Settings.ApplicationSettings.Instance.Save();

                NotifyPropertyChanged("SelectedProfileGroupBrowser");
            }
        }

        public bool CanGoBack
        {
            get { return _canGoBack; }
            set
            {
                _canGoBack = value;
                NotifyPropertyChanged("CanGoBack");
            }
        }

        public bool CanGoForward
        {
            get { return _canGoForward; }
            set
            {
                _canGoForward = value;
                NotifyPropertyChanged("CanGoForward");
            }
        }

        public bool CanGoHome
        {
            // HomePageUrl embeds the current second, so Location rarely equals it. While the start
            // page is shown, Location holds the "TelmeLin Homepage" label instead.
            get { return Location != HomePageUrl; }
        }

        public ICommand GoCommand { get; private set; }

        public ICommand GoHomeCommand { get; private set; }

        public bool IsBrowserShown
        {
            get
            {
                return _browser.Visibility == Visibility.Visible;
            }
            set
            {
                // Hidden rather than Collapsed, so the control keeps its layout space while it is
                // not shown.
                _browser.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                NotifyPropertyChanged("IsBrowserShown");
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                // The equality guard stops repeated source reports of the same address from
                // re-raising notifications. CanGoHome is raised as well because it is computed
                // from Location.
                if (_location != value)
                {
                    _location = value;
                    NotifyPropertyChanged("Location");
                    NotifyPropertyChanged("CanGoHome");
                }
            }
        }
        public Visibility IsBrowserLoading
        {
            get
            {
                return _isBrowserLoaded;
            }
            set
            {
                _isBrowserLoaded = value;
                NotifyPropertyChanged("IsBrowserLoading");
            }
        }

        public ICommand NavigateBackCommand { get; private set; }

        public ICommand NavigateForwardCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        protected override bool MainActionCommandConditions
        {
            get
            {
                // The main action follows CanDownload, as last set by CheckIfUrlIsDownloadable.
                return CanDownload;
            }
        }

        private string HomePageUrl
        {
            get
            {
                // Built fresh on each read. The edition name, version and UI language fill the
                // template; for example, the Free edition with an English UI gives vname=Free and
                // lang=en. The cb value is the whole seconds since the Unix epoch in UTC, so reads
                // in different seconds produce different strings.
                var versionTypeName = FunctionalityManagementCore.Instance.Version == ApplicationVersion.Premium ? "Plus" : "Free";
                var version = CommonHelper.CurrentVersion;
                var timestamp = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                var templateUrl = string.Format(DEFAULT_BROWSER_PAGE_TEMPLATE, versionTypeName, version, LocalizationManager.UICulture.TwoLetterISOLanguageName);
                templateUrl += "&cb=" + timestamp.ToString();
                return templateUrl;
            }
        }

        #endregion //End Properties region.

        #region <<  Constructor  >>
        public BrowserTabViewModel(Microsoft.Web.WebView2.Wpf.WebView2 browser, ICache cacheManager, Window mainAppWindow) : base(mainAppWindow)
        {
            // The cache manager is stored before InitBrowser hooks events, because history saving
            // triggered by those events uses it. Location starts as the home URL before any source
            // change replaces it.
            InitializeProfileGroup();
            _cacheManager = cacheManager;
            InitCommands();
            _location = HomePageUrl;
            InitBrowser(browser);

        }
        #endregion


        #region <<  Methods - IDisposable implementation  >>
        public sealed override void Dispose()
        {
            // Only suppresses finalization for this instance.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region <<  Methods - Command implementation  >>

        protected override void ExecuteDownloadVideoCommand(object parameter)
        {
            // Both download commands send the current Location; the flash variant marks the
            // request as automatic.
            OnDownload(Location);
        }

        protected override void ExecuteFlashDownloadVideoCommand(object parameter)
        {
            OnDownload(Location, isAutoDownload: true);
        }

        protected void InitCommands()
        {
            GoHomeCommand = new RelayCommand(ExecuteGoHomeCommand);

            RefreshCommand = new RelayCommand(ExecuteRefreshCommand);

            NavigateBackCommand = new RelayCommand(ExecuteNavigateBackCommand);

            NavigateForwardCommand = new RelayCommand(ExecuteNavigateForwardCommand);

            GoCommand = new RelayCommand(ExecuteGoCommand);
        }

        #endregion
        /// <summary>
        /// Saving is allowed unless LHDT is set, the cache already holds items, and at least three
        /// days have passed since LHDT; in that case the CacheHistory feature check decides. For
        /// example, LHDT four days ago with one cached item goes to the check, while LHDT two days
        /// ago returns true.
        /// </summary>
        private bool CanSaveHistory()
        {
            VD.Core.Settings.ApplicationSettings settings = VD.Core.Settings.ApplicationSettings.Instance;

            if (settings.LHDT != null && _cacheManager.CachedItems != null && _cacheManager.CachedItems.Count > 0)
            {
                var diffDays = (DateTime.Now - Convert.ToDateTime(settings.LHDT)).TotalDays;

                if (diffDays >= 3)
                {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.CacheHistory))
                        return false;
                }
            }
            return true;
        }
        private void SaveHistoryItem(string url)
        {
            // Runs on a thread-pool task, so resolving the page does not block the UI thread.
            // ClipboardManager must recognize the URL first; otherwise nothing is stored.
            Task.Run(() =>
            {
                ClipboardItem clipboardItem;
                var isClipboardText = ClipboardManager.Instance.IsClipboardUrl(url, out clipboardItem);
                if (!isClipboardText)
                    return;

                // TalviNia and ExternalLink items already carry a title, URL and image from the
                // clipboard parse, so they are cached directly.
                if (clipboardItem.ItemType == ClipboardItemType.TalviNia || clipboardItem.ItemType == ClipboardItemType.ExternalLink)
                {
                    if (!CanSaveHistory())
                        return;
                    _cacheManager.AddCacheItem(clipboardItem.ItemTitle, clipboardItem.ItemURL, string.Empty, clipboardItem.ItemImageURL, null, DateTime.Now, clipboardItem.ItemType, clipboardItem.TalviNiaAPIGroupId, clipboardItem.TalviNiaAPISiteName);
                }
                else
                {
                    // Other URLs need a matching download handler. Its resolver type is created by
                    // reflection and asked for the initial resource info.
                    VideoDownloadHandler videoDownloadHandler = VideoDownloadExtension.GetHandlerByURL(url);
                    if (videoDownloadHandler == null)
                        return;

                    if (!CanSaveHistory())
                        return;

                    BaseResolver baseResolver = (BaseResolver)Activator.CreateInstance(videoDownloadHandler.Type);

                    ResourceLocation resLoc = new ResourceLocation(url);
                    // ShowErrors is a static flag and is switched off around the lookup, so errors
                    // from this background resolve are not shown.
                    BaseResolver.ShowErrors = false;
                    var info = baseResolver.GetInitialResourceInfo(resLoc, false);
                    BaseResolver.ShowErrors = true;

                    // An entry needs a mapped URL, a thumbnail and a non-live stream. The page URL
                    // is stored, not the mapped one, and the item type is Unknown.
                    if (info?.MappedUrl == null || String.IsNullOrEmpty(info.MappedUrl.URL))
                        return;

                    if (String.IsNullOrEmpty(info.Thumbnail))
                        return;

                    // Don't save history if url is live streaming
                    if (info.MappedUrl.IsLive)
                        return;

                    string title = info.Title;

                    _cacheManager.AddCacheItem(title, url, info.Duration, info.Thumbnail, null, DateTime.Now, ClipboardItemType.Unknown, "", "");
                }

            });

        }

        private void ExecuteGoCommand(object obj)
        {
            // obj is expected to be the address TextBox; any other argument does nothing.
            if (!(obj is TextBox))
                return;

            var textField = obj as TextBox;

            var textBinding = textField.GetBindingExpression(TextBox.TextProperty);
            // Pushing the binding first copies text that is typed but not yet committed into
            // Location, so the rest of the method sees it.
            textBinding.UpdateSource();

            string inputUrl = Location;

            string url;

            if (!Location.ToLower().StartsWith("http"))
                url = "http://" + Location;
            else
                url = Location;

            if (!inputUrl.Contains("."))
            {
                // A single-argument call binds to the private overload, which navigates without
                // setting IsActive or adding a scheme.
                this.NavigateBrowser(string.Format(GOOGLE_SEARCH_TEMPLATE, inputUrl));
            }
            else
            {
                try
                {
                    this.NavigateBrowser(url);
                }
                catch (Exception ex)
                {
                    // If navigation throws, the raw text is searched instead and the exception
                    // message is reported to analytics.
                    _browser.CoreWebView2.Navigate(string.Format(GOOGLE_SEARCH_TEMPLATE, inputUrl));
                    GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "BrowserTabViewModel.ExecuteGoCommand " + ex.Message);
                }
            }
        }

        private void ExecuteGoHomeCommand(object obj)
        {
            NavigateBrowser(HomePageUrl);
        }

        private void ExecuteNavigateBackCommand(object obj)
        {
            // Back, forward and refresh act on CoreWebView2 directly, so they need it to be
            // initialized when the command runs.
            _browser.CoreWebView2.GoBack();
        }

        private void ExecuteNavigateForwardCommand(object obj)
        {
            _browser.CoreWebView2.GoForward();
        }

        private void ExecuteRefreshCommand(object obj)
        {
            _browser.CoreWebView2.Reload();
        }

        private void HideScriptErrors(bool hide)
        {
            // Reads the private _axIWebBrowser2 field by reflection and sets its Silent property.
            // It returns when the field is missing. When the field value is null, it subscribes to
            // Loaded and tries again then.
            var fi = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fi == null)
                return;

            var browser = fi.GetValue(_browser);
            if (browser != null)
            {
                browser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, browser, new object[] { hide });
            }
            else
            {
                _browser.Loaded += (o, s) => HideScriptErrors(hide);
            }
        }
        /// <summary>
        /// Sets up events for the web browser.
        /// </summary>
        private void InitBrowser(Microsoft.Web.WebView2.Wpf.WebView2 browser)
        {
            // All three handlers read _browser, so the field is set before they are subscribed.
            _browser = browser;
            _browser.SourceChanged += _browser_LoadingStateChanged;
            _browser.NavigationCompleted += _browser_FrameLoadEnd;
            _browser.NavigationStarting += _browser_FrameLoadStart;

            if (_browser != null && _browser.CoreWebView2 != null)
                _browser.CoreWebView2.Navigate("https://web.facebook.com/watch?v=625288444914711");

        }

        private void _browser_FrameLoadStart(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Navigations with an empty URI are ignored.
            if (string.IsNullOrEmpty(e.Uri))
                return;

            // Dispatcher.Invoke runs the property updates on the control's thread and waits for
            // them. The loading indicator is shown and Status names the URI being loaded.
            _browser.Dispatcher.Invoke(() =>
            {
                CanGoBack = _browser.CanGoBack;
                CanGoForward = _browser.CanGoForward;
                IsBrowserLoading = Visibility.Visible;
                Status = string.Format(LocExtension.GetString("BrowserStatusTemplateLoading"), e.Uri);
            });
        }

        private void _browser_FrameLoadEnd(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The loader is hidden before the empty-source check, so it clears even when no status
            // is written.
            _browser.Dispatcher.Invoke(() =>
            {
                CanGoBack = _browser.CanGoBack;
                CanGoForward = _browser.CanGoForward;
                IsBrowserLoading = Visibility.Hidden;
            });

            if (string.IsNullOrEmpty(_browser.CoreWebView2.Source))
                return;

            // Titles containing "telmelinr" use the parent template, shown with the brand
            // spelling. The title is lower-cased first, so the rest of it appears in lower case.
            if (_browser.CoreWebView2.DocumentTitle.ToLower().Contains("telmelinr"))
                Status = string.Format(LocExtension.GetString("ParentBrowserStatusTemplate"), _browser.CoreWebView2.DocumentTitle.ToLower().Replace("telmelinr", "TelmeLin"));
            else
                Status = string.Format(LocExtension.GetString("BrowserStatusTemplateNavigated"), _browser.CoreWebView2.DocumentTitle);

            // Downloadability is checked again after every completed navigation that has a
            // non-empty source.
            CheckIfUrlIsDownloadable();
        }

        /// <summary>
        /// This is where Location follows the page. The start page shows a label instead of its
        /// URL; other pages set Location to the source and refresh Status from the title.
        /// </summary>
        private void _browser_LoadingStateChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            _browser.Dispatcher.Invoke(() =>
            {
                CanGoBack = _browser.CanGoBack;
                CanGoForward = _browser.CanGoForward;

                // Before the control has loaded, only the back and forward flags are updated.
                if (_browser.IsLoaded)
                {
                    CheckIfUrlIsDownloadable();

                    // The start page is matched by substring, so its query string, including the
                    // changing cb value, does not affect the match.
                    if (_browser.Source.AbsoluteUri.Contains("https://start-page.example/tabs/browse/v5/index.php"))
                        Location = "TelmeLin Homepage";
                    else
                    {
                        if (_browser.CoreWebView2.DocumentTitle.ToLower().Contains("telmelinr"))
                            Status = string.Format(LocExtension.GetString("ParentBrowserStatusTemplate"), _browser.CoreWebView2.DocumentTitle.Replace("TelmeLinr", "TelmeLin"));
                        else
                            Status = string.Format(LocExtension.GetString("BrowserStatusTemplateNavigated"), _browser.CoreWebView2.DocumentTitle);

                        // A history item is saved only when the address actually changes and
                        // EnableHistoryCatcher is on, so reloading the same address adds no entry.
                        if (Location != _browser.CoreWebView2.Source)
                        {
                            Location = _browser.CoreWebView2.Source;
                            if (VD.Core.Settings.ApplicationSettings.Instance.EnableHistoryCatcher) SaveHistoryItem(Location);
                        }
                    }
                }


            });
        }

        private void CheckIfUrlIsDownloadable()
        {
            // Starts on a task but does all its work inside Dispatcher.Invoke, because it reads
            // Location and sets the bindable CanDownload. Any exception sets CanDownload to false
            // and is reported to analytics.
            Task.Run(() =>
            {
                try
                {
                    _browser.Dispatcher.Invoke(() =>
                    {
                        VideoDownloadHandler VideoDownload = VideoDownloadExtension.GetHandlerByURL(Location);
                        // A new Regex is built for each supported-site pattern, and FirstOrDefault
                        // stops at the first one matching Location.
                        var vp = VideoDownload?.supportedSites?.FirstOrDefault(x => new Regex(x.UrlPattern).IsMatch(Location));

                        // A page is downloadable when a playlist downloader exists for Location,
                        // or its handler lists any stream domains, or a supported-site pattern
                        // matched.
                        CanDownload = Location.GetPlaylistDownloader() != null || ((VideoDownload != null && VideoDownload.VideoStreamDomains?.Count() > 0) || vp != null) ? true : false;
                    });
                }
                catch (Exception e)
                {
                    _browser.Dispatcher.Invoke(() =>
                    {
                        CanDownload = false;
                    });
                    GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "BrowserTabViewModel.CheckIfUrlIsDownloadable: " + e.Message);
                }
            });

        }

        private void NavigateBrowser(string targetUrl)
        {
            _browser.CoreWebView2.Navigate(targetUrl);
        }
        private void OnDownload(string url, bool isAutoDownload = false)
        {
            if (Download != null && !String.IsNullOrEmpty(url))
            {
                Download(this, new DownloadEventArgs { Url = url, ConversionProfile = ConversionProfile, IsAutomaicDownloadTask = isAutoDownload });
            }
        }

        public void NavigateBrowser(string url, bool isHtml = false)
        {
            // Marks the tab active before navigating.
            IsActive = true;
            if (!isHtml)
            {
                if (url.IndexOf("://") == -1)
                {
                    url = "http://" + url;
                }

                _browser.CoreWebView2.Navigate(url);
            }
            else
            {
                _browser.CoreWebView2.Navigate(url);
            }
        }

    }

}
