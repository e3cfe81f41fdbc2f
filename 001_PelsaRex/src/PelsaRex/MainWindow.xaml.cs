/*
 * Hosts the application's main window and routes outside input into the view model. Clipboard
 * changes, WM_COPYDATA strings from other processes, named-pipe requests from a second launch,
 * file-watcher events, startup arguments and tray-icon clicks all end in MainWindowViewModel calls
 * such as Download, AddDetectedUrls or SetWorkAreaState. The constructor builds the view model and
 * queues its remaining setup on the dispatcher. Main_Loaded then starts the timers, updater,
 * broadcasts, pipe server and ad browser, and OnSourceInitialized hooks WndProc once the window
 * handle exists. Flags such as _silentClose and the balloon fields are set by one event handler
 * and read by a later one, so their order matters.
 */
using AutoUpdaterDotNET;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VD.Core;
using VD.Core.Broadcasts;
using VD.Core.Cache;
using VD.Core.Clipboard;
using VD.Core.Common;
using static VD.Core.Common.NativeImplementation;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.FunctionalityManagement;
using VD.Core.Localization;
using VD.Core.Messages;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using PelsaRex.Ads;
using PelsaRex.FileWatcher;
using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Sounds;
using PelsaRex.Properties;
using PelsaRex.UI;
using PelsaRex.UI.Controls;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using PelsaRex.ViewModel;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using DialogResult = PelsaRex.UI.Windows.DialogResult;
using FileAccess = System.IO.FileAccess;
using Point = System.Windows.Point;
using Task = System.Threading.Tasks.Task;

namespace PelsaRex
{
    public partial class MainWindow : MetroWindow, IAdsHost
    {
        /// <summary>
        /// Fetches broadcast messages. InitBackMessager configures it and OptionalChecks starts it,
        /// and both check it for null before use.
        /// </summary>
        private readonly BackMessenger _broadcastMessenger = new BackMessenger(new VersionProvider());

        /// <summary>
        /// The pipe name the background server thread listens on. A second launch must open this
        /// same name for its "showwindow" line to arrive.
        /// </summary>
        internal const string NamedPipeName = "\\\\.\\pipe\\vd_f83c137c-ea9f-4556-b5ef-c6cfb3611f40";

        /// <summary>
        /// Format string whose {0} receives the millisecond timestamp when the log is exported to
        /// the desktop.
        /// </summary>
        private string LogFileName = "TelmeLin-Logs-{0}.txt";
        /// <summary>
        /// Exact WM_COPYDATA text that brings the window forward and opens the license window.
        /// </summary>
        public static string WM_UPGRADE = "Upgrade";
        private bool windowLoaded;
        private bool _isFirstTimeMinimized = true;
        /// <summary>
        /// True while the window is hidden in the tray. MinimizeToTray sets it and ActivateMainForm
        /// clears it.
        /// </summary>
        private bool _isHiddenToTray;
        private readonly object _locker = new object();
        /// <summary>
        /// When true, the next Closing skips the close-action setting and the prompt and shuts the
        /// app down. The tray Exit item, the Quit menu item, a WM_CLOSE with one specific wParam
        /// and the prompt paths that exit all set it. Window_Closing clears it after each close
        /// attempt.
        /// </summary>
        private bool _silentClose = false;

        private NotificationMessageHandler _notificationBackMessageHandler;


        private bool? isNewVersionAvailable = null;
        private bool _partnerSdkReady;
        private string LatestAvailableVersion { get; set; }

        private App VDApp => (App) Application.Current;

        private MainWindowViewModel ViewModel => (MainWindowViewModel) DataContext;

        /// <summary>
        /// Prefix of a WM_COPYDATA query that asks whether a URL has a handler. The answer is
        /// WndProc's return value, 1 or 0.
        /// </summary>
        private const string WM_PREFIX_ISSUPPORTED = "IsSupported";

        /// <summary>
        /// While true, a balloon click only acts on a pending broadcast. ApplyUrl resets it to
        /// false before it shows its own clipboard balloon.
        /// </summary>
        private bool _updateNotificationBaloonDisplayed;

        /// <summary>
        /// Channel URL that the next balloon click follows. The click clears it and switches to the
        /// RSS area.
        /// </summary>
        private string channelBaloonUrl = string.Empty;

        /// <summary>
        /// One-second colour fade, filled in by InitEventItemStoryboard.
        /// </summary>
        private readonly Storyboard eventItemStoryboard = new Storyboard();

        /// <summary>
        /// The last clipboard URL that ApplyUrl accepted as downloadable. A copy equal to it,
        /// ignoring case, is skipped. The RSS balloon branch reads it to fetch a feed title.
        /// </summary>
        private string oldClipboard = string.Empty;

        /// <summary>
        /// Playlist URL and its downloader, set together when a playlist-only link is announced. A
        /// balloon click turns them into a batch download only when both are present, and then
        /// clears both.
        /// </summary>
        private string playlistBaloonUrl = string.Empty;

        private PlaylistDownloadHandler playlistHandler;

        /// <summary>
        /// When true, the next balloon click takes the RSS branch, which resets it.
        /// </summary>
        private bool rssBaloonClicked;

        private VideoDownloadHandler rssHandler;

        /// <summary>
        /// Search terms and domain that a balloon click follows. The click needs both to be
        /// non-empty and clears both afterwards.
        /// </summary>
        private string searchBaloonDomain = string.Empty;

        private string searchBaloonTerms = string.Empty;


        /// <summary>
        /// Cache taken from App.CacheManager. InitProxyHandler copies its items into the view
        /// model's history.
        /// </summary>
        private ICache ApplicationFileCache { get; set; }
        private static readonly Logger logger = Logger.Instance;
        /// <summary>
        /// This flag and the timestamp below throttle the low-disk warning to once every 30
        /// minutes. Both reset as soon as free space is back above the threshold.
        /// </summary>
        private bool lowDiskSpaceWarningShown = false;
        private DateTime? lowSpaceLastNotificationTime = null;
        /// <summary>
        /// Hourly license and update check, set up by InitUpdateTimer.
        /// </summary>
        private readonly DispatcherTimer tmrUpdate = new DispatcherTimer();
        /// <summary>
        /// Runs CoreUpdateHelper every 15 minutes, set up by InitCoreUpdateTimer.
        /// </summary>
        private readonly DispatcherTimer tmrCoreUpdate = new DispatcherTimer();
        /// <summary>
        /// Checks free space on the download drive every 5 seconds, set up by InitDiskSpaceTimer.
        /// </summary>
        private readonly DispatcherTimer tmrDiskSpace = new DispatcherTimer();
        private readonly DispatcherTimer tmrRemoveOld = new DispatcherTimer();

        /// <summary>
        /// Builds the view model and queues most setup on the dispatcher, so tray, log, proxy and
        /// storyboard setup run after the constructor returns. An exception in the main block is
        /// logged and does not stop construction; the settings tab hook, splash completion and
        /// windowLoaded still follow.
        /// </summary>
        public MainWindow()
        {
            TelemetryConfiguration.Active.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
            // ResourceDictionary.Add throws on a key that already exists, so this resource can be
            // added only once per application. It starts in the download state.
            System.Windows.Application.Current.Resources.Add("SelectedWorkState", WorkAreaState.Download);
            var settings = ApplicationSettings.Instance;

            InitializeComponent();

            ShowDialogsOverTitleBar = false;
            SetValue(IsCloseButtonEnabledWithDialogPropertyKey, true);
            // The view model must exist before ApplyUrl and the calls below, which reach it
            // through the ViewModel property.
            DataContext = new MainWindowViewModel(this);
            betaCanvas.Visibility = Visibility.Collapsed;

            // Checks the clipboard once at startup. windowLoaded is still false here, so a
            // downloadable URL is only detected or announced, never downloaded right away.
            ApplyUrl(ApplicationSettings.Instance.MonitorClipboard);
            VDApp.HideCustomSplashScreen();

            // For a tray start the window is minimized before LoadWindowState runs, so the saved
            // bounds are not applied. A saved maximized state still switches it to maximized, and
            // ApplyStartupArgs minimizes and hides it again once loaded.
            if (VDApp.StartMinimized)
                MinimizeToTray();
            LoadWindowState();

            // BeginInvoke queues these setup steps behind the current dispatcher work, so they run
            // after construction in the order they were queued.
            Dispatcher.BeginInvoke(new Action(InitTrayIcon));
            try
            {
                Dispatcher.BeginInvoke(new Action(InitLogManager));
                // Finished downloads are kept across restarts unless the setting asks to clear
                // them.
                TaskManager.Instance.PersisCompletedTasks = !ApplicationSettings.Instance.ClearFinishedDownloadsOnRestart;
                FeedsManager.Instance.OnSaved += Instance_OnSaved;
                var fileWatcher = new FileWatch();
                fileWatcher.FileWatchUrlEventsArgs += fileWatcher_FileWatchUrlEventsArgs;

                try
                {
                    // The try only covers queuing the call. An exception inside InitProxyHandler
                    // is handled by that method's own catch.
                    Dispatcher.BeginInvoke(new Action(InitProxyHandler));
                }
                catch { }

                Dispatcher.BeginInvoke(new Action(InitEventItemStoryboard));
                ((App)Application.Current).IsMainFormActive = true;
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
                // The window opens in the browser area. Clipboard, pipe, file-watcher and tray
                // events later switch it to the download area.
                ViewModel.SetWorkAreaState(WorkAreaState.Browser);
                ToggleUpgradeMenu();
                // Every add, remove or reset in the task list recounts the active downloads for
                // the menu badge.
                TaskManager.Instance.Tasks.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs e)
                {
                    UpdateActiveDownloadsIndicator();
                };
            }
            catch (Exception ex)
            {
                logger.DebugException("Exception during main window creation", ex);
            }

            SettingsTabControl.SelectionChanged += SettingsTabControl_SelectionChanged;

            App.CustSplashScreen?.LoadComplete();

            // From here on, ApplyUrl may start a clipboard download directly instead of only
            // announcing it.
            windowLoaded = true;

            // The license-expiry warning waits until the dispatcher is idle, after the queued
            // setup and loading work have run.
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                await FunctionalityManagementCore.Instance.WarnLicenseExpired();
            })
            , DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Shows or collapses the ad strip. When shown, the strip is 92 pixels high and navigates
        /// to adsUrl. When hidden, its height is 0 and no navigation happens. Navigation is also
        /// skipped while _AdsBrowser or its CoreWebView2 is not yet ready.
        /// </summary>
        internal void ShowAds(string adsUrl, bool showAds)
        {
            var ads = HamburgerMenuCtl.AdsBrowserContainer;
            if (ads != null)
            {
                ads.Visibility = !showAds ? Visibility.Collapsed : Visibility.Visible;
                ads.Height = !showAds ? 0 : 92;
            }
            if (showAds)
            {
                _AdsBrowser?.CoreWebView2?.Navigate(adsUrl);
            }
        }

        public WebView2 _AdsBrowser { get; set; }

        /// <summary>
        /// Sets the download menu badge to the number of tasks that are connecting, extracting,
        /// preparing, converting or downloading. Waiting, paused and finished tasks do not count.
        /// For example, three downloads plus one waiting task give "3", and none clears the badge
        /// to null.
        /// </summary>
        public void UpdateActiveDownloadsIndicator()
        {
            // The list is built on the calling thread, which can be a worker thread when the call
            // comes from CollectionChanged. Only the Tag assignment is posted to the dispatcher.
            var activeTasks = TaskManager.Instance.Tasks.Where(t => t.Status == VD.Core.Enums.TaskStatus.Connecting || t.Status == VD.Core.Enums.TaskStatus.Extracting || t.Status == VD.Core.Enums.TaskStatus.Preparing || t.Status == VD.Core.Enums.TaskStatus.Converting || t.Status == VD.Core.Enums.TaskStatus.Downloading).ToList();

            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                if (activeTasks == null || activeTasks.Count == 0)
                    hMenuDownload.Tag = null;
                else
                    hMenuDownload.Tag = activeTasks.Count.ToString();
            }), null);
        }

        /// <summary>
        /// Adds up new items across all feeds for the feeds menu badge, capping feeds from the two
        /// checked hosts at 15 and 25 items. For example, a feed on the first host with 40 new
        /// items plus another feed with 10 gives 15 + 10 = 25. A total of 0 clears the badge to
        /// null.
        /// </summary>
        public void UpdateNewRSSVideos()
        {
            var newVideos = 0;
            foreach (var feedDescription in FeedsManager.Instance.FeedDescriptions)
            {
                var newFeedItems = feedDescription.FeedItems.Where(v => v.IsNew).ToList();
                if (newFeedItems == null)
                    continue;
                var newItemsCount = newFeedItems.Count;
                if (feedDescription.Url.Contains("googleapis.com") && newItemsCount > 15)
                    newItemsCount = 15;
                else if (feedDescription.Url.Contains("vimeo.com") && newItemsCount > 25)
                    newItemsCount = 25;
                newVideos += newItemsCount;
            }

            hMenuFeeds.Tag = (newVideos == 0 ? null : newVideos.ToString());
        }

        /// <summary>
        /// Hides the buy-premium entry of the main context menu when the view model reports a
        /// license, and shows it otherwise. It runs at startup and again after the license and
        /// about windows close.
        /// </summary>
        public void ToggleUpgradeMenu()
        {
            var viewMenu = FindResource("MainAppMenu") as ContextMenu;
            if (viewMenu != null)
            {
                foreach (var item in viewMenu.Items)
                {
                    if (item is MenuItem menuItem)
                    {
                        if (menuItem.Name == "BuyPremiumMenuItem")
                            menuItem.Visibility = (DataContext as MainWindowViewModel).IsAppLicensed ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the selected settings tab in the view model only for indexes above 0. Choosing
        /// the first tab leaves the stored index unchanged.
        /// </summary>
        private void SettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0 && SettingsTabControl != null && SettingsTabControl.Items != null && SettingsTabControl.Items.Count > 0)
            {
                var addedItem = e.AddedItems[0];
                var settingItemIndex = SettingsTabControl.Items.IndexOf(addedItem);
                if (settingItemIndex > 0)
                    ((MainWindowViewModel)DataContext).SettingsTabIndex = settingItemIndex;
            }
            // Only the flyout's own tab switch (not a bubbled combo or inner tab change) is a change of working area.
            if (e.OriginalSource == SettingsTabControl)
                (DataContext as MainWindowViewModel)?.VMSetting?.ChangeWorkingArea.Execute(e);
        }

        /// <summary>
        /// Mirrors the settings tab control's selection. The setter writes only on a change, so
        /// assigning the current index raises no extra SelectionChanged.
        /// </summary>
        public int SettingsTabIndex
        {
            get => SettingsTabControl.SelectedIndex;
            set
            {
                if (SettingsTabControl.SelectedIndex != value)
                    SettingsTabControl.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Shows a MessageWindow and completes with the user's DialogResult after the dialog
        /// unloads. Any Metro dialog already open is hidden first. OK and Cancel hide the dialog
        /// and then call their handler with the dialog's view model; the two option buttons only
        /// hide it. Null captions fall back to the localized Ok and Cancel text, and the option
        /// buttons get captions only when given.
        /// </summary>
        public async Task<DialogResult> ShowConfirmationMessage(string msg, Action<MessageWindowViewModel> positiveActionHandler,
            Action<MessageWindowViewModel> negativeActionHandler = null, bool hasAbilityToDisableNotifications = true,
            string okCaption = null, string cancelCaption = null, string optionCaption = null, string option2Caption = null)
        {
            BaseCustomDialog currentDialog = await DialogManager.GetCurrentDialogAsync<BaseCustomDialog>(this);
            if (currentDialog != null)
            {
                await DialogManager.HideMetroDialogAsync(this, currentDialog);
            }

            var msgDialog = new MessageWindow();
            var msgWndVM = ((MessageWindowViewModel) msgDialog.ViewModel);
            msgWndVM.Message = msg;
            msgWndVM.OkCaption = okCaption ?? LocExtension.GetString("Ok");
            msgWndVM.CancelCaption = cancelCaption ?? LocExtension.GetString("Cancel");
            if (!string.IsNullOrEmpty(optionCaption))
                msgWndVM.OptionCaption = optionCaption;

            if (!string.IsNullOrEmpty(option2Caption))
                msgWndVM.Option2Caption = option2Caption;
            msgWndVM.ShowAbilityToDisableNotifications = hasAbilityToDisableNotifications;
            msgWndVM.OkPressed += async (sender, e) =>
            {
                await DialogManager.HideMetroDialogAsync(this, msgDialog);
                positiveActionHandler?.Invoke(msgWndVM);
            };
            msgWndVM.CancelPressed += async (sender, e) =>
            {
                await DialogManager.HideMetroDialogAsync(this, msgDialog);
                negativeActionHandler?.Invoke(msgWndVM);
            };
            msgWndVM.OptionPressed += async (sender, e) =>
            {
                await DialogManager.HideMetroDialogAsync(this, msgDialog);
            };
            msgWndVM.Option2Pressed += async (sender, e) =>
            {
                await DialogManager.HideMetroDialogAsync(this, msgDialog);
            };
            await DialogManager.ShowMetroDialogAsync(this, msgDialog);

            // Keeps the dialog at least a tenth of the window height, for example 80 pixels for an
            // 800-pixel window, and resizes it with the window.
            msgDialog.MinHeight = ActualHeight / 10;
            SizeChangedEventHandler sizeChangedHandler = (sender, args) =>
            {
                msgDialog.MinHeight = ActualHeight / 10;
                msgDialog.MaxHeight = ActualHeight;
            };
            SizeChanged += sizeChangedHandler;

            // Result is read only after the dialog unloads, that is, after one of the button
            // handlers has hidden it.
            await msgDialog.WaitUntilUnloadedAsync();
            var dlgRes = msgDialog.ViewModel.Result;


            return dlgRes;
        }

        /// <summary>
        /// Shows a notice with a null cancel caption and returns once it is on screen, without
        /// waiting for the user. It goes through ShowCustomDialog, so the view model shows it.
        /// </summary>
        public async Task ShowNotificationMessage(string msg, Action<MessageWindowViewModel> positiveActionHandler = null, string okCaption = null)
        {
            BaseCustomDialog currentDialog = await DialogManager.GetCurrentDialogAsync<BaseCustomDialog>(this);
            if (currentDialog != null)
            {
                await DialogManager.HideMetroDialogAsync(this, currentDialog);
            }

            var msgDialog = new MessageWindow();
            var msgViewModel = ((MessageWindowViewModel) msgDialog.ViewModel);
            msgViewModel.Message = msg;
            msgViewModel.OkCaption = okCaption ?? LocExtension.GetString("Ok");
            msgViewModel.CancelCaption = null;
            msgViewModel.ShowAbilityToDisableNotifications = false;
            msgViewModel.OkPressed += async (sender, e) =>
            {
                await DialogManager.HideMetroDialogAsync(this, msgDialog);
                positiveActionHandler?.Invoke(msgViewModel);
            };
            await ShowCustomDialog(msgDialog);

            msgDialog.MinHeight = ActualHeight / 10;
            SizeChangedEventHandler sizeChangedHandler = (sender, args) =>
            {
                msgDialog.MinHeight = ActualHeight / 10;
                msgDialog.MaxHeight = ActualHeight;
            };
            SizeChanged += sizeChangedHandler;
        }

        /// <summary>
        /// Same notice as ShowNotificationMessage, but it awaits the dialog's unload and returns
        /// its Result. Callers can therefore wait until OK is pressed.
        /// </summary>
        public async Task<DialogResult> ShowNotificationMessageSync(string msg, Action<MessageWindowViewModel> positiveActionHandler, string okCaption = null)
        {
            BaseCustomDialog currentDialog = await DialogManager.GetCurrentDialogAsync<BaseCustomDialog>(this);
            if (currentDialog != null)
            {
                await DialogManager.HideMetroDialogAsync(this, currentDialog);
            }

            var msgDialog = new MessageWindow();
            var msgViewModel = ((MessageWindowViewModel) msgDialog.ViewModel);
            msgViewModel.Message = msg;
            msgViewModel.OkCaption = okCaption ?? LocExtension.GetString("Ok");
            msgViewModel.CancelCaption = null;
            msgViewModel.ShowAbilityToDisableNotifications = false;
            msgViewModel.OkPressed += async (sender, e) =>
            {
                await DialogManager.HideMetroDialogAsync(this, msgDialog);
                positiveActionHandler?.Invoke(msgViewModel);
            };
            await ShowCustomDialog(msgDialog);

            msgDialog.MinHeight = ActualHeight / 10;
            SizeChangedEventHandler sizeChangedHandler = (sender, args) =>
            {
                msgDialog.MinHeight = ActualHeight / 10;
                msgDialog.MaxHeight = ActualHeight;
            };
            SizeChanged += sizeChangedHandler;

            await msgDialog.WaitUntilUnloadedAsync();
            var dlgRes = msgDialog.ViewModel.Result;
            return dlgRes;
        }

        /// <summary>
        /// Hands the dialog to the view model, which does the showing.
        /// </summary>
        public async Task ShowCustomDialog(BaseCustomDialog dialog, MetroDialogSettings settings = null)
        {
            await this.ViewModel.ShowCustomDialog(dialog, settings);
        }

        #region main-menu actions
        /// <summary>
        /// A URL is downloadable when a playlist downloader matches it, or when a handler matches
        /// and lists at least one video stream domain. A handler whose VideoStreamDomains is null
        /// or empty does not qualify.
        /// </summary>
        private bool IsDownloadableLink(string url)
        {
            var videoIDHandler = url.GetHandlerByURL();
            return url.GetPlaylistDownloader() != null || (videoIDHandler != null && videoIDHandler.VideoStreamDomains?.Count() > 0);
        }

        /// <summary>
        /// Starts the updater against the build feed. Passing async false makes the check
        /// synchronous, which OptionalChecks uses at load; the timer and the menu items use the
        /// asynchronous form.
        /// </summary>
        protected void AutoUpdate(bool async = true)
        {
            AutoUpdater.Synchronous = !async;

            AutoUpdater.Start("https://get.videoapp.example/windows/v5/builds.xml");
        }

        /// <summary>
        /// Records OldLicenseNotified in the settings when the license is old. Exceptions are
        /// logged at trace level.
        /// </summary>
        private async void CheckIfUpgradeRequired()
        {
            try
            {
                if (FunctionalityManagementCore.Instance.IsOldLicense)
                {
                    var dialogSettings = new MetroDialogSettings
                    {
                        AffirmativeButtonText = LocExtension.GetString("Ok"),
                        FirstAuxiliaryButtonText = LocExtension.GetString("Cancel"),
                        ColorScheme = MetroDialogOptions.ColorScheme,
                        AnimateShow = true,
                        AnimateHide = true
                    };

                    ApplicationSettings.Instance.OldLicenseNotified = true;
                }
            }
            catch (Exception ex)
            {
                logger.TraceException("CheckIfUpgradeRequired failed", ex);
            }
        }

        /// <summary>
        /// Opens the settings flyout on the tab at index 5.
        /// </summary>
        public void OpenSettingsConnections()
        {
            settingsFlyout.IsOpen = true;
            SettingsTabControl.SelectedIndex = 5;
        }

        /// <summary>
        /// Decides what a close request does. With _silentClose set, it goes straight to shutdown.
        /// Otherwise DefaultCloseAction chooses quit, minimize to tray, or a prompt. e.Cancel must
        /// be set before the first await, because the window reads it when the handler returns at
        /// that await. Everything after the await runs once the close has already been cancelled.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            var selectedAction = ApplicationSettings.Instance.DefaultCloseAction;
            if (!_silentClose)
            {
                if (selectedAction == ApplicationSettings.CloseActions.Quit)
                {
                    SaveWindowState();

                    e.Cancel = false;
                    Application.Current.Shutdown();
                    return;
                }

                // Both remaining actions keep the window open. From the prompt path, the app can
                // then exit only through Application.Shutdown.
                e.Cancel = true;
                if (selectedAction == ApplicationSettings.CloseActions.MinimizeToTray)
                    MinimizeToTray();

                if (selectedAction == ApplicationSettings.CloseActions.ShowPrompt)
                {
                    e.Cancel = true;
                    //show prompt
                    var dialogRes = await UIHelper.ShowConfirmationMessage(string.Format("{0}\n\n({1})", LocExtension.GetString("ExitPrompt"),
                        LocExtension.GetString("CanBeAdjusted")),
                        true, LocExtension.GetString("OptionYes"),
                        LocExtension.GetString("OptionNo"), LocExtension.GetString("Cancel"));

                    // A positive answer exits. The don't-show-again variant also makes Quit the
                    // default, so later closes skip the prompt.
                    if (dialogRes == PelsaRex.UI.Windows.DialogResult.Positive || dialogRes == PelsaRex.UI.Windows.DialogResult.PositiveDontShowAgain)
                    {
                        //exit
                        if (dialogRes == PelsaRex.UI.Windows.DialogResult.PositiveDontShowAgain)
                        {
                            VD.Core.Settings.ApplicationSettings.Instance.DefaultCloseAction = ApplicationSettings.CloseActions.Quit;
                            VD.Core.Settings.ApplicationSettings.Instance.Save();
                        }

                        // If tasks are still running, a second confirmation appears. Yes cancels
                        // converting, downloading and waiting tasks, ignoring any error from each
                        // Cancel, then disposes the task manager, saves the window state and shuts
                        // down. No passes a null handler, so the app keeps running.
                        if (!_silentClose && TaskManager.Instance.IsActive)
                        {
                            await ShowConfirmationMessage(LocExtension.GetString("ActiveTasksNotification"),
                                (m) =>
                                {
                                    //cancel all active downloads
                                    var runningTasks = TaskManager.Instance.Tasks.Where(t =>
                                        t.Status == VD.Core.Enums.TaskStatus.Converting ||
                                        t.Status == VD.Core.Enums.TaskStatus.Downloading ||
                                        t.Status == VD.Core.Enums.TaskStatus.Waiting).ToList();

                                    foreach (var task in runningTasks)
                                        try { task.Cancel(); } catch { }

                                    _silentClose = true;
                                    TaskManager.Instance.Dispose();
                                    SaveWindowState();
                                    Application.Current.Shutdown();
                                },
                                null,
                                false,
                                LocExtension.GetString("OptionYes"),
                                LocExtension.GetString("OptionNo"));
                        }
                        else
                        {
                            //0 active downloads
                            _silentClose = true;
                            Application.Current.Shutdown();
                        }
                    }
                    else
                    {
                        if (dialogRes == PelsaRex.UI.Windows.DialogResult.ThirdResult)
                            return;//user changed his mind about closing the app.

                        //user canceled exit, he's going to the tray
                        if (dialogRes == PelsaRex.UI.Windows.DialogResult.NegativeDontShowAgain)
                        {
                            // A No with don't-show-again stores tray as the default, so later
                            // closes minimize without asking.
                            VD.Core.Settings.ApplicationSettings.Instance.DefaultCloseAction = ApplicationSettings.CloseActions.MinimizeToTray;
                            VD.Core.Settings.ApplicationSettings.Instance.Save();
                        }

                        MinimizeToTray();
                    }
                }
            }

            // The flag is spent on this close attempt, whichever path ran.
            _silentClose = false;

            // Cancel is still false here only on a silent close, because every other path either
            // returned or set Cancel to true.
            if (!e.Cancel)
            {
                SaveWindowState();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Saves the bounds only in the Normal state, so a maximized or minimized window keeps the
        /// last restored size and position. The state itself is always saved, mapped to the core
        /// enum by its numeric value.
        /// </summary>
        private void SaveWindowState()
        {
            try
            {
                if (WindowState == WindowState.Normal)
                {
                    ApplicationSettings.Instance.LastWindowPosLeft = Left;
                    ApplicationSettings.Instance.LastWindowPosTop = Top;
                    ApplicationSettings.Instance.LastWindowWidth = Width;
                    ApplicationSettings.Instance.LastWindowHeight = Height;
                }

                ApplicationSettings.Instance.LastWindowState =
                    (VD.Core.Enums.WindowState) Enum.ToObject(typeof(VD.Core.Enums.WindowState), WindowState);
            }
            catch (Exception ex)
            {
                logger.DebugException("Unable to save window state", ex);
            }
        }

        /// <summary>
        /// Restores the saved state. A saved maximized state is applied as maximized, and the saved
        /// bounds are applied only while the window is Normal. On error the failure is logged and
        /// the window keeps its current placement.
        /// </summary>
        private void LoadWindowState()
        {
            try
            {
                if (ApplicationSettings.Instance.LastWindowState ==
                    (VD.Core.Enums.WindowState) Enum.ToObject(typeof(VD.Core.Enums.WindowState), WindowState.Maximized))
                {
                    // Toggling Topmost, as in Main_Loaded, brings the window restored maximized to
                    // the front without leaving it pinned.
                    WindowState = WindowState.Maximized;
                    Topmost = true;
                    Topmost = false;
                }

                if (WindowState == WindowState.Normal)
                {
                    Left = ApplicationSettings.Instance.LastWindowPosLeft;
                    Top = ApplicationSettings.Instance.LastWindowPosTop;
                    Width = ApplicationSettings.Instance.LastWindowWidth;
                    Height = ApplicationSettings.Instance.LastWindowHeight;
                }
            }
            catch (Exception ex)
            {
                logger.DebugException("Unable to load window state", ex);
            }
        }
        #endregion

        #region file watcher event handlers
        /// <summary>
        /// Runs on the watcher's thread, so the work is invoked synchronously on the dispatcher. It
        /// switches to the download area, shows and restores the window, records the page URL as
        /// detected and starts its download.
        /// </summary>
        private void fileWatcher_FileWatchUrlEventsArgs(object sender, FileWatcherEventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                ((MainWindowViewModel)DataContext).SetWorkAreaState(WorkAreaState.Download);

                Show();
                if (WindowState == WindowState.Minimized)
                {
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;
                }
                ViewModel.AddDetectedUrls(e.PageUrl);
                ViewModel.Download(e.PageUrl);
            }));
        }

        #endregion

        /// <summary>
        /// Parses a "/"-separated command string from WM_COPYDATA. For example,
        /// /file"C:\v\a.avi"/file C:\v\b.avi/profileMP3 queues both files with the profile named
        /// MP3. Each value is trimmed and loses one pair of surrounding quotes, and empty values
        /// are skipped. Because "/" separates the parts, a value cannot contain it. A later profile
        /// part replaces an earlier one only when its lookup finds a profile.
        /// </summary>
        private void HandleMessageCommands(string command)
        {
            if (string.IsNullOrEmpty(command))
                return;

            // The leading "/" yields an empty first part, which matches no prefix and is ignored.
            var commandsArray = command.Split('/');
            App app = ((App)System.Windows.Application.Current);


            IList<string> fileUrls = new List<string>();
            VD.Core.Models.VideoConversionProfile commandProfile = null;

            foreach (string cmd in commandsArray)
            {
                if (cmd.StartsWith("file"))
                {
                    string url = cmd.Substring(("file").Length);
                    if (!String.IsNullOrEmpty(url))
                    {
                        url = url.Trim();
                        if (!String.IsNullOrEmpty(url))
                        {
                            if (url.StartsWith("\"") && url.EndsWith("\""))
                            {
                                url = url.Substring(1, url.Length - 2);
                            }
                        }
                        if (!string.IsNullOrEmpty(url))
                        {
                            fileUrls.Add(url);
                        }
                    }
                }
                else if (cmd.StartsWith("profileid"))
                {
                    // This branch is tested before the profile branch because every profileid part
                    // also starts with "profile" and would otherwise be looked up as a name.
                    string profileID = cmd.Substring(("profileid").Length);
                    if (!String.IsNullOrEmpty(profileID))
                    {
                        profileID = profileID.Trim();
                        if (!String.IsNullOrEmpty(profileID))
                        {
                            if (profileID.StartsWith("\"") && profileID.EndsWith("\""))
                            {
                                profileID = profileID.Substring(1, profileID.Length - 2);
                            }
                        }
                        commandProfile = VD.Core.Conversion.ConversionProfileManager.Instance.FindById(profileID) ?? commandProfile;
                    }
                }
                else if (cmd.StartsWith("profile"))
                {
                    string profileName = cmd.Substring(("profile").Length);
                    if (!String.IsNullOrEmpty(profileName))
                    {
                        profileName = profileName.Trim();
                        if (!String.IsNullOrEmpty(profileName))
                        {
                            if (profileName.StartsWith("\"") && profileName.EndsWith("\""))
                            {
                                profileName = profileName.Substring(1, profileName.Length - 2);
                            }
                        }
                        commandProfile = VD.Core.Conversion.ConversionProfileManager.Instance.Find(profileName) ?? commandProfile;
                    }
                }
            }

            if (fileUrls.Count > 0)
            {
                if (TaskManager.Instance != null)
                {
                    var conversionProfile = commandProfile ?? ViewModel.ConversionProfile;
                    // Every collected file is queued as one batch with the /profile(id) profile
                    // or, without one, the view model's current conversion profile.
                    TaskManager.Instance.AddConversionTasks(fileUrls.ToArray(), conversionProfile, new VideoConverter());
                }
            }
        }
        #region init method
        /// <summary>
        /// Points the broadcast messenger at this window's notification handler and sets its
        /// timing: at most one message per 24 hours and a feed refresh every 6 hours. The second
        /// BroadcastLocation assignment is the one in effect. Previously displayed messages are
        /// cleared and the last display time is reset to the DateTime default.
        /// </summary>
        private void InitBackMessager()
        {
            if (_broadcastMessenger != null)
            {
                _notificationBackMessageHandler = new NotificationMessageHandler(this);
                _broadcastMessenger.MessageBrowser = _notificationBackMessageHandler;

                _broadcastMessenger.MessageDisplayInterval = new TimeSpan(24, 0, 0); //24 hours
                _broadcastMessenger.BroadcastLocation = new Uri(StringHelper.EmbedLang(@"http://videoapp.example/xml/broadcasts-{lang}.xml"));
                _broadcastMessenger.BroadcastLocation = new Uri(@"https://videoapp-online.example/windows/broadcasts.xml");
                _broadcastMessenger.UpdateInterval = new TimeSpan(6, 0, 0); //6 hours
                _broadcastMessenger.DisplayedMessages = MessageManager.Instance.Messages;
                _broadcastMessenger.DisplayedMessages?.Clear();
                _broadcastMessenger.LastMessageDisplayTime = new DateTime();
            }
        }

        /// <summary>
        /// Connection events come from NetworkManager and are handled by the two methods below.
        /// </summary>
        private void InitConnectionMonitor()
        {
            NetworkManager.Instance.InternetConnectionUnavailableEvent += InternetConnectionUnavailable;
            NetworkManager.Instance.InternetConnectionAvailableEvent += InternetConnectionAvailable;
        }

        /// <summary>
        /// On reconnect it shows a notice, tells the view model, then resumes only tasks that are
        /// auto-paused and can be resumed, so downloads the user paused stay paused.
        /// Dispatcher.Invoke returns the lambda's Task, and awaiting it lets the loop run after the
        /// notice call completes.
        /// </summary>
        private async void InternetConnectionAvailable(object sender, EventArgs e)
        {
            await Dispatcher.Invoke(async () =>
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("InternetConnectionLost"));
                try
                {
                    this.ViewModel.OnConnectionAvailable();
                }
                catch { }

                foreach (var task in TaskManager.Instance.Tasks)
                {
                    if (task is DownloadTask)
                    {
                        var downloadTask = task as DownloadTask;
                        if (downloadTask.CanBeResumed && downloadTask.AutoPaused)
                        {
                            downloadTask.AutoPaused = false;
                            TaskManager.Instance.ResumeTask(task);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// On disconnect, every pausable download is marked AutoPaused and paused. AutoPaused is
        /// the mark InternetConnectionAvailable checks before resuming a task.
        /// </summary>
        private async void InternetConnectionUnavailable(object sender, EventArgs e)
        {
            await Dispatcher.Invoke(async () =>
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("InternetConnectionUnavailable"));
                foreach (var task in TaskManager.Instance.Tasks)
                {
                    if (task is DownloadTask)
                    {
                        var downloadTask = task as DownloadTask;
                        if (downloadTask.CanBePaused)
                        {
                            downloadTask.AutoPaused = true;
                            downloadTask.Pause();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds a one-second colour fade from green to white that plays once and holds white at
        /// the end. The target property is Background.Color, and the target element is whatever the
        /// storyboard is begun on.
        /// </summary>
        private void InitEventItemStoryboard()
        {
            var diff = new ColorAnimation
            {
                From = Color.FromRgb(0x74, 0xd8, 0x3f), //=> 74, 216 63
                To = Color.FromRgb(0xff, 0xff, 0xff), //=> 255, 255, 255
                Duration = new Duration(new TimeSpan(0, 0, 1)),
                FillBehavior = FillBehavior.HoldEnd,
                RepeatBehavior = new RepeatBehavior(1),
                BeginTime = new TimeSpan(0, 0, 0)
            };
            eventItemStoryboard.Children.Add(diff);
            Storyboard.SetTargetProperty(eventItemStoryboard, new PropertyPath("Background.Color"));
        }

        /// <summary>
        /// Runs through BeginInvoke on the UI thread, so the captured SynchronizationContext is the
        /// dispatcher's and log changes can be posted back to it.
        /// </summary>
        private void InitLogManager()
        {
            var manager = LogManager.Instance;
            manager.Context = SynchronizationContext.Current;
            manager.CollectionChanged += LogManager_CollectionChanged;
        }

        /// <summary>
        /// Reacts to newly added log items. An error can play the error sound and, when it belongs
        /// to a task event, show an error balloon. An ApplicationStarted item with a Completed
        /// event gives the download or conversion sound and balloon, chosen by its status and the
        /// settings. Any exception is swallowed so that logging never breaks the code that added
        /// the item.
        /// </summary>
        protected void LogManager_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (LogItem logItem in e.NewItems)
                    {
                        switch (logItem.Type)
                        {
                            case LogItemType.Error:
                                if (ApplicationSettings.Instance.EnableSoundNotifications && SoundManager.Instance.ErrorOccurredSound != null)
                                {
                                    try
                                    {
                                        SoundManager.Instance.ErrorOccurredSound.Play();
                                    }
                                    catch { }
                                }
                                if (ApplicationSettings.Instance.ShowNotificationError && logItem.TaskEventType != TaskEventType.None)
                                {
                                    VDApp.DisplayBalloonTip(LocExtension.GetString("VideoItemStatusError"), logItem.Description, System.Windows.Forms.ToolTipIcon.Error);
                                }
                                break;
                            case LogItemType.ApplicationStarted:
                                if (logItem.TaskEventType == TaskEventType.Completed)
                                {
                                    if (logItem.LogItemStatus == LogItemStatus.DownloadCompleted)
                                    {
                                        if (ApplicationSettings.Instance.EnableSoundNotifications && ApplicationSettings.Instance.IsDownloadCompletedSoundOn)
                                            SoundManager.Instance.DownloadCompletedSound?.Play();
                                        if (ApplicationSettings.Instance.ShowNotificationDownloadCompletion)
                                            VDApp.DisplayBalloonTip(LocExtension.GetString("ApplicationName"), logItem.Description, System.Windows.Forms.ToolTipIcon.Info);
                                    }
                                    if (logItem.LogItemStatus == LogItemStatus.ConversionCompleted)
                                    {
                                        if (ApplicationSettings.Instance.EnableSoundNotifications && ApplicationSettings.Instance.IsConversionCompletedSoundOn)
                                            SoundManager.Instance.ConversionCompletedSound?.Play();
                                        if (ApplicationSettings.Instance.ShowNotificationConversionCompletion)
                                            VDApp.DisplayBalloonTip(LocExtension.GetString("ApplicationName"), logItem.Description, System.Windows.Forms.ToolTipIcon.Info);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies cached items from the app's cache manager into the view model's history. Any
        /// failure leaves the history unset and is not reported.
        /// </summary>
        private void InitProxyHandler()
        {
            try
            {
                ApplicationFileCache = ((App)App.Current).CacheManager;
                if (ApplicationFileCache != null && ApplicationFileCache.CachedItems != null)
                    ViewModel.SetHistoryItems(ApplicationFileCache.CachedItems);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the three sounds from their saved paths. It then writes back the File each sound
        /// ended up with, or null when none was set, so the settings reflect what the sound manager
        /// accepted.
        /// </summary>
        private void InitSoundManager()
        {
            //initialize sounds
            var soundPath = ApplicationSettings.Instance.DownloadCompleteSound;
            SoundManager.Instance.SetDownloadCompletedSound(soundPath);
            ApplicationSettings.Instance.DownloadCompleteSound = SoundManager.Instance.DownloadCompletedSound?.File;
            soundPath = ApplicationSettings.Instance.ConversionCompleteSound;
            SoundManager.Instance.SetConversionCompletedSound(soundPath);
            ApplicationSettings.Instance.ConversionCompleteSound = SoundManager.Instance.ConversionCompletedSound?.File;
            soundPath = ApplicationSettings.Instance.ErrorSound;
            SoundManager.Instance.SetErrorOccurredSound(soundPath);
            ApplicationSettings.Instance.ErrorSound = SoundManager.Instance.ErrorOccurredSound?.File;
        }

        /// <summary>
        /// Subscribes the tray icon's balloon, click and menu events, raised by App, to this
        /// window's handlers.
        /// </summary>
        private void InitTrayIcon()
        {
            try
            {
                VDApp.NotificationBaloonClick += NotifyIcon_BalloonTipClicked;
                VDApp.NotificationIconUpdatesClick += UpdatesItem_Click;
                VDApp.NotificationIconVisitSiteClick += VisitSiteItem_Click;
                VDApp.NotificationIconHideClick += ShowHideItem_Click;
                VDApp.NotificationIconMaximizeClick += MaximizeItem_Click;
                VDApp.NotificationIconExitClick += ExitItem_Click;
                VDApp.NotificationIconSchedulerClick += SchedulerItem_Click;
                VDApp.NotificationIconClick += NotifyIcon_Click;
            }
            catch { }
        }

        /// <summary>
        /// Ticks hourly. The first tick comes an hour after load, because OptionalChecks already
        /// runs a synchronous update check at load.
        /// </summary>
        private void InitUpdateTimer()
        {
            tmrUpdate.Interval = new TimeSpan(1, 0, 0);
            tmrUpdate.Tick += TmrUpdate_Tick;
            tmrUpdate.IsEnabled = true;
        }

        /// <summary>
        /// While the license is old, each tick adds an error log entry. A CheckForUpdates value
        /// above 0 enables the background update check.
        /// </summary>
        protected void TmrUpdate_Tick(object sender, EventArgs e)
        {
            if (FunctionalityManagementCore.Instance.IsOldLicense)
            {
                LogManager.Instance.Add(new LogItem() { Type = LogItemType.Error, Description = LocExtension.GetString("UpdateLicense"), Occured = DateTime.Now });
            }
            if (ApplicationSettings.Instance.CheckForUpdates > 0)
                AutoUpdate(true);
        }

        /// <summary>
        /// Runs every 15 minutes, plus once right away, because a DispatcherTimer's first tick
        /// comes only after a full interval.
        /// </summary>
        private void InitCoreUpdateTimer()
        {
            tmrCoreUpdate.Interval = new TimeSpan(0, 15, 0);
            tmrCoreUpdate.Tick += TmrCoreUpdate_Tick;
            tmrCoreUpdate.IsEnabled = true;
            TmrCoreUpdate_Tick(tmrCoreUpdate, new EventArgs());
        }

        /// <summary>
        /// The core update runs on the thread pool, so it does not hold the UI thread.
        /// </summary>
        private void TmrCoreUpdate_Tick(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                var coreHelper = new CoreUpdateHelper();
                coreHelper.UpdateCoreDLL();
            });
        }

        /// <summary>
        /// Ticks every 5 seconds; TmrDiskSpace_Tick decides whether anything is shown.
        /// </summary>
        private void InitDiskSpaceTimer()
        {
            tmrDiskSpace.Interval = new TimeSpan(0, 0, 5);
            tmrDiskSpace.Tick += TmrDiskSpace_Tick;
            tmrDiskSpace.IsEnabled = true;
        }

        /// <summary>
        /// Compares free space on the default download directory's drive with LowSpaceThreshold,
        /// taken as megabytes of 1,000,000 bytes. Below the threshold it shows a balloon, writes a
        /// log entry and stops all active tasks, repeating at most every 30 minutes while space
        /// stays low.
        /// </summary>
        private void TmrDiskSpace_Tick(object sender, EventArgs e)
        {
            if (!ApplicationSettings.Instance.MonitorDiskSpace)
                return;

            //ensure we have enough disk space available
            var minAvailableDiskSpace = (long)ApplicationSettings.Instance.LowSpaceThreshold * 1000 * 1000;
            var currentDriveRoot = Path.GetPathRoot(ApplicationSettings.Instance.DefaultDirectory);
            var currentDriveFreeSpace = Utils.GetTotalFreeSpace(currentDriveRoot);
            // A result of -1 takes the else branch, as if there were enough space, and resets the
            // throttle.
            if (currentDriveFreeSpace != -1 && currentDriveFreeSpace < minAvailableDiskSpace)
            {
                // A warning shown less than 30 minutes ago suppresses this one. After 30 minutes
                // it repeats and stops the tasks again.
                if (lowDiskSpaceWarningShown)
                {
                    if (lowSpaceLastNotificationTime.HasValue)
                    {
                        var lastLowSpaceWarningTime = lowSpaceLastNotificationTime.Value;
                        var elapsedTimeFromLastLowSpaceWarning = (DateTime.Now - lastLowSpaceWarningTime).TotalMinutes;
                        if (elapsedTimeFromLastLowSpaceWarning < 30)
                        {
                            return;
                        }
                    }
                }

                lowDiskSpaceWarningShown = true;
                lowSpaceLastNotificationTime = DateTime.Now;
                var notification = "You're running LOW DISK SPACE on drive " + currentDriveRoot + ". All active tasks will be paused. You can resume them when you free up some space. All new downloads will be put in queue until then.";
                VDApp.DisplayBalloonTip(LocExtension.GetString("ApplicationName"), notification, System.Windows.Forms.ToolTipIcon.Warning);
                VD.Core.ErrorManagement.LogManager.Instance.Add(new VD.Core.ErrorManagement.LogItem { Type = VD.Core.ErrorManagement.LogItemType.LowDiskSpace, Description = notification, Occured = DateTime.Now });
                try
                {
                    TaskManager.Instance.StopAllActiveTasks(true);
                }
                catch { }
            }
            else
            {
                // With enough space again, clearing both fields lets the next shortage warn
                // immediately.
                if (lowDiskSpaceWarningShown)
                {
                    lowDiskSpaceWarningShown = false;
                    lowSpaceLastNotificationTime = null;
                }
            }
        }
        #endregion

        private void Instance_OnSaved(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs once the window has loaded. It logs the start and brings the window to the front
        /// unless it is not Normal or /silent was passed. It then starts the services, the pipe
        /// server, the startup arguments and the ad browser, in that order.
        /// </summary>
        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            LogManager.Instance.Add(new LogItem() { Type = LogItemType.ApplicationStarted, Description = LocExtension.GetString("ApplicationStartedEvent"), Occured = DateTime.Now });
            var args = Environment.GetCommandLineArgs();
            bool isSilent = args.Contains("/silent");
            if ((WindowState == System.Windows.WindowState.Normal) && (!isSilent))
            {
                Activate();
                // Switching Topmost on and off again pushes the window to the front without
                // leaving it pinned above other windows.
                Topmost = true;
                Topmost = false;
                Focus();
            }
            OptionalChecks();
            // The pipe server answers a second launch's "showwindow" (Startup.ShowAppWindow).
            new Thread(NamedPipeServerThread) { IsBackground = true }.Start(this);
            ApplyStartupArgs();
            InitializeAdsBrowser();
            // InitializeAdsBrowser assigns _AdsBrowser before its first await, so the property is
            // already set here even though that method is still running.
            _AdsBrowser.NavigationCompleted += AdsBrowserOnFrameLoadEnd;
        }

        /// <summary>
        /// Runs what Startup.HandleStartupArgs stored on the App: /minimize keeps the window in the
        /// tray, the URL is downloaded, the /file paths are queued for conversion with the
        /// /profile(id) profile or the current one.
        /// </summary>
        private void ApplyStartupArgs()
        {
            if (VDApp.StartMinimized)
            {
                // StartupUri shows the window after the constructor hid it, so /minimize hides it again.
                WindowState = WindowState.Minimized;
                Hide();
            }
            // A URL from the command line switches to the download area and starts downloading at
            // once, unlike clipboard URLs, which may only be announced.
            if (!string.IsNullOrEmpty(VDApp.StartupDownloadUrl))
            {
                ViewModel.SetWorkAreaState(WorkAreaState.Download);
                ViewModel.Download(VDApp.StartupDownloadUrl);
            }
            try
            {
                if (VDApp.StartupConversionPath.Count > 0)
                {
                    // An id that matches no profile, or none at all, falls back to the view
                    // model's current profile. For example, two stored paths with an unknown id
                    // are queued together with the current profile.
                    var profile = VD.Core.Conversion.ConversionProfileManager.Instance.FindById(VDApp.StartupConversionProfileId) ?? ViewModel.ConversionProfile;
                    TaskManager.Instance.AddConversionTasks(VDApp.StartupConversionPath.ToArray(), profile, new VideoConverter());
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("ApplyStartupArgs", ex);
            }
        }

        /// <summary>
        /// Per-user data folder under the app root folder. Each read creates it if it is missing,
        /// so callers can use the path directly.
        /// </summary>
        public static string LocalAppData
        {
            get
            {
                string path = Path.Combine(VD.Core.Common.NativeImplementation.FileAccess.GetAppRootFolder(), "PelsaRex");
                if (!VD.Core.Common.NativeImplementation.FileAccess.FolderExists(path))
                    VD.Core.Common.NativeImplementation.FileAccess.CreateFolder(path);
                return path;
            }
        }


        /// <summary>
        /// Binds the ad WebView2 to an environment whose user data folder is LocalAppData, then
        /// loads the ad page. EnsureCoreWebView2Async must finish before Source is set, so that the
        /// control uses this environment and not a default one.
        /// </summary>
        private async void InitializeAdsBrowser()
        {
            _AdsBrowser = HamburgerMenuCtl.AdsBrowser;
            var env = await CoreWebView2Environment.CreateAsync(null, LocalAppData);
            if (_AdsBrowser != null)
            {
                await _AdsBrowser.EnsureCoreWebView2Async(env);
                _AdsBrowser.Source = new Uri("https://videoapp-online.example/ads/728x90.php");
            }
        }
        /// <summary>
        /// After each successful ad navigation, it injects a style element that hides both of the
        /// page's scrollbars.
        /// </summary>
        private void AdsBrowserOnFrameLoadEnd(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                var script = @"var css='body { overflow-x: hidden; overflow-y: hidden;} }'; var head = document.head || document.getElementsByTagName('head')[0]; var style = document.createElement('style'); style.type = 'text/css'; if (style.styleSheet){ style.styleSheet.cssText = css} else { style.appendChild(document.createTextNode(css)); head.appendChild(style);}";
                // The script runs through the dispatcher because CoreWebView2 must be used on the
                // UI thread that created it.
                Dispatcher.Invoke(() =>
                {

                    HamburgerMenuCtl.AdsBrowser.CoreWebView2.ExecuteScriptAsync(script);
                });
            }
        }

        /// <summary>
        /// The window handle exists only from this point, so WndProc is hooked and the clipboard
        /// listener registered here. The listener is removed on WM_DESTROY.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            Win32.AddClipboardFormatListener(source.Handle);
        }

        /// <summary>
        /// Flips the tray menu's scheduler check mark and copies the new state into the download
        /// view model.
        /// </summary>
        protected void SchedulerItem_Click(object sender, EventArgs e)
        {
            var menuItem = (System.Windows.Forms.MenuItem)sender;
            menuItem.Checked = !menuItem.Checked;
            ViewModel.DownloadViewModel.EnableDownloadScheduler = menuItem.Checked;
        }

        #region tray events
        /// <summary>
        /// Handles a balloon click; right-button clicks are ignored. A pending broadcast is shown
        /// first. Otherwise, unless an update balloon is flagged, the window is restored and at
        /// most one pending action runs, checked in this order: playlist batch, channel follow,
        /// search follow, RSS. Each consumed value is cleared, so a later click does not repeat it.
        /// </summary>
        protected void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if ((System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Right) == System.Windows.Forms.MouseButtons.Right)
                return;

            if (VDApp.NotificationTag is Broadcast broadcast)
            {
                VDApp.NotificationTag = null;
                (DataContext as MainWindowViewModel).ShowBroadcast(broadcast);
            }
            else if (!_updateNotificationBaloonDisplayed)
            {
                ActivateMainForm(WindowState.Normal);
                // The "Download" tag set by ApplyUrl runs the download command and is then
                // cleared.
                if (VDApp.NotificationTag is string notificationTag && notificationTag == "Download" && ViewModel != null)
                {
                    VDApp.NotificationTag = null;
                    ViewModel.DownloadViewModel.DownloadCommand.Execute(null);
                }

                if (!string.IsNullOrEmpty(playlistBaloonUrl) && playlistHandler != null)
                {
                    ViewModel.DownloadBatch(playlistBaloonUrl, ViewModel.ConversionProfile);
                    playlistBaloonUrl = string.Empty;
                    playlistHandler = null;
                }
                else if (!string.IsNullOrEmpty(channelBaloonUrl))
                {
                    ViewModel.ExecuteFollowChannelCommand(channelBaloonUrl);
                    channelBaloonUrl = string.Empty;
                    ViewModel.SetWorkAreaState(WorkAreaState.Rss);
                }
                else if (!string.IsNullOrEmpty(searchBaloonTerms) && !string.IsNullOrEmpty(searchBaloonDomain))
                {
                    ViewModel.FollowSearch(searchBaloonTerms);
                    searchBaloonTerms = string.Empty;
                    searchBaloonDomain = string.Empty;
                    ViewModel.SetWorkAreaState(WorkAreaState.Rss);
                }
                else if (rssBaloonClicked)
                {
                    rssBaloonClicked = false;
                    var feedTitle = string.Empty;
                    if (rssHandler != null)
                    {
                        // Creates the handler type's resolver to read the feed title of the last
                        // accepted clipboard URL.
                        var resolver = (BaseResolver)Activator.CreateInstance(rssHandler.Type);
                        feedTitle = resolver.GetRssFeedTitle(oldClipboard);
                    }
                }
            }
        }

        protected void UpdatesItem_Click(object sender, EventArgs e)
        {
            AutoUpdate(true);
        }

        protected void VisitSiteItem_Click(object sender, EventArgs e)
        {
            Process.Start("http://videoapp.example/");
        }

        /// <summary>
        /// Only a left click restores the window; other buttons are left to the tray menu.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            var mouseArgs = (System.Windows.Forms.MouseEventArgs)e;
            if (mouseArgs.Button == System.Windows.Forms.MouseButtons.Left)
                ActivateMainForm(WindowState.Normal);
        }

        /// <summary>
        /// Toggles between restoring a minimized window and hiding it in the tray.
        /// </summary>
        protected void ShowHideItem_Click(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
                ActivateMainForm(WindowState.Normal);
            else
                MinimizeToTray();
        }

        protected void MaximizeItem_Click(object sender, EventArgs e)
        {
            ActivateMainForm(WindowState.Maximized);
        }

        /// <summary>
        /// Silent close: Window_Closing skips the close-action setting and shuts the app down.
        /// </summary>
        protected void ExitItem_Click(object sender, EventArgs e)
        {
            _silentClose = true;
            Close();
        }

        /// <summary>
        /// Minimizes and hides the window, so it leaves the taskbar and stays reachable through the
        /// tray icon. App decides whether the first-time notice appears.
        /// </summary>
        private void MinimizeToTray()
        {
            WindowState = WindowState.Minimized;
            Hide();
            VDApp.ShowFirstTimeNotification();
            _isFirstTimeMinimized = false;
            _isHiddenToTray = true;
        }

        /// <summary>
        /// Puts the window back in the taskbar and shows it. It restores the window to windowState
        /// only if it was minimized, so a maximized window stays maximized. It then switches to the
        /// download area and activates the window.
        /// </summary>
        private void ActivateMainForm(WindowState windowState)
        {
            ShowInTaskbar = true;
            Show();

            if (WindowState == WindowState.Minimized)
                WindowState = windowState;

            ViewModel.SetWorkAreaState(WorkAreaState.Download);

            Activate();
            _isHiddenToTray = false;
        }
        #endregion
        #region clipboard methods
        /// <summary>
        /// Inspects the clipboard after each change. Text counts as new when it is an absolute http
        /// or https URL that differs, ignoring case, from the last accepted one. A downloadable
        /// link is added to the detected list and is then either announced by a balloon or
        /// downloaded. Exceptions, such as the clipboard being held by another process, are
        /// swallowed.
        /// </summary>
        private void ApplyUrl(bool monitorClipboard)
        {
            if (!monitorClipboard)
                return;

            try
            {
                if (Clipboard.ContainsText())
                {
                    var url = Clipboard.GetText();

                    var isNewUrl = url != null && !url.Equals(oldClipboard, StringComparison.OrdinalIgnoreCase) &&
                                    Uri.TryCreate(url, UriKind.Absolute, out var uriAbsResult) && (uriAbsResult.Scheme == Uri.UriSchemeHttp || uriAbsResult.Scheme == Uri.UriSchemeHttps);
                    if (isNewUrl)
                    {
                        //check if it's a clipboard-enabled url...
                        Task.Run(() =>
                        {
                            // Runs off the UI thread. The second lookup repeats the duplicate
                            // check with the created item's own URL. The add goes through the
                            // dispatcher because the UI uses the list.
                            var existingClipboardItem = ClipboardManager.Instance.Items.FirstOrDefault(c => c.ItemURL == url);
                            if (existingClipboardItem == null)
                            {
                                ClipboardItem newClipboardItem;
                                if (ClipboardManager.Instance.IsClipboardUrl(url, out newClipboardItem))
                                {
                                    //double check
                                    var existingClipboardItem2 = ClipboardManager.Instance.Items.FirstOrDefault(c => c.ItemURL == newClipboardItem.ItemURL);
                                    if (existingClipboardItem2 == null)
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            ClipboardManager.Instance.Items.Add(newClipboardItem);
                                        }));
                                        ClipboardManager.Instance.Save();
                                    }
                                }
                            }
                        });

                        var handler = url.GetHandlerByURL();
                        var playlistDownloader = url.GetPlaylistDownloader();
                        // A URL that is new but not downloadable is dropped here without touching
                        // oldClipboard.
                        if (IsDownloadableLink(url))
                        {
                            if (handler != null || playlistDownloader != null)
                            {
                                var detected = new DetectedItemViewModel { Url = url };
                                if (playlistDownloader != null)
                                    detected.PlaylistUrl = url;
                                ViewModel.AddDetectedUrls(detected);

                                // A balloon is used instead of a download when immediate download
                                // is off or the link is playlist-only. For example, a playlist URL
                                // with no video handler is always announced.
                                if (!ApplicationSettings.Instance.DownloadURLImmediately || (handler == null && playlistDownloader != null))
                                {
                                    //show ballon tip
                                    _updateNotificationBaloonDisplayed = false;
                                    if (ApplicationSettings.Instance.ShowNotificationClipboardUrl)
                                    {
                                        VDApp.DisplayBalloonTip(LocExtension.GetString("URLToClipboard"),
                                        LocExtension.GetString("ClickToBaloonTip"), System.Windows.Forms.ToolTipIcon.Info);
                                        // Marks the balloon so that clicking it runs the download
                                        // command.
                                        VDApp.NotificationTag = "Download";
                                        // A playlist-only link is answered with the batch window of
                                        // its videos instead.
                                        if (handler == null)
                                        {
                                            VDApp.NotificationTag = null;
                                            playlistBaloonUrl = url;
                                            playlistHandler = playlistDownloader;
                                        }
                                    }
                                }
                                else
                                {
                                    //start new download
                                    if (windowLoaded)
                                    {
                                        // With save confirmation on, the view model's current-URL
                                        // download runs instead, and the window is not activated
                                        // here.
                                        if (ApplicationSettings.Instance.ShowSaveConfirmation)
                                        {
                                            ViewModel.DownloadCurrentUrl();
                                        }
                                        else
                                        {
                                            ViewModel.Download(url);
                                            ActivateMainForm(WindowState.Normal);
                                        }
                                    }
                                }
                            }
                            // Only downloadable links update oldClipboard, so a non-downloadable
                            // URL is examined again on every clipboard change.
                            oldClipboard = url;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var exceptionMessage = ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Starts the load-time services one after another: timers, the license check and a
        /// synchronous update check, broadcasts, resuming stopped tasks, connection monitoring and
        /// sounds. Each step has its own try, so a failure is logged and the later steps still run.
        /// </summary>
        private void OptionalChecks()
        {
            if (!_partnerSdkReady)
            {
                _partnerSdkReady = true;
            }

            try
            {
                InitUpdateTimer();
                InitCoreUpdateTimer();
                InitDiskSpaceTimer();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorException("OptionalChecks step #1 exception", ex);
            }

            try
            {
                CheckIfUpgradeRequired();
                AutoUpdater.SetOwner(this);
                // Synchronous here, so the update check finishes before the broadcast and
                // task-resume steps below.
                AutoUpdate(false);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorException("OptionalChecks step #2 exception", ex);
            }
            try
            {
                InitBackMessager();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorException("OptionalChecks step #3 exception", ex);
            }

            if (_broadcastMessenger != null)
            {
                try
                {
                    _broadcastMessenger.Start();
                }
                catch (Exception ex)
                {
                    Logger.Instance.ErrorException("OptionalChecks step #4 exception", ex);
                }
            }

            try
            {
                TaskManager.Instance.Resume(); //resume waiting or forcefully stopped downloads
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorException("OptionalChecks step #5 exception", ex);
            }

            try
            {

                InitConnectionMonitor();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorException("OptionalChecks step #6 exception", ex);
            }

            try
            {
                InitSoundManager();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorException("OptionalChecks step #7 exception", ex);
            }
        }

        /// <summary>
        /// Opens the license window modally over this window and refreshes the buy-premium entry
        /// once it closes.
        /// </summary>
        public void Register()
        {
            var wLicense = new WindowLicense(this) { Owner = this };
            wLicense.Closed += (object e, EventArgs args) =>
            {
                ToggleUpgradeMenu();
            };
            wLicense.ShowDialog();
        }

        /// <summary>
        /// Entry point of the thread started for WM_UPGRADE. Register is invoked on the UI thread
        /// because the license window must be created there.
        /// </summary>
        private void ShowRegisterWindow(object delay)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Register();
            });
        }

        /// <summary>
        /// Shows the bug report form as a Metro dialog through the view model.
        /// </summary>
        private async void ShowReportABugDialog()
        {
            var reportDialog = new ReportABug(this);
            await ViewModel.ShowCustomDialog(reportDialog);
        }

        #region application event handlers
        /// <summary>
        /// On a display change, a Normal window is fitted to the primary screen only when the
        /// screen is smaller than both minimum sizes. For example, a 1024x700 screen with MinWidth
        /// 1100 and MinHeight 768 gives Left and Top 0, Width 1024 and Height 640, and lowers both
        /// minimums to match.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                var screenHeight = SystemParameters.PrimaryScreenHeight;
                var screenWidth = SystemParameters.PrimaryScreenWidth;
                if ((screenHeight < MinHeight) && (screenWidth < MinWidth))
                {
                    Left = 0.0;
                    Top = 0.0;
                    Height = screenHeight - 60.0;
                    MinHeight = Height;
                    Width = screenWidth;
                    MinWidth = Width;
                }
            }
        }
        #endregion
        #region named pipe methods
        /// <summary>
        /// Background loop serving the named pipe. Each pass creates an inbound server, waits for
        /// one client and reads one line; "showwindow" restores the window on the dispatcher and
        /// any other line is ignored. Errors are swallowed and a new server is created, so the loop
        /// runs until the process exits.
        /// </summary>
        private static void NamedPipeServerThread(object userToken)
        {
            var window = (MainWindow)userToken;

            while (true)
            {
                try
                {
                    // The stream is disposed after each client, so every new launch connects to a
                    // fresh server instance.
                    using (var pipe = new NamedPipeServerStream(NamedPipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (var reader = new StreamReader(pipe))
                        {
                            var line = reader.ReadLine();
                            switch (line)
                            {
                                case "showwindow":
                                    // The pipe thread is not the UI thread, so the window is
                                    // restored through the dispatcher.
                                    window.Dispatcher.Invoke(() => window.ActivateMainForm(WindowState.Normal));
                                    break;
                            }
                        }
                    }
                }
                catch { }//just in case something wrong...don't need application to crash
            }
        }
        #endregion
        #region message sending
        /// <summary>
        /// Hook for the window messages routed through the HwndSource.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((uint)msg)
            {
                // Unregisters the clipboard listener added in OnSourceInitialized.
                case 0x0002: // WM_DESTROY
                    Win32.RemoveClipboardFormatListener(new WindowInteropHelper(this).Handle);
                    break;
                case 0x031D: // WM_CLIPBOARDUPDATE
                {
                    ApplyUrl(ApplicationSettings.Instance.MonitorClipboard);
                    break;
                }
                case 0x004A: // WM_COPYDATA
                {
                    var cds = (Win32.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.COPYDATASTRUCT));
                    var strView = Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2);
                    try
                    {
                        // The text is read as ANSI up to its first zero byte and then cut to
                        // cbData characters. When Remove fails, for example because the text is
                        // shorter than cbData, the catch keeps it as read.
                        var strAnsi = Marshal.PtrToStringAnsi(cds.lpData);
                        try
                        {
                            strAnsi = strAnsi.Remove(cds.cbData);
                        }
                        catch { }

                        // Brings the window to the front and opens the license window from a new
                        // thread, so this message handler can return first.
                        if (strAnsi.Equals(WM_UPGRADE))
                        {
                            ShowInTaskbar = true;
                            Show();
                            WindowState = WindowState.Normal;
                            Activate();
                            Focus();
                            Topmost = true;
                            Topmost = false;
                            var showRegisterWindowThread = new Thread(ShowRegisterWindow);
                            showRegisterWindowThread.Start(1000);
                        }
                        else if (strAnsi.StartsWith("/"))
                        {
                            // Text starting with "/" is a command string for
                            // HandleMessageCommands.
                            HandleMessageCommands(strAnsi);
                        }
                        else
                        {
                            string strUrl;
                            // A query of the prefix, one separator character and a URL returns 1
                            // when a handler matches the URL and 0 otherwise. It returns before
                            // the Activate and Focus calls below. A bare prefix with nothing after
                            // it falls through, activates the window and returns 0.
                            if (strAnsi.StartsWith(WM_PREFIX_ISSUPPORTED))
                            {
                                if (strAnsi.Length > WM_PREFIX_ISSUPPORTED.Length)
                                {
                                    strUrl = strAnsi.Substring(WM_PREFIX_ISSUPPORTED.Length + 1);
                                    if (!string.IsNullOrEmpty(strUrl))
                                    {
                                        var handler = strUrl.GetHandlerByURL();
                                        handled = (handler != null);
                                        return (handled ? new IntPtr(1) : IntPtr.Zero);
                                    }
                                    return IntPtr.Zero;
                                }
                            }
                            else
                            {
                                int index = strAnsi.IndexOf("\n");
                                if (index < 1)
                                {
                                    strUrl = strAnsi.Replace("\n", string.Empty);

                                }
                                else
                                {
                                    strUrl = strAnsi.Substring(index).Replace("\n", string.Empty);
                                }

                                ViewModel.SetWorkAreaState(WorkAreaState.Download);

                                Show();
                                if (WindowState == WindowState.Minimized)
                                {
                                    if (WindowState == WindowState.Minimized)
                                        WindowState = WindowState.Normal;
                                }
                                ViewModel.Download(strUrl);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceException("WndProc WM_COPYDATA", ex);
                    }
                    // Every WM_COPYDATA ends by activating the window, except an IsSupported query
                    // that carries a URL.
                    Activate();
                    Focus();
                    break;
                }
                case 0x1088: // WM_SHOWME
                    {
                        Show();
                        if (WindowState == WindowState.Minimized)
                        {
                            if (WindowState == WindowState.Minimized)
                                WindowState = WindowState.Normal;
                        }

                        ViewModel.SetWorkAreaState(WorkAreaState.Download);

                        Activate();
                        Focus();
                    }
                    break;
                case 0x0010: // WM_CLOSE
                    {
                        // A WM_CLOSE carrying this exact wParam marks the coming close as silent.
                        // The message is not marked handled, so the normal close goes ahead.
                        if (wParam.ToInt64().Equals(Convert.ToInt64(0x0FFF289Du)))
                        {
                            _silentClose = true;
                        }
                    }
                    break;

                // This pair of messages brackets an interactive resize, as the debug output shows.
                // InResizeMode holds while it lasts, and the end forces a fresh measure, arrange
                // and redraw.
                case 0x231:
                {
                    System.Diagnostics.Debug.WriteLine("Resize started !!!");
                    InResizeMode = true;
                    break;
                }
                case 0x232:
                {
                    System.Diagnostics.Debug.WriteLine("Resize completed !!!");
                    InResizeMode = false;

                    this.InvalidateMeasure();
                    this.InvalidateArrange();
                    this.InvalidateVisual();

                    break;
                }
            }

            // Returning zero with handled left false passes every message on to default
            // processing, except the IsSupported answer above.
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Kept on the view model so bindings can react to the resize state that WndProc sets.
        /// </summary>
        public bool InResizeMode
        {
            get { return ViewModel.InResizeMode; }
            set { ViewModel.InResizeMode = value; }
        }

        private void MetroWindow_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Picking an entry whose Code is empty moves the selection back to the entry that matches
        /// the default video directory. Without such an entry, the empty one stays selected.
        /// </summary>
        private void CbFolderForVideoFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = cbFolderForVideoFiles.SelectedItem as GenericComboItem;
            if (string.IsNullOrEmpty(selectedItem.Code))
            {
                var defaultItem =
                    cbFolderForVideoFiles.Items.Cast<GenericComboItem>()
                        .FirstOrDefault(
                            i => i.Code == ApplicationSettings.Instance.DefaultDirectory);
                if (defaultItem != null)
                    cbFolderForVideoFiles.SelectedItem = defaultItem;
            }
        }

        /// <summary>
        /// Same rule for the music folder, matched against DefaultMusicDirectory.
        /// </summary>
        private void CbFolderForMusicFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = cbFolderForMusicFiles.SelectedItem as GenericComboItem;
            if (string.IsNullOrEmpty(selectedItem.Code))
            {
                var defaultItem =
                    cbFolderForMusicFiles.Items.Cast<GenericComboItem>()
                        .FirstOrDefault(
                            i => i.Code == ApplicationSettings.Instance.DefaultMusicDirectory);
                if (defaultItem != null)
                    cbFolderForMusicFiles.SelectedItem = defaultItem;
            }
        }

        /// <summary>
        /// A limit of "0" or an empty box ticks the no-limit checkbox; any other text unticks it.
        /// </summary>
        private void TxtMaxDownloadSpeedLimit_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var txtSender = (NumericBox)sender;
            chkMaxDownloadSpeedLimit.IsChecked = txtSender.Text == "0" || txtSender.Text == "";
        }

        /// <summary>
        /// Keeps the settings tabs beside the hamburger pane by reserving 240 pixels when it is
        /// open and 80 when closed. A 1200-pixel window therefore gives 960 or 1120.
        /// </summary>
        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = HamburgerMenuCtl.IsPaneOpen ? 240 : 80;
            SettingsTabControl.Width = ActualWidth-width;
        }

        /// <summary>
        /// Opens or closes the main context menu from the hamburger button.
        /// </summary>
        private void HamburgerMenu_Click(object sender, RoutedEventArgs e)
        {
            var viewMenu = FindResource("MainAppMenu") as ContextMenu;
            if (viewMenu != null)
            {
                viewMenu.IsOpen = !viewMenu.IsOpen;
            }
        }
        private void BuyPremium_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }
        /// <summary>
        /// Checks for a version downgrade first, then shows the about window modally and refreshes
        /// the buy-premium entry after it closes.
        /// </summary>
        private async void About_Click(object sender, RoutedEventArgs e)
        {
            await FunctionalityManagementCore.Instance.WarnVersionDowngrade();
            var wAbout = new WindowAbout(this) { Owner = this };
            wAbout.Closed += (object ev, EventArgs args) =>
            {
                ToggleUpgradeMenu();
            };
            wAbout.ShowDialog();
        }
        /// <summary>
        /// Each menu item's Tag picks the page handed to Process.Start. Tags other than 1 to 4 open
        /// the same page as tag 2.
        /// </summary>
        private void MenuItemLaunchUrl_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (sender as MenuItem);
            string url;
            switch (menuItem.Tag.ToString())
            {
                case "1":
                    url = "https://videoapp.example/documentation";
                    break;
                case "2":
                    url = "https://videoapp.example";
                    break;
                case "3":
                    url = "https://videoapp.example/whats-new";
                    break;
                case "4":
                    url = "https://licensing.videoapp.example/support";
                    break;
                default:
                    url = "https://videoapp.example";
                    break;
            }
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }
        private void MenuItemCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            AutoUpdate();
        }
        private void MenuItemReportBug_Click(object sender, RoutedEventArgs e)
        {
            ShowReportABugDialog();
        }
        private void MenuItemMinimize_Click(object sender, RoutedEventArgs e)
        {
            MinimizeToTray();
        }
        /// <summary>
        /// Same silent close as the tray Exit item.
        /// </summary>
        private void MenuItemQuit_Click(object sender, RoutedEventArgs e)
        {
            _silentClose = true;
            Close();
        }

        private void HamburgerMenuCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Opening the flyout loads the settings into the view model, and closing it saves them.
        /// Edits therefore take effect when the flyout is dismissed.
        /// </summary>
        private void settingsFlyout_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            if (settingsFlyout.IsOpen)
            {
                //0. Load settings
                var vmSetting = (DataContext as MainWindowViewModel).VMSetting;
                // The conversion tab's target devices and codec panels are built once, before a profile is picked.
                if (vmSetting.TargetDevices == null)
                    vmSetting.LoadConverterOptions.Execute(null);
                vmSetting.LoadSettings();
            }
            else
            {
                (DataContext as MainWindowViewModel).VMSetting.SaveSettings.Execute(null);
            }
        }

        private void cmbDownloadCC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model enables the subtitle language pickers it finds by name in this window.
            (DataContext as MainWindowViewModel)?.VMSetting?.ChangeSubtitlesDownloadOption.Execute(this);
        }

        private void IntegrationLogin_Click(object sender, RoutedEventArgs e)
        {
            // The button of an Integration tab logs its site in or out.
            if ((sender as FrameworkElement)?.DataContext is PelsaRex.Instrumentation.Integration.CommonIntegrationOption option)
            {
                if (option.IsLoggedIn)
                    option.LogOut();
                else
                    option.LogIn();
            }
        }

        /// <summary>
        /// Saves the schedule option straight away instead of waiting for the flyout to close.
        /// </summary>
        private void chkEnableSchedule_Click(object sender, RoutedEventArgs e)
        {
            ApplicationSettings.Instance.Save();
        }

        /// <summary>
        /// An empty custom profile name is replaced with a default name and the profile is saved,
        /// so no saved profile is left nameless.
        /// </summary>
        private void txtCustomProfileName_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel _vm = (DataContext as MainWindowViewModel);
            if (_vm != null && _vm.VMSetting != null && _vm.VMSetting.SelectedCustomProfile != null)
            {
                if (string.IsNullOrEmpty(_vm.VMSetting.SelectedCustomProfile.Name))
                {
                    _vm.VMSetting.SelectedCustomProfile.Name = "New output profile";
                    _vm.VMSetting.SaveSelectedCustomProfile.Execute(null);
                }
            }
        }

        /// <summary>
        /// Copies the low-space threshold into the settings and saves it, provided a custom profile
        /// is selected. The disk timer picks up the new value on its next tick, within 5 seconds.
        /// </summary>
        private void txtLowSpaceMgb_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel _vm = (DataContext as MainWindowViewModel);
            if (_vm != null && _vm.VMSetting != null && _vm.VMSetting.SelectedCustomProfile != null)
            {
                ApplicationSettings.Instance.LowSpaceThreshold = _vm.VMSetting.LowSpaceThreshold;
                ApplicationSettings.Instance.Save();
            }
        }

        /// <summary>
        /// These show and hide methods only set view-model flags that the layout binds to.
        /// </summary>
        public void ShowBottomAd(bool createNew = true)
        {
            ViewModel.ShowBottomAd = true;
        }

        public void HideBottomAd(bool onlyHide = true)
        {
            ViewModel.ShowBottomAd = false;
        }

        public void ShowRightAd(bool createNew = true)
        {
            ViewModel.ShowRightAd = true;
        }

        public void HideRightAd(bool onlyHide = true)
        {
            ViewModel.ShowRightAd = false;
        }

        /// <summary>
        /// Exports the log to a new file on the desktop. Each entry that passes LogEventsFilter is
        /// written as its string form plus a newline, in UTF-8, and a balloon confirms the export.
        /// </summary>
        private void MenuItemGenerateLogFile_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var desktopfolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The timestamp is to the millisecond, for example
                // TelmeLin-Logs-20240101120000123.txt, so exports rarely collide. An existing file
                // with the same name is replaced.
                var logFilePath = string.Format(LogFileName, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                logFilePath = desktopfolder + "\\" + logFilePath;
                if (File.Exists(logFilePath))
                {
                    File.Delete(logFilePath);
                }
                // Create a file to write to.
                using (var fs = File.Create(logFilePath))
                {
                    // Filter is set on LogManager's shared default view, so it also applies to
                    // every other binding that uses that same view.
                    CollectionView logManagerCollection = (CollectionView)CollectionViewSource.GetDefaultView(LogManager.Instance);
                    logManagerCollection.Filter = LogManager.LogEventsFilter;
                    foreach (var logItem in logManagerCollection)
                    {
                        Byte[] info = new UTF8Encoding(true).GetBytes(logItem + Environment.NewLine);
                        fs.Write(info, 0, info.Length);
                    }
                    VDApp.DisplayBalloonTip(LocExtension.GetString("LogFile"),
                                        LocExtension.GetString("LogFileExported"), System.Windows.Forms.ToolTipIcon.Info);


                }

            });
        }
    }
}
