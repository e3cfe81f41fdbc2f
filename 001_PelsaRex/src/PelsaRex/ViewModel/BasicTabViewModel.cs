/*
 * Abstract base for the application's tab view models, holding the state the tab UI binds to:
 * download commands and the remembered main action, scheduler switches, log visibility, an
 * activity count and a broadcast banner. Playlist downloads start in AddPlaylistForDownload, which
 * fetches the video list on a background task and hands it back on the UI thread to
 * AddMultipleDownloadTasks. That method either shows the save dialog and calls itself again with
 * the dialog turned off, or creates a playlist folder and a master task that adds the remaining
 * videos as children on its first status change. Subclasses supply the actual download operations,
 * which the commands route to. Every settings save refreshes the scheduler-bound properties
 * through the Saved event.
 */
using GameAnalyticsSDK.Net;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VD.Core;
using VD.Core.Broadcasts;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.FunctionalityManagement;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Controls;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;

namespace PelsaRex.ViewModel
{
    public abstract class BasicTabViewModel : Notifier, IDisposable
    {
        /// <summary>
        /// mainAppWindow must be a MainWindow whose DataContext is a MainWindowViewModel, because
        /// the MainWindowViewModel property casts both. Commands exist before the settings
        /// subscription, so bindings made at any later point find them set.
        /// </summary>
        public BasicTabViewModel(Window mainAppWindow)
        {
            MainAppWindow = mainAppWindow;

            InitializeCommands();

            // Any settings save, wherever it comes from, re-raises the scheduler property
            // notifications for this tab.
            ApplicationSettings.Instance.Saved += Instance_Saved;
        }

        /// <summary>
        /// Static, so every tab instance shares the same logger reference.
        /// </summary>
        protected static Logger _logger = Logger.Instance;

        public HierarchicalComboBox ProfileComboBox;

        /// <summary>
        /// Scheduler plans can be changed elsewhere and then saved. Re-notifying keeps the
        /// scheduler toggle and caption in step with the stored plans.
        /// </summary>
        private void Instance_Saved(object sender, EventArgs e)
        {
            OnSchedulerChange();
        }

        #region Abstract members

        /// <summary>
        /// Gets a value indicating whether the main action command can be executed.
        /// </summary>
        protected abstract bool MainActionCommandConditions
        {
            // The CanDownload setter raises a change notification under this property's name, so
            // bindings re-read it whenever download availability changes.
            get;
        }

        public abstract void Dispose();

        /// <summary>
        /// Reached from DownloadCommand and from MainActionCommand when MainAction is DOWNLOAD.
        /// </summary>
        protected abstract void ExecuteDownloadVideoCommand(object parameter);

        /// <summary>
        /// Reached from DownloadFlashCommand and from MainActionCommand for any MainAction other
        /// than DOWNLOAD.
        /// </summary>
        protected abstract void ExecuteFlashDownloadVideoCommand(object parameter);

        #endregion

        #region Events

        /// <summary>
        /// Occuring when tab IsActive property changes
        /// </summary>
        public virtual event EventHandler ActivityChange;

        #endregion

        #region Methods

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. The first video becomes a
        /// master task and the rest become its children. showDialog routes through the save dialog
        /// first, and warnVersion controls whether the availability check may warn the user.
        /// </summary>
        public async void AddMultipleDownloadTasks(List<MovieInfo> videos, string playlistName = "", bool showDialog = false, bool warnVersion = true, string playlistUrl = "")
        {
            // The name is used as a folder name below, so characters that are invalid in file
            // names are replaced first.
            if (!string.IsNullOrEmpty(playlistName)) playlistName = ReplaceInvalidChars(playlistName);

            if (videos == null || videos.Count == 0)
            {
                await UIHelper.ShowNotificationMessage("The playlist empty or failure to extract videos from the playlist.");
                return;
            }

            // Example: 3 videos skip the check, but 4 videos require the unlimited_multi_downloads
            // function, otherwise the call returns without adding anything.
            if (videos.Count > 3)
            {
                if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.unlimited_multi_downloads, warnVersion))
                    return;
            }

            // Captured once and reused by the child-task closure below, so every child uses the
            // profile that was current when this call ran.
            VideoConversionProfile profile = this.ConversionProfile;
            // The recursive call passes showDialog=false so no second dialog opens, and
            // warnVersion=false so the limit check does not warn again.
            if (showDialog)
            {
                SaveVideo saveWindow = new SaveVideo(videos, profile, playlistName);
                await ShowSaveVideoDialog(saveWindow);
                SaveVideoViewModel vm = saveWindow.DataContext as SaveVideoViewModel;
                DialogShown = false;
                if (vm.Result == DialogResult.Positive)
                {
                    // The chosen profile is saved to settings so that this.ConversionProfile, read
                    // again inside the recursive call, returns it.
                    ApplicationSettings.Instance.ConversionProfileIdentify = vm.ConversionProfile.Identity;
                    ApplicationSettings.Instance.Save();
                    // A null or empty selection means every extracted video is downloaded.
                    List<MovieInfo> selectedVideos = vm.SelectedVideos == null || vm.SelectedVideos.Count == 0 ? videos : vm.SelectedVideos;
                    AddMultipleDownloadTasks(selectedVideos, playlistName, false, false, playlistUrl);
                }
                return;
            }

            // Stays empty when no playlistUrl is given, so the master task then gets no group
            // folder.
            string groupFolderPath = string.Empty;
            if (!string.IsNullOrEmpty(playlistUrl))
            {
                //create Directory for playlist
                VideoConversionProfile profileTemp = this.ConversionProfile;
                string folder = string.Empty;
                // Audio profiles (Identity containing "Audio" or an .mp3 format) go to the music
                // directory. Other profiles go to the last entry of FavoriteDiskLocations, falling
                // back to the default directory when there is none.
                if (this.ConversionProfile.Identity.Contains("Audio") || this.ConversionProfile.FileFormat == ".mp3")
                {
                    folder = ApplicationSettings.Instance.DefaultMusicDirectory;
                }
                else
                {
                    folder = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().ToList().FirstOrDefault();
                    if (string.IsNullOrEmpty(folder)) folder = ApplicationSettings.Instance.DefaultDirectory;
                }

                groupFolderPath = Path.Combine(folder, playlistName);
                int counter = 1;

                // Example: with folder D:\Videos and name Mix, an existing Mix leads to trying
                // "Mix (1)", then "Mix (2)", and so on until a free name is found.
                while (Directory.Exists(groupFolderPath))
                {
                    Thread.Sleep(1);
                    groupFolderPath = Path.Combine(folder, playlistName) + " (" + counter.ToString() + ")";
                    counter++;
                }

                Directory.CreateDirectory(groupFolderPath);
                // The stored path ends with a backslash.
                groupFolderPath = groupFolderPath + "\\";
            }

            // Index 0 becomes the master task. The loop in the StatusChanged handler starts at 1,
            // so no video is added twice.
            string baseVideoUrl = videos[0].LinkUrl;

            var handler = baseVideoUrl.GetHandlerByURL();
            // Only the master task receives playlistName as its last argument; child tasks pass an
            // empty string.
            Guid taskId = TaskManager.Instance.AddDownloadTask(baseVideoUrl, string.Empty, 2, profile, true, videos[0].DurationFormatted, handler, videos[0].VideoName, null, null, null, new PelsaRex.Instrumentation.VideoConverter(), true, null, null, videos[0].ThumnailUrl, playlistName);

            // The task is looked up by the Guid returned from AddDownloadTask and cast to
            // DownloadTask to set its playlist fields.
            DownloadTask masterTask = TaskManager.Instance.Tasks.FirstOrDefault(t => t.Guid == taskId) as DownloadTask;
            masterTask.PlaylistTitle = playlistName;
            masterTask.PlaylistUrl = playlistUrl;
            // Each call gets a fresh GroupUuid, so two batches from the same playlist stay
            // separate groups.
            masterTask.GroupUuid = Guid.NewGuid();
            masterTask.GroupFolderPath = groupFolderPath;
            // Children are created lazily on the master's first status change. The Children check
            // makes later status changes add nothing once the list is non-empty.
            masterTask.StatusChanged += (object sender, EventArgs e) =>
            {
                if (masterTask.Children == null || masterTask.Children.Count == 0)
                {
                    for (int i = 1; i < videos.Count; i++)
                    {
                        string url = videos[i].LinkUrl;

                        handler = url.GetHandlerByURL();
                        // Dispatcher.Invoke runs the add on the window's UI thread and blocks
                        // until it finishes, so videos[i] is read while i still holds the current
                        // index.
                        MainAppWindow.Dispatcher.Invoke(() => TaskManager.Instance.AddDownloadTask(url, string.Empty, 2, profile, true, videos[i].DurationFormatted, handler, videos[i].VideoName, null, null, null, new PelsaRex.Instrumentation.VideoConverter(), true, null, masterTask, videos[i].ThumnailUrl, ""));
                    }
                }
            };
        }

        public string ReplaceInvalidChars(string filename)
        {
            // Each invalid character becomes one underscore, e.g. "a/b:c" splits into "a","b","c"
            // and joins to "a_b_c"; two invalid characters in a row give two underscores. A null
            // filename throws.
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

        public bool IsUrlFollowed(string url)
        {
            // Exact string comparison against OriginalUrl, so a URL differing only in case or a
            // trailing slash counts as not followed.
            FeedDescription feed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.OriginalUrl == url);
            return feed != null;
        }

        /// <summary>
        /// Shows Save Video Dialog asynchroniously
        /// </summary>
        /// <param name="dialogWindow"></param>
        /// <returns>True if file has been saved.</returns>
        protected async System.Threading.Tasks.Task<bool> ShowSaveVideoDialog(SaveVideo dialogWindow)
        {
            // The dialog's DataContext must be a SaveVideoViewModel. Handlers are attached to the
            // view model of the window passed in, and DialogShown stays true for as long as the
            // custom dialog is awaited.
            SaveVideoViewModel vm = dialogWindow.DataContext as SaveVideoViewModel;
            vm.OkPressed += Vm_OkPressed;
            vm.CancelPressed += Vm_CancelPressed;
            DialogShown = true;
            await MainWindowViewModel.ShowCustomDialog(dialogWindow);
            DialogShown = false;
            return vm.Result == DialogResult.Positive;
        }

        /// <summary>
        /// Cancel closes the dialog through the main window view model; OK below only clears
        /// DialogShown and does not hide anything itself.
        /// </summary>
        protected void Vm_CancelPressed(object sender, EventArgs e)
        {
            this.MainWindowViewModel.HideCurrentDialog();
        }

        protected void Vm_OkPressed(object sender, EventArgs e)
        {
            DialogShown = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Public backing field, so writes to it directly bypass the change notification in
        /// ActionDropDownShown.
        /// </summary>
        public bool _actionDropDownShown = false;
        /// <summary>
        /// Indicates whether is the main button menu shown.
        /// </summary>
        public bool ActionDropDownShown
        {
            get
            {
                return _actionDropDownShown;
            }
            set
            {
                _actionDropDownShown = value;
                NotifyPropertyChanged("ActionDropDownShown");
            }
        }


        /// <summary>
        /// Serves as the CanExecute condition of DownloadCommand and DownloadFlashCommand, and also
        /// notifies MainActionCommandConditions, which depends on it.
        /// </summary>
        private bool _canDownload;
        /// <summary>
        /// Gets info about whether a download is avaiable now.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                return _canDownload;
            }
            set
            {
                _canDownload = value;
                NotifyPropertyChanged("CanDownload");
                NotifyPropertyChanged("MainActionCommandConditions");
            }
        }

        public VideoConversionProfile ConversionProfile
        {
            // Not cached: every read looks up the profile id currently stored in settings, so a
            // saved id change takes effect on the next read.
            get
            {
                var profile = ConversionProfileManager.Instance.FindById(ApplicationSettings.Instance.ConversionProfileIdentify);
                return profile;
            }

        }
        /// <summary>
        /// Gets the available conversion profiles.
        /// </summary>
        public IEnumerable<ProfileGroup> ConversionProfiles
        {
            get
            {
                return ConversionProfileManager.Instance.Groups;
            }
        }

        private bool _dialogShown = false;
        /// <summary>
        /// Indicates whether a dialog is shown.
        /// </summary>
        public virtual bool DialogShown
        {
            get
            {
                return _dialogShown;
            }
            set
            {
                // Notifies only on an actual change, so the repeated false assignments around
                // dialogs raise nothing extra.
                if (_dialogShown != value)
                {
                    _dialogShown = value;
                    NotifyPropertyChanged("DialogShown");
                }
            }
        }

        /// <summary>
        /// Gets the download button main command.
        /// </summary>
        public ICommand DownloadCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the download flash button main command.
        /// </summary>
        public ICommand DownloadFlashCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the drop down menu command.
        /// </summary>
        public ICommand DropDownCommand
        {
            get;
            private set;
        }

        public ICommand HideBroadcastCommand
        {
            get; private set;
        }

        public ICommand ActionBroadcastCommand
        {
            get; private set;
        }

        /// <summary>
        /// A flag indicating whether there is at least one plan for downloader
        /// </summary>
        public bool HasDownloadSchedulePlans => ApplicationSettings.Instance.SchedulePlans.FirstOrDefault(p => p.Type == ShedulerType.DOWNLOADER) != null;

        /// <summary>
        /// A caption for switching of download scheduler 
        /// </summary>
        public string EnableDownloadSchedulerCaption
        {
            get
            {
                // The caption names the opposite of the current state, as a toggle button would.
                return this.EnableDownloadScheduler ? LocExtension.GetString("DisableDownloadScheduler") : LocExtension.GetString("EnableDownloadScheduler");
            }
        }

        /// <summary>
        /// Reading gives true if at least one downloader plan is enabled. Writing applies the value
        /// to every downloader plan, saves and re-notifies. Example: with two downloader plans
        /// where one is enabled, the getter returns true, and setting false disables both.
        /// </summary>
        public bool EnableDownloadScheduler
        {
            get
            {
                return ApplicationSettings.Instance.SchedulePlans.FirstOrDefault(p => p.Type == ShedulerType.DOWNLOADER && p.Enabled) != null;
            }

            set
            {
                foreach (var plan in ApplicationSettings.Instance.SchedulePlans)
                {
                    if (plan.Type == ShedulerType.DOWNLOADER) plan.Enabled = value;
                }
                ApplicationSettings.Instance.Save();
                OnSchedulerChange();
            }
        }

        /// <summary>
        /// All three properties are computed from settings, so nothing else raises their change
        /// notifications.
        /// </summary>
        public void OnSchedulerChange()
        {
            this.NotifyPropertyChanged("EnableDownloadScheduler");
            this.NotifyPropertyChanged("HasDownloadSchedulePlans");
            this.NotifyPropertyChanged("EnableDownloadSchedulerCaption");
        }

        private bool _isActive;
        /// <summary>
        /// Gets a value indicating whether the tab is active.
        /// </summary>
        public virtual bool IsActive
        {
            get { return _isActive; }
            // Protected, so only subclasses and IncreaseActivity/DecreaseActivity change it.
            // ActivityChange and the IsNotActive notification fire only when the value actually
            // flips.
            protected set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                    NotifyPropertyChanged("IsNotActive");
                    if (ActivityChange != null)
                        ActivityChange(this, new EventArgs());
                }
            }
        }

        public virtual bool IsNotActive
        {
            get
            {
                return !IsActive;
            }
        }

        /// <summary>
        /// Remembers the last choice from the drop-down, so the main button repeats it.
        /// </summary>
        private MainActionOptions _mainAction = MainActionOptions.DOWNLOAD;
        /// <summary>
        /// Gets or sets the action performed by the main button.
        /// </summary>
        public MainActionOptions MainAction
        {
            get
            {
                return _mainAction;
            }
            set
            {
                if (_mainAction != value)
                {
                    _mainAction = value;
                    NotifyPropertyChanged("MainAction");
                }
            }
        }

        /// <summary>
        /// Gets the main action command.
        /// </summary>
        public ICommand MainActionCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the profiles list.
        /// </summary>
        public IList<VideoConversionProfile> ProfilesList
        {
            get
            {
                // Builds a new list sorted by name on every read.
                var list = ConversionProfileManager.Instance.Profiles.OrderBy(p => p.Name).ToList();
                return list;
            }
        }

        /// <summary>
        /// Gets a reference to application settings.
        /// </summary>
        public ApplicationSettings Settings
        {
            get
            {
                return ApplicationSettings.Instance;
            }
        }

        private bool _showLog = false;
        /// <summary>
        /// Gets or sets a value indicating whether the log is shown.
        /// </summary>
        public bool ShowLog
        {
            get
            {
                return _showLog;
            }
            set
            {
                if (_showLog != value)
                {
                    _showLog = value;
                    NotifyPropertyChanged("ShowLog");
                    NotifyPropertyChanged("LogButtonCaption");
                }
            }
        }

        public string LogButtonCaption
        {
            get
            {
                // Like the scheduler caption, it names the action the button will perform next.
                return this.ShowLog ? LocExtension.GetString("HideLog") : LocExtension.GetString("ShowLog");
            }
        }

        /// <summary>
        /// Gets the log show command.
        /// </summary>
        public ICommand ShowLogCommand
        {
            get;
            private set;
        }

        private string _status;
        /// <summary>
        /// Gets the current status of the view model.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        private Cursor _tabCursor;
        /// <summary>
        /// Gets the cursor of the tab.
        /// </summary>
        public Cursor TabCursor
        {
            get
            {
                return _tabCursor;
            }
            set
            {
                if (_tabCursor != value)
                {
                    _tabCursor = value;
                    NotifyPropertyChanged("TabCursor");
                }
            }
        }

        protected Window MainAppWindow { get; set; }

        protected MainWindowViewModel MainWindowViewModel
        {
            get
            {
                // Throws InvalidCastException if MainAppWindow is not a MainWindow, or its
                // DataContext is not a MainWindowViewModel.
                return (MainWindowViewModel)((MainWindow)this.MainAppWindow).DataContext;
            }
        }
        #endregion

        #region Commands

        private void InitializeCommands()
        {
            // Only the two download commands depend on CanDownload; all other commands can always
            // execute.
            ShowLogCommand = new RelayCommand(ExecuteShowLogCommand, param => true);
            MainActionCommand = new RelayCommand(ExecuteMainActionCommand, param => true);
            DownloadFlashCommand = new RelayCommand(ExecuteDownloadFlashCommand, param => CanDownload);
            DownloadCommand = new RelayCommand(ExecuteDownloadCommand, param => CanDownload);
            HideBroadcastCommand = new RelayCommand(ExecuteHideBroadcastCommand, param => true);
            ActionBroadcastCommand = new RelayCommand(ExecuteActionBroadcastCommand, param => true);
        }

        /// <summary>
        /// Executes the specified main action command.
        /// </summary>
        public void ExecuteMainActionCommand(object parameter)
        {
            // Any value other than DOWNLOAD takes the flash path. The flash path goes through
            // ExecuteDownloadFlashCommand, which also re-stores MainAction and closes the
            // drop-down, whereas the download path calls the abstract method directly.
            if (MainAction == MainActionOptions.DOWNLOAD)
            {
                ExecuteDownloadVideoCommand(null);
            }
            else
            {
                ExecuteDownloadFlashCommand(null);
            }
        }

        private void ExecuteDownloadCommand(object obj)
        {
            // Choosing from the drop-down stores the choice as the main action and closes the menu
            // before starting.
            MainAction = MainActionOptions.DOWNLOAD;
            ActionDropDownShown = false;
            ExecuteDownloadVideoCommand(obj);
        }

        private void ExecuteDownloadFlashCommand(object obj)
        {
            MainAction = MainActionOptions.FLASH_DOWNLOAD;
            ActionDropDownShown = false;
            ExecuteFlashDownloadVideoCommand(obj);
        }

        private void ExecuteShowLogCommand(object obj)
        {
            ShowLog = !ShowLog;
        }

        /// <summary>
        /// Set while a playlist is being extracted. It is only checked when showDialog is true, so
        /// calls with showDialog false proceed regardless.
        /// </summary>
        private bool playlistExtractionOngoing = false;
        /// <summary>
        /// Flow: availability check, notification, resolving a playlist downloader for the URL,
        /// fetching the videos on a background task, then handing them to AddMultipleDownloadTasks
        /// on the UI thread. Each early return clears playlistExtractionOngoing.
        /// </summary>
        public async void AddPlaylistForDownload(string url, string playlistName, bool showDialog = true, string playlistUrl = "")
        {
            var videos = new List<MovieInfo>();

            if (showDialog)
            {
                if (playlistExtractionOngoing)
                {
                    await UIHelper.ShowNotificationMessage("Playlist videos extraction in progress. Please, try again later.");
                    return;
                }
            }


            // The flag is cleared on every exit path below, including the exception handlers
            // inside Task.Run.
            playlistExtractionOngoing = true;

            // Without the tracking_playlist function the method stops here; any user-facing
            // message is left to CheckAvailability.
            if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.tracking_playlist))
            {
                playlistExtractionOngoing = false;
                return;
            }

            ShowExtractingPlaylistVideoNotification();

            // A null handler means no playlist downloader matches the URL, and the method returns
            // without a message.
            PlaylistDownloadHandler handler = url.GetPlaylistDownloader();

            if (handler == null)
            {
                playlistExtractionOngoing = false;
                return;
            }

            // Needs a public parameterless constructor on handler.Type. The cast throws if the
            // type does not implement IPlaylistDownloader.
            var downloader = (IPlaylistDownloader)Activator.CreateInstance(handler.Type);
            if (downloader == null)
            {
                playlistExtractionOngoing = false;
                return;
            }

            // Extraction runs on a thread-pool thread so the UI stays responsive; everything
            // touching windows is marshalled back through the dispatcher.
            await System.Threading.Tasks.Task.Run(() =>
            {
                string t;
                try
                {
                    // Case-insensitive match on the host words. These downloaders also return a
                    // title, which replaces playlistName when it is non-empty.
                    if (url.ToLower().Contains("youtube") || url.ToLower().Contains("vimeo"))
                    {
                        videos = downloader.GetPlaylistVideosWithTitle(url, out t).ToList();
                        playlistName = string.IsNullOrEmpty(t) ? playlistName : t;
                    }
                    else
                    {
                        videos = downloader.GetPlaylistVideos(url).ToList();
                    }

                    // No videos found: stop silently after clearing the flag.
                    if (videos == null || videos.Count == 0)
                    {
                        playlistExtractionOngoing = false;
                        return;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Falls back to the extracted URL when no separate playlist URL is given.
                        // That value also decides whether AddMultipleDownloadTasks creates a group
                        // folder.
                        string mainPlaylistUrl = string.IsNullOrEmpty(playlistUrl) ? url : playlistUrl;
                        this.AddMultipleDownloadTasks(videos, playlistName, showDialog, false, mainPlaylistUrl);
                    });

                    // Dispatcher.Invoke returns once the async void AddMultipleDownloadTasks
                    // reaches its first await, so the flag clears even while a save dialog is
                    // still open.
                    playlistExtractionOngoing = false;
                }
                catch (TelmeLinException ex)
                {
                    // For this exception type the message is shown in a Metro dialog whose OK
                    // handler hides it, and the error is also reported to analytics.
                    playlistExtractionOngoing = false;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageWindow window = new MessageWindow();
                        MessageWindowViewModel messageViewModel = (MessageWindowViewModel)window.ViewModel;
                        messageViewModel.Message = ex.Message;
                        messageViewModel.ShowAbilityToDisableNotifications = false;
                        messageViewModel.CancelCaption = null;
                        messageViewModel.OkPressed += async (object sender, EventArgs args) =>
                        {
                            MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                            await DialogManager.HideMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, vm.Host);
                        };

                        DialogManager.ShowMetroDialogAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, window);
                        window.WaitUntilUnloadedAsync();
                    }));
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "BasicTabViewModel.AddPlaylistForDownload " + ex.Message);
                }
                catch (Exception ex)
                {
                    playlistExtractionOngoing = false;
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "BasicTabViewModel.AddPlaylistForDownload " + ex.Message);
                }
            });

        }

        public void ShowExtractingPlaylistVideoNotification()
        {
            // The same localized text goes both to the log and to a tray balloon tip.
            LogManager.Instance.Add(new LogItem()
            {
                Type = LogItemType.Message,
                Occured = DateTime.Now,
                TaskEventType = VD.Core.ErrorManagement.TaskEventType.Log,
                Description = LocExtension.GetString("ExtractingPlaylist")
            });

            ((App)Application.Current).DisplayBalloonTip("TelmeLin", LocExtension.GetString("ExtractingPlaylist"), System.Windows.Forms.ToolTipIcon.Info);
        }

        #endregion

        #region Core Methods

        /// <summary>
        /// Invokes the given thread action on the main UI thread of the application (the creator thread of the object).
        /// </summary>
        /// <param name="threadAction">Thread action to be performed on the main application thread</param>
        public void Invoke(ThreadStart threadAction)
        {
            // Synchronous: the caller blocks until the action has run on the UI thread.
            MainAppWindow.Dispatcher.Invoke(threadAction);
        }

        /// <summary>
        /// Queues the given action on the main UI thread of the application with the given priority.
        /// </summary>
        public void BeginInvoke(DispatcherPriority priority, Action action)
        {
            // Returns at once; the action runs later on the UI thread in priority order.
            MainAppWindow.Dispatcher.BeginInvoke(priority, action);
        }

        /// <summary>
        /// Counts outstanding activities; the tab is active while the count is above zero.
        /// </summary>
        int _activityRate = 0;
        /// <summary>
        /// Decreases the tab activity by one.
        /// </summary>
        protected void DecreaseActivity()
        {
            // Never drops below zero. Example: a count of 1 becomes 0 and IsActive turns false,
            // and a further call leaves it at 0.
            if (_activityRate > 0)
            {
                _activityRate--;
            }
            else _activityRate = 0;

            IsActive = (_activityRate) > 0;
        }

        private void ExecuteHideBroadcastCommand(object parameter)
        {
            this.MainWindowViewModel.HideBroadcast();
        }

        private void ExecuteActionBroadcastCommand(object parameter)
        {
            // With no current message, or a message without buttons, the banner stays visible.
            if (this.currentBroadcastMessage == null) return;

            if (this.currentBroadcastMessage.Buttons == null || this.currentBroadcastMessage.Buttons.Count == 0)
            {
                return;
            }

            string url = this.currentBroadcastMessage.Buttons[0].Link;
            // Only an absolute http or https link is opened, through Process.Start. The banner is
            // hidden afterwards whether or not a link was opened.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(link.AbsoluteUri);
            }
            ExecuteHideBroadcastCommand(null);
        }

        /// <summary>
        /// Increases the tab activity by one.
        /// </summary>
        protected void IncreaseActivity()
        {
            // Example: a count of 0 becomes 1 and IsActive turns true, raising ActivityChange.
            // Further increases keep it true without raising the event again.
            _activityRate++;
            IsActive = (_activityRate) > 0;
        }



        #endregion

        #region Broadcasts

        /// <summary>
        /// Zero-height rows keep both banner positions collapsed until ToggleBroadcast sets one to
        /// Auto.
        /// </summary>
        private GridLength broadcastBottomHeight = new GridLength(0);

        public Brush BroadcastBackground
        {
            get { return broadcastBackground; }
            set 
            {
                broadcastBackground = value;
                NotifyPropertyChanged("BroadcastBackground");
            }
        }

        public Brush BroadcastForeground
        {
            get { return broadcastForeground; }
            set
            {
                broadcastForeground = value;
                NotifyPropertyChanged("BroadcastForeground");
            }
        }

        private Brush broadcastBackground = Brushes.White;
        private Brush broadcastForeground = Brushes.Black;

        public string ActionBroadcastTitle
        {
            get
            {
                // Falls back to the localized "Ok" text when the message has no buttons, matching
                // the action command, which then has no link to open.
                if (currentBroadcastMessage == null || currentBroadcastMessage.Buttons == null || currentBroadcastMessage.Buttons.Count == 0)
                    return LocExtension.GetString("Ok");
                else
                {
                    return currentBroadcastMessage.Buttons[0].Text;
                }
            }
        }

        public GridLength BroadcastBottomHeight
        {
            get { return broadcastBottomHeight; }
            set
            {
                broadcastBottomHeight = value;
                NotifyPropertyChanged("BroadcastBottomHeight");
            }
        }

        private GridLength broadcastTopHeight = new GridLength(0);

        public GridLength BroadcastTopHeight
        {
            get { return broadcastTopHeight; }
            set
            {
                broadcastTopHeight = value;
                NotifyPropertyChanged("BroadcastTopHeight");
            }
        }



        private string broadcastTitle;

        public string BroadcastTitle
        {
            // The getter prefixes two spaces for display; the stored field keeps the raw title.
            get { return new string(' ', 2) + broadcastTitle; }
            set
            {
                broadcastTitle = value;
                NotifyPropertyChanged("BroadcastTitle");
            }
        }

        private string broadcastSubtitle;

        public string BroadcastSubtitle
        {
            get
            {
                return broadcastSubtitle;
            }
            set
            {
                broadcastSubtitle = value;
                NotifyPropertyChanged("BroadcastSubtitle");
            }
        }

        private bool broadcastExpanded = false;

        public bool BroadcastExpanded
        {
            get { return broadcastExpanded; }
            set
            {
                broadcastExpanded = value;
                NotifyPropertyChanged("BroadcastExpanded");
            }
        }

        public bool ShowExpandBroadcast
        {
            get
            {
                // The expand control is only offered when there is subtitle text to reveal.
                return currentBroadcastMessage != null && !string.IsNullOrEmpty(currentBroadcastMessage.Subtitle);
            }
        }

        private Broadcast currentBroadcastMessage = null;

        public void ToggleBroadcast(bool show, Broadcast message = null)
        {
            // Both rows collapse first, so a re-shown banner appears only at its new position.
            // Hiding leaves currentBroadcastMessage as it was.
            this.BroadcastBottomHeight = new GridLength(0);
            this.BroadcastTopHeight = new GridLength(0);

            if (!show || message == null)
            {
                return;
            }

            this.currentBroadcastMessage = message;

            this.BroadcastTitle = message.Title;
            this.BroadcastSubtitle = message.Subtitle;
            // Expanded is a string and must equal "true" exactly; the banner only starts expanded
            // when it has a subtitle.
            this.BroadcastExpanded = message.Expanded == "true" && !string.IsNullOrEmpty(this.BroadcastSubtitle);
            // ShowExpandBroadcast and ActionBroadcastTitle are computed from
            // currentBroadcastMessage, so they are notified by hand after it changes.
            NotifyPropertyChanged("ShowExpandBroadcast");

            NotifyPropertyChanged("ActionBroadcastTitle");

            // BrushConverter accepts colour strings such as "#FF336699" or "Red". An unparsable
            // value throws and resets the background to white, while a missing value keeps the
            // previous brush.
            if (!string.IsNullOrEmpty(message.Background))
            {
                try
                {
                    BrushConverter converter = new BrushConverter();
                    var brush = (Brush)converter.ConvertFromString(message.Background);
                    if (brush != null)
                    {
                        this.BroadcastBackground = brush;
                    }
                }
                catch
                {
                    this.BroadcastBackground = Brushes.White;
                }
            }

            // Same rules as the background; a parse failure resets the foreground to black.
            if (!string.IsNullOrEmpty(message.Foreground))
            {
                try
                {
                    BrushConverter converter = new BrushConverter();
                    var brush = (Brush)converter.ConvertFromString(message.Foreground);
                    if (brush != null)
                    {
                        this.BroadcastForeground = brush;
                    }
                }
                catch
                {
                    this.BroadcastForeground = Brushes.Black;
                }
            }

            // Only the exact string "top" places the banner above; any other value, including
            // null, places it at the bottom.
            if (message.Position == "top")
            {
                this.BroadcastTopHeight = GridLength.Auto;
            }
            else
            {
                this.BroadcastBottomHeight = GridLength.Auto;
            }
        }

        #endregion

        #region Log
        public System.Windows.Data.CollectionView FilteredEventsView
        {
            get
            {
                // GetDefaultView returns the same shared view for LogManager.Instance, so the
                // filter set here applies to every binding that uses that default view. It is
                // reassigned on every read.
                var collectionView = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(LogManager.Instance);
                collectionView.Filter = new Predicate<object>(LogManager.LogEventsFilter);
                return collectionView;

            }
        }

        #endregion
    }
}
