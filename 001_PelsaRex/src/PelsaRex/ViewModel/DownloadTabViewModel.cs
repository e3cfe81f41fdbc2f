/*
 * Backs a WPF download tab. It mirrors TaskManager.Instance.Tasks into an observable collection of
 * row view models, shown through a filtered and custom-sorted default view, and its commands play,
 * pause, resume, cancel, delete, convert and re-prioritise the selected rows. A new address
 * reaches the program in one of two ways: through ExecuteDownloadVideoCommand to the Download
 * event, or through AddDownloadTask(url, …) → ContinueAddDownloadTask → SafeDownloadUrl →
 * DownloadUrl, which resolves the page, builds a file name and hands a task to TaskManager.
 * Completed operations from earlier sessions are paged in as rows, fifty per call. Changes to
 * TaskManager's list are wrapped in Suspend and Resume, and expanding a master task puts that
 * group in place of the rows until the user goes back.
 */
namespace PelsaRex.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Forms;
    using System.Windows.Input;
    using MahApps.Metro.Controls.Dialogs;
    using Microsoft.WindowsAPICodePack.Taskbar;
    using VD.Core.Enums;
    using VD.Core.FunctionalityManagement;
    using PelsaRex.UI.Helpers;
    using PelsaRex.UI.Windows;
    using PelsaRex.Ads;
    using PelsaRex.Instrumentation;
    using PelsaRex.Instrumentation.Integration;
    using PelsaRex.Instrumentation.Sounds;
    using static PelsaRex.Licensing.LicenseFactory;
    using PelsaRex.UI.Enums;
    using VD.Core.Clipboard;
    using VD.Core.Common;
    using VD.Core.Conversion;
    using VD.Core.ErrorManagement;
    using VD.Core.Helpers;
    using VD.Core.Models;
    using ResourceLocation = VD.Core.Models.ResourceLocation;
    using VD.Core.Settings;
    using VD.Core.Tasks;
    using VD.Core.Video;
    using VD.Core.Video.Cache;
    using VD.Core.Video.Resolvers;
    using VD.Core.Localization;
    using VD.Core.TalviNia;
    using Timer = System.Timers.Timer;
    using System.Windows.Interactivity;
    using System.Windows.Threading;
    using VD.Core.Video.Embedded;
    using VD.Core.Interfaces;
    using PelsaRex.Licensing;
    using System.Diagnostics.Contracts;

    /// <summary>
    /// Tab view model that ties the shared TaskManager and CompletedOperationsManager singletons to
    /// the rows, menus and address box of the download tab. The constructor subscribes to events of
    /// both singletons. Most work then happens in their handlers, in the command methods and in the
    /// DownloadUrl pipeline further down.
    /// </summary>
    public class DownloadTabViewModel : BasicTabViewModel
    {
        #region Nested Types

        private enum MainActionOptions
        {
            DOWNLOAD, FLASH_DOWNLOAD
        }

        #endregion
        #region Fields

        /// <summary>
        /// Backing field for SelectedProfileGroupDownload. Only the setter writes it, and only
        /// after the premium check passes, so it holds a premium group only when CheckAvailability
        /// allowed one.
        /// </summary>
        private ProfileGroup _profileGroup;
        /// <summary>
        /// Number of completed operations already turned into rows. LoadCompletedOperations uses it
        /// as the start index of the next page and adds the page size to it afterwards.
        /// </summary>
        private int completedOperationsPage = 0;
        /// <summary>
        /// Snapshot of the manager's completed operations, taken on the first
        /// LoadCompletedOperations call. Later pages are cut from this copy, so items the manager
        /// gains afterwards are not paged in by that method.
        /// </summary>
        private List<CompletedTask> allCompletedOperations;

        /// <summary>
        /// Restores the saved conversion profile group at start-up. An empty saved id is replaced
        /// by the default id and saved first, so the lookup always has an id to match. A saved
        /// premium group that the premium-profile function no longer allows is swapped for the
        /// default group. The saved sort order goes straight into _sortOrder rather than through
        /// SortOrder, whose setter writes to _taskListView, which does not exist yet at this point.
        /// </summary>
        private void InitializeProfileGroup()
        {           
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.ConversionProfileIdentify))
            {
                ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
                ApplicationSettings.Instance.Save();
            }
            // The lookup matches Identity across the flattened groups of every profile. Assigning
            // through the property runs its premium check again and saves the identity. The ??
            // fallback cannot fire here, because the block above has already replaced an empty id.
            SelectedProfileGroupDownload = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));
         

            // Uses the single-argument CheckAvailability, while the property setter passes true as
            // a second argument. The default group is then assigned through that same setter.
            if (SelectedProfileGroupDownload.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.PremiumVideoConversionProfiles))
            {
                SelectedProfileGroupDownload = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);
            }
            _sortOrder = ApplicationSettings.Instance.DownloadSortOption;
        }

        /// <summary>
        /// Selected output profile group. For a premium group the setter first asks
        /// FunctionalityManagementCore. If that refuses, the setter returns without storing, saving
        /// or notifying, so the previous group stays selected. An accepted group is saved at once
        /// as ConversionProfileIdentify, which InitializeProfileGroup reads on the next start.
        /// </summary>
        public ProfileGroup SelectedProfileGroupDownload
        {
            get
            {
                return _profileGroup;
            }
            set
            {
                if (value.IsPremium)
                {
                    var shouldContinue = FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.PremiumVideoConversionProfiles, true);
                    if (!shouldContinue)
                    {                        
                        return;
                    }
                }

                _profileGroup = value;
                ApplicationSettings.Instance.ConversionProfileIdentify = _profileGroup.Identity;
                ApplicationSettings.Instance.Save();

                NotifyPropertyChanged("SelectedProfileGroupDownload");
            }
        }

        /// <summary>
        /// Text of the address box. It starts empty rather than null, so the string checks in
        /// ManualUrl and CurrentUrl work before anything is typed.
        /// </summary>
        private string _manualUrl = string.Empty;
        /// <summary>
        /// Cleared by ExecuteLaunchItem while its error notice is open and set again once the
        /// notice is done.
        /// </summary>
        private bool _mouseSelectionEnabled = true;
        /// <summary>
        /// Raised by OnDownload, and only for a non-empty address. This class does not start those
        /// downloads itself; the subscriber does.
        /// </summary>
        public event EventHandler<DownloadEventArgs> Download;
        public event EventHandler DownloadComplete;
        /// <summary>
        /// Same singleton as ApplicationSettings.Instance; the class uses both names for the same
        /// settings object.
        /// </summary>
        private ApplicationSettings _settings = ApplicationSettings.Instance;
        /// <summary>
        /// Created lazily by the TaskListView getter. SortOrder, TaskStateFilter and
        /// LoadCompletedOperations write to this field directly and do not create it.
        /// </summary>
        private ListCollectionView _taskListView;
        /// <summary>
        /// Rows shown in the tab. FillTasks builds them, GlobalTasks_CollectionChanged keeps them
        /// in step with TaskManager's list, and the group expand and back navigation clear and
        /// refill them.
        /// </summary>
        private ObservableCollection<DownloadTaskViewModel> _tasks;
        private DownloadTaskViewModel _selectedTaskVM;
        /// <summary>
        /// Starts as ByPriority; InitializeProfileGroup then overwrites it with the saved sort
        /// option before any sorting runs.
        /// </summary>
        private DownloadsSort _sortOrder = DownloadsSort.ByPriority;
        private DownloadStates _taskStateFilter;
        /// <summary>
        /// Rows that were listed before a master task was expanded. ExecuteGoBackCommand rebuilds
        /// the list from it. While a group is expanded, tasks that TaskManager adds are inserted at
        /// its front, so they appear once the user goes back.
        /// </summary>
        List<DownloadTaskViewModel> backList = new List<DownloadTaskViewModel>();
        /// <summary>
        /// Group to reopen on GoForward. ExpandGroup sets it to the group it opens, and
        /// ExecuteGoBackCommand sets it to the group being left.
        /// </summary>
        DownloadTaskViewModel forwardGroup;
        /// <summary>
        /// Master task whose own row and child rows currently fill the list; null while the full
        /// list is shown.
        /// </summary>
        DownloadTaskViewModel expandedGroup;
        bool canGoForward;
        /// <summary>
        /// Rows that reached Recorded in this session while neither a genuine license nor a trial
        /// is active. TaskVM_StatusChanged adds each row at most once.
        /// </summary>
        List<DownloadTaskViewModel> _completedTasksPerSession = new List<DownloadTaskViewModel>();

        /// <summary>
        /// How the tab shows the address it takes: "IndividualUrlEntry" when one address is typed in
        /// alone. No view of the tab sets it, so a playlist address in a list is taken as a playlist.
        /// </summary>
        private string CurrentPresentation { get; set; }

        #endregion

        #region Event Invocators

        public event EventHandler<EventArgs> OnBatchDownload;
        /// <summary>
        /// Raised by ExecuteOpenSettings with the key "tabDownload".
        /// </summary>
        public event EventHandler<VD.Core.Common.EventArgs<string>> OpenSettings;
        /// <summary>
        /// Carries a video page address. It is raised for previews and for live recordings from a
        /// few named sites, in place of opening a local file.
        /// </summary>
        public event EventHandler<UrlEventArgs> Play;
        /// <summary>
        /// Carries a download task and the profile to use. The profile is the task's own
        /// OutputProfile from OnRedownload, or a newly chosen one from ExecuteConvertItemCommand.
        /// </summary>
        public event EventHandler<RedownloadEventArgs> Redownload;
        /// <summary>
        /// Raised by ExecuteCutVideoCommand with empty event arguments.
        /// </summary>
        public event EventHandler<EventArgs> VideoCut;

        #endregion

        #region Construnctor        

        /// <summary>
        /// Order matters here. The profile group and sort order are restored before the commands
        /// are created and before FillTasks builds the rows, and column sizes are loaded after the
        /// rows exist. A command whose second lambda reads a property is enabled from the current
        /// selection; a lambda that returns true leaves the command always enabled.
        /// </summary>
        public DownloadTabViewModel(Window mainAppWindow)
            : base(mainAppWindow)
        {
            InitializeProfileGroup();
            SetColumn = new RelayCommand(setColumn, param => true);
            ProcessForDeleteKey = new RelayCommand(processForDeleteKey, param => DeleteCommandEnabled);
            LaunchItem = new RelayCommand(ExecuteLaunchItem, param => true);
            CutVideo = new RelayCommand(ExecuteCutVideoCommand, param => CutMenuEnabled);
            PublishToFacebook = new RelayCommand(ExecutePublishToFacebook, param => PublishMenuEnabled);
            PublishToTwitter = new RelayCommand(ExecutePublishToTwitter, param => PublishMenuEnabled);
            OpenFolder = new RelayCommand(ExecuteOpenFolder, param => true);
            IgnoreSchedule = new RelayCommand(ExecuteIgnoreSchedule, param => IgnoreScheduleMenuEnabled);
            SetPriorityTop = new RelayCommand(ExecuteSetPriorityTopCommand, param => true);
            SetPriorityUp = new RelayCommand(ExecuteSetPriorityUpCommand, param => true);
            SetPriorityDown = new RelayCommand(ExecuteSetPriorityDownCommand, param => true);
            SetPriorityLow = new RelayCommand(ExecuteSetPriorityLowCommand, param => true);
            BatchDownloadCommand = new RelayCommand(ExecuteBatchDownloadCommand, param => true);
            CopyURL = new RelayCommand(ExecuteCopyURLCommand, param => CopyURLMenuEnabled);
            PreviewDownload = new RelayCommand(ExecutePreviewDownloadCommand, param => PreviewCommandEnabled);
            DownloadSubtitles = new RelayCommand(ExecuteDownloadSubtitles, param => DownloadSubtitlesMenuEnabled);
            ConvertItem = new RelayCommand(ExecuteConvertItemCommand, param => true);
            DownloadAgainCommand = new RelayCommand(ExecuteDownloadAgainCommand, param => DownloadAgainCommandEnabled);
            PauseCommand = new RelayCommand(ExecutePauseCommand, param => PauseCommandEnabled);
            DeleteAllTasks = new RelayCommand(ExecuteDeleteAllTasksCommand, param => RemoveAllEnabled);
            ResumeCommand = new RelayCommand(ExecuteResumeCommand, param => ResumeCommandEnabled);
            CancelTask = new RelayCommand(ExecuteCancelTask, param => CancelMenuEnabled);
            // Stopping a recording runs the same cancel routine as CancelTask. Only the enabling
            // rule, StopRecordingEnabled, differs.
            StopRecordingCommand = new RelayCommand(ExecuteCancelTask, param => StopRecordingEnabled);
            DeleteTasks = new RelayCommand(ExecuteDeleteTasksCommand, param => true);
            DeleteTasksAndFiles = new RelayCommand(ExecuteDeleteTasksAndFilesCommand, param => true);
            DeleteTasksWithConfirmation = new RelayCommand(ExecuteDeleteTasksWithConfirmation, param => true);
            OpenSettingsCommand = new RelayCommand(ExecuteOpenSettings, param => true);
            PlayCommand = new RelayCommand(ExecutePlayCommand, param => true);
            DoubleClickCommand = new RelayCommand(ExecuteDoubleClickCommand, param => true);
            GoBackCommand = new RelayCommand(ExecuteGoBackCommand, param => true);
            GoForwardCommand = new RelayCommand(ExecuteGoForwardCommand, param => true);

            DetectedUrls = new ObservableCollection<DetectedItemViewModel>();
            // Each non-empty address added to DetectedUrls becomes the selected item, and its
            // details are then fetched on a new thread.
            DetectedUrls.CollectionChanged += new NotifyCollectionChangedEventHandler(DetectedUrls_CollectionChanged);

            try
            {
                // TaskbarManager.Instance can throw on systems without taskbar progress support.
                // The exception is swallowed, the field stays null, and the taskbar code in this
                // class checks for null before use.
                _taskBarProgress = Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance;
            }
            catch
            { }
            
            var taskManager = TaskManager.Instance;
            // The ActiveStateChanged, ProgressStateChanged and TaskListChanged handlers refresh
            // IsActive and the status text.
            taskManager.ActiveStateChanged += taskManager_ActiveStateChanged;
            taskManager.ProgressStateChanged += taskManager_ProgressStateChanged;
            taskManager.TaskListChanged += taskManager_TaskListChanged;

            ChangeViewMode();
            // Builds the rows from TaskManager's current list and then starts mirroring its
            // changes.
            FillTasks();
            NotifyPropertyChanged("WarningVisibility");
            IsActive = TaskManager.Instance.IsActive;
            // Copies every column size from settings through the properties, so the view gets one
            // notification per column.
            setColumns();
            // The setter does work only when the value differs from the current filter, and in
            // that case it reassigns the filter on _taskListView.
            TaskStateFilter = DownloadStates.All;
            if (!ApplicationSettings.Instance.ClearFinishedDownloadsOnRestart)
            {
                // When finished downloads survive a restart, the manager loads them on a
                // thread-pool task. The completion handler then marshals LoadCompletedOperations
                // onto the window's dispatcher, because that method adds rows to a collection
                // bound to the view.
                CompletedOperationsManager.Instance.OnLoadCompleted += delegate
                {
                    MainAppWindow.Dispatcher.Invoke(() => LoadCompletedOperations());
                }; //loading all completed operations on launch;
                System.Threading.Tasks.Task.Run(() => CompletedOperationsManager.Instance.Load());
            }
            // Subscribed whether or not the previous session's operations are loaded, so rows for
            // completed operations are removed whenever the manager drops the underlying items.
            CompletedOperationsManager.Instance.GetCompletedOperations().CollectionChanged += CompletedOperations_CollectionChanged;
        }

        /// <summary>
        /// Keeps rows in step when completed operations leave the manager's collection. Each
        /// removed item's row is found by reference on OfflineTask and removed, and the collection
        /// is saved once per change event. Added items are ignored here; LoadCompletedOperations
        /// creates those rows.
        /// </summary>
        private void CompletedOperations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (var item in e.OldItems)
                {
                    var taskModel = Tasks.FirstOrDefault(t => t.OfflineTask == item);
                    if (taskModel != null)
                        Tasks.Remove(taskModel);
                }
                CompletedOperationsManager.Instance.Save();
            }
        }
        /// <summary>
        /// Adds the next page of completed operations as rows. After the page, the sort is applied
        /// again and the status text is set to the row count, using the singular or plural
        /// template.
        /// </summary>
        public void LoadCompletedOperations()
        {
            if (allCompletedOperations == null)
                allCompletedOperations = CompletedOperationsManager.Instance.GetCompletedOperations().ToList();
            // count is the smaller of 50 and the items left. Example with 120 stored items: calls
            // start at 0, 50 and 100 and take 50, 50 and 20; a fourth call computes 0 and returns
            // without changing anything.
            var count = allCompletedOperations.Count - completedOperationsPage > 50 ? 50 : allCompletedOperations.Count - completedOperationsPage;
            if (count < 1)
                return;
            var pagedCompletedOperations = allCompletedOperations.GetRange(completedOperationsPage, count);
            completedOperationsPage += pagedCompletedOperations.Count;

            foreach (var completedTask in pagedCompletedOperations)
            {
                // Lets the dispatcher process pending work before each row is built, so the window
                // stays responsive while a page of up to fifty rows is added.
                DispatcherHelper.DoEvents(); 
                DownloadTaskViewModel taskViewModel;
                taskViewModel = new DownloadTaskViewModel(completedTask);                
                Tasks.Add(taskViewModel);
                NotifyPropertyChanged("HasItems");
            }
            // SetSortOrder adds SortDescriptions synchronously on the UI thread. Setting
            // CustomSort on a ListCollectionView then clears those SortDescriptions, so the
            // comparer from GetSortComparer decides the final order.
            SetSortOrder(SortOrder);
            _taskListView.CustomSort = new CustomSorter(GetSortComparer(SortOrder));
            // Example: 3 rows produce ItemsCountTemplate filled with 3, 1 row produces
            // ItemCountTemplate with 1, and an empty list produces ItemCountTemplate with 0.
            // Update_Status builds the same text.
            Status = (Tasks != null && Tasks.Count > 1) ? String.Format(LocExtension.GetString("ItemsCountTemplate"), Tasks.Count) : String.Format(LocExtension.GetString("ItemCountTemplate"), (Tasks != null && Tasks.Count > 0) ? Tasks.Count : 0);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Size value of a list column, bound by the view. setColumn toggles every property of this
        /// kind between 0 and the number in its DefaultValue attribute, so that attribute is
        /// required on each of them. SaveColumns and setColumns copy the values to and from
        /// settings.
        /// </summary>
        [DefaultValue(100)]
        public int AudioBitrateColumnVisible
        {
            get { return _audioBitrateColumnVisible; }
            set
            {
                _audioBitrateColumnVisible = value;
                NotifyPropertyChanged("AudioBitrateColumnVisible");
            }
        }

        /// <summary>
        /// Status of the expanded master task, or Waiting when no group is open. TotalStatusInfo's
        /// setter raises its change notification, because both values change with the same task
        /// events.
        /// </summary>
        public VD.Core.Enums.TaskStatus TotalTaskStatus
        {
            get
            {
                if (ExpandedGroup == null)
                    return VD.Core.Enums.TaskStatus.Waiting;
                return ExpandedGroup.Task.Status;

            }
        }
        private double totalPercentOfCompletion;
        public double TotalPercentOfCompletion
        {
            get { return totalPercentOfCompletion; }
            set { totalPercentOfCompletion = value; NotifyPropertyChanged("TotalPercentOfCompletion"); }
        }
       
        /// <summary>
        /// Number of rows in the group view: the master plus its children. Example: a master with
        /// four children gives 5. With no group open the result is 0.
        /// </summary>
        public int TotalChildrenCount
        {
            get
            {
                if (ExpandedGroup == null)
                    return 0;

                return ((ExpandedGroup.Task as DownloadTask).Children.Count + 1);
            }
        }


        string totalStatusInfo;
        /// <summary>
        /// Summary text for the expanded group, set by the progress and status handlers. Setting it
        /// also raises TotalTaskStatus, so the status badge refreshes together with the text.
        /// </summary>
        public string TotalStatusInfo
        {
            get
            {
                return totalStatusInfo;
            }
            set
            {
                totalStatusInfo = value;
                NotifyPropertyChanged("TotalStatusInfo");
                NotifyPropertyChanged("TotalTaskStatus");
            }
        }

        /// <summary>
        /// Setting the group also raises the notifications for the derived header properties that
        /// read expandedGroup: title, thumbnail, site icon and mode.
        /// </summary>
        public DownloadTaskViewModel ExpandedGroup
        {
            get
            {
                return expandedGroup;
            }
            set
            {
                expandedGroup = value;
                NotifyPropertyChanged("ExpandedGroup");
                NotifyPropertyChanged("ExpandedTitle");
                NotifyPropertyChanged("ExpandedThumbnail");
                NotifyPropertyChanged("ExpandedSiteIcon");
                NotifyPropertyChanged("ExpandedMode");
            }
        }
        public string ExpandedTitle
        {
            get
            {
                return expandedGroup == null ? string.Empty : expandedGroup.Caption;
            }
        }
        /// <summary>
        /// Builds the site icon address on every read, using a new TalviNiaAPI instance for the
        /// expanded task's page address at small size; empty while no group is open.
        /// </summary>
        public string ExpandedSiteIcon
        {
            get
            {
                if (expandedGroup == null)
                    return string.Empty;

                var downloadTask = expandedGroup.Task as DownloadTask;
                TalviNiaAPI api = new TalviNiaAPI();
                return api.GetWebsiteIconUrl(downloadTask.VideoPageUrl, LogoSize.Small);
            }
        }
        public string ExpandedThumbnail
        {
            get
            {
                return expandedGroup == null ? string.Empty : expandedGroup.Thumbnail;
            }
        }
        public bool CanGoForward
        {
            get { return canGoForward; }
            set
            {
                canGoForward = value;
                NotifyPropertyChanged("CanGoForward");
            }
        }
        /// <summary>
        /// True while a group is expanded. ExpandedGroup's setter raises its change notification.
        /// </summary>
        public bool ExpandedMode
        {
            get
            {
                return (expandedGroup) != null;
            }
        }

        [DefaultValue(100)]
        public int AudioCodecColumnVisible
        {
            get { return _audioCodecColumnVisible; }
            set
            {
                _audioCodecColumnVisible = value;
                NotifyPropertyChanged("AudioCodecColumnVisible");
            }
        }

        public ICommand BatchDownloadCommand
        {
            get;
            private set;
        }
        public ICommand DoubleClickCommand
        {
            get;
            private set;
        }
        public ICommand GoBackCommand
        {
            get;
            private set;
        }
        public ICommand GoForwardCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Raises its notifications only on a real change: the selection itself plus the format
        /// menu and the four button visibilities. The other menu rules are refreshed by
        /// NotifySelectedItemPropertyChanged, not by this setter.
        /// </summary>
        public DownloadTaskViewModel SelectedTaskVM
        {
            get
            {
                return _selectedTaskVM;
            }
            set
            {
                if (_selectedTaskVM != value)
                {
                    _selectedTaskVM = value;
                    NotifyPropertyChanged("SelectedTaskVM");
                    NotifyPropertyChanged("SelectedTask");
                    NotifyPropertyChanged("ChangeFormatMenuEnabled");
                    NotifyPropertyChanged("CanBePlayedCommandEnabled");
                    NotifyPropertyChanged("CanBePausedCommandEnabled");
                    NotifyPropertyChanged("CanBeCanceledCommandEnabled");
                    NotifyPropertyChanged("CanBeResumeCommandEnabled");
                }
            }
        }

        private bool enablePriorityMenu;
        public bool EnablePriorityMenu
        {
            get
            {
                return enablePriorityMenu;
            }
            set
            {
                enablePriorityMenu = value;
                NotifyPropertyChanged("EnablePriorityMenu");
            }
        }

        /// <summary>
        /// Null when nothing is selected. The "is" tests in the rules below are false for null, and
        /// the other rules check for null first.
        /// </summary>
        public VD.Core.Tasks.Task SelectedTask => _selectedTaskVM?.Task;
        /// <summary>
        /// True for a burning or conversion task that is working, or for any task not yet Recorded,
        /// Uploaded, UploadComplete or Error. Example: an Active download qualifies, and a Recorded
        /// download does not. A Recorded conversion qualifies only while IsWorking is true.
        /// </summary>
        public bool CancelMenuEnabled
        {
            get
            {
                if (SelectedTask == null)
                    return false;

                return (((SelectedTask is BurningTaskBase ||
                          SelectedTask is ConversionTask) &&
                         SelectedTask.IsWorking) ||
                        (SelectedTask.Status != VD.Core.Enums.TaskStatus.Recorded &&
                         SelectedTask.Status != VD.Core.Enums.TaskStatus.Uploaded &&
                         SelectedTask.Status != VD.Core.Enums.TaskStatus.UploadComplete &&
                         SelectedTask.Status != VD.Core.Enums.TaskStatus.Error));
            }
        }
        public ICommand CancelTask
        {
            get;
            private set;
        }

        /// <summary>
        /// Changing the format needs a selected download or conversion task whose row reports that
        /// it can be played.
        /// </summary>
        public bool ChangeFormatMenuEnabled
        {
            get
            {
                return (SelectedTask != null && 
                    (SelectedTask is DownloadTask || 
                    SelectedTask is ConversionTask) && SelectedTaskVM != null && SelectedTaskVM.CanBePlayed);
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the element keeps its layout space while not
        /// shown; ListVisibility and TileVisibility do the same.
        /// </summary>
        public Visibility ContentVisibility
        {
            get { return _settings.ViewExplorerMode == VD.Core.Enums.ExplorerMode.FeedView ? Visibility.Visible : Visibility.Hidden; }
        }

        public ICommand ConvertItem
        {
            get;
            private set;
        }
        public ICommand CopyURL
        {
            get;
            private set;
        }
        public ICommand PreviewDownload
        {
            get;
            private set;
        }

        public bool CopyURLMenuEnabled
        {
            get
            {
                // The "is" test is false for no selection, so the copy command is disabled both
                // with no selection and for tasks that are not downloads.
                return SelectedTask is DownloadTask;
            }
        }

        public bool PreviewCommandEnabled
        {
            get
            {
                // Preview is offered only while a download task is Active;
                // ExecutePreviewDownloadCommand then raises Play with the task's page address.
                if (SelectedTask == null)
                    return false;
                var dt = SelectedTask as DownloadTask;
                if (dt == null)
                    return false;
                return dt.Status == VD.Core.Enums.TaskStatus.Active;
            }
        }

        /// <summary>
        /// Collapsed when the selected row cannot be played, so the button takes no layout space;
        /// the next three properties follow the same pattern for pause, resume and cancel.
        /// </summary>
        public Visibility CanBePlayedCommandEnabled
        {
            get
            {
                if (SelectedTaskVM != null && SelectedTaskVM.CanBePlayed)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility CanBePausedCommandEnabled
        {
            get
            {
                if (SelectedTaskVM != null && SelectedTaskVM.CanBePaused)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility CanBeResumeCommandEnabled
        {
            get
            {
                if (SelectedTaskVM != null && SelectedTaskVM.CanBeResumed)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility CanBeCanceledCommandEnabled
        {
            get
            {
                if (SelectedTaskVM != null && SelectedTaskVM.CanBeCanceled)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        [DefaultValue(100)]
        public int CreatedColumnVisible
        {
            get { return _createdColumnVisible; }
            set
            {
                _createdColumnVisible = value;
                NotifyPropertyChanged("CreatedColumnVisible");
            }
        }
        /// <summary>
        /// Address that the download actions use. When the box still shows the selected item's
        /// Caption, the item's Url is returned, so a title displayed in the box is never taken as
        /// the address. As soon as the text differs from the Caption, the typed text wins.
        /// </summary>
        public string CurrentUrl
        {
            get
            {
                if (SelectedItemViewModel != null)
                {
                    return (SelectedItemViewModel.Caption == ManualUrl) ? SelectedItemViewModel.Url : ManualUrl;
                }
                return ManualUrl;
            }
        }

        public bool CutMenuEnabled
        {
            get
            {
                // Cutting needs a Recorded download task with a target file;
                // ExecuteCutVideoCommand only raises VideoCut.
                return SelectedTask != null && (SelectedTask.Status == VD.Core.Enums.TaskStatus.Recorded &&
                                                !string.IsNullOrEmpty(SelectedTask.SpecifiedTargetFile) &&
                                                SelectedTask is DownloadTask);
            }
        }

        public ICommand CutVideo
        {
            get;
            private set;
        }

        public ICommand DeleteAllTasks
        {
            get;
            private set;
        }

        /// <summary>
        /// Also gates ProcessForDeleteKey, so the Delete key does nothing when the selected row
        /// cannot be deleted.
        /// </summary>
        public bool DeleteCommandEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBeDeleted;
            }
        }

        public ICommand DeleteTasks
        {
            get;
            private set;
        }

        public ICommand DeleteTasksAndFiles
        {
            get;
            private set;
        }

        public ICommand DeleteTasksWithConfirmation
        {
            get;
            private set;
        }

        public ObservableCollection<DetectedItemViewModel> DetectedUrls
        {
            get;
            set;
        }

        public ICommand DownloadAgainCommand
        {
            get;
            private set;
        }
        public bool DownloadAgainCommandEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBeReDownloaded;
            }
        }

        public ICommand DownloadSubtitles
        {
            get;
            private set;
        }

        public bool DownloadSubtitlesMenuEnabled
        {
            get
            {
                // True only for a download that is not Active and carries SRT text on its
                // ResourceLocation. ExecuteDownloadSubtitles writes that same text.
                return SelectedTask != null && (SelectedTask is DownloadTask dt && dt.Status != VD.Core.Enums.TaskStatus.Active && dt.ResourceLocation != null && !string.IsNullOrEmpty(dt.ResourceLocation.SRTData));
            }
        }

        [DefaultValue(150)]
        public int EtaColumnVisible
        {
            get { return _etaColumnVisible; }
            set
            {
                _etaColumnVisible = value;
                NotifyPropertyChanged("EtaColumnVisible");
            }
        }

        [DefaultValue(100)]
        public int FileNameColumnVisible
        {
            get { return _fileNameColumnVisible; }
            set
            {
                _fileNameColumnVisible = value;
                NotifyPropertyChanged("FileNameColumnVisible");
            }
        }

        [DefaultValue(100)]
        public int FilePathColumnVisible
        {
            get { return _filePathColumnVisible; }
            set
            {
                _filePathColumnVisible = value;
                NotifyPropertyChanged("FilePathColumnVisible");
            }
        }

        [DefaultValue(100)]
        public int FolderPathColumnVisible
        {
            get { return _folderPathColumnVisible; }
            set
            {
                _folderPathColumnVisible = value;
                NotifyPropertyChanged("FolderPathColumnVisible");
            }
        }

        [DefaultValue(100)]
        public int HeightColumnVisible
        {
            get { return _heightColumnVisible; }
            set
            {
                _heightColumnVisible = value;
                NotifyPropertyChanged("HeightColumnVisible");
            }
        }

        [DefaultValue(26)]
        public int HelpColumnVisible
        {
            get { return _helpColumnVisible; }
            set
            {
                _helpColumnVisible = value;
                NotifyPropertyChanged("HelpColumnVisible");
            }
        }

        [DefaultValue(26)]
        public int IconColumnVisible
        {
            get { return _iconColumnVisible; }
            set
            {
                _iconColumnVisible = value;
                NotifyPropertyChanged("IconColumnVisible");
            }
        }

        public ICommand IgnoreSchedule
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads the selected task's flag. Any assignment, whatever its value, runs
        /// ExecuteIgnoreSchedule(null), which sets the selected task's flag to true, and then
        /// notifies so the check mark is read back from the task.
        /// </summary>
        public bool IgnoreScheduleMenuChecked
        {
            get
            {
                return SelectedTask != null && SelectedTask.IgnoreSchedule;
            }
            set
            {
                ExecuteIgnoreSchedule(null);
                NotifyPropertyChanged("IgnoreScheduleMenuChecked");
            }
        }

        public bool IgnoreScheduleMenuEnabled
        {
            get
            {
                // Given a selected task, the result is true unless that task is Recorded,
                // UploadComplete, Error or Uploaded.
                return SelectedTask != null && ((SelectedTask.CanDownload || (!(SelectedTask.CanDownload))) && SelectedTask.Status != VD.Core.Enums.TaskStatus.Recorded &&
                    SelectedTask.Status != VD.Core.Enums.TaskStatus.UploadComplete &&
                    SelectedTask.Status != VD.Core.Enums.TaskStatus.Error && SelectedTask.Status != VD.Core.Enums.TaskStatus.Uploaded);
            }
        }

        public ICommand LaunchItem
        {
            get;
            private set;
        }

        public Visibility ListVisibility
        {
            get
            {
                return (_settings.ViewExplorerMode == VD.Core.Enums.ExplorerMode.ListView) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// Read from the localization resources on each access, so it follows the current UI
        /// language.
        /// </summary>
        public string MainButtonCaption
        {
            get { return LocalizationManager.ResourceManager.GetString("Download"); }
        }

        /// <summary>
        /// Setting the text recomputes CanDownload. Text equal to the selected item's Caption
        /// counts as downloadable even though it is not an address, because CurrentUrl then maps it
        /// to the item's Url. Any other text must be an absolute, well-formed URI. Example: a video
        /// title typed into the box is accepted only while it equals the selected Caption.
        /// </summary>
        public string ManualUrl
        {
            get { return _manualUrl; }
            set
            {
                _manualUrl = value;
                NotifyPropertyChanged("ManualUrl");
                if (SelectedItemViewModel != null)
                {
                    if (SelectedItemViewModel.Caption == _manualUrl)
                        CanDownload = true;
                    else
                    {
                        CanDownload = Uri.IsWellFormedUriString(_manualUrl, UriKind.Absolute);
                    }
                }
                else
                {
                    CanDownload = (Uri.IsWellFormedUriString(_manualUrl, UriKind.Absolute));
                }
            }
        }

        public bool MouseSelectionEnabled
        {
            get { return _mouseSelectionEnabled; }
            set { _mouseSelectionEnabled = value; NotifyPropertyChanged("MouseSelectionEnabled"); }
        }

        public ICommand OpenFolder
        {
            get;
            private set;
        }

        public ICommand OpenSettingsCommand
        {
            get;
            private set;
        }

        [DefaultValue(100)]
        public int OutputFormatColumnVisible
        {
            get { return _outputFormatColumnVisible; }
            set
            {
                _outputFormatColumnVisible = value;
                NotifyPropertyChanged("OutputFormatColumnVisible");
            }
        }
        /// <summary>
        /// Rebuilds the format list on each read. It holds the top-level groups that have
        /// sub-groups and, when the selected task's profile identity matches any group in the tree,
        /// that group is put first and flagged IsSelected.
        /// </summary>
        public List<ProfileGroup> OutputFormats
        {
            get
            {
                var res = ConversionProfileManager.Instance.Groups.ToList();
                var all = ConversionProfileManager.Instance.Groups.Flatten(f => f.Groups).ToList();
                var profileResult = new List<ProfileGroup>();
                foreach (var profileGroup in res)
                {
                    if (profileGroup.Groups != null && profileGroup.Groups.Count > 0)
                        profileResult.Add(profileGroup);
                }

                if (SelectedTask != null)
                {
                    var profileId = SelectedTask.ConversionProfile.Identity;
                    var currentFormat = all.FirstOrDefault(g => g.Identity == profileId);
                    if (currentFormat != null)
                    {
                        // The flag is set on the group object taken from ConversionProfileManager,
                        // not on a copy made here, and nothing in this getter clears it.
                        currentFormat.IsSelected = true;
                        profileResult.Insert(0, currentFormat);
                    }
                }

                return profileResult;
            }
        }
        public ICommand PauseCommand
        {
            get;
            private set;
        }
        public bool PauseCommandEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBePaused;
            }
        }

        /// <summary>
        /// Same rule as PauseCommandEnabled, kept as a separate name for menu bindings;
        /// NotifySelectedItemPropertyChanged refreshes it.
        /// </summary>
        public bool PauseMenuEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBePaused;
            }
        }
        public ICommand PlayCommand
        {
            get;
            private set;
        }

        public bool PlayCommandEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBePlayed;
            }
        }

        /// <summary>
        /// For a download that is not live: Recorded with a target file. For a live download:
        /// Recorded, Error, or still recording from one of the three sites whose page addresses are
        /// matched here, which ExecutePlayCommand and PlayTask hand to the Play event instead of a
        /// file.
        /// </summary>
        public bool PlayMenuEnabled
        {
            get
            {
                if (SelectedTask == null || !(SelectedTask is DownloadTask))
                    return false;
                var dt = SelectedTask as DownloadTask;
                if (!dt.IsLive)
                    return SelectedTask.Status == VD.Core.Enums.TaskStatus.Recorded && !string.IsNullOrEmpty(SelectedTask.SpecifiedTargetFile);
                return SelectedTask.Status == VD.Core.Enums.TaskStatus.Recorded || SelectedTask.Status == VD.Core.Enums.TaskStatus.Error ||
                        ((SelectedTask as DownloadTask).IsLiveRecording && ((SelectedTask as DownloadTask).VideoPageUrl.Contains("youtube.com/") || (SelectedTask as DownloadTask).VideoPageUrl.Contains("showroom-live.com/") || (SelectedTask as DownloadTask).VideoPageUrl.Contains("twitch.tv/")));
            }
        }

        [DefaultValue(26)]
        public int PriorityIndexColumnVisible
        {
            get { return _priorityIndexColumnVisible; }
            set
            {
                _priorityIndexColumnVisible = value;
                NotifyPropertyChanged("PriorityIndexColumnVisible");
            }
        }
        public ICommand ProcessForDeleteKey
        {
            get;
            private set;
        }

        [DefaultValue(154)]
        public int ProgressColumnVisible
        {
            get { return _progressColumnVisible; }
            set
            {
                _progressColumnVisible = value;
                NotifyPropertyChanged("ProgressColumnVisible");
            }
        }

        public bool PublishMenuEnabled
        {
            get
            {
                return SelectedTask is DownloadTask;
            }
        }

        public ICommand PublishToFacebook
        {
            get;
            private set;
        }

        public ICommand PublishToTwitter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gates DeleteAllTasks; the Tasks setter and GlobalTasks_CollectionChanged raise its
        /// notification.
        /// </summary>
        public bool RemoveAllEnabled
        {
            get
            {
                return Tasks != null && Tasks.Count > 0;
            }
        }

        public ICommand ResumeCommand
        {
            get;
            private set;
        }
        public bool ResumeCommandEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBeResumed;
            }
        }

        public bool ResumeMenuEnabled
        {
            get
            {
                return SelectedTaskVM != null && SelectedTaskVM.CanBeResumed;
            }
        }

        [DefaultValue(100)]
        public int SampleRateColumnVisible
        {
            get { return _sampleRateColumnVisible; }
            set
            {
                _sampleRateColumnVisible = value;
                NotifyPropertyChanged("SampleRateColumnVisible");
            }
        }

        /// <summary>
        /// Null is ignored, so once an item is selected the selection can move but cannot be
        /// cleared. On a change, the PropertyChanged subscription moves from the old item to the
        /// new one, so later Caption updates from SetItemData keep the address box current.
        /// ManualUrl takes the Caption, or the Url when the Caption is empty, which also recomputes
        /// CanDownload.
        /// </summary>
        public DetectedItemViewModel SelectedItemViewModel
        {
            get
            {
                return _selectedItemViewModel;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                if (_selectedItemViewModel == value)
                {
                    return;
                }

                if (_selectedItemViewModel != null)
                    _selectedItemViewModel.PropertyChanged -= new PropertyChangedEventHandler(SelectedItemViewModel_PropertyChanged);

                _selectedItemViewModel = value;
                if (_selectedItemViewModel != null)
                {
                    _selectedItemViewModel.PropertyChanged += new PropertyChangedEventHandler(SelectedItemViewModel_PropertyChanged);

                    if (!string.IsNullOrEmpty(_selectedItemViewModel.Caption))
                        ManualUrl = _selectedItemViewModel.Caption;
                    else
                        ManualUrl = _selectedItemViewModel.Url;
                }
                this.NotifyPropertyChanged("SelectedItemViewModel");
            }
        }

        private DetectedItemViewModel _selectedItemViewModel;

        public ICommand SelectMainActionCommand
        {
            get;
            private set;
        }

        public ICommand SetColumn
        {
            get;
            private set;
        }

        public ICommand SetPriorityUp
        {
            get;
            private set;
        }

        public ICommand SetPriorityTop
        {
            get;
            private set;
        }

        public ICommand SetPriorityLow
        {
            get;
            private set;
        }

        public ICommand SetPriorityDown
        {
            get;
            private set;
        }


        [DefaultValue(70)]
        public int SizeColumnVisible
        {
            get { return _sizeColumnVisible; }
            set
            {
                _sizeColumnVisible = value;
                NotifyPropertyChanged("SizeColumnVisible");
            }
        }
        /// <summary>
        /// Setting the same value does nothing. A new value is saved to settings immediately, the
        /// SortDescriptions are rebuilt, and then CustomSort is replaced with the matching
        /// comparer; this requires _taskListView to exist already.
        /// </summary>
        public DownloadsSort SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                if (_sortOrder == value)
                {
                    return;
                }

                _sortOrder = value; 
                ApplicationSettings.Instance.DownloadSortOption = value;
                ApplicationSettings.Instance.Save();
                NotifyPropertyChanged("SortOrder");
                SetSortOrder(_sortOrder);
                _taskListView.CustomSort = new CustomSorter(GetSortComparer(SortOrder));
            }
        }

        [DefaultValue(110)]
        public int StatusInfoColumnVisible
        {
            get { return _statusInfoColumnVisible; }
            set
            {
                _statusInfoColumnVisible = value;
                NotifyPropertyChanged("StatusInfoColumnVisible");
            }
        }

        public ICommand StopRecordingCommand
        {
            get;
            private set;
        }

        public bool StopRecordingEnabled
        {
            get
            {
                if (SelectedTask == null)
                    return false;

                // Live means that the download's ResourceLocation reports IsLive. Tasks without a
                // ResourceLocation count as not live.
                var isLiveRecording = SelectedTaskVM.Task is DownloadTask && (SelectedTaskVM.Task as DownloadTask).ResourceLocation != null && (SelectedTaskVM.Task as DownloadTask).ResourceLocation.IsLive == true;
                
                // The && operator binds tighter than ||. The live check therefore applies only to
                // the status branch, and a working burning or conversion task enables stopping on
                // the first branch alone.
                return (((SelectedTask is BurningTaskBase ||
                          SelectedTask is ConversionTask) &&
                         SelectedTask.IsWorking) ||
                        (SelectedTask.Status != VD.Core.Enums.TaskStatus.Recorded &&
                         SelectedTask.Status != VD.Core.Enums.TaskStatus.Uploaded &&
                         SelectedTask.Status != VD.Core.Enums.TaskStatus.UploadComplete &&
                         SelectedTask.Status != VD.Core.Enums.TaskStatus.Error) && isLiveRecording);
            }
        }

        /// <summary>
        /// Default view of Tasks, configured on first read with the state filter, the custom
        /// comparer, and live filtering on Task.Status, so rows leave or enter the filtered view
        /// when their status changes without a manual refresh. As the default view, it is shared by
        /// every binding to Tasks.
        /// </summary>
        public ListCollectionView TaskListView
        {
            get
            {
                if (_taskListView == null)
                {
                    _taskListView = CollectionViewSource.GetDefaultView(Tasks) as ListCollectionView;
                    _taskListView.Filter = p => FilterFunction((DownloadTaskViewModel)p);
                    _taskListView.CustomSort = new CustomSorter(GetSortComparer(SortOrder));
                    _taskListView.IsLiveFiltering = true;
                    _taskListView.LiveFilteringProperties.Add("Task.Status");                
                }
                return _taskListView;
            }
        }

        public ObservableCollection<DownloadTaskViewModel> Tasks
        {
            get
            {
                return _tasks;
            }
            set
            {
                _tasks = value;
                NotifyPropertyChanged("Tasks");
                NotifyPropertyChanged("RemoveAllEnabled");
            }
        }

        /// <summary>
        /// Reassigning the Filter predicate makes the view run it again over all rows. That is how
        /// a new value takes effect, because the predicate reads TaskStateFilter at call time.
        /// </summary>
        public DownloadStates TaskStateFilter
        {
            get
            {
                return _taskStateFilter;
            }
            set
            {
                if (_taskStateFilter != value)
                {
                    _taskStateFilter = value;
                    NotifyPropertyChanged("TaskStateFilter");
                    _taskListView.Filter = p => FilterFunction((DownloadTaskViewModel)p);
                }
            }
        }

        public string TextFieldCaption { get { return LocalizationManager.ResourceManager.GetString("DownloadURLField"); } }

        public Visibility TileVisibility
        {
            // Both the synopsis and the thumbnails mode use the tile layout; like
            // ContentVisibility, it is Hidden rather than Collapsed otherwise.
            get { return (_settings.ViewExplorerMode == VD.Core.Enums.ExplorerMode.SynopsisView || _settings.ViewExplorerMode == VD.Core.Enums.ExplorerMode.ThumbnailsView) ? Visibility.Visible : Visibility.Hidden; }
        }

        [DefaultValue(100)]
        public int VideoBitrateColumnVisible
        {
            get { return _videoBitrateColumnVisible; }
            set
            {
                _videoBitrateColumnVisible = value;
                NotifyPropertyChanged("VideoBitrateColumnVisible");
            }
        }

        [DefaultValue(170)]
        public int VideoColumnVisible
        {
            get { return _videoColumnVisible; }
            set
            {
                _videoColumnVisible = value;
                NotifyPropertyChanged("VideoColumnVisible");
            }
        }

        [DefaultValue(110)]
        public int VideoLengthColumnVisible
        {
            get { return _videoLengthColumnVisible; }
            set
            {
                _videoLengthColumnVisible = value;
                NotifyPropertyChanged("VideoLengthColumnVisible");
            }
        }

        public Visibility WarningVisibility
        {
            get
            {
                // The empty-list notice is visible only when there are no rows;
                // GlobalTasks_CollectionChanged and the task-list handler raise its notification.
                return ((Tasks != null && Tasks.Count > 0)) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        [DefaultValue(100)]
        public int WidthColumnVisible
        {
            get { return _widthColumnVisible; }
            set
            {
                _widthColumnVisible = value;
                NotifyPropertyChanged("WidthColumnVisible");
            }
        }

        protected override bool MainActionCommandConditions
        {
            get { return true; }
        }

        #endregion

        #region Methods

        #region public Methods

        /// <summary>
        /// Starts resolving a captured RTMP stream on a background thread, so the caller returns at
        /// once. The captured data travels as UserData and later supplies the task's page title and
        /// address. Empty parameters are ignored, and errors while starting the thread are
        /// swallowed.
        /// </summary>
        public void AddCapturedRtmpDownloadTask(string rtmpParameters, RtmpCapturedData rtmpCapturedData, bool showFileDialog, string path, VideoConversionProfile conversionProfile)
        {
            if (string.IsNullOrEmpty(rtmpParameters))
                return;
            try
            {
                var thread = new Thread(DownloadRTMPLinkWithParameters);
                thread.IsBackground = true;
                thread.Start(new DownloadParameters { DownloadUrl = rtmpParameters, ShowDialog = showFileDialog, TargetPath = path, ConversionProfile = conversionProfile, IsAutomaticTask = true, UserData = rtmpCapturedData });
            }
            catch { }
        }
        /// <summary>
        /// Entry point for adding a download from outside the tab. It refuses while a save dialog
        /// is open and may replace an address on one site with the YouTube watch address embedded
        /// in its page. For a YouTube address and a profile whose identity does not contain audio,
        /// it settles the caption and auto-subtitle choices first. After that it continues through
        /// ContinueAddDownloadTask, either directly or from a dialog callback.
        /// </summary>
        public async void AddDownloadTask(string url, string title, bool showFileDialog, string path, VideoConversionProfile conversionProfile, DownloadStartNotification startResultNotification, bool isAutomaticTask)
        {
            // A second save dialog is refused. The request is dropped, with the error sound played
            // when sound notifications are on.
            if (showFileDialog && DialogShown)
            {
                if (ApplicationSettings.Instance.EnableSoundNotifications)
                    SoundManager.Instance.ErrorOccurredSound.Play();
                return;
            }

            if (url.ToLower().IndexOf("ted.com/") != -1)
            {
                HttpHelper httpProvider = new HttpHelper();
                // Fetched with a 35000 ms timeout. When the page reports a YouTube service, the
                // video id is the quoted value after "code":" that follows the "external": key,
                // and the address becomes a YouTube watch address for that id.
                string pData = httpProvider.GetData(new ResourceLocation(url), 35000, USERAGENTS.STANDARD_DESKTOP_CHROME, false);
                if (!(pData.IndexOf("\"service\":\"YouTube\"") == -1))
                {
                    string youtubeId = StringHelper.JustAfter(StringHelper.JustAfter(pData, "\"external\":"), "\"code\":\"", "\"");
                    url = "http://www.youtube.com/watch?v=" + youtubeId;
                }
            }

            var handler = VideoDownloadExtension.GetHandlerByURL(url);

            if (handler != null)
            {
                if (handler.Name == "YouTube" && url.IndexOf("ted.com") == -1 && !conversionProfile.Identity.ToLower().Contains("audio"))
                {
                    Type typeHandler = handler.Type;
                    // The handler type is created by reflection and cast to YouTubeResolver, which
                    // the Name check above selects.
                    YouTubeResolver videoDownloader = (YouTubeResolver)Activator.CreateInstance(typeHandler);
                    try
                    {
                        HttpHelper httpProvider = new HttpHelper();
                        // This page text is used only for the auto-subtitle check further down.
                        string pageData = httpProvider.GetData(new ResourceLocation(url), 35000, USERAGENTS.STANDARD_DESKTOP_CHROME, false);
                        var ccLanguages = videoDownloader.GetAvailableSubtitleLanguages(url);
                        var isSubtitle = ccLanguages != null && ccLanguages.Count > 0;
                        if (isSubtitle)
                        {
                            if (_settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.ASK && !isAutomaticTask)
                            {


                                // Asked only for manual downloads while the caption setting is
                                // ASK. Each button stores its answer through a Handle… helper and
                                // then continues the download itself. The method returns right
                                // after the dialog, so the download is started once, from
                                // whichever callback ran.
                                await ((MainWindow)MainAppWindow).ShowConfirmationMessage(LocExtension.GetString("ClosedCaptions"),

                                    async vm =>
                                    {
                                        HandleClosedCaptionsPositiveChoice(vm);

                                        // Waits for the caption language to be settled before
                                        // continuing, so the chosen language is already in
                                        // settings when the task is created.
                                        bool res = await SetPreferredLanguageOption(ccLanguages, isAutomaticTask);
                                        ContinueAddDownloadTask(url, showFileDialog, path, conversionProfile, startResultNotification, isAutomaticTask, title);

                                    }, vm =>
                                    {
                                        HandleClosedCaptionsNegativeChoice(vm);
                                        ContinueAddDownloadTask(url, showFileDialog, path, conversionProfile, startResultNotification, isAutomaticTask, title);
                                    }, true,

                                    LocExtension.GetString("OptionYes"),
                                    LocExtension.GetString("OptionNo"));
                                return;
                            }
                            else if (_settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.NEVER)
                            {
                                // DownloadClosedCaptionsImmediately holds the choice for the
                                // download being added, while DownloadClosedCaptions keeps the
                                // standing preference; here both mean no captions.
                                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
                                _settings.Save();
                            }
                            else if (_settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE)
                            {
                                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                                _settings.Save();
                                SetPreferredLanguageOption(ccLanguages, isAutomaticTask);
                            }
                            
                        }
                        else
                        {
                            // The auto-subtitle question is asked at most once in total: either
                            // answer saves DownloadAutoSubtitlesSet as true. It is asked only for
                            // manual downloads whose page HasAutoSubtitles reports.
                            if (!ApplicationSettings.Instance.DownloadAutoSubtitlesSet)
                            {
                                if (!isAutomaticTask)
                                {
                                    if (videoDownloader.HasAutoSubtitles(pageData))
                                    {
                                        var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("AutoGeneratedSubtitlesMessage"), new Action<MessageWindowViewModel>(mwvm =>
                                        {
                                            ApplicationSettings.Instance.DownloadAutoSubtitles = true;
                                            ApplicationSettings.Instance.DownloadAutoSubtitlesSet = true;
                                            ApplicationSettings.Instance.Save();
                                        }),
                                        new Action<MessageWindowViewModel>(mwvm =>
                                        {
                                            ApplicationSettings.Instance.DownloadAutoSubtitles = false;
                                            ApplicationSettings.Instance.DownloadAutoSubtitlesSet = true;
                                            ApplicationSettings.Instance.Save();
                                        }),
                                        false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"),
                                        null);

                                        if (res == PelsaRex.UI.Windows.DialogResult.Positive)
                                        {
                                            Logger.Instance.Trace("Confirmed subtitle download");
                                        }
                                    }
                                }
                            }                           
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }             
            }
            // Reached when no dialog took over: for addresses without a handler, for other sites,
            // for audio profiles, and after a swallowed probe error.
            ContinueAddDownloadTask(url, showFileDialog, path, conversionProfile, startResultNotification, isAutomaticTask, title);
        }
        /// <summary>
        /// Hands a resolved download to TaskManager with the fixed value 2 as the third argument.
        /// The profile is first added to the favourites, with any error ignored. TaskManager stays
        /// suspended for the whole attempt loop, and Resume runs in finally even when every attempt
        /// throws.
        /// </summary>
        public void AddDownloadTask(DownloadParameters downloadParameters, string targetFileName, string formattedDuration, VideoDownloadHandler handler, string videoTitle, SubtitleInfo selectedSubtitle = null, AudioTrack audioTrack = null, InitialResourceInfo manualResourceInfo = null)
        {
            var taskManager = TaskManager.Instance;
            taskManager.Suspend();
            int tries = 0;
            try
            {
                do
                {
                      try
                    {
                        ConversionProfileManager.Instance.AddFavoritesProfiles(downloadParameters.ConversionProfile);
                    }
                    catch { }
                    
                    try
                    {
                        taskManager.AddDownloadTask(
                   downloadParameters.DownloadUrl,
                   targetFileName,
                   2,
                   downloadParameters.ConversionProfile,
                   downloadParameters.IsAutomaticTask,
                   formattedDuration, 
                   handler,
                   videoTitle,
                   selectedSubtitle,
                   audioTrack,
                   manualResourceInfo);
                        // Success resets the counter, which ends the loop after a single attempt.
                        tries = 0;
                    }
                    catch (Exception ex)
                    {
                        // A failed attempt raises the counter and the loop repeats. The fourth
                        // failure pushes it above 3, it is reset to 0, and the loop ends with the
                        // error discarded, so at most four attempts are made.
                        tries++;
                        if (tries > 3)
                            tries = 0;
                    }                
                    
                } while (tries > 0);
            }
            finally
            {
                taskManager.Resume();

            }
            
        }

        /// <summary>
        /// Only a true assignment changes the saved mode. A false one just re-raises both
        /// notifications, so the pair of mode toggles always reflects the saved setting.
        /// </summary>
        public bool IsDetailsMode
        {
            get
            {
                return ApplicationSettings.Instance.ViewModeDownload == VD.Core.Enums.ExplorerMode.ListView;
            }
            set
            {
                if (value)
                {
                    ApplicationSettings.Instance.ViewModeDownload = VD.Core.Enums.ExplorerMode.ListView;
                    ApplicationSettings.Instance.Save();
                }
                ChangeViewMode();
            }
        }
        public bool IsTilesMode
        {
            get
            {
                return ApplicationSettings.Instance.ViewModeDownload == VD.Core.Enums.ExplorerMode.SynopsisView;

            }
            set
            {
                if (value)
                {
                    ApplicationSettings.Instance.ViewModeDownload = VD.Core.Enums.ExplorerMode.SynopsisView;
                    ApplicationSettings.Instance.Save();
                }
                ChangeViewMode();
            }
        }
        /// <summary>
        /// Both flags read the same setting, so any change has to refresh them together.
        /// </summary>
        public void ChangeViewMode()
        {
            NotifyPropertyChanged("IsTilesMode");
            NotifyPropertyChanged("IsDetailsMode");
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Copies every column value into settings. Save sits in finally, so the values copied
        /// before an exception are still written.
        /// </summary>
        public void SaveColumns()
        {
            try
            {
                _settings.PriorityIndexColumnVisible = this.PriorityIndexColumnVisible;
                _settings.HelpColumnVisible = this.HelpColumnVisible;
                _settings.IconColumnVisible = this.IconColumnVisible;
                _settings.VideoColumnVisible = this.VideoColumnVisible;
                _settings.ProgressColumnVisible = this.ProgressColumnVisible;
                _settings.EtaColumnVisible = this.EtaColumnVisible;
                _settings.StatusInfoColumnVisible = this.StatusInfoColumnVisible;
                _settings.SizeColumnVisible = this.SizeColumnVisible;
                _settings.OutputFormatColumnVisible = this.OutputFormatColumnVisible;
                _settings.FileNameColumnVisible = this.FileNameColumnVisible;
                _settings.FolderPathColumnVisible = this.FolderPathColumnVisible;
                _settings.FilePathColumnVisible = this.FilePathColumnVisible;
                _settings.CreatedColumnVisible = this.CreatedColumnVisible;
                _settings.VideoBitrateColumnVisible = this.VideoBitrateColumnVisible;
                _settings.AudioCodecColumnVisible = this.AudioCodecColumnVisible;
                _settings.AudioBitrateColumnVisible = this.AudioBitrateColumnVisible;
                _settings.WidthColumnVisible = this.WidthColumnVisible;
                _settings.HeightColumnVisible = this.HeightColumnVisible;
                _settings.SampleRateColumnVisible = this.SampleRateColumnVisible;
                _settings.VideoLengthColumnVisible = this.VideoLengthColumnVisible;
            }
            catch { }
            finally
            {
                _settings.Save();
            }

        }

        public void TextFieldClick_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Completing the address field requests a manual download of CurrentUrl, with
        /// isAutoDownload false.
        /// </summary>
        public void TextFieldCompleted_Handler(object sender, EventArgs e)
        {
            OnDownload(CurrentUrl, ConversionProfile, false);
        }

        #endregion

        #region Execute Methods     
      
     

        /// <summary>
        /// Backing fields for the column properties. setColumns fills them from settings at
        /// start-up, and SaveColumns writes them back.
        /// </summary>
        int _audioBitrateColumnVisible;
        int _audioCodecColumnVisible;
        int _createdColumnVisible;
        int _etaColumnVisible;
        int _fileNameColumnVisible;

        int _filePathColumnVisible;

        int _folderPathColumnVisible;
        int _heightColumnVisible;
        int _helpColumnVisible;
        int _iconColumnVisible;

        int _outputFormatColumnVisible;

        int _priorityIndexColumnVisible;
        int _progressColumnVisible;
        int _sampleRateColumnVisible;
        int _sizeColumnVisible;
        int _statusInfoColumnVisible;
        /// <summary>
        /// Null when the taskbar API was not available in the constructor; updateTaskbarProgressBar
        /// and taskManager_TaskListChanged check it first.
        /// </summary>
        readonly TaskbarManager _taskBarProgress;
        int _videoBitrateColumnVisible;
        int _videoColumnVisible;
        int _videoLengthColumnVisible;
        int _widthColumnVisible;

        /// <summary>
        /// A master row opens its group view; any other row is played. Dispatcher.Invoke runs
        /// ExpandGroup synchronously on the window's UI thread before the command returns.
        /// </summary>
        public void ExecuteDoubleClickCommand(object parameter)
        {
            if (parameter != null)
            {
                var item = parameter as DownloadTaskViewModel;
                if (item.IsMasterTask)
                {
                    MainAppWindow.Dispatcher.Invoke(new Action(() => { ExpandGroup(item); }));
                }
                else
                {
                    ExecutePlayCommand(parameter);
                }
            }
          
        }
        /// <summary>
        /// Main download action. When offline, it shows a notice and waits until the dialog is
        /// unloaded. When CurrentUrl is not an absolute address, the text is sent to search as a
        /// keyword. Otherwise the address is downloaded directly or, when it names both a video and
        /// a playlist, the user chooses what to do.
        /// </summary>
        protected override async void ExecuteDownloadVideoCommand(object parameter)
        {
            if (VD.Core.Common.NetworkManager.Instance.ConnectionState == VD.Core.Common.ConnectionStates.Offline)
            {
                var msgWin = new PelsaRex.UI.Windows.MessageWindow();
                var msgVM = (MessageWindowViewModel)msgWin.ViewModel;
                msgVM.Message = VD.Core.Localization.LocExtension.GetString("NoInternetActionMessage");
                msgVM.ShowAbilityToDisableNotifications = false;
                msgVM.CancelCaption = null;
                msgVM.OkPressed += async (sender, args) =>
                {
                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                    await DialogManager.HideMetroDialogAsync((System.Windows.Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow), vm.Host);
                };
                await DialogManager.ShowMetroDialogAsync((System.Windows.Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow), msgWin);
                // Waiting until unload keeps the command busy until the notice has really closed,
                // not merely until it has been shown.
                await msgWin.WaitUntilUnloadedAsync();
               
            }
            else
            {
                if (Uri.IsWellFormedUriString(CurrentUrl, UriKind.Absolute))
                {
                    var handler = VideoDownloadExtension.GetHandlerByURL(CurrentUrl);
                    // A playlist downloader is looked up only when the selected item carries a
                    // PlaylistUrl, which SetItemData fills for addresses that are both a video and
                    // a playlist.
                    var playlistDownloader = SelectedItemViewModel == null || string.IsNullOrEmpty(SelectedItemViewModel.PlaylistUrl) ? null : VideoDownloadExtension.GetPlaylistDownloader(SelectedItemViewModel.PlaylistUrl);
                    // Exactly one resolver matched: a video handler with no playlist, or a
                    // playlist downloader with no video handler. Those cases download directly,
                    // while both or neither lead to the playlist handling in the else branch.
                    if ((handler != null && playlistDownloader == null) || (playlistDownloader != null && handler == null))
                    {
                        // For the short-link host named here, the page is fetched with a 35 s
                        // timeout and the full address is taken from the first of three markers
                        // that yields text. Escaped slashes are undone: \/\/ becomes // and \/
                        // becomes /.
                        if (CurrentUrl.IndexOf("fb.watch") != -1)
                        {
                            HttpHelper httpProvider = new HttpHelper();
                            string pData = httpProvider.GetData(new ResourceLocation(CurrentUrl), 35000, USERAGENTS.STANDARD_DESKTOP_CHROME, true);

                            string vUrl = StringHelper.JustAfter(pData, "\"permalink_url\":\"", "\"");

                            if (string.IsNullOrEmpty(vUrl))
                                vUrl = StringHelper.JustAfter(pData, "permalink_url:\"", "\"");
                            if (string.IsNullOrEmpty(vUrl))
                                vUrl = StringHelper.JustAfter(pData, "src&quot;:&quot;", "&quot;");
                            vUrl = vUrl.Replace("\\/\\/", "//").Replace("\\/", "/");
                            // Assigning ManualUrl makes CurrentUrl return the resolved address,
                            // because the text no longer equals the selected item's Caption, so
                            // the OnDownload below uses it.
                            ManualUrl = vUrl;
                            httpProvider = null;
                            pData = null;
                            vUrl = null;
                        }
                        OnDownload(CurrentUrl, ConversionProfile);
                    }
                    else
                    {
                        if (SelectedItemViewModel != null && !string.IsNullOrEmpty(SelectedItemViewModel.PlaylistUrl))
                        {
                            // The item counts as a playlist when its PlaylistUrl contains list= or
                            // show/VL, and as a video too when its Url contains v= or video=.
                            bool PlaylistUrlIsPlaylist = SelectedItemViewModel.PlaylistUrl.Contains("list=") || SelectedItemViewModel.PlaylistUrl.Contains("show/VL");
                            bool PlaylistUrlIsVideo = SelectedItemViewModel.Url.Contains("v=") || SelectedItemViewModel.Url.Contains("video=");

                            if (SelectedItemViewModel.Url.Contains("vimeo"))
                            {
                                // For the one site matched by name here, the video address is
                                // downloaded directly, cut before &list when the playlist address
                                // has one.
                                string justVideoLink = (SelectedItemViewModel.PlaylistUrl.Contains("&list")) ? StringHelper.JustBefore(SelectedItemViewModel.Url, "&list") : SelectedItemViewModel.Url;
                                OnDownload(justVideoLink, ConversionProfile);
                            }
                            if (PlaylistUrlIsPlaylist && PlaylistUrlIsVideo)
                            {
                                if (CurrentPresentation == "IndividualUrlEntry")
                                {
                                    var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("PlaylistVideoUrl"), false, LocExtension.GetString("DownloadVideo"),
                                        LocExtension.GetString("DownloadPlaylist"),
                                        LocExtension.GetString("ViewPlaylist"),
                                        LocExtension.GetString("Cancel"));
                                    if (res == PelsaRex.UI.Windows.DialogResult.Positive)
                                    {
                                        string justVideoLink = (SelectedItemViewModel.PlaylistUrl.Contains("&list")) ? StringHelper.JustBefore(SelectedItemViewModel.PlaylistUrl, "&list") : SelectedItemViewModel.Url;
                                        OnDownload(justVideoLink, ConversionProfile);
                                    }
                                    else if (res == PelsaRex.UI.Windows.DialogResult.Negative)
                                    {
                                        ClipboardItem item;
                                        ClipboardManager.Instance.IsPlaylistUrl(SelectedItemViewModel.PlaylistUrl, out item);

                                        AddPlaylistForDownload(item.ItemURL, item.ItemTitle, true, "");
                                    }
                                    else if (res == PelsaRex.UI.Windows.DialogResult.ThirdResult)
                                    {
                                        MainWindowViewModel.ViewPlaylist(SelectedItemViewModel.PlaylistUrl);
                                    }
                                }
                                else
                                {
                                    ClipboardItem item;
                                    // A playlist address without list= is queued as a playlist
                                    // without asking. One with list= lets the user choose:
                                    // Positive looks the playlist up through ClipboardManager and
                                    // queues it, Negative opens it in the playlist view.
                                    if (!SelectedItemViewModel.PlaylistUrl.Contains("list="))
                                    {
                                        ClipboardManager.Instance.IsPlaylistUrl(SelectedItemViewModel.PlaylistUrl, out item);
                                        AddPlaylistForDownload(item.ItemURL, item.ItemTitle, true, "");
                                    }
                                    else
                                    {
                                        var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("PlaylistVideoUrl"), false, LocExtension.GetString("DownloadVideo"),
                                       LocExtension.GetString("DownloadPlaylist"),
                                       LocExtension.GetString("ViewPlaylist"),
                                       LocExtension.GetString("Cancel"));
                                        if (res == PelsaRex.UI.Windows.DialogResult.Positive)
                                        {
                                            ClipboardManager.Instance.IsPlaylistUrl(SelectedItemViewModel.PlaylistUrl, out item);
                                            // When ClipboardManager finds no playlist for the
                                            // address, a fixed English notice is shown on the UI
                                            // thread instead of queuing anything.
                                            if (item == null)
                                            {
                                                MainAppWindow.Dispatcher.Invoke(new Action(() => {
                                                    var msgWin = new PelsaRex.UI.Windows.MessageWindow();
                                                    var msgVM = (MessageWindowViewModel)msgWin.ViewModel;
                                                    msgVM.Message = "This video/playlist does not exist or may be private.";
                                                    msgVM.ShowAbilityToDisableNotifications = false;
                                                    msgVM.CancelCaption = null;
                                                    msgVM.OkPressed += async (sender, args) =>
                                                    {
                                                        MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                                        await DialogManager.HideMetroDialogAsync((System.Windows.Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow), vm.Host);
                                                    };
                                                    DialogManager.ShowMetroDialogAsync((System.Windows.Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow), msgWin);
                                                    msgWin.WaitUntilUnloadedAsync();
                                                }));
                                            }
                                            else
                                            {
                                                AddPlaylistForDownload(item.ItemURL, item.ItemTitle, true, "");
                                            }

                                            
                                        }
                                        else if (res == PelsaRex.UI.Windows.DialogResult.Negative)
                                        {
                                            MainWindowViewModel.ViewPlaylist(SelectedItemViewModel.PlaylistUrl);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For a YouTube watch address carrying &list=, the playlist id is
                                // cut at the next ? or &. Example: a query v=abc&list=PL1&index=2
                                // gives PL1, and the canonical playlist address is built from that
                                // id.
                                if (!string.IsNullOrEmpty(CurrentUrl) && (CurrentUrl.StartsWith("https://www.youtube.com/", StringComparison.CurrentCulture) || CurrentUrl.StartsWith("http://www.youtube.com/", StringComparison.CurrentCulture)))
                                {
                                    string playlistId = StringHelper.JustAfter(CurrentUrl, "&list=");
                                    if (!string.IsNullOrEmpty(playlistId))
                                    {
                                        if (playlistId.Contains("?"))
                                            playlistId = StringHelper.JustBefore(playlistId, "?");
                                        if (playlistId.Contains("&"))
                                            playlistId = StringHelper.JustBefore(playlistId, "&");
                                        var playlistUrl = "https://www.youtube.com/playlist?list=" + playlistId;
                                        var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("PlaylistVideoUrl"), false, LocExtension.GetString("DownloadVideo"),
                                     LocExtension.GetString("DownloadPlaylist"),
                                     LocExtension.GetString("ViewPlaylist"),
                                     null);
                                        // Positive downloads the address cut before &list=, and
                                        // Negative downloads the playlist address. Any other
                                        // result opens the playlist view, since this dialog passes
                                        // null as its fourth button.
                                        if (res == PelsaRex.UI.Windows.DialogResult.Positive)
                                        {
                                            string justVideoLink = (CurrentUrl.Contains("&list")) ? StringHelper.JustBefore(CurrentUrl, "&list=") : CurrentUrl;
                                            OnDownload(justVideoLink, ConversionProfile);
                                        }
                                        else if (res == PelsaRex.UI.Windows.DialogResult.Negative)
                                        {
                                            OnDownload(playlistUrl, ConversionProfile);
                                        }
                                        else
                                        {
                                            MainWindowViewModel.ViewPlaylist(playlistUrl);
                                        }
                                    }
                                    else
                                    {
                                        OnDownload(CurrentUrl, ConversionProfile);
                                    }

                                }
                                else
                                {
                                    OnDownload(CurrentUrl, ConversionProfile);
                                }
                            }
                        }
                        else
                        {
                            OnDownload(CurrentUrl, ConversionProfile);
                        }
                    }
                    handler = null;
                    playlistDownloader = null;
                }
                else
                {
                    // Text that is not an absolute address is treated as a search keyword and the
                    // window switches to search.
                    MainWindowViewModel.ChangeToSearchWithKeyword(CurrentUrl);
                }
            }
        }

        /// <summary>
        /// Variant of the main action that passes isAutoDownload true to OnDownload. A selected
        /// item with a playlist always gets the four-way question: Positive downloads the address
        /// cut before &amp;list=, Negative queues the playlist with false as the third argument
        /// (the main action passes true), and other answers do nothing. It has no offline check.
        /// </summary>
        protected override async void ExecuteFlashDownloadVideoCommand(object parameter)
        {
            if (Uri.IsWellFormedUriString(CurrentUrl, UriKind.Absolute))
            {

                if (SelectedItemViewModel != null && !string.IsNullOrEmpty(SelectedItemViewModel.PlaylistUrl))
                {
                    var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("PlaylistVideoUrl"), false, LocExtension.GetString("DownloadVideo"),
                    LocExtension.GetString("DownloadPlaylist"),
                    LocExtension.GetString("ViewPlaylist"),
                    LocExtension.GetString("Cancel"));
                    if (res == PelsaRex.UI.Windows.DialogResult.Positive)
                    {
                        string justVideoLink = (CurrentUrl.Contains("&list")) ? StringHelper.JustBefore(CurrentUrl, "&list=") : CurrentUrl;
                        OnDownload(justVideoLink, ConversionProfile, true);
                    }
                    else if (res == PelsaRex.UI.Windows.DialogResult.Negative)
                    {
                        ClipboardItem item;
                        ClipboardManager.Instance.IsPlaylistUrl(SelectedItemViewModel.PlaylistUrl, out item);
                        AddPlaylistForDownload(item.ItemURL, item.ItemTitle, false, "");
                    }
                }
                else
                {
                    OnDownload(CurrentUrl, ConversionProfile, true);
                }
            }
            else
            {
                MainWindowViewModel.ChangeToSearchWithKeyword(CurrentUrl);
            }
        }
        /// <summary>
        /// Opens a row's file with its associated program. Without a row parameter it uses the
        /// first selected row, or returns when none is selected. With no target file yet, a
        /// download that is Active, Uploaded or Converting gets an in-progress notice; anything
        /// else gets the unable-to-play notice.
        /// </summary>
        protected async void ExecutePlayCommand(object objTask)
        {
            if (!(objTask is DownloadTaskViewModel))
            {
                var selectedItems = Tasks.Where(t => t.IsSelected).ToList().FirstOrDefault();
                if (selectedItems != null)
                {
                    objTask = selectedItems;
                }
                else
                    return;
            }
            var task = (objTask as DownloadTaskViewModel).Task;
            if (string.IsNullOrEmpty(task.SpecifiedTargetFile))
            {
                if (task is DownloadTask)
                {
                    var dt = task as DownloadTask;
                    if (dt.Status == VD.Core.Enums.TaskStatus.Active || dt.Status == VD.Core.Enums.TaskStatus.Uploaded || dt.Status == VD.Core.Enums.TaskStatus.Converting)
                    {
                        await UIHelper.ShowNotificationMessage("Download task is still in progress. Please, try to play file when download is completed.");
                        return;
                    }
                }
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("UnableToPlayFile"));
                return;
            }
            if (File.Exists(task.SpecifiedTargetFile))
            {
                try
                {
                    // Process.Start with a file path opens the file through the shell association,
                    // so the user's default player is used.
                    Process.Start(task.SpecifiedTargetFile);

                }
                catch (Exception ex)
                {
                    // One specific HResult is reported as a missing default player, and the notice
                    // offers to show the file in its folder. Any other error is reported as unable
                    // to play. Both are also sent to the analytics SDK.
                    if (ex.HResult == -2147467259)
                    {
                        GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.ExecutePlayCommand: " + LocExtension.GetString("DefaultPlayerNotSpecified") + " | " + ex.Message);
                        await PelsaRex.UI.Helpers.UIHelper.ShowNotificationMessage(LocExtension.GetString("DefaultPlayerNotSpecified"), new Action<MessageWindowViewModel>(mwvm => { ShowFileInFolder(task.ResultFile, Path.GetDirectoryName(task.SpecifiedTargetFile)); }));
                    }
                    else
                    {
                        GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.ExecutePlayCommand: " + LocExtension.GetString("UnableToPlayFile") + " | " + ex.Message);
                        await PelsaRex.UI.Helpers.UIHelper.ShowNotificationMessage(LocExtension.GetString("UnableToPlayFile"));
                    }
                }
            }
            else
            {
                if (task is DownloadTask)
                {
                    var dt = task as DownloadTask;
                    // A missing file on an unfinished download offers a preview of the page
                    // through ExecutePreviewDownloadCommand instead of offering to delete the
                    // task.
                    if (dt.Status != VD.Core.Enums.TaskStatus.Recorded && dt.Status != VD.Core.Enums.TaskStatus.UploadComplete)
                    {
                        var res =  await UIHelper.ShowConfirmationMessage(LocExtension.GetString("VideoNotDownloadedYet"),
                            new Action<MessageWindowViewModel>(vm => { ExecutePreviewDownloadCommand(dt); }),
                            new Action<MessageWindowViewModel>(vm => { }), false,
                            LocExtension.GetString("Preview"), LocExtension.GetString("Cancel"));
                        return;
                    }
                    var dTask = task as DownloadTask;
                    // A live recording from one of the three matched sites plays its page through
                    // the Play event, since there is no finished local file yet.
                    if (dTask.IsLiveRecording && (dTask.VideoPageUrl.Contains("youtube.com/") || dTask.VideoPageUrl.Contains("showroom-live.com/") || dTask.VideoPageUrl.Contains("twitch.tv/")))
                    {
                        var args = new UrlEventArgs { Url= dTask.VideoPageUrl };
                        Play?.Invoke(this, args);
                        return;
                    }
                }
                // Otherwise the file is missing for good, and a Yes deletes the task under a
                // Suspend/Resume pair.
                await UIHelper.ShowConfirmationMessage(LocExtension.GetString("FileMissing"), new Action<MessageWindowViewModel>(vm =>
                {
                    var taskManager = TaskManager.Instance;
                    taskManager.Suspend();
                    try
                    {
                        TaskManager.Instance.DeleteTask(task);
                    }
                    finally
                    {
                        taskManager.Resume();
                    }
                }),
                      new Action<MessageWindowViewModel>(vm => { }), false,
                      LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
            }
        }


        /// <summary>
        /// Switches the list to a group view. The current rows are kept in backList, and the master
        /// is shown with DisplaySingleMasterTaskData set, followed by one row per child. Progress
        /// and status handlers go on the master and on each child so the header totals stay
        /// current. Expanding from inside a group view replaces backList with that group's rows.
        /// </summary>
        private void ExpandGroup(DownloadTaskViewModel item)
        {
            // The snapshot must be taken before Tasks.Clear below, or going back would have
            // nothing to restore.
            backList = new List<DownloadTaskViewModel>(Tasks.ToList());
            ExpandedGroup = item;
            forwardGroup = item;
            CanGoForward = false;
            NotifyPropertyChanged("TotalTaskStatus");
            (ExpandedGroup.Task as DownloadTask).Downloaded += ExpandedDownload_ProgressChanged;
            ExpandedGroup.Task.StatusChanged += ExpandedDownload_StatusChanged;
            Tasks.Clear();
            var d = item.Task as DownloadTask;
            d.DisplaySingleMasterTaskData = true;
            // The private overload builds rows without a StatusChanged handler, so group rows take
            // no part in the session tracking in TaskVM_StatusChanged.
            AddDownloadTask(d);
            foreach (var child in d.Children)
            {
                AddDownloadTask(child);
                child.Downloaded += ExpandedDownload_ProgressChanged;
                child.StatusChanged += ExpandedDownload_StatusChanged;
            }
            NotifyPropertyChanged("TotalChildrenCount");
        }

        /// <summary>
        /// Child tasks keep their handlers after the group is closed, so this check makes late
        /// events do nothing. The totals come from the master task.
        /// </summary>
        private void ExpandedDownload_StatusChanged(object sender, EventArgs e)
        {
            if (ExpandedGroup == null)
                return;
            TotalStatusInfo = ExpandedGroup.Task.GetTotalStatusString();
            TotalPercentOfCompletion = (ExpandedGroup.Task as DownloadTask).TotalPercentOfCompletion;
        }

        private void ExpandedDownload_ProgressChanged(object sender, EventArgs e)
        {
            if (ExpandedGroup == null)
                return;
            TotalPercentOfCompletion = (ExpandedGroup.Task as DownloadTask).TotalPercentOfCompletion;
            TotalStatusInfo = ExpandedGroup.Task.GetTotalStatusString();
        }

        /// <summary>
        /// Reopens the group most recently left; CanGoForward is cleared first, and ExpandGroup
        /// clears it again.
        /// </summary>
        private void ExecuteGoForwardCommand(object parameter)
        {
            if (forwardGroup == null)
                return;
            CanGoForward = false;

            ExpandGroup(forwardGroup);
        }

        /// <summary>
        /// Leaves the group view. It remembers the group for GoForward, detaches the master's
        /// handlers, and rebuilds the list from backList with DisplaySingleMasterTaskData cleared
        /// on every task. Rows are recreated from their tasks through the private AddDownloadTask
        /// rather than reused.
        /// </summary>
        private void ExecuteGoBackCommand(object parameter)
        {
            if (ExpandedGroup == null)
                return;
            forwardGroup = ExpandedGroup;
            CanGoForward = true;
            (ExpandedGroup.Task as DownloadTask).Downloaded -= ExpandedDownload_ProgressChanged;
            ExpandedGroup.Task.StatusChanged -= ExpandedDownload_StatusChanged;
            ExpandedGroup = null;
            Tasks.Clear();
            foreach (var item in backList)
            {
                item.Task.DisplaySingleMasterTaskData = false;
                AddDownloadTask(item.Task);
            }
            backList.Clear();

        }

        /// <summary>
        /// Filter for the default view. Example: Active keeps tasks whose IsWorking is true;
        /// Canceled keeps Canceled and Error; Completed keeps Recorded and UploadComplete. All and
        /// any other value keep every row.
        /// </summary>
        protected bool FilterFunction(DownloadTaskViewModel taskVM)
        {
            bool result;
            switch (TaskStateFilter)
            {
                case DownloadStates.Active:
                    result = taskVM.Task.IsWorking;
                    break;
                case DownloadStates.Canceled:
                    result = (taskVM.Task.Status == VD.Core.Enums.TaskStatus.Canceled || taskVM.Task.Status == VD.Core.Enums.TaskStatus.Error);
                    break;
                case DownloadStates.Completed:
                    result = taskVM.Task.Status == VD.Core.Enums.TaskStatus.Recorded || taskVM.Task.Status == VD.Core.Enums.TaskStatus.UploadComplete;
                    break;
                case DownloadStates.All:
                    result = true;
                    break;
                default:
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Shows the subtitle language picker through the main window view model and returns its
        /// result. Without that view model, nothing is shown and Negative is returned, which
        /// SetPreferredLanguageOption turns into false.
        /// </summary>
        protected async Task<PelsaRex.UI.Windows.DialogResult> ShowLanguageDialog(List<VD.Core.Localization.SupportedLanguage> languages)
        {
            SubtitleLanguageWindow lngDialog = new SubtitleLanguageWindow(languages);
            var vm = lngDialog.DataContext as SubtitleLanguageWindowViewModel;

            vm.OkPressed += Vm_OkPressed;
            vm.CancelPressed += Vm_CancelPressed;

            if (this.MainWindowViewModel != null)
            {
                return await this.MainWindowViewModel.ShowCustomDialog(lngDialog);
            }
            return PelsaRex.UI.Windows.DialogResult.Negative;
        }

        /// <summary>
        /// Only Caption changes matter. Like the selection setter, it falls back to the Url when
        /// the Caption is empty, which also recomputes CanDownload through ManualUrl.
        /// </summary>
        private void SelectedItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Caption")
                if (_selectedItemViewModel != null)
                {
                    if (!string.IsNullOrEmpty(_selectedItemViewModel.Caption))
                        ManualUrl = _selectedItemViewModel.Caption;
                    else
                        ManualUrl = _selectedItemViewModel.Url;
                }
        }

        /// <summary>
        /// Builds a row for a task and appends it. Unlike the Add case of
        /// GlobalTasks_CollectionChanged, it attaches no StatusChanged handler. Every property
        /// change of the row refreshes the active-downloads indicator on the main window.
        /// </summary>
        private void AddDownloadTask(VD.Core.Tasks.Task task)
        {
            var taskVM = new DownloadTaskViewModel(task);
            taskVM.Redownload += TaskVM_Redownload;
            taskVM.ObjectPropertyChanged += delegate { (MainAppWindow as MainWindow).UpdateActiveDownloadsIndicator(); };
            Tasks.Add(taskVM);
        }

        /// <summary>
        /// Inserts the address at the top of DetectedUrls. The collection handler then selects it
        /// and starts SetItemData, and the explicit selection here then finds the same item and
        /// changes nothing.
        /// </summary>
        private void AddNewUrltoList(object itemUrl)
        {
            if (itemUrl != null && itemUrl is string)
            {
                var tabItemViewModel = new DetectedItemViewModel() { Url = (string)itemUrl };
                DetectedUrls.Insert(0, tabItemViewModel);
                SelectedItemViewModel = tabItemViewModel;
            }
        }

        /// <summary>
        /// Chooses the extension from a cached copy when one exists for this address and preferred
        /// quality; otherwise it uses the mirror ConversionProfileManager picks. GetNewFileName
        /// then builds the path, and the save window is shown only when both the
        /// ShowSaveConfirmation setting and showDialog are on.
        /// </summary>
        private async Task<string> ComposeFileNameForTask(string targetPath, VideoConversionProfile profile, bool showDialog, string downloadUrl, InitialResourceInfo resInfo, string videoTitle, VideoDownloadHandler handler)
        {
            VideoCacheItem cacheItem = VideoCache.Instance.GetCacheItem(downloadUrl, (VideoQuality)profile.PreferedQuality);

            string fileExt;
            if (cacheItem == null)
            {
                List<ResourceLocation> mirrors = ConversionProfileManager.FindSuitableMirror(resInfo.Mirrors, profile);
                fileExt = BaseResolver.GetFileFormat(resInfo.MappedUrl, mirrors.ToArray());
            }
            else
            {
                fileExt = Path.GetExtension(cacheItem.LocalFile);
            }

            // A FileFormat set on the profile overrides the detected extension; the title is run
            // through FormatFileName before it becomes the file name.
            var result = await GetNewFileName(_settings.ShowSaveConfirmation ? showDialog : false, Utils.FormatFileName(videoTitle), targetPath, profile.FileFormat != null ? profile.FileFormat : fileExt, profile.FileLocation, videoTitle, resInfo.Thumbnail, resInfo.DurationInSeconds, handler.Name, resInfo);
            if (result.Item2 != null)
            {
                if (profile == null)
                    profile = result.Item2;
                else
                {
                    profile.InitTimeline = result.Item2.InitTimeline;
                    profile.DurationTimeline = result.Item2.DurationTimeline;
                }
            }
            return result.Item1;
        }

        private void ContinueAddDownloadTask(string url, bool showFileDialog, string path, VideoConversionProfile conversionProfile, DownloadStartNotification startResultNotification, bool isAutomaticTask, string title)
        {
            if (!string.IsNullOrEmpty(url))
            {
                string trimmedUrl;
                trimmedUrl = url.Trim();

                var correctLink = (!trimmedUrl.ToLower().StartsWith("http://") && !trimmedUrl.ToLower().StartsWith("https://"))
                    ? "http://" + trimmedUrl
                    : trimmedUrl;

                DownloadParameters parameters = new DownloadParameters
                {
                    DownloadUrl = correctLink,
                    ShowDialog = showFileDialog,
                    TargetPath = path,
                    ConversionProfile = conversionProfile,
                    NotificationProcedure = startResultNotification,
                    IsAutomaticTask = isAutomaticTask,
                    Title=title
                };
                SafeDownloadUrl(parameters);
            }
        }

        private void DeleteSelectedTasks(IEnumerable<DownloadTaskViewModel> tasks, bool deleteRelatedFiles)
        {
            DoDeleteTask(tasks, deleteRelatedFiles);
        }

        /// <summary>
        /// Only Add events matter. Each new item with an address becomes the selection and gets its
        /// own thread for SetItemData. IsBackground is not set, so these are foreground threads.
        /// </summary>
        private void DetectedUrls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DetectedItemViewModel itemModel in e.NewItems)
                {
                    if (itemModel != null && !string.IsNullOrEmpty(itemModel.Url))
                    {
                        SelectedItemViewModel = itemModel;
                        var thread = new Thread(SetItemData);
                        thread.Start(itemModel);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes rows and, optionally, their files, with TaskManager suspended throughout and
        /// resumed in finally. Rows for completed operations are removed from the manager's
        /// collection and saved, and CompletedOperations_CollectionChanged then drops their rows.
        /// Live rows are deleted through TaskManager, children first.
        /// </summary>
        private void DoDeleteTask(IEnumerable<DownloadTaskViewModel> selectedTaskModels, bool deleteTargetFile)
        {
            var taskManager = TaskManager.Instance;
            taskManager.Suspend();
            // The loop runs over a copy, so rows that vanish during deletion do not disturb it.
            var taskList = new List<DownloadTaskViewModel>(selectedTaskModels);
            try
            {
                foreach (var selectedTaskVM in taskList)
                {
                    if (selectedTaskVM.OfflineTask != null)
                    {
                        CompletedOperationsManager.Instance.GetCompletedOperations().Remove(selectedTaskVM.OfflineTask);
                        CompletedOperationsManager.Instance.Save();
                        if (selectedTaskVM.Task is DownloadTask)
                        {
                            var dt = selectedTaskVM.Task as DownloadTask;
                            if (dt.Children != null && dt.Children.Count > 0)
                            {
                                foreach (var child in dt.Children)
                                {
                                    if (deleteTargetFile)
                                    {
                                        try
                                        {
                                            DeleteVideoWithSubtitleFile(child.SpecifiedTargetFile);

                                        }
                                        catch { }
                                    }
                                }
                                // For a master with children, the whole folder that holds the
                                // master's target file is deleted recursively. Unlike the
                                // single-file deletes, this call is not wrapped in a try block, so
                                // its errors reach the caller after Resume runs.
                                if (deleteTargetFile)
                                    DeleteLastFolderPath(selectedTaskVM.Task.SpecifiedTargetFile);
                            }
                            else
                            {
                                if (deleteTargetFile)
                                {
                                    try
                                    {
                                        DeleteVideoWithSubtitleFile(selectedTaskVM.Task.SpecifiedTargetFile);
                                    }
                                    catch { }
                                }
                            }
                        }


                    }
                    else
                    {
                        if (selectedTaskVM.Task is DownloadTask)
                        {
                            var dt = selectedTaskVM.Task as DownloadTask;
                            if (dt.Children != null && dt.Children.Count > 0)
                            {
                                foreach (var child in dt.Children)
                                {
                                    if (deleteTargetFile)
                                    {
                                        try
                                        {
                                            DeleteVideoWithSubtitleFile(child.SpecifiedTargetFile);

                                        }
                                        catch { }
                                    }
                                    TaskManager.Instance.DeleteTask(child);
                                }
                                if (deleteTargetFile)
                                    DeleteLastFolderPath(selectedTaskVM.Task.SpecifiedTargetFile);
                            }
                            else
                            {
                                if (deleteTargetFile)
                                {
                                    try
                                    {
                                        DeleteVideoWithSubtitleFile(selectedTaskVM.Task.SpecifiedTargetFile);
                                    }
                                    catch { }
                                }
                            }
                        }

                        var found = selectedTaskModels.FirstOrDefault(t => t == selectedTaskVM);
                        if (found != null)
                        {
                            if (found.OfflineTask == null)
                                TaskManager.Instance.DeleteTask(selectedTaskVM.Task);
                        }
                        // A deleted task is also dropped from backList, so going back from a group
                        // view does not bring its row back.
                        if (backList != null && backList.Count > 0)
                        {
                            var remove = backList.FirstOrDefault(t => t == selectedTaskVM);
                            if (remove != null)
                                backList.Remove(remove);
                        }
                    }
                }
                selectedTaskModels.ToList().Clear();
            }
            finally
            {
                taskManager.Resume();
                NotifyPropertyChanged("HasItems");
            }
        }

        /// <summary>
        /// Takes the media file's path, whatever the parameter name says. It deletes every file in
        /// the same folder whose name without extension equals the media name or that name plus
        /// _AutoSubtitles, whatever the extension. Example: for clip.mp4 it removes clip.mp4,
        /// clip.srt and clip_AutoSubtitles.vtt, but not clip (1).mp4. Null does nothing.
        /// </summary>
        public void DeleteVideoWithSubtitleFile(string subTitleFileName)
        {
            if (subTitleFileName != null)
            {
                string fileToRemove = Path.GetFileNameWithoutExtension(subTitleFileName);
                var dir = Path.GetDirectoryName(subTitleFileName);
                var files = Directory.GetFiles(dir);
                foreach (var itemPath in files)
                {
                    var fileNameCompare = Path.GetFileNameWithoutExtension(itemPath);
                    if (fileToRemove == fileNameCompare)
                    {
                        File.Delete(itemPath);
                    }
                    else if (fileToRemove + "_AutoSubtitles" == fileNameCompare)
                    {
                        File.Delete(itemPath);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively deletes the folder that contains the given path, including every other file
        /// and subfolder in it.
        /// </summary>
        private void DeleteLastFolderPath(string path)
        {
            var directory = Path.GetDirectoryName(path);
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Runs on the thread started by AddCapturedRtmpDownloadTask. It resolves the initial
        /// resource info, repeating the call with true as the second argument when the first call
        /// throws, and builds the file name. It then adds the task on the UI thread under
        /// Suspend/Resume, with the page title and page address taken from the captured data. An
        /// empty file name adds nothing.
        /// </summary>
        private async void DownloadRTMPLinkWithParameters(object parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            DownloadParameters downloadParameters = (DownloadParameters)parameters;
            var rtmpCapturedData = (RtmpCapturedData)downloadParameters.UserData;

            var resourceLocation = new ResourceLocation(downloadParameters.DownloadUrl);

            var handler = VideoDownloadExtension.GetHandlerByURL(downloadParameters.DownloadUrl);
            if (handler == null)
            {
                // The request's Title goes into the message; for captured streams it is usually
                // empty, since AddCapturedRtmpDownloadTask sets none.
                throw new TelmeLinException(String.Format("Unable to find handler for '{0}'", downloadParameters.Title));
            }

            BaseResolver videoDownloader = (BaseResolver)Activator.CreateInstance(handler.Type);
            InitialResourceInfo resInfo;
            try
            {
                resInfo = videoDownloader.GetInitialResourceInfo(resourceLocation, false);
            }
            catch
            {
                resInfo = videoDownloader.GetInitialResourceInfo(resourceLocation, true);
            }
            string fileName = await ComposeFileNameForTask(downloadParameters.TargetPath, downloadParameters.ConversionProfile, downloadParameters.ShowDialog, downloadParameters.DownloadUrl, resInfo, downloadParameters.Title, handler);

            if (!String.IsNullOrEmpty(fileName))
            {
                Invoke(new ThreadStart(() =>
                {
                    var taskManager = TaskManager.Instance;
                    taskManager.Suspend();
                    try
                    {
                        taskManager.AddDownloadTask(
                                    downloadParameters.DownloadUrl,
                                    rtmpCapturedData.DocumentTitle, rtmpCapturedData.PageUrl,
                                    fileName,
                                    2,
                                    downloadParameters.ConversionProfile,
                                    downloadParameters.IsAutomaticTask
                                    );
                    }
                    finally
                    {
                        taskManager.Resume();
                    }
                }));
            }
        }

        /// <summary>
        /// Saves the selected download's SRT text to a file the user chooses. The default name is
        /// the target path up to its first dot, plus .srt. Example: a target at
        /// C:\Videos\my.clip.mp4 suggests C:\Videos\my.srt. Errors are reported only to the
        /// analytics SDK.
        /// </summary>
        private void ExecuteDownloadSubtitles(object param)
        {
            if (SelectedTaskVM != null)
            {
                try
                {
                    #region First downloadoption

                    var task = (DownloadTask)SelectedTaskVM.Task;
                    string SRTData = task.ResourceLocation.SRTData;
                    if (string.IsNullOrEmpty(SRTData))
                        return;
                    string defaultName = task.SpecifiedTargetFile.Split(Convert.ToChar("."))[0] + ".srt";

                    var fileDialog = new SaveFileDialog();
                    fileDialog.Title = LocExtension.GetString("SaveFileDialogTitle");
                    fileDialog.FileName = defaultName;
                    fileDialog.DefaultExt = "srt";
                    fileDialog.AddExtension = true;
                    fileDialog.Filter = string.Format("Subtitle files (*{0})|*{0}", ".srt");

                    // Wpf32Window wraps the WPF window so it can own the Windows Forms dialog;
                    // only OK writes the file.
                    var dialogResult = fileDialog.ShowDialog(new Wpf32Window(MainAppWindow));
                    if (dialogResult == System.Windows.Forms.DialogResult.OK)
                        File.WriteAllText(fileDialog.FileName, SRTData);

                    #endregion
                }
                catch (Exception ex)
                {
                    GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.ExecuteDownloadSubtitles: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Core of adding a download. A new address is first recorded in DetectedUrls. With a
        /// matching handler, the request either opens the save dialog or resolves the page, title
        /// and duration, builds a file name from the template and adds the task. Without a handler,
        /// the embedded-video detectors run instead. NotificationProcedure receives true on
        /// completion and false with the exception on failure.
        /// </summary>
        private async void DownloadUrl(object parameters)
        {
            string videolen = string.Empty;
            InitialResourceInfo resInfo = null;

            if (parameters == null)
                throw new ArgumentNullException("parameters");

            DownloadParameters downloadParameters = (DownloadParameters)parameters;

            if (!string.IsNullOrEmpty(downloadParameters.DownloadUrl))
            {
                // DetectedUrls is bound to the UI, so the insert is marshalled to the application
                // dispatcher.
                if (DetectedUrls.FirstOrDefault(itm => itm.Url == downloadParameters.DownloadUrl) == null)
                    System.Windows.Application.Current.Dispatcher.Invoke(new ParameterizedThreadStart(AddNewUrltoList), downloadParameters.DownloadUrl);

                var resourceLocation = new ResourceLocation(downloadParameters.DownloadUrl);

                //Detecting if site is supported
                var handler = VideoDownloadExtension.GetHandlerByURL(downloadParameters.DownloadUrl);
                bool isFlashDetected = false;
                if (handler != null)
                {
                    // Manual requests that ask for a dialog are handed entirely to
                    // DownloadUrlDialog; errors there are swallowed and nothing else runs.
                    if (downloadParameters.ShowDialog && !downloadParameters.IsAutomaticTask)
                    {
                        try
                        {
                            await DownloadUrlDialog(downloadParameters);
                        }
                        catch { }

                        return;
                    }

                    // Set whenever a handler matched, which skips the embedded-video search below.
                    isFlashDetected = true;
                    Type typeHandler = handler.Type;
                    BaseResolver videoDownloader = (BaseResolver)Activator.CreateInstance(typeHandler);
                    string videoTitle = downloadParameters.Title;
                    
                    try
                    {
                        int getInfoTry = 0;
                        try
                        {
                            // The first call passes false. When it throws, the handler named ESPN
                            // gets a rebuilt clip address, and every other handler repeats the
                            // call with true. An exception from that second call is left to the
                            // catch blocks further down.
                            resInfo = videoDownloader.GetInitialResourceInfo(resourceLocation, false);
                        }
                        catch (Exception ex)
                        {
                            if (handler.Name == "ESPN")
                            {
                                // The clip id is the text between clip?id= and the next &; with no
                                // id found, resInfo stays null.
                                string clipId = StringHelper.JustAfter(downloadParameters.DownloadUrl, "clip?id=", "&");
                                if (!String.IsNullOrEmpty(clipId))
                                {
                                    string correctURL = (String.Format("http://www.espn.com.ar/videohub/video/clipDeportes?id={0}", clipId));
                                    downloadParameters.DownloadUrl = correctURL;
                                    resourceLocation.URL = correctURL;
                                    resInfo = videoDownloader.GetInitialResourceInfo(resourceLocation, false);
                                }
                            }
                            else
                            {
                                resInfo = videoDownloader.GetInitialResourceInfo(resourceLocation, true);
                            }

                            // When the retry still yields no mirrors, an automatic task is logged
                            // and dropped, while a manual one carries on.
                            if (resInfo == null || resInfo.Mirrors == null || resInfo.Mirrors.Count == 0)
                            {
                                if (downloadParameters.IsAutomaticTask)
                                {
                                    LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "DownloadTabViewModel No Mirrors: " + ex.Message, Exception = ex });
                                    return;
                                }
                            }
                        }

                        //Video title
                        if (string.IsNullOrEmpty(videoTitle))
                        {
                            videoTitle = string.Empty;
                            bool tryAgain;
                            // Title lookup is retried with growing sleeps of 0, 1.5, 3, 4.5 and 6
                            // seconds (getInfoTry 0, 3, 6, 9, 12). The fifth failure, at
                            // getInfoTry 15, throws TelmeLinException, which the catch below
                            // reports.
                            do
                            {
                                tryAgain = false;
                                try
                                {
                                    // A title from the resource info is used without calling the
                                    // resolver; otherwise GetVideoTitle is tried for each attempt
                                    // of the loop.
                                    if (resInfo != null && !string.IsNullOrEmpty(resInfo.Title))
                                        videoTitle = resInfo.Title;
                                    else
                                        videoTitle = videoDownloader.GetVideoTitle(downloadParameters.DownloadUrl);
                                }
                                catch (Exception ex)
                                {
                                    if (getInfoTry < 15)
                                    {
                                        tryAgain = true;
                                        System.Threading.Thread.Sleep(getInfoTry * 500);
                                        getInfoTry += 3;
                                    }
                                    else
                                    {
                                        GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.DownloadUrl: " + LocExtension.GetString("UnableToGetTitle") + " | " + ex.Message);
                                        throw new TelmeLinException(LocExtension.GetString("UnableToGetTitle"), ex);
                                    }
                                }
                            } while (tryAgain);
                        }
                        // Duration text such as 01:02:03 or 04:05; it feeds the %length
                        // placeholder and is passed to the task.
                        videolen = resInfo.Duration;                       
                        string suggestedfilename = string.Empty;
                        // The template comes from the profile's FeedFileNameFormat when it has
                        // one, otherwise from the OutputFileFormat setting.
                        string unformattedFileName = downloadParameters.ConversionProfile.FeedFileNameFormat != null ?
                            downloadParameters.ConversionProfile.FeedFileNameFormat.Trim() : _settings.OutputFileFormat.Trim();

                        if (!string.IsNullOrWhiteSpace(unformattedFileName))
                        {
                            suggestedfilename = unformattedFileName;
                            // Each placeholder is replaced only when its keyword appears. The
                            // Contains checks test the bare word, while Replace targets the
                            // %-prefixed form. Example: template "%title - %length" with title
                            // Demo and duration 01:02:03 gives "Demo - 01h02m03s".
                            if (suggestedfilename.Contains("title"))
                            {
                                suggestedfilename = suggestedfilename.Replace("%title", videoTitle);
                            }
                            if (suggestedfilename.Contains("brand"))
                            {
                                suggestedfilename = suggestedfilename.Replace("%brand", "TelmeLin");
                            }
                            if (suggestedfilename.Contains("length"))
                            {
                                // Three parts give hours, minutes and seconds, and two give
                                // minutes and seconds. Example: 00:04:05 becomes 00h04m05s, then
                                // 04m05s once "00h" is removed, and 04:05 becomes 04m05s.
                                string[] duration = videolen.Split(Convert.ToChar(":"));
                                string formattedDuration = string.Empty;

                                if (duration.Length == 3)
                                    formattedDuration = duration[0] + "h" + duration[1] + "m" + duration[2] + "s";
                                else
                                    formattedDuration = duration[0] + "m" + duration[1] + "s";

                                formattedDuration = formattedDuration.Replace("00h", string.Empty);
                                suggestedfilename = suggestedfilename.Replace("%length", formattedDuration);
                            }

                            if (suggestedfilename.Contains("download-date"))
                                suggestedfilename = suggestedfilename.Replace("%download-date", DateTime.Now.ToString("yyyy-MM-dd"));

                            if (suggestedfilename.Contains("%download-time"))
                            {
                                // Uses the current local time in 24-hour form, shaped like the
                                // duration. Example: a quarter past midnight gives 00h15m00s,
                                // which becomes 15m00s.
                                string downloadTime = DateTime.Now.ToString("HH:mm:ss");
                                string[] duration = downloadTime.Split(Convert.ToChar(":"));
                                string formattedDuration = string.Empty;

                                if (duration.Length == 3)
                                    formattedDuration = duration[0] + "h" + duration[1] + "m" + duration[2] + "s";
                                else
                                    formattedDuration = duration[0] + "m" + duration[1] + "s";

                                formattedDuration = formattedDuration.Replace("00h", string.Empty);
                                suggestedfilename = suggestedfilename.Replace("%download-time", formattedDuration);
                            }

                            if (suggestedfilename.Contains("upload-date"))
                                suggestedfilename = suggestedfilename.Replace("%upload-date", resInfo.UploadDate.HasValue ? resInfo.UploadDate.Value.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd"));

                            if (suggestedfilename.Contains("upload-time"))
                            {
                                // The same time shaping as above, applied to the upload time, or
                                // to the current time when none is known.
                                string uploadTime = resInfo.UploadDate.HasValue ? resInfo.UploadDate.Value.ToString("HH:mm:ss") : DateTime.Now.ToString("HH:mm:ss");
                                string[] duration = uploadTime.Split(Convert.ToChar(":"));
                                string formattedDuration = string.Empty;

                                if (duration.Length == 3)
                                    formattedDuration = duration[0] + "h" + duration[1] + "m" + duration[2] + "s";
                                else
                                    formattedDuration = duration[0] + "m" + duration[1] + "s";

                                formattedDuration = formattedDuration.Replace("00h", string.Empty);
                                suggestedfilename = suggestedfilename.Replace("%upload-time", formattedDuration);
                            }

                            if (suggestedfilename.Contains("source"))
                            {
                                suggestedfilename = suggestedfilename.Replace("%source", handler.Name);
                            }

                            if (suggestedfilename.Contains("cat"))
                            {
                                // No category is known here, so %cat always becomes "unknown".
                                suggestedfilename = suggestedfilename.Replace("%cat", "unknown");
                            }

                            if (suggestedfilename.Contains("format"))
                            {
                                suggestedfilename = suggestedfilename.Replace("%format", downloadParameters.ConversionProfile.FileFormat);
                            }

                            if (suggestedfilename.Contains("res"))
                            {
                                string res = string.Empty;

                                // For the profile named "No Conversion", the tallest mirror that
                                // has a resolution sets the value. Example: mirrors of 720 and
                                // 1080 pixels give 1080p. Otherwise the profile's Height is used
                                // when above 0, and the placeholder is removed when neither
                                // applies.
                                if (downloadParameters.ConversionProfile.Name == "No Conversion" && resInfo.Mirrors != null)
                                {
                                    var bestMirror = resInfo.Mirrors.Where(m => !string.IsNullOrEmpty(m.Resolution)).OrderByDescending(m => m.VideoHeight).FirstOrDefault();
                                    if (bestMirror != null)
                                        res = bestMirror.VideoHeight.ToString() + "p";
                                }

                                if (string.IsNullOrEmpty(res))
                                    if (downloadParameters.ConversionProfile.Height > 0)
                                        res = downloadParameters.ConversionProfile.Height.ToString() + "p";
                                suggestedfilename = suggestedfilename.Replace("%res", res);
                            }

                            if (suggestedfilename.Contains("size"))
                            {
                                // No size is known before the download, so %size is always
                                // removed.
                                suggestedfilename = suggestedfilename.Replace("%size", string.Empty);
                            }

                            // Every remaining % is removed, including any in the title. Example: a
                            // title "100% Fun" ends up as "100 Fun", and an unknown placeholder
                            // %foo is left as plain foo.
                            suggestedfilename = suggestedfilename.Replace("%", string.Empty);
                            suggestedfilename = Utils.FormatFileName(suggestedfilename);
                        }
                       
                        // An empty template or result falls back to "<title> [TelmeLin]".
                        if (string.IsNullOrWhiteSpace(suggestedfilename)) suggestedfilename = Utils.FormatFileName(String.Format("{0} [TelmeLin]", videoTitle));

                        // A cached copy of this address at the profile's preferred quality decides
                        // the extension; otherwise the mirror ConversionProfileManager picks does.
                        VideoCacheItem cacheItem = VideoCache.Instance.GetCacheItem(downloadParameters.DownloadUrl, (VideoQuality)downloadParameters.ConversionProfile.PreferedQuality);

                        string fileExt;
                        if (cacheItem == null)
                        {
                            List<ResourceLocation> mirrors = ConversionProfileManager.FindSuitableMirror(resInfo.Mirrors, downloadParameters.ConversionProfile);
                            fileExt = BaseResolver.GetFileFormat(resInfo.MappedUrl, mirrors.ToArray());
                        }
                        else
                        {
                            fileExt = Path.GetExtension(cacheItem.LocalFile);
                        }
                        string fileName = string.Empty;
                        
                        VideoConversionProfile newProfile;
                        if (downloadParameters.ShowDialog && !downloadParameters.IsAutomaticTask)
                        {
                            var newNameRes = await GetNewFileName(_settings.ShowSaveConfirmation ? downloadParameters.ShowDialog : false, Utils.FormatFileName(suggestedfilename), downloadParameters.TargetPath, downloadParameters.ConversionProfile.FileFormat != null ? downloadParameters.ConversionProfile.FileFormat : fileExt, downloadParameters.ConversionProfile.FileLocation, videoTitle, resInfo.Thumbnail, resInfo.DurationInSeconds, handler.Name, resInfo);
                            fileName = newNameRes.Item1;
                            newProfile = newNameRes.Item2;
                            if (newProfile != null)
                            {
                                if (downloadParameters.ConversionProfile == null)
                                    downloadParameters.ConversionProfile = newProfile;
                                else
                                {
                                    downloadParameters.ConversionProfile.InitTimeline = newProfile.InitTimeline;
                                    downloadParameters.ConversionProfile.DurationTimeline = newProfile.DurationTimeline;
                                }
                                if (!String.IsNullOrEmpty(downloadParameters.ConversionProfile.DurationTimeline))
                                {
                                    videolen = downloadParameters.ConversionProfile.DurationTimeline;
                                    // A DurationTimeline of eight characters that starts with 00:
                                    // loses that hour part. Example: 00:04:05 becomes 04:05.
                                    if ((videolen.StartsWith("00:")) && (videolen.Length == 8))
                                        videolen = videolen.Substring(3, videolen.Length - 3);
                                }
                            }
                            else
                            {
                                if (downloadParameters.ConversionProfile != null)
                                {
                                    downloadParameters.ConversionProfile.InitTimeline = string.Empty;
                                    downloadParameters.ConversionProfile.DurationTimeline = string.Empty;
                                }                                    
                            }
                        }
                        else
                        {
                            var newNameRes = await GetNewFileName(_settings.ShowSaveConfirmation && !downloadParameters.IsAutomaticTask ? downloadParameters.ShowDialog : false, Utils.FormatFileName(suggestedfilename), downloadParameters.TargetPath, downloadParameters.ConversionProfile.FileFormat != null ? downloadParameters.ConversionProfile.FileFormat : fileExt, downloadParameters.ConversionProfile.FileLocation, videoTitle, resInfo.Thumbnail, resInfo.DurationInSeconds, handler.Name, resInfo);
                            fileName = newNameRes.Item1;
                            newProfile = newNameRes.Item2;
                            if (newProfile != null)
                            {
                                if (downloadParameters.ConversionProfile == null)
                                    downloadParameters.ConversionProfile = newProfile;
                                else
                                {
                                    downloadParameters.ConversionProfile.InitTimeline = newProfile.InitTimeline;
                                    downloadParameters.ConversionProfile.DurationTimeline = newProfile.DurationTimeline;
                                }
                                if (!String.IsNullOrEmpty(downloadParameters.ConversionProfile.DurationTimeline))
                                {
                                    videolen = downloadParameters.ConversionProfile.DurationTimeline;
                                    if ((videolen.StartsWith("00:")) && (videolen.Length == 8))
                                        videolen = videolen.Substring(3, videolen.Length - 3);
                                }
                            }
                        }
                       
                        // A task is added only when a file name came back, but success is reported
                        // to NotificationProcedure either way.
                        if (!string.IsNullOrEmpty(fileName))                        
                            AddDownloadTask(downloadParameters, fileName, videolen, handler, videoTitle);                                                
                        if (downloadParameters.NotificationProcedure != null) downloadParameters.NotificationProcedure(true, null);
                    }
                    catch (TelmeLinException ve)
                    {
                        GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.DownloadUrl: " + ve.Message);
                        // For these two exception types the log entry is written only for requests
                        // that asked for a dialog; the analytics event and the failure
                        // notification are always sent.
                        if (downloadParameters.ShowDialog)
                            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = ve.Message, Occured = DateTime.Now, Exception = ve.InnerException });
                        if (downloadParameters.NotificationProcedure != null)
                            downloadParameters.NotificationProcedure(false, ve);
                    }
                    catch (VideoServerException vx)
                    {
                        GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.DownloadUrl: " + vx.Message);
                        if (downloadParameters.ShowDialog)
                            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = vx.Message, Occured = DateTime.Now, Exception = vx });
                        if (downloadParameters.NotificationProcedure != null)
                            downloadParameters.NotificationProcedure(false, vx);
                    }                    
                    catch (Exception dlc)
                    {
                        // A timeout gets its own log text. Other errors are logged with the video
                        // title, or "Undefined" when no title was found.
                        if (dlc is System.Net.WebException && ((System.Net.WebException)dlc).Status == System.Net.WebExceptionStatus.Timeout)
                        {
                            GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.DownloadUrl: " + LocExtension.GetString("ConnectionTimeout") + " | " + dlc.Message);
                            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = LocExtension.GetString("ConnectionTimeout"), Occured = DateTime.Now, Exception = dlc });
                        }
                        else
                        {
                            GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.DownloadUrl: " + LocExtension.GetString("ErrorDuringDownload") + " | " + dlc.Message);
                            string description = String.Format("{0}:{1}{2}",
                                LocExtension.GetString("ErrorDuringDownload"),
                                Environment.NewLine,
                                (String.IsNullOrWhiteSpace(videoTitle) ? "Undefined" : String.Format("'{0}'", videoTitle)));
                            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = description, Occured = DateTime.Now, Exception = dlc });
                        }
                        if (downloadParameters.NotificationProcedure != null) downloadParameters.NotificationProcedure(false, dlc);

                    }
                }

                if (!isFlashDetected)
                {
                    List<string> singleEmbeddedLinks = new List<string>();
                    List<string> multipleEmbeddedLinks = new List<string>();
                    // Every detector is tried on the page, and errors from a detector are ignored.
                    // Detectors that find one link and those that find several are collected
                    // separately.
                    foreach (var detector in EmbeddedDetectors.Detectors)
                    {
                        try
                        {
                            detector.ProcessUrl(downloadParameters.DownloadUrl);
                            if (detector.Links.Count == 1)
                            {
                                singleEmbeddedLinks.Add(detector.Links[0]);
                            }
                            else if (detector.Links.Count > 1)
                            {
                               multipleEmbeddedLinks.AddRange(detector.Links);
                            }
                        }
                        catch { }
                    }

                    foreach (var singleEmbeddedLink in singleEmbeddedLinks)
                    {
                        // Single links are used only when no detector found several. Each one then
                        // runs DownloadUrl again on the same parameters object, with its
                        // DownloadUrl overwritten by that link.
                        if (multipleEmbeddedLinks.Count == 0)
                        {
                            downloadParameters.DownloadUrl = singleEmbeddedLink;
                            DownloadUrl(downloadParameters);
                        }
                    }

                    if (multipleEmbeddedLinks.Count > 0)
                    {
                        // The picker is created on the UI thread asynchronously, so this method
                        // continues to the empty check below without waiting for the user.
                        BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            DetectedEmbeddedWindow window = new DetectedEmbeddedWindow(multipleEmbeddedLinks, new Uri(downloadParameters.DownloadUrl).Host);
                            // The picker is shown over the main window; Download adds a task for each
                            // video left selected, with this request's folder and profile.
                            var mainWindow = (MahApps.Metro.Controls.MetroWindow)System.Windows.Application.Current.MainWindow;
                            ((DetectedEmbeddedWindowViewModel)window.DataContext).DialogClosed += async (s, download) =>
                            {
                                await DialogManager.HideMetroDialogAsync(mainWindow, window);
                                var videos = ((DetectedEmbeddedWindowViewModel)s).Videos;
                                // Only a Download close with a list adds tasks: one per selected
                                // video, with no title and the original request's dialog, folder,
                                // profile, notification and automatic flags.
                                if (download && videos != null)
                                    foreach (var video in videos.Where(v => v.Selected))
                                        AddDownloadTask(video.Url, null, downloadParameters.ShowDialog, downloadParameters.TargetPath, downloadParameters.ConversionProfile, downloadParameters.NotificationProcedure, downloadParameters.IsAutomaticTask);
                            };
                            DialogManager.ShowMetroDialogAsync(mainWindow, window);
                        }));
                    }

                    // No embedded link at all: an Info entry is logged and the caller is told that
                    // the request failed, with no exception attached.
                    if (singleEmbeddedLinks.Count == 0 && multipleEmbeddedLinks.Count == 0)
                    {
                        LogManager.Instance.Add(new LogItem { Type = LogItemType.Info, Description = LocExtension.GetString("InvalidURL"), Occured = DateTime.Now });

                        if (downloadParameters.NotificationProcedure != null)
                            downloadParameters.NotificationProcedure(false, null);
                    }
                }

            }
        }

        /// <summary>
        /// Shows the save window for a request and, on a Positive result, turns the user's choices
        /// into a task. It is refused with the error sound while another save dialog is open. The
        /// request's own profile wins over the tab's ConversionProfile.
        /// </summary>
        private async System.Threading.Tasks.Task DownloadUrlDialog(DownloadParameters parameters, bool showMirrors = true)
        {
            if (DialogShown)
            {
                if (ApplicationSettings.Instance.EnableSoundNotifications)
                    SoundManager.Instance.ErrorOccurredSound.Play();
                return;
            }
            var profile = parameters.ConversionProfile == null ? ConversionProfile : parameters.ConversionProfile;
            SaveVideo dialog = new SaveVideo(parameters.DownloadUrl, profile, false, showMirrors);
            var dialogVM = dialog.ViewModel;
            var dialogRes = await ((MainWindowViewModel)((MainWindow)MainAppWindow).DataContext).ShowCustomDialog(dialog);
            if (dialogRes == PelsaRex.UI.Windows.DialogResult.Positive)
            {
                HandleSaveVideoDialogResults(parameters, (SaveVideoViewModel)dialogVM);
            }
        }

        private void ExecuteBatchDownloadCommand(object param)
        {
            OnBatchDownload(this, new EventArgs());
        }

        /// <summary>
        /// param must be the list of selected rows. For each row that passes the test, the children
        /// of a master are cancelled first, each on the UI thread with errors ignored, and then the
        /// row's own CancelCommand runs on the UI thread. TaskManager stays suspended across all
        /// rows.
        /// </summary>
        private async void ExecuteCancelTask(object param)
        {
            var paramList = (IList)param;
            var selectedItems = paramList.Cast<DownloadTaskViewModel>();
            var taskManager = TaskManager.Instance;
            taskManager.Suspend();
            foreach (DownloadTaskViewModel selectedTaskVM in selectedItems)
            {
                // Unlike CancelMenuEnabled, this test lets rows in Error through; only Uploaded,
                // Recorded and UploadComplete rows that are not working burning or conversion
                // tasks are refused.
                if (((selectedTaskVM.Task is BurningTaskBase
                      || selectedTaskVM.Task is ConversionTask) && selectedTaskVM.Task.IsWorking) ||
                    (selectedTaskVM.Task.Status != VD.Core.Enums.TaskStatus.Uploaded && selectedTaskVM.Task.Status != VD.Core.Enums.TaskStatus.Recorded && selectedTaskVM.Task.Status != VD.Core.Enums.TaskStatus.UploadComplete))
                {
                    if (selectedTaskVM.Task is DownloadTask)
                    {
                        var downloadTask = selectedTaskVM.Task as DownloadTask;
                        if (downloadTask.Children != null && downloadTask.Children.Count > 0)
                        {
                            foreach (var child in downloadTask.Children)
                            {
                                try
                                {
                                    Invoke(new ThreadStart(() =>
                                    {
                                        child.Cancel();
                                    }));
                                }
                                catch { }
                            }
                        }
                    }
                    Invoke(new ThreadStart(() =>
                    {
                        selectedTaskVM.CancelCommand.Execute(null);
                    }));
                }
                else
                {
                    // A refusal is shown only when exactly one row was selected, so multi-row
                    // cancels skip finished rows without asking.
                    if (selectedItems.Count() == 1)
                    {
                        await UIHelper.ShowNotificationMessage(LocExtension.GetString("OperationCantBeCanceled"));

                    }
                }
            }
            TaskManager.Instance.Resume();
        }

        /// <summary>
        /// param is an object array: the selected rows first, then a profile Identity. An unknown
        /// identity does nothing. Rows still New or Active only switch their OutputProfile.
        /// Finished downloads go out through Redownload with the new profile, and conversion rows
        /// get a new conversion task from their original file.
        /// </summary>
        private void ExecuteConvertItemCommand(object param)
        {
            if (SelectedTask == null)
                return;
            var objs = (object[])param;
            var profileIdentity = (string)objs[1];

            var selectedItems = ((IList)objs[0]).Cast<DownloadTaskViewModel>();

            var profile = ConversionProfileManager.Instance.Profiles.FirstOrDefault(cp => cp.Identity == profileIdentity);
            if (profile == null)
            {
                return;
            }

            foreach (var tvm in selectedItems)
            {
                if (tvm.Task.Status == VD.Core.Enums.TaskStatus.Active || tvm.Task.Status == VD.Core.Enums.TaskStatus.New)
                {
                    tvm.Task.OutputProfile = profile;
                }
                else
                {
                    if (tvm.Task is DownloadTask)
                    {
                        Redownload?.Invoke(this, new RedownloadEventArgs { Task = (DownloadTask)tvm.Task, ConversionProfile = profile });
                    }
                    else if (tvm.Task is ConversionTask)
                    {
                        TaskManager.Instance.AddConversionTask(((ConversionTask)tvm.Task).OriginalFile, null, profile, new PelsaRex.Instrumentation.VideoConverter(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the first selected download's playlist address when it has one, otherwise its
        /// page address; other task types copy nothing.
        /// </summary>
        private void ExecuteCopyURLCommand(object param)
        {
            var selectedTasks = Tasks.Where(t => t.IsSelected).ToList();
            if (selectedTasks.Count == 0)
                return;
            var selected = selectedTasks.ElementAt(0).Task as DownloadTask;
            if (selected == null)
                return;

            string urlToCopy = string.IsNullOrEmpty(selected.PlaylistUrl) ? selected.VideoPageUrl : selected.PlaylistUrl;
            System.Windows.Clipboard.SetText(urlToCopy);
        }

        /// <summary>
        /// Called with a download task by the play methods, or with a command parameter from the
        /// menu, in which case the first selected download row is previewed.
        /// </summary>
        private void ExecutePreviewDownloadCommand(object param)
        {
            if (param != null && param is DownloadTask)
            {
                var dt = param as DownloadTask;
                Play?.Invoke(this, new UrlEventArgs{Url=dt.VideoPageUrl});
            }
            else
            {
                var selectedTasks = Tasks.Where(t => t.IsSelected).ToList();
                if (selectedTasks.Count == 0) return;
                var selected = selectedTasks.ElementAt(0).Task as DownloadTask;
                if (selected == null) return;
                Play?.Invoke(this, new UrlEventArgs { Url=selected.VideoPageUrl });
            }

        }

        private void ExecuteCutVideoCommand(object param)
        {
            if (VideoCut != null)
                VideoCut(this, new EventArgs());
        }

        /// <summary>
        /// After confirmation, it cancels every row that can be cancelled (errors ignored), then
        /// clears the rows and TaskManager's own list while TaskManager is suspended. It then
        /// removes every completed operation one at a time, saving after each. Files on disk are
        /// not touched.
        /// </summary>
        private async void ExecuteDeleteAllTasksCommand(object param)
        {

            await UIHelper.ShowConfirmationMessage(LocExtension.GetString("ClearDownloadsWarning"), vm =>
            {
                var taskManager = TaskManager.Instance;
                taskManager.Suspend();
                foreach (DownloadTaskViewModel item in Tasks)
                {
                    try
                    {
                        if (item.CanBeCanceled)
                            item.Task.Cancel();
                    }
                    catch { }
                }
                Tasks.Clear();
                TaskManager.Instance.Tasks.Clear();
                taskManager.Resume();
                var itemsToRemove = CompletedOperationsManager.Instance.GetCompletedOperations();
                foreach (var task in itemsToRemove.ToList())
                {
                    var result = CompletedOperationsManager.Instance.RemoveItem(task);                   
                    CompletedOperationsManager.Instance.Save();
                }

            }, vm => { }, true, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
        }

        private void ExecuteDeleteTasksAndFilesCommand(object param)
        {
            // Runs on the window's UI thread through a synchronous Invoke, whoever calls it, so
            // the row collection is changed on the thread that owns it.
            MainAppWindow.Dispatcher.Invoke(new Action(() =>
            {
                var selectedItems = Tasks.Where(t => t.IsSelected).ToList();
                if (selectedItems.Count == 0) return;
                DeleteSelectedTasks(selectedItems, true);
                Update_Status();
            }));
        }

        private void ExecuteDeleteTasksCommand(object param)
        {
            MainAppWindow.Dispatcher.Invoke(new Action(() =>
            {
                var selectedItems = Tasks.Where(t => t.IsSelected).ToList();
                if (selectedItems.Count == 0) return;
                DeleteSelectedTasks(selectedItems, false);
                Update_Status();
            }));
        }

        /// <summary>
        /// Asks how to delete. Positive also deletes files, ThirdResult cancels, and any other
        /// result removes only the rows.
        /// </summary>
        private async void ExecuteDeleteTasksWithConfirmation(object param)
        {
            var selectedItems = Tasks.Where(t => t.IsSelected).ToList();
            if (selectedItems.Count == 0) return;

            PelsaRex.UI.Windows.DialogResult result = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("RemoveDeleteConfirmation"), null, null, false, LocExtension.GetString("DeleteFromDisk"), LocExtension.GetString("DeleteFromList"), LocExtension.GetString("Cancel"));

            if (result == PelsaRex.UI.Windows.DialogResult.ThirdResult) return;
            bool deleteFiles = result == PelsaRex.UI.Windows.DialogResult.Positive;

            DeleteSelectedTasks(selectedItems, deleteFiles);
            Update_Status();
        }

        /// <summary>
        /// Without a list, the selected row is re-downloaded; the command's enable rule has already
        /// checked CanBeReDownloaded for it. With a list, each row is checked individually.
        /// </summary>
        private void ExecuteDownloadAgainCommand(object param)
        {
            var paramList = (IList)param;
            if (paramList == null && SelectedTaskVM==null) return;
            if (paramList == null)
            {
                OnRedownload(SelectedTaskVM);
            }
            else
            {
                var selectedItems = paramList.Cast<DownloadTaskViewModel>().ToList();
                foreach (var taskVM in selectedItems)
                {
                    if (taskVM != null && taskVM.CanBeReDownloaded)
                    {
                        OnRedownload(taskVM);
                    }
                }
            }
        }


        /// <summary>
        /// Accepts no parameter (the selected row), a task, or a list of rows; each case sets the
        /// flag to true.
        /// </summary>
        private void ExecuteIgnoreSchedule(object param)
        {
            if (param == null && SelectedTaskVM != null)
            {
                SelectedTaskVM.Task.IgnoreSchedule = true;
            }
            else if (param is VD.Core.Tasks.Task)
            {
                (param as VD.Core.Tasks.Task).IgnoreSchedule = true;
            }
            else if (param is IList)
            {
                var paramList = (IList)param;
                var selectedItems = paramList.Cast<DownloadTaskViewModel>();
                foreach (var taskVM in selectedItems)
                {
                    taskVM.Task.IgnoreSchedule = true;
                }
            }
        }

        /// <summary>
        /// Plays the selected row. A row that cannot be played shows its last error message, or a
        /// generic one, and mouse selection is turned off until that notice has been awaited.
        /// </summary>
        private async void ExecuteLaunchItem(object param)
        {
            if (SelectedTaskVM != null)
            {
                if (!SelectedTaskVM.CanBePlayed)
                {
                    MouseSelectionEnabled = false;
                    string message = (SelectedTaskVM.Task.LastError == null ? LocExtension.GetString("VideoInfoException") : SelectedTaskVM.Task.LastError.Message);
                    await UIHelper.ShowNotificationMessage(message);
                    MouseSelectionEnabled = true;
                    return;
                }
                PlayTask(SelectedTaskVM.Task);
            }
        }

        /// <summary>
        /// Selects the result file in Explorer or, when the task has no result file, opens the
        /// folder of its target file.
        /// </summary>
        private void ExecuteOpenFolder(object param)
        {
            ShowFileInFolder(SelectedTaskVM.Task.ResultFile, Path.GetDirectoryName(SelectedTaskVM.Task.SpecifiedTargetFile));
        }

        private void ExecuteOpenSettings(object param)
        {
            OpenSettings?.Invoke(this, new VD.Core.Common.EventArgs<string>("tabDownload"));
        }

        /// <summary>
        /// Pauses every pausable row. Any parameter that is not a single row is replaced by the
        /// currently selected rows. TaskManager is suspended while the pause commands run.
        /// </summary>
        private void ExecutePauseCommand(object param)
        {
            if (!(param is DownloadTaskViewModel))
            {
                var selectedItems = Tasks.Where(t => t.IsSelected).ToList();

                if (selectedItems != null)
                {
                    param = selectedItems;
                }
                else
                    return;
            }
            var paramList = (IList)param;
            var selectedItems2 = paramList.Cast<DownloadTaskViewModel>();
            var taskManager = TaskManager.Instance;
            taskManager.Suspend();
            foreach (DownloadTaskViewModel selectedTaskVM in selectedItems2)
            {
                if (selectedTaskVM.CanBePaused)
                {
                    selectedTaskVM.PauseCommand.Execute(null);
                }
            }
            TaskManager.Instance.Resume();
        }

        /// <summary>
        /// Without a stored access token, it asks whether to sign in, runs the sign-in window and
        /// hands the response to the Facebook integration option before sharing. A cancelled
        /// sign-in ends the command. Only the first selected download row is shared, because the
        /// share helper returns after one.
        /// </summary>
        private async void ExecutePublishToFacebook(object param)
        {
            var selectedItems = Tasks.Where(t => t.IsSelected).ToList();
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.FacebookAccessToken))
            {
                var dialogRes = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("FaceBookPostErrorMessage"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
                if (dialogRes == PelsaRex.UI.Windows.DialogResult.Positive)
                {
                    WebAuthenticationBroker authBroker = new WebAuthenticationBroker(WebAuthenticationType.Facebook);
                    authBroker.ShowDialog();
                    if (authBroker.DialogResult == false)
                    {
                        authBroker.Close();
                        return;
                    }
                    WABViewModel authLogic = (WABViewModel)authBroker.DataContext;
                    FacebookIntegrationOption fbIntegration = IntegrationSettings.Instance.GetIntegrationOption<FacebookIntegrationOption>();
                    fbIntegration?.ProcessToken(authLogic.ResponseData, authLogic);
                    authBroker.Close();
                    ShareSelectedTasksOnFacebook(selectedItems);
                }
            }
            else
            {
                lock (selectedItems)
                {
                    ShareSelectedTasksOnFacebook(selectedItems);
                }
            }
        }

        /// <summary>
        /// Same sign-in flow as the Facebook command, with the Twitter option processing the token.
        /// Here every selected download row is shared.
        /// </summary>
        private async void ExecutePublishToTwitter(object param)
        {
            var selectedItems = Tasks.Where(t => t.IsSelected).ToList();
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.TwitterAccessToken))
            {
                var dialogRes = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("FaceBookPostErrorMessage"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
                if (dialogRes == PelsaRex.UI.Windows.DialogResult.Positive)
                {
                    WebAuthenticationBroker authBroker = new WebAuthenticationBroker(WebAuthenticationType.Twitter);
                    authBroker.ShowDialog();
                    if (authBroker.DialogResult == false)
                    {
                        authBroker.Close();
                        return;
                    }

                    WABViewModel authLogic = (WABViewModel)authBroker.DataContext;
                    TwitterIntegrationOption twitterHelper = new TwitterIntegrationOption();
                    twitterHelper.AuthenticationWindow_TokenReceived(authLogic.ResponseData);

                    ShareSelectedTasksOnTwitter(selectedItems);
                }
            }
            else
            {
                ShareSelectedTasksOnTwitter(selectedItems);
            }
        }

        /// <summary>
        /// Resumes every resumable row; as with pause, any parameter other than a single row is
        /// replaced by the selected rows.
        /// </summary>
        private void ExecuteResumeCommand(object param)
        {
            if (!(param is DownloadTaskViewModel))
            {
                var selectedItems = Tasks.Where(t => t.IsSelected).ToList();

                if (selectedItems != null)
                {
                    param = selectedItems;
                }
                else
                    return;
            }
            var paramList = (IList)param;
            var selectedItems2 = paramList.Cast<DownloadTaskViewModel>();

            var taskManager = TaskManager.Instance;
            taskManager.Suspend();
            foreach (DownloadTaskViewModel selectedTaskVM in selectedItems2)
            {
                if (selectedTaskVM.CanBeResumed)
                {
                    selectedTaskVM.ResumeCommand.Execute(null);
                }
            }
            TaskManager.Instance.Resume();
        }        
        /// <summary>
        /// Builds the rows from TaskManager's list while holding a lock on that list, then
        /// subscribes to its changes. Unlike the Add handler, it makes a row for every task,
        /// including those with a MasterTask.
        /// </summary>
        private void FillTasks()
        {
            Tasks = new ObservableCollection<DownloadTaskViewModel>();
            lock (TaskManager.Instance.Tasks)
            {
                foreach (VD.Core.Tasks.Task task in TaskManager.Instance.Tasks)
                {
                    AddDownloadTask(task);
                }
            }
            TaskManager.Instance.Tasks.CollectionChanged += GlobalTasks_CollectionChanged;
        }

        /// <summary>
        /// Builds the target path of a download and returns it with a null profile. With
        /// showFileDialog, the save window picks the folder and name. Otherwise a free name in
        /// defaultPath, the profile folder or the default folder is found by numbering.
        /// </summary>
        private async Task<Tuple<string, VideoConversionProfile>> GetNewFileName(bool showFileDialog, string title, string defaultPath, string convertTo, string converterPath, string videoTitle, string thumbnail, int duration, string videoSource, InitialResourceInfo resInfo = null)
        {
            // Normalises the extension: "mp4" and ".mp4" both give ".mp4".
            string ext = convertTo.StartsWith(".") ? convertTo : "." + convertTo;
            String fileTitle = Path.GetFileNameWithoutExtension(title);
            // An extension longer than four characters, dot included, is treated as part of the
            // title. Example: "Ep. Final" keeps its whole text because ". Final" has seven
            // characters, while "Part 1.2" becomes "Part 1".
            var fileExt = Path.GetExtension(title);
            if (!string.IsNullOrEmpty(fileExt) && fileExt.Length > 4)
                fileTitle += fileExt;

            String filePath = defaultPath;
            // An extension containing mp2, mp3, acc or wav prefers the music folder. Others prefer
            // defaultPath. Each choice falls back to the profile's folder and then to the default
            // folder, and a folder is used only if it exists. The result feeds only the save
            // window.
            if (ext.ToLower().Contains("mp2") || ext.ToLower().Contains("mp3") || ext.ToLower().Contains("acc") || ext.ToLower().Contains("wav"))
            {
                var musicpath = _settings.DefaultMusicDirectory;
                if (!string.IsNullOrEmpty(musicpath) && Directory.Exists(musicpath))
                    filePath = musicpath;

                else if (!String.IsNullOrEmpty(converterPath) && Directory.Exists(converterPath))
                    filePath = converterPath;

                else if (!String.IsNullOrEmpty(_settings.DefaultDirectory))
                    filePath = _settings.DefaultDirectory;
            }
            else
            {
                if (!String.IsNullOrEmpty(defaultPath) && Directory.Exists(defaultPath))
                    filePath = defaultPath;

                else if (!String.IsNullOrEmpty(converterPath) && Directory.Exists(converterPath))
                    filePath = converterPath;

                else if (!String.IsNullOrEmpty(_settings.DefaultDirectory))
                    filePath = _settings.DefaultDirectory;

            }
            string resString;
            if (showFileDialog)
            { 
                string videoUrl = string.Empty;
                // The save window receives a preview address: the mapped address when it contains
                // mp4, otherwise the first mirror that does, otherwise an empty string.
                if (resInfo != null)
                {
                    if (resInfo.MappedUrl.URL.ToLower().IndexOf("mp4") == -1) //for now only MP4 is supported
                    {
                        if (resInfo.Mirrors != null && resInfo.Mirrors.Count > 0)
                        {
                            foreach (var mirror in resInfo.Mirrors)
                            {
                                if (mirror.URL.ToLower().IndexOf("mp4") != -1)
                                {
                                    videoUrl = mirror.URL;
                                    break;
                                }
                            }
                        }
                    }
                    else
                        videoUrl = resInfo.MappedUrl.URL;
                }

                // While the window is open, DialogShown makes AddDownloadTask and
                // DownloadUrlDialog refuse new requests.
                this.DialogShown = true;
                SaveVideo saveWindow = new SaveVideo(videoTitle, thumbnail, duration, videoSource,
                    fileTitle + ext, filePath, ConversionProfile, 
                    false, null,
                    videoUrl, resInfo);

                await ShowSaveVideoDialog(saveWindow);

                SaveVideoViewModel vm = saveWindow.DataContext as SaveVideoViewModel;

                // Folder and name from the window are joined with a backslash; the extension is
                // not added here.
                resString = vm.SaveFolder + "\\" + vm.FileName;
                this.DialogShown = false;
            }
            else
            {
                // Without a dialog, the music folder is not considered; an empty defaultPath falls
                // back to the profile folder and then to the default folder.
                if (String.IsNullOrEmpty(defaultPath))
                {
                    bool useConverterPath;
                    try
                    {
                        useConverterPath = !String.IsNullOrEmpty(converterPath) && Directory.Exists(converterPath);
                    }
                    catch { useConverterPath = false;}
                    if (useConverterPath)
                        defaultPath = converterPath;
                    else if (!String.IsNullOrEmpty(_settings.DefaultDirectory))
                        defaultPath = _settings.DefaultDirectory;
                }

                resString = Path.Combine(defaultPath, fileTitle) + ext;
                // Numbers the name until no such file exists. Example: with clip.mp4 and clip
                // (1).mp4 present, the result is clip (2).mp4.
                for (int i = 1; File.Exists(resString); i++)
                {
                    resString = Path.Combine(defaultPath, String.Format("{0} ({1}){2}", fileTitle, i, ext));
                }
            }

            return new Tuple<string, VideoConversionProfile>(resString, null);
        }

        /// <summary>
        /// Returns the comparison used as CustomSort. It runs through CustomSorter, which treats a
        /// throwing comparison as equal.
        /// </summary>
        private Func<object, object, int> GetSortComparer(DownloadsSort sort)
        {
            Func<object, object, int> resultFunc;
            switch (sort)
            {
                case DownloadsSort.ByLength:
                    // Compares the formatted duration text with String.Compare, not a time value.
                    resultFunc = new Func<object, object, int>((x, y) => String.Compare(((DownloadTaskViewModel)x).Task.DurationFormatted, ((DownloadTaskViewModel)y).Task.DurationFormatted));
                    break;
                case DownloadsSort.ByCategory:
                    // The ?. operator yields null for tasks without a handler type, and
                    // String.Compare orders null before any name.
                    resultFunc = new Func<object, object, int>((x, y) => String.Compare(((DownloadTaskViewModel)x).Task.HandlerType?.Name, ((DownloadTaskViewModel)y).Task.HandlerType?.Name));
                    break;
                case DownloadsSort.ByName:
                    resultFunc = new Func<object, object, int>((x, y) => String.Compare(((DownloadTaskViewModel)x).Caption, ((DownloadTaskViewModel)y).Task.Caption));
                    break;
                case DownloadsSort.ByDateCreation:
                    resultFunc = new Func<object, object, int>((x, y) => DateTime.Compare(((DownloadTaskViewModel)x).Task.CreationDate, ((DownloadTaskViewModel)y).Task.CreationDate));
                    break;
                case DownloadsSort.ByPriority:
                default:
                    // Higher PrioritySort comes first, and ties are broken by newer CreationDate
                    // first. Example: priorities 5 and 3 put the 5 row first; equal priorities
                    // created at 10:00 and 11:00 put the 11:00 row first.
                    resultFunc = new Func<object, object, int>((x, y) =>
                    {
                        int cmpPriority = ((DownloadTaskViewModel)x).Task.PrioritySort.CompareTo(((DownloadTaskViewModel)y).Task.PrioritySort);
                        if (cmpPriority < 0) cmpPriority = 1; else if (cmpPriority > 0) cmpPriority = -1;

                        int cmpDate = DateTime.Compare(((DownloadTaskViewModel)x).Task.CreationDate, ((DownloadTaskViewModel)y).Task.CreationDate);
                        if (cmpDate < 0) cmpDate = 1; else if (cmpDate > 0) cmpDate = -1;

                        return cmpPriority == 0 ? cmpDate : cmpPriority;
                    });
                    break;
            }
            return resultFunc;
        }

        /// <summary>
        /// Mirrors changes in TaskManager's list into the rows, then refreshes the empty notice,
        /// the clear-all rule, HasItems and the status text.
        /// </summary>
        private void GlobalTasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int index = e.NewStartingIndex;
                    foreach (var item in e.NewItems)
                    {
                        if (item is DownloadTask)
                        {
                            // Child tasks, those with a MasterTask, get no row of their own; they
                            // appear only in their group's view.
                            if ((item as DownloadTask).MasterTask != null)
                            {
                                continue;
                            }
                        }
                        // Rows made here, unlike those from FillTasks, also get the StatusChanged
                        // handler used for ad and session tracking.
                        var taskVM = new DownloadTaskViewModel((VD.Core.Tasks.Task)item);
                        taskVM.Redownload += TaskVM_Redownload;
                        taskVM.StatusChanged += TaskVM_StatusChanged;
                        taskVM.ObjectPropertyChanged += delegate { (MainAppWindow as MainWindow).UpdateActiveDownloadsIndicator(); };
                        try
                        {
                            // A new row goes at the index TaskManager reported. While a group is
                            // open, it goes to the front of backList instead, so it appears when
                            // the user goes back. An insert that throws is reported and falls back
                            // to appending.
                            if (ExpandedGroup == null)
                                Tasks.Insert(index++, taskVM);
                            else
                                backList.Insert(0, taskVM);
                        }
                        catch (Exception ex)
                        {
                            GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.GlobalTasks_CollectionChanged: " + ex.Message);

                            Tasks.Add(taskVM);
                        }
                    }
                    // The sort is applied again after each add, because rows were inserted by
                    // index rather than by the comparer.
                    SetSortOrder(SortOrder);
                    MainAppWindow.Dispatcher.Invoke(new Action(() => { _taskListView.CustomSort = new CustomSorter(GetSortComparer(SortOrder)); }));
                    break;

                case NotifyCollectionChangedAction.Move:
                    // Each moved task goes to the new starting index plus its offset. Example: two
                    // tasks moved to 5 land at 5 and 6.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var vm = Tasks.FirstOrDefault(vmm => vmm.Task == e.OldItems[i]);
                        int oldIndex = Tasks.IndexOf(vm);
                        Tasks.Move(oldIndex, e.NewStartingIndex + i);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var itm in e.OldItems)
                    {
                        var vm = Tasks.FirstOrDefault(t => t.Task == itm);
                        if (vm != null)
                        {
                            // A removed download task is cancelled, errors ignored, before its row
                            // is dropped, so removing a task from TaskManager's list also cancels
                            // it.
                            if (vm.Task is DownloadTask)
                            {
                                try
                                {
                                    (vm.Task as DownloadTask).Cancel();
                                }
                                catch (Exception)
                                {
                                }
                            }
                            vm.Redownload -= TaskVM_Redownload;
                            Tasks.Remove(vm);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // A replaced task's row is rebuilt at the same index; tasks without a row are
                    // skipped.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var vm = Tasks.FirstOrDefault(t => t.Task == e.OldItems[i]);
                        if (vm == null)
                        {
                            continue;
                        }
                        var index2 = Tasks.IndexOf(vm);
                        Tasks[index2].Redownload -= TaskVM_Redownload;
                        Tasks.RemoveAt(index2);
                        var newTaskVm = new DownloadTaskViewModel((VD.Core.Tasks.Task)e.NewItems[i]);
                        newTaskVm.ObjectPropertyChanged += delegate { (MainAppWindow as MainWindow).UpdateActiveDownloadsIndicator(); };
                        newTaskVm.Redownload += TaskVM_Redownload;
                        Tasks.Insert(index2, newTaskVm);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    foreach (var taskVM in Tasks)
                    {
                        taskVM.Redownload -= TaskVM_Redownload;
                    }

                    // A Reset clears every row and detaches the Redownload handlers first.
                    Tasks.Clear();
                    if (e.NewItems != null)
                    {
                        foreach (var newItem in e.NewItems)
                        {
                            var taskVM = new DownloadTaskViewModel((VD.Core.Tasks.Task)newItem);
                            taskVM.ObjectPropertyChanged += delegate { (MainAppWindow as MainWindow).UpdateActiveDownloadsIndicator(); };
                            Tasks.Add(taskVM);
                        }
                    }

                    break;
            }
            NotifyPropertyChanged("WarningVisibility");
            NotifyPropertyChanged("RemoveAllEnabled");
            NotifyPropertyChanged("HasItems");
            Update_Status();
        }

        /// <summary>
        /// Reached only for rows created by the Add case of GlobalTasks_CollectionChanged. Without
        /// a genuine license or an active trial, a row that reaches Recorded shows the bottom ad on
        /// the UI thread and is remembered once for the session.
        /// </summary>
        private void TaskVM_StatusChanged(object sender, EventArgs e)
        {
            var taskVM = (DownloadTaskViewModel) sender;
            if (!LicenseHelper.IsGenuine && !LicenseHelper.IsTrialActivated)
            {
                if (taskVM.Status == VD.Core.Enums.TaskStatus.Recorded)
                {
                   
                    MainAppWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        var mw = (((MainWindow)((App)System.Windows.Application.Current).MainWindow));
                        mw.ShowAds(AdsHelper.BottomAdUrl, true);
                    }));

                    if (!_completedTasksPerSession.Contains(taskVM))
                    {
                        _completedTasksPerSession.Add(taskVM);
                    }
                }
            }
            if (SortOrder != DownloadsSort.ByPriority)
            {
                return;
            }

            switch (taskVM.Status)
            {
                case VD.Core.Enums.TaskStatus.Active:
                case VD.Core.Enums.TaskStatus.Converting:
                case VD.Core.Enums.TaskStatus.Error:
                case VD.Core.Enums.TaskStatus.Recorded:
                case VD.Core.Enums.TaskStatus.UploadComplete:
                    System.Diagnostics.Debug.WriteLine("TaskVM_StatusChanged MainAppWindow.Dispatcher.Invoke");
                    MainAppWindow.Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                    break;
            }
  
        }

        /// <summary>
        /// Dont-show-again makes "never" the standing choice; otherwise only the current download
        /// skips captions.
        /// </summary>
        private void HandleClosedCaptionsNegativeChoice(MessageWindowViewModel vm)
        {
            if (vm.DontShowAgain)
            {
                _settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.NEVER;
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
                _settings.Save();
            }
            else
            {
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
                _settings.Save();
            }
        }

        /// <summary>
        /// Dont-show-again makes the preferred language the standing choice; otherwise it applies
        /// to the current download only.
        /// </summary>
        private void HandleClosedCaptionsPositiveChoice(MessageWindowViewModel vm)
        {
            if (vm.DontShowAgain)
            {
                _settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                _settings.Save();
            }
            else
            {
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                _settings.Save();
            }
        }

        /// <summary>
        /// Turns the save window's choices into a task. Automatic mirror selection uses the
        /// window's profile. Manual selection uses the profile with id VideoFHD and makes the
        /// chosen mirror the only mirror, so the download cannot switch to another one.
        /// </summary>
        private void HandleSaveVideoDialogResults(DownloadParameters parameters, SaveVideoViewModel vm)
        {
            VideoConversionProfile conversionProfile = vm.AutoMirrorSelection ? vm.ConversionProfile : ConversionProfileManager.Instance.FindById("VideoFHD");
            var manuallySelectedMirror = vm.ManuallySelectedMirror;

            if (!vm.AutoMirrorSelection && manuallySelectedMirror != null)
            {
                // A mirror that carries audio needs no companion stream, so any RelatedResource is
                // cleared.
                if (!manuallySelectedMirror.VideoOnly)
                {
                    manuallySelectedMirror.RelatedResource = null;
                }
                else if (manuallySelectedMirror.RelatedResource == null)
                {
                    // A video-only mirror without audio gets the highest-bitrate audio-only mirror
                    // of the same container. Example: an mp4 video mirror with mp4 audio at 128
                    // and 160 and webm audio at 192 gets the mp4 160 one. Other stream types get
                    // nothing.
                    string neededType = string.Empty;
                    if (manuallySelectedMirror.StreamType == VideoStreamTypes.WebM || manuallySelectedMirror.StreamType == VideoStreamTypes.MP4)                    
                        neededType = manuallySelectedMirror.StreamType == VideoStreamTypes.WebM ? "webm" : "mp4";

                    if (!string.IsNullOrEmpty(neededType))
                    {
                        var bestRelatedMirror = vm.ResourceInfo.Mirrors.Where(m => m.AudioOnly && m.RawStreamType == neededType).OrderByDescending(m => m.Bitrate).FirstOrDefault();
                        if (bestRelatedMirror != null)
                            manuallySelectedMirror.RelatedResource = bestRelatedMirror;
                    }
                }
                vm.ResourceInfo.MappedUrl = manuallySelectedMirror;
                vm.ResourceInfo.Mirrors = new List<ResourceLocation>();
                vm.ResourceInfo.Mirrors.Add(manuallySelectedMirror);
            }

            // A cut chosen in the window is stored on the profile as start and end timelines.
            if (vm.IsVideoCut)
            {
                conversionProfile.InitTimeline = vm.InitTimeline;
                conversionProfile.DurationTimeline = vm.EndTimeline;
            }
            string fileName = vm.SaveFolder + "\\" + vm.FileName;
            parameters.ConversionProfile = conversionProfile;
            var videoDownloadHandler = VideoDownloadExtension.GetHandlerByURL(parameters.DownloadUrl);
            // Manual selection also passes the window's ResourceInfo, which now holds only the
            // chosen mirror.
            if (vm.AutoMirrorSelection)
                AddDownloadTask(parameters, fileName, vm.ResourceInfo.Duration, videoDownloadHandler, vm.ResourceInfo.Title, vm.SubtitleSelectedItem, vm.AudioTrackSelectedItem);
            else
                AddDownloadTask(parameters, fileName, vm.ResourceInfo.Duration, videoDownloadHandler, vm.ResourceInfo.Title, vm.SubtitleSelectedItem, vm.AudioTrackSelectedItem, vm.ResourceInfo);
            vm = null;
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifySelectedItemPropertyChanged();
        }

        /// <summary>
        /// Refreshes every menu rule that depends on the selected task's state.
        /// </summary>
        private void NotifySelectedItemPropertyChanged()
        {
            NotifyPropertyChanged("PauseMenuIcon");
            NotifyPropertyChanged("PauseMenuEnabled");
            NotifyPropertyChanged("ResumeMenuEnabled");
            NotifyPropertyChanged("PauseMenuHeader");
            NotifyPropertyChanged("CancelMenuEnabled");
            NotifyPropertyChanged("StopRecordingEnabled");
            NotifyPropertyChanged("DownloadAgainCommandEnabled");
            NotifyPropertyChanged("CutMenuEnabled");
            NotifyPropertyChanged("IgnoreScheduleMenuEnabled");
            NotifyPropertyChanged("IgnoreScheduleMenuChecked");
            NotifyPropertyChanged("PlayMenuEnabled");
            NotifyPropertyChanged("CopyURLMenuEnabled");
            NotifyPropertyChanged("DownloadSubtitlesMenuEnabled");
            NotifyPropertyChanged("AddToDvdMenuEnabled");
            NotifyPropertyChanged("PublishMenuEnabled");
            NotifyPropertyChanged("ChangeFormatMenuEnabled");
            NotifyPropertyChanged("ResumeCommandEnabled");
            NotifyPropertyChanged("PauseCommandEnabled");
            NotifyPropertyChanged("CancelCommandEmabled");
            NotifyPropertyChanged("DownloadAgainCommandEnabled");
        }

        private void OnDownload(string url, VideoConversionProfile conversionProfile, bool isAutoDownload = false)
        {
            // Does nothing without subscribers or for an empty address; the event carries the
            // tab's ConversionProfile property.
            if (Download != null && !string.IsNullOrEmpty(url))
                Download(this, new DownloadEventArgs { Url = url, ConversionProfile = ConversionProfile, IsAutomaicDownloadTask = isAutoDownload });
        }

        /// <summary>
        /// Only download tasks are re-downloaded, and each keeps its own OutputProfile.
        /// </summary>
        private void OnRedownload(DownloadTaskViewModel downloadTask)
        {
            if (Redownload != null && downloadTask.Task is DownloadTask)
            {
                Redownload(this, new RedownloadEventArgs { Task = (DownloadTask)downloadTask.Task, ConversionProfile = downloadTask.Task.OutputProfile });
            }
        }

        /// <summary>
        /// Same outcomes as ExecutePlayCommand for a missing file, except that the live-recording
        /// case is checked before the unfinished-download case.
        /// </summary>
        private async void PlayTask(VD.Core.Tasks.Task task)
        {
            if (File.Exists(task.SpecifiedTargetFile))
            {
                try
                {
                    Process.Start(task.SpecifiedTargetFile);
                }
                catch
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("UnableToPlayFile"));
                }
            }
            else
            {
                if (task is DownloadTask)
                {
                    var dTask = task as DownloadTask;
                    if (dTask.IsLiveRecording && (dTask.VideoPageUrl.Contains("youtube.com/") || dTask.VideoPageUrl.Contains("showroom-live.com/") || dTask.VideoPageUrl.Contains("twitch.tv/")))
                    {
                        var args = new UrlEventArgs { Url = dTask.VideoPageUrl };
                        Play(this, args);
                        return;
                    }
                    var dt = task as DownloadTask;
                    if (dt.Status != VD.Core.Enums.TaskStatus.Recorded && dt.Status != VD.Core.Enums.TaskStatus.UploadComplete)
                    {
                        var res = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("VideoNotDownloadedYet"),
                            new Action<MessageWindowViewModel>(vm => { ExecutePreviewDownloadCommand(dt); }),
                            new Action<MessageWindowViewModel>(vm => { }), false,
                            LocExtension.GetString("Preview"), LocExtension.GetString("Cancel"));
                        return;
                       
                    }
                }
                await UIHelper.ShowConfirmationMessage(LocExtension.GetString("FileMissing"), new Action<MessageWindowViewModel>(vm =>
                {
                    var taskManager = TaskManager.Instance;
                    taskManager.Suspend();
                    try
                    {
                        TaskManager.Instance.DeleteTask(task);
                    }
                    finally
                    {
                        taskManager.Resume();
                    }
                }),
                     new Action<MessageWindowViewModel>(vm => { }), false,
                     LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
            }
        }

        /// <summary>
        /// Only the Delete key acts. The key arguments are passed on, and the delete command
        /// ignores them.
        /// </summary>
        private void processForDeleteKey(object param)
        {
            System.Windows.Input.KeyEventArgs e = param as System.Windows.Input.KeyEventArgs;
            if (e.Key == System.Windows.Input.Key.Delete)
                ExecuteDeleteTasksCommand(param);
        }

        private void SafeDownloadUrl(object parameters)
        {
            try
            {
                DownloadUrl(parameters);
            }
            catch (Exception ex)
            {
                GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.SafeDownloadUrl: " + ex.Message);

                LogManager.Instance.Add(new LogItem
                {
                    Type = LogItemType.Critical,
                    Exception = ex,
                    Occured = DateTime.Now,
                    Description = "Download task failed",
                    TaskEventType = TaskEventType.Download
                });
            }
        }

        /// <summary>
        /// Applies the caption setting to a list of languages without continuing a download. ASK
        /// asks on manual tasks, NEVER records no captions, and PREFERRED_LANGUAGE records the
        /// preference and then resolves the language.
        /// </summary>
        private async void SetCCDownloadOption(List<VD.Core.Localization.SupportedLanguage> languages, bool isAutomaticTask)
        {            
            if (_settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.ASK && !isAutomaticTask)
            {
                await ((MainWindow)MainAppWindow).ShowConfirmationMessage(LocExtension.GetString("ClosedCaptions"),

                    async vm =>
                    {
                        HandleClosedCaptionsPositiveChoice(vm);

                        await SetPreferredLanguageOption(languages, isAutomaticTask);

                    }, HandleClosedCaptionsNegativeChoice, true,

                    LocExtension.GetString("OptionYes"),
                    LocExtension.GetString("OptionNo"));
            }
            else if (_settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.NEVER)
            {
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
                _settings.Save();
            }
            else if (_settings.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE)
            {
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                _settings.Save();
                await SetPreferredLanguageOption(languages, isAutomaticTask);
            }
        }

        /// <summary>
        /// Toggles a column by property name through reflection. A non-zero value becomes 0, and 0
        /// becomes the number in the property's DefaultValue attribute. Example: EtaColumnVisible
        /// at 0 becomes 150, then 0 again.
        /// </summary>
        private void setColumn(object param)
        {
            string PropertyName = param as string;
            PropertyInfo prop_inf = this.GetType().GetProperty(PropertyName);
            int value = (int)prop_inf.GetValue(this, null);
            if (value != 0)
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this)[PropertyName];
                DefaultValueAttribute attr = (DefaultValueAttribute)descriptor.Attributes[typeof(DefaultValueAttribute)];
                int defValue = (int)attr.Value;
                prop_inf.SetValue(this, defValue, null);
            }
            else
                prop_inf.SetValue(this, 0, null);
        }


        private void setColumns()
        {
            PriorityIndexColumnVisible = _settings.PriorityIndexColumnVisible;
            HelpColumnVisible = _settings.HelpColumnVisible;
            IconColumnVisible = _settings.IconColumnVisible;
            VideoColumnVisible = _settings.VideoColumnVisible;
            ProgressColumnVisible = _settings.ProgressColumnVisible;
            EtaColumnVisible = _settings.EtaColumnVisible;
            StatusInfoColumnVisible = _settings.StatusInfoColumnVisible;
            SizeColumnVisible = _settings.SizeColumnVisible;
            OutputFormatColumnVisible = _settings.OutputFormatColumnVisible;
            FileNameColumnVisible = _settings.FileNameColumnVisible;
            FolderPathColumnVisible = _settings.FolderPathColumnVisible;
            FilePathColumnVisible = _settings.FilePathColumnVisible;
            CreatedColumnVisible = _settings.CreatedColumnVisible;
            VideoBitrateColumnVisible = _settings.VideoBitrateColumnVisible;
            AudioCodecColumnVisible = _settings.AudioCodecColumnVisible;
            AudioBitrateColumnVisible = _settings.AudioBitrateColumnVisible;
            WidthColumnVisible = _settings.WidthColumnVisible;
            HeightColumnVisible = _settings.HeightColumnVisible;
            SampleRateColumnVisible = _settings.SampleRateColumnVisible;
            VideoLengthColumnVisible = _settings.VideoLengthColumnVisible;
        }

        /// <summary>
        /// Runs on a thread per detected item and fills in its title and details from
        /// ClipboardManager. For an address that is both a video and a playlist, the
        /// AmbiguousUrlChoice setting decides; "download both" keeps the playlist address in
        /// PlaylistUrl and labels both titles. A playlist with an empty title leaves the item as it
        /// was.
        /// </summary>
        private void SetItemData(object itemModel)
        {
            if (itemModel == null) return;
            DetectedItemViewModel itm = (DetectedItemViewModel)itemModel;

            bool isItemAmbiguous;
            ClipboardItem videoItem, playlistItem;
            isItemAmbiguous = ClipboardManager.Instance.IsAmbiguousUrl(itm.Url, out videoItem, out playlistItem);

            if (isItemAmbiguous)
            {
                switch (ApplicationSettings.Instance.AmbiguousUrlChoice)
                {
                    case PlaylistVideoChoice.DOWNLOAD_BOTH:
                        itm.PlaylistUrl = playlistItem.ItemURL;
                        itm.Url = videoItem.ItemURL;
                        itm.Title = "PLAYLIST: " + playlistItem.ItemTitle + " / Video: " + videoItem.ItemTitle;
                        break;
                    case PlaylistVideoChoice.DOWNLOAD_PLAYLIST:
                        itm.Title = "PLAYLIST: " + playlistItem.ItemTitle.Replace("\n", string.Empty);
                        break;
                    case PlaylistVideoChoice.DOWNLOAD_VIDEO:
                        itm.Thumbnail = videoItem.ItemImageURL;
                        itm.Duration = videoItem.VideoLengthFormatted;
                        itm.Title = videoItem.ItemTitle;
                        break;
                }               
            }
            else if (playlistItem != null)
            {
                if (String.IsNullOrEmpty(playlistItem.ItemTitle)) return;
                itm.Title = "PLAYLIST: " + playlistItem.ItemTitle.Replace("\n", string.Empty);
                itm.Url = playlistItem.ItemURL;
            }
            else if (videoItem != null)
            {
                itm.Thumbnail = videoItem.ItemImageURL;
                itm.Duration = videoItem.VideoLengthFormatted;
                itm.Title = videoItem.ItemTitle;
            }
        }

        /// <summary>
        /// Picks the caption language for the download being added and stores it in settings,
        /// returning false only when the language dialog is not confirmed. Codes match on their
        /// first two letters, so a preference starting with en matches any code starting with en.
        /// </summary>
        private async Task<bool> SetPreferredLanguageOption(List<VD.Core.Localization.SupportedLanguage> languages, bool isAutomaticTask)
        {           
            SupportedLanguage defaultLanguage = null;
            SupportedLanguage altLanguage = null;

            if (!string.IsNullOrEmpty(_settings.CCPreferredLanguage))
                defaultLanguage = languages.FirstOrDefault(lng => lng.Code.ToString().Substring(0, 2) == _settings.CCPreferredLanguage.Substring(0, 2));
            if (!string.IsNullOrEmpty(_settings.CCAlternativeLanguage))
                altLanguage = languages.FirstOrDefault(lng => lng.Code.ToString().Substring(0, 2) == _settings.CCAlternativeLanguage.Substring(0, 2));

            if (isAutomaticTask)
            {
                // For automatic tasks, an auto-subtitle option of NONE means no captions. A match
                // on the preferred or alternative language is taken right away.
                if (_settings.AutoDownloadSubtitles == ApplicationSettings.AutoDownloadSubtitlesOption.NONE)
                {
                    _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
                    _settings.Save();
                    return true;
                }
                else
                {
                    if (defaultLanguage != null || altLanguage != null)
                    {
                        _settings.CCLanguageSelected = defaultLanguage != null ? defaultLanguage.Code.ToString()
                            : altLanguage.Code.ToString();
                        _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                        _settings.Save();
                        return true;
                    }
                }
            }

            // When nothing matches and only one language exists, that language is taken; this also
            // applies to automatic tasks that found no match.
            if (defaultLanguage == null && altLanguage == null && languages.Count == 1)
                defaultLanguage = languages[0];

            if (defaultLanguage != null || altLanguage != null)
            {
                _settings.CCLanguageSelected = defaultLanguage != null ? defaultLanguage.Code.ToString()
                    : altLanguage.Code.ToString();
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                _settings.Save();
                return true;
            }

            // With preferences set but none available, the download-without-captions option skips
            // captions. Automatic tasks otherwise take the first language, and manual tasks get
            // the picker.
            if (_settings.CCNoPreferredLanguage == ApplicationSettings.NoPreferredLanguageOption.DOWNLOAD_WITHOUT_CC &&
                    (!string.IsNullOrEmpty(_settings.CCPreferredLanguage) || !String.IsNullOrEmpty(_settings.CCAlternativeLanguage)))
            {
                _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.NEVER;
                _settings.Save();                
                return true;
            }
            else
            {
                if (isAutomaticTask)
                {
                    _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.PREFERRED_LANGUAGE;
                    _settings.CCLanguageSelected = languages[0].Code.ToString();
                    _settings.Save();
                    return true;
                }
                PelsaRex.UI.Windows.DialogResult res = await ShowLanguageDialog(languages);

                return (res == PelsaRex.UI.Windows.DialogResult.Positive);
            }
        }

        /// <summary>
        /// Selected rows are processed from last to first. With each task sent to the top in turn,
        /// the first selected ends highest and the selection keeps its order: A, B, C give C, then
        /// B, then A, leaving A, B, C at the top.
        /// </summary>
        private void ExecuteSetPriorityTopCommand(object param)
        {
            var selectedtaskmodels = Tasks.Where(t => t.IsSelected).ToList();
            int n = selectedtaskmodels.Count;
            if (n <= 0)
                return;

            for (int selectedIndex = n - 1; selectedIndex >= 0; selectedIndex--)
            {
                var selectedItem = selectedtaskmodels.ElementAt(selectedIndex);
                if (selectedItem == null)
                {
                    continue;
                }
                TaskManager.Instance.ChangeTaskPriority(selectedItem.Task, TaskManager.TaskPriorityChange.Top);
            }
            // Refreshing the default view sorts again with the updated priorities.
            CollectionViewSource.GetDefaultView(Tasks).Refresh();
        }

        private void ExecuteSetPriorityUpCommand(object param)
        {
            var selectedtaskmodels = Tasks.Where(t => t.IsSelected).ToList();
            int n = selectedtaskmodels.Count;
            if (n <= 0)
                return;

            // Moving up goes from the first selected row to the last, so an upper row moves before
            // the one below it takes its place.
            for (int selectedIndex = 0; selectedIndex < n; selectedIndex++)
            {
                var selectedItem = selectedtaskmodels.ElementAt(selectedIndex);
                if (selectedItem == null)
                {
                    continue;
                }
                TaskManager.Instance.ChangeTaskPriority(selectedItem.Task, TaskManager.TaskPriorityChange.Up);
            }
            CollectionViewSource.GetDefaultView(Tasks).Refresh();
        }

        private void ExecuteSetPriorityDownCommand(object param)
        {
            var selectedtaskmodels = Tasks.Where(t => t.IsSelected).ToList();
            int n = selectedtaskmodels.Count;
            if (n <= 0)
                return;

            // Moving down goes from the last selected row to the first, so a lower row moves
            // before the one above it follows.
            for (int selectedIndex = n - 1; selectedIndex >= 0; selectedIndex--)
            {
                var selectedItem = selectedtaskmodels.ElementAt(selectedIndex);
                if (selectedItem == null)
                {
                    continue;
                }
                TaskManager.Instance.ChangeTaskPriority(selectedItem.Task, TaskManager.TaskPriorityChange.Down);
            }
            CollectionViewSource.GetDefaultView(Tasks).Refresh();
        }

        private void ExecuteSetPriorityLowCommand(object param)
        {
            var selectedtaskmodels = Tasks.Where(t => t.IsSelected).ToList();
            int n = selectedtaskmodels.Count;
            if (n <= 0)
                return;

            // Processed first to last, so with each task sent to the bottom in turn, A, B, C end
            // at the bottom in that order.
            for (int selectedIndex = 0; selectedIndex < n; selectedIndex++)
            {
                var selectedItem = selectedtaskmodels.ElementAt(selectedIndex);
                if (selectedItem == null)
                {
                    continue;
                }
                TaskManager.Instance.ChangeTaskPriority(selectedItem.Task, TaskManager.TaskPriorityChange.Bottom);
            }
            CollectionViewSource.GetDefaultView(Tasks).Refresh();
        }

        /// <summary>
        /// Replaces the view's SortDescriptions on the UI thread through a synchronous Invoke.
        /// ByPriority falls to the default, newest creation date first. Callers then set
        /// CustomSort, which clears these descriptions.
        /// </summary>
        private void SetSortOrder(DownloadsSort sortOrder)
        {
            MainAppWindow.Dispatcher.Invoke(new Action(() =>
            {
                TaskListView.SortDescriptions.Clear();
                SortDescription desc;
                switch (sortOrder)
                {
                    case DownloadsSort.ByLength:
                        desc = new SortDescription("Task.Duration", ListSortDirection.Ascending);
                        break;
                    case DownloadsSort.ByCategory:
                        desc = new SortDescription("Task.VideoPageURL", ListSortDirection.Ascending);
                        break;
                    case DownloadsSort.ByName:
                        desc = new SortDescription("Caption", ListSortDirection.Ascending);
                        break;
                    case DownloadsSort.ByDateCreation:
                    default:
                        desc = new SortDescription("Task.CreationDate", ListSortDirection.Descending);
                        break;
                }
                TaskListView.SortDescriptions.Add(desc);
            }));
        }

        /// <summary>
        /// Shares the first download among the rows and stops; other selected rows are not shared.
        /// </summary>
        private void ShareSelectedTasksOnFacebook(IEnumerable<DownloadTaskViewModel> taskModels)
        {
            foreach (var tm in taskModels)
            {
                if (tm.Task is DownloadTask)
                {
                    var download = (DownloadTask)tm.Task;
                    IntegrationHelper.ShareVideoOnFaceBook(download.VideoPageUrl);
                    return;
                }
            }
        }

        private void ShareSelectedTasksOnTwitter(IEnumerable<DownloadTaskViewModel> taskModels)
        {
            foreach (var tm in taskModels)
            {
                if (tm.Task is DownloadTask)
                {
                    var download = (DownloadTask)tm.Task;
                    IntegrationHelper.ShareVideoOnTwitter(null, download.VideoPageUrl, false);
                }
            }
        }

        /// <summary>
        /// Explorer's /select switch highlights the file, with the path quoted so spaces survive.
        /// Without a file, the folder is opened.
        /// </summary>
        private void ShowFileInFolder(string filePath, string folder)
        {
            Process process = new Process();
            process.StartInfo.FileName = "explorer.exe";

            if (!string.IsNullOrEmpty(filePath))
                process.StartInfo.Arguments = "/select,\"" + filePath + "\"";
            else
                process.StartInfo.Arguments = folder;
            process.Start();
        }

        private void taskManager_ActiveStateChanged(object sender, EventArgs e)
        {
            IsActive = ((TaskManager)sender).IsActive;
            Update_Status();
        }

        private void taskManager_ProgressStateChanged(object sender, EventArgs e)
        {
            Update_Status();
        }

        /// <summary>
        /// The status text is refreshed only when the taskbar API is available and no task is
        /// active.
        /// </summary>
        private void taskManager_TaskListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("WarningVisibility");
            IsActive = ((TaskManager)sender).IsActive;
            if (_taskBarProgress != null && !IsActive)
            {
                Update_Status();
            }
        }

        /// <summary>
        /// Example: 3 rows produce ItemsCountTemplate with 3, 1 row produces ItemCountTemplate with
        /// 1, and an empty or missing list produces ItemCountTemplate with 0.
        /// </summary>
        private void Update_Status()
        {
            Status = (Tasks != null && Tasks.Count > 1) ? String.Format(LocExtension.GetString("ItemsCountTemplate"), Tasks.Count) : String.Format(LocExtension.GetString("ItemCountTemplate"), (Tasks!=null && Tasks.Count>0)? Tasks.Count : 0);
        }

        public bool HasItems
        {
            get
            {
                return Tasks.Count > 0;
            }
        }

        void TaskVM_Redownload(object sender, RedownloadEventArgs e)
        {
            OnRedownload((DownloadTaskViewModel)sender);
        }
      
        /// <summary>
        /// Shows cumulative progress only strictly between 0 and 100. Example: 42.7 shows as 42 of
        /// 100, while 0 or 100 clears the indicator.
        /// </summary>
        private void updateTaskbarProgressBar()
        {
            if (_taskBarProgress == null)
                return;
            double progress = TaskManager.CalculateCumulativeProgress();

            if (progress > 0 && progress < 100)
            {
                _taskBarProgress.SetProgressState(TaskbarProgressBarState.Normal);
                _taskBarProgress.SetProgressValue((int)progress, 100);
            }
            else
            {
                _taskBarProgress.SetProgressState(TaskbarProgressBarState.NoProgress);
            }
        }

        /// <summary>
        /// Adapts a comparison function to the IComparer that ListCollectionView.CustomSort needs.
        /// A null function is refused with ArgumentNullException.
        /// </summary>
        private class CustomSorter : IComparer
        {
            public CustomSorter(Func<object, object, int> cmpFunc)
            {
                if (cmpFunc == null)
                {
                    System.Diagnostics.Debug.WriteLine("CustomSorter ArgumentNullException");
                    throw new ArgumentNullException();
                }
                Comparer = cmpFunc;
            }

            public Func<object, object, int> Comparer { get; set; }

            /// <summary>
            /// A comparison that throws is reported and counts as equal, so one bad row does not
            /// abort the whole sort.
            /// </summary>
            public int Compare(object x, object y)
            {
                try
                {
                    return Comparer(x, y);
                }
                catch (Exception ex)
                {
                    GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(GameAnalyticsSDK.Net.EGAErrorSeverity.Error, "DownloadTabViewModel.Compare: " + ex.Message);
                    System.Diagnostics.Debug.WriteLine("CustomSorter Exception {0}", ex.Message);
                    return 0;
                }
            }
        }

        #endregion

        #endregion
    }

}
