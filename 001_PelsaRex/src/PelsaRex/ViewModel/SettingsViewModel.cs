/*
 * Backs the settings window of a WPF desktop downloader. It loads values from the shared
 * ApplicationSettings object into bindable properties, exposes the commands the view binds to, and
 * writes values back in two ways: some setters write and save at once, and ExecuteSaveSettings
 * writes everything else in bulk. The constructor must build the commands, feed copies, folder
 * lists and combo lists before LoadSettings runs, because LoadSettings and the setters it drives
 * read those lists. RSS feeds are edited as clones of FeedsManager entries. A snapshot taken when
 * a feed is selected drives undo, and changing the feed or leaving the RSS tab offers to save
 * unsaved edits. Conversion profiles, schedule plans, proxy, subtitle, sound and integration
 * options follow the same pattern of bound state plus validate and save steps against the shared
 * settings object and the manager singletons.
 */
using GameAnalyticsSDK.Net;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using VD.Core;
using VD.Core.Common;
using static VD.Core.Common.NativeImplementation;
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
using VD.Core.Video.Cache;

using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Integration;

using PelsaRex.Instrumentation.Sounds;
using PelsaRex.UI;
using PelsaRex.UI.Controls.VistaDialogs;
using PelsaRex.UI.Converters;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.VideoConversion;
using PelsaRex.UI.Windows;

namespace PelsaRex.ViewModel
{
    public class SettingsViewModel : Notifier, IDisposable
    {
        #region Fields

        private bool _runOnStartup;
        private string[] _supportedFileFormats;
        /// <summary>
        /// The shared ApplicationSettings singleton, captured in the constructor. Almost every
        /// setter and command writes through it, but values only reach storage when something calls
        /// settings.Save, so an assignment without a Save stays in memory until a later save.
        /// </summary>
        private readonly ApplicationSettings settings;
        /// <summary>
        /// Bounds for ConcurrentConversions. An empty text box counts as
        /// DefaultConcurentConversions, and ValidateSettings accepts only Min to Max, so "1"
        /// through "5" pass while "0" or "6" are reported.
        /// </summary>
        private const int DefaultConcurentConversions = 1;
        private const int MaxConcurentConversions = 5;
        private const int MinConcurentConversions = 1;
        /// <summary>
        /// Pattern that ExecuteSaveFeed checks an existing feed's URL against with Regex.IsMatch. A
        /// URL that does not match gets the InvalidRssURL message and is not saved.
        /// </summary>
        private const string urlExp = "((https?|ftp|file):((//)|(\\\\\\\\))+[\\w\\d:#@%/;$()~_?\\+-=\\\\\\.&]*)";
        /// <summary>
        /// Written by the ClearOnRestart setter, but the ClearOnRestart getter reads the settings
        /// object directly.
        /// </summary>
        private bool _clearOnRestart;
        private List<string> _closeButtonActions;
        private bool _confirmOnDelete;
        private bool _integrateContextMenuAll;
        private List<GenericComboItem> _languages;
        private bool _launchAtStartup;
        private bool _restoreWindowPosition;
        private int _selectedCloseButtonAction;
        private string _selectedLanguage;
        private string _selectedWorkingArea;
        private string _lastSelectedLanguage;
        private bool _autoDownloadFeed;
        private DateTime _downloadFeedFromDate;
        private bool _enableSaveFeed;
        private string _feedFileLocation;
        private ObservableCollection<FeedDescription> _feeds;
        private List<GenericComboItem> _feedsUpdateRegularity;
        private List<GenericComboItem> _playOptions;
        private FeedDescription _selectedFeed;
        private string _selectedFeedsUpdateRegularity;
        private string _selectedPlayOption;
        /// <summary>
        /// Clone of the feed taken when it was selected. EnableFeedUndo requires it to be non-null,
        /// while DoUndoSaveFeed restores from the FeedsManager copy rather than from this clone.
        /// </summary>
        private FeedDescription _undoFeed;
        private string _proxyAddress;
        private string _proxyPassword;
        private string _proxyPort;
        private string _proxyUser;
        private bool _useProxy;
        private bool _useProxyOnlyWhenNecessary;
        /// <summary>
        /// The cache limit as megabyte text. LoadSettings divides the stored byte count by 1048576
        /// and ExecuteSaveSettings multiplies back by 1024 * 1024, so 524288000 bytes shows as
        /// "500" and saves back as 524288000.
        /// </summary>
        private string _cacheFolderSize;
        /// <summary>
        /// Kept as text so the box can hold any input while typing. It is parsed only in
        /// ValidateSettings, which reports bad values, and in ExecuteSaveSettings, where int.Parse
        /// throws on them.
        /// </summary>
        private string _concurrentConversions;
        private int _concurrentDownloads;
        private string _downloadSpeedLimit;
        private bool _downloadUrlImmediately;
        private string _folderForFlashFiles;
        private string _folderForMusicFiles;
        private string _folderForVideoFiles;
        private bool _monitorClipboard;
        private string _selectedOutputFileFormat;
        private bool _showSaveConfirmation;
        private bool _monitorDiskSpace;
        /// <summary>
        /// Backing value for LowSpaceThreshold. It is copied to the settings object only by
        /// ExecuteSaveSettings.
        /// </summary>
        private int _lowSpaceMgb;
        private ObservableCollection<VideoConversionProfile> _customProfiles;
        private Visibility _deleteProfileVisibility;
        private ConversionProfileList _favoriteProfiles;
        private List<GenericComboItem> _fileFormats;
        private bool _profileParametersEnabled;
        private ObservableCollection<SchedulePlan> _schedulePlans;
        private VideoConversionProfile _selectedCustomProfile;
        private List<UI.VideoConversion.ConverterOptions> _targetDevices;
        private List<GenericComboItem> _videoQualities;
        private List<GenericComboItem> _shutdownTypes;
        private List<GenericComboItem> _schedulerTypes;
        private bool _conversionCompleteNotification;
        private bool _conversionNotification;
        private bool _downloadCompleteNotification;
        private bool _downloadNotification;
        private bool _errorNotification;
        private bool _errorSoundNotification;
        private bool _newRssNotification;
        private bool _urlCopiedToClipboardNotification;
        private string _autoSubtitleOption;
        private List<GenericComboItem> _autoSubtitlesOptions;
        private string _subtitlesAlternativeLanguage;
        private string _subtitlesDownloadOption;
        private List<GenericComboItem> _subtitlesDownloadOptions;
        private string _subtitlesNotAvailableOption;
        private bool _subtitlesNotAvailableShowLanguages;
        private bool _subtitlesNotAvailableOptionEnabled;
        private List<GenericComboItem> _subtitlesNotAvailableOptions;
        private string _subtitlesPreferredLanguage;
        private bool _autoDownloadSubtitlesSet = false;

        #endregion //Fields

        #region Constructor
        /// <summary>
        /// The order of the calls below matters. Commands first, then the editable feed list, the
        /// folder and combo sources, then LoadSettings, which assigns properties whose setters
        /// search those lists.
        /// </summary>
        public SettingsViewModel(MainWindow mainWindow)
        {
            // The window is kept as MainWindow and used as the owner of the advanced profile
            // dialog and for confirmation messages, so it is required.
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");

            MainWindow = mainWindow;
            settings = ApplicationSettings.Instance;
            
            // Commands are created before any property is set, so bindings that attach later
            // always find a non-null ICommand.
            InitCommands();

            // Feeds must exist before LoadSettings, which selects Feeds[0] when the list is not
            // empty.
            FillFeeds();

            // The folder lists must exist before LoadSettings assigns FolderForVideoFiles,
            // FolderForMusicFiles and FolderForFlashFiles, because those setters look values up in
            // VideoFolders, AudioFolders and FlashFolders.
            InitDefaultFolders();

            OutputFileFormats = InitOutputFileFormats();

            CustomProfiles = InitializeCustomProfiles();
            // The same list object the profile manager holds, so changes made to favourites
            // elsewhere show up here without copying.
            FavoriteProfiles = ConversionProfileManager.Instance.FavoritesProfiles;

            // InitializeLanguages also sets SelectedLanguage to the automatic entry. LoadSettings
            // then replaces it with the stored language.
            Languages = InitializeLanguages();

            FeedsUpdateRegularity = InitFeedsUpdateRegularity();
            PlayOptions = InitPlayOptions();
            // Default of 60, one hour in the code list. LoadSettings overwrites it only when the
            // stored regularity is non-zero.
            SelectedFeedsUpdateRegularity = "60";
            CloseButtonActions = InitCloseButtonActions();

            //set default close button action
            SelectedCloseButtonAction = 2;

            // No feed is selected yet at this point, so the SelectedProfile setter stores nothing
            // and only raises a change notification. Later reads come from the selected feed's
            // ConversionProfileIdentity.
            SelectedProfile = ProfileGroups.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == "VideoOptionOriginal");
            FileFormats = InitializeFileFormats();

            // VideoQualities must be filled before any profile is selected, because the
            // SelectedCustomProfile setter reads VideoQualities[0] to replace a quality of 0.
            VideoQualities = InitVideoQualities();

            ShutdownTypes = InitShutdownTypes();

            SchedulerTypes = InitSchedulerTypes();
            
            SubtitlesDownloadOptions= InitSubtitlesDownloadOptions();

            SubtitlesNotAvailableOptions = InitSubtitlesNotAvailableOptions();

            AutoSubtitlesOptions = InitAutoSubtitlesOptions();

            // Runs last, after every list it reads has been built. It selects the first feed,
            // loads plans, folders, proxy, sound and subtitle values, and hooks up the integration
            // options.
            LoadSettings();
            ExecuteChangeFeedSelection(false);
        }

        #endregion //Constructor

        #region Events

        public event EventHandler DeleteActiveFeedRequest;
        public event EventHandler FacebookTokenReceived;
        public event EventHandler HistoryCatcherSettingsChanged;
        public event EventHandler LanguageChanged;
        public event EventHandler YoutubeTokenReceived;
        public event EventHandler YoutubeTokenRevoked;

        #endregion //Events

        #region Properties

        /// <summary>
        /// Choices for the music folder: My Music, Downloads, a LastUsed entry whose Code is
        /// overwritten when another path is chosen, and a BrowseFolders entry whose null Code makes
        /// FolderForMusicFiles open a folder dialog.
        /// </summary>
        public ObservableCollection<GenericComboItem> AudioFolders { get; private set; }

        public bool AutoDownloadFeed
        {
            get => _autoDownloadFeed;
            set
            {
                _autoDownloadFeed = value;
                NotifyPropertyChanged(nameof(AutoDownloadFeed));
            }
        }

        public bool AutoDownloadSubtitlesSet
        {
            get => _autoDownloadSubtitlesSet;
            set
            {
                _autoDownloadSubtitlesSet = value;
                NotifyPropertyChanged(nameof(AutoDownloadSubtitlesSet));
            }
        }

        /// <summary>
        /// The chosen AutoDownloadSubtitlesOption as its integer value in text. Null means the
        /// option is switched off, and ExecuteSaveSettings converts it with Convert.ToInt16, which
        /// turns a null string into 0.
        /// </summary>
        public string AutoSubtitlesOption
        {
            get
            {
                return _autoSubtitleOption;
            }
            set
            {
                _autoSubtitleOption = value;
                NotifyPropertyChanged(nameof(AutoSubtitlesOption));
            }
        }

        public List<GenericComboItem> AutoSubtitlesOptions
        {
            get
            {
                return _autoSubtitlesOptions;
            }
            set
            {
                _autoSubtitlesOptions = value;
                NotifyPropertyChanged(nameof(AutoSubtitlesOptions));
            }
        }

        public string CacheFolderSize
        {
            get
            {
                return _cacheFolderSize;
            }
            set
            {
                _cacheFolderSize = value;
                NotifyPropertyChanged(nameof(CacheFolderSize));
            }
        }

        /// <summary>
        /// Reads straight from the settings object and saves on every set. Each toggle is persisted
        /// at once, and the assignment in LoadSettings also causes a save.
        /// </summary>
        public bool ClearOnRestart
        {
            get
            {
                return settings.ClearFinishedDownloadsOnRestart;
            }
            set
            {
                _clearOnRestart = value;
                settings.ClearFinishedDownloadsOnRestart = value;
                settings.Save();
                NotifyPropertyChanged(nameof(ClearOnRestart));
            }
        }

        /// <summary>
        /// Unlike the other notification switches, this setter saves the settings file immediately
        /// rather than waiting for ExecuteSaveSettings.
        /// </summary>
        public bool ClipboardUrlNotification
        {
            get
            {
                return _urlCopiedToClipboardNotification;
            }
            set
            {
                _urlCopiedToClipboardNotification = value;

                settings.ShowNotificationClipboardUrl = value;
                settings.Save();
                NotifyPropertyChanged(nameof(ClipboardUrlNotification));
            }
        }

        public List<string> CloseButtonActions
        {
            get
            {
                return _closeButtonActions;
            }
            set
            {
                _closeButtonActions = value;
                NotifyPropertyChanged(nameof(CloseButtonActions));
            }
        }

        /// <summary>
        /// No range check here. Out-of-range or non-numeric text is caught by ValidateSettings,
        /// while ExecuteSaveSettings parses it directly.
        /// </summary>
        public string ConcurrentConversions
        {
            get
            {
                return _concurrentConversions;
            }
            set
            {
                _concurrentConversions = value;
                NotifyPropertyChanged(nameof(ConcurrentConversions));
            }
        }

        public int ConcurrentDownloads
        {
            get
            {
                return _concurrentDownloads;
            }
            set
            {
                _concurrentDownloads = value;
                NotifyPropertyChanged(nameof(ConcurrentDownloads));
            }
        }

        public bool ConfirmOnDelete
        {
            get
            {
                return _confirmOnDelete;
            }
            set
            {
                _confirmOnDelete = value;
                NotifyPropertyChanged(nameof(ConfirmOnDelete));
            }
        }

        /// <summary>
        /// The getter builds a new Sound from the stored file name on every read. The setter only
        /// copies value.File into settings without saving.
        /// </summary>
        public Sound ConversionCompletedSound
        {
            get
            {
                return new Sound(settings.ConversionCompleteSound);
            }
            set
            {
                settings.ConversionCompleteSound = value.File;
                NotifyPropertyChanged(nameof(ConversionCompletedSound));
            }
        }

        /// <summary>
        /// Tied to SelectedPlan. The SelectedPlan setter raises this notification whenever the
        /// selection changes.
        /// </summary>
        public bool CanEditSchedule
        {
            get
            {
                return SelectedPlan != null;
            }
        }

        public ObservableCollection<Sound> ConversionCompletedSounds
        {
            get
            {
                return SoundManager.Instance.ConversionCompletedSounds;
            }
        }

        /// <summary>
        /// Writes the sound switch into settings without saving. It is persisted when a later step
        /// such as ExecuteSaveSettings or another saving setter calls Save.
        /// </summary>
        public bool ConversionCompleteNotification
        {
            get
            {
                return _conversionCompleteNotification;
            }
            set
            {
                _conversionCompleteNotification = value;
                settings.IsConversionCompletedSoundOn = value;
                NotifyPropertyChanged(nameof(ConversionCompleteNotification));
            }
        }

        /// <summary>
        /// Copied into settings at once but not saved. The same applies to DownloadNotification,
        /// ErrorNotification and NewRssNotification.
        /// </summary>
        public bool ConversionNotification
        {
            get
            {
                return _conversionNotification;
            }
            set
            {
                _conversionNotification = value;
                settings.ShowNotificationConversionCompletion = value;
                NotifyPropertyChanged(nameof(ConversionNotification));
            }
        }
        public List<UI.VideoConversion.ConverterOptions> TargetDevices
        {
            get
            {
                return _targetDevices;
            }
            set
            {
                _targetDevices = value;
                NotifyPropertyChanged(nameof(TargetDevices));
            }
        }

        /// <summary>
        /// Picks the entry of TargetDevices whose TargetDevice equals the selected profile's. It is
        /// null with no profile selected or with no matching entry, and FillSupportedFileFormats
        /// then does nothing.
        /// </summary>
        public UI.VideoConversion.ConverterOptions CurrentConverterOption
        {
            get
            {
                if (SelectedCustomProfile == null)
                    return null;
                else
                    return TargetDevices.FirstOrDefault(t => t.TargetDevice == SelectedCustomProfile.TargetDevice);
            }
        }

        public ObservableCollection<VideoConversionProfile> CustomProfiles
        {
            get
            {
                return _customProfiles;
            }
            set
            {
                _customProfiles = value;
                NotifyPropertyChanged(nameof(CustomProfiles));
            }
        }

        public Visibility DeleteProfileVisibility
        {
            get
            {
                return _deleteProfileVisibility;
            }
            set
            {
                _deleteProfileVisibility = value;
                NotifyPropertyChanged(nameof(DeleteProfileVisibility));
            }
        }

        public bool DownloadAutoSubtitles
        {
            get
            {
                return _downloadAutoSubtitles;
            }
            set
            {
                _downloadAutoSubtitles = value;
                NotifyPropertyChanged(nameof(DownloadAutoSubtitles));
            }
        }

        /// <summary>
        /// Keeps the SoundManager and the settings object in step. A null sound clears the stored
        /// file name instead of reading value.File.
        /// </summary>
        public Sound DownloadCompletedSound
        {
            get
            {
                return SoundManager.Instance.DownloadCompletedSound;
            }
            set
            {
                SoundManager.Instance.DownloadCompletedSound = value;
                if (value != null)
                {
                    settings.DownloadCompleteSound = value.File;
                }
                else
                {
                    settings.DownloadCompleteSound = null;
                }
                NotifyPropertyChanged(nameof(DownloadCompletedSound));
            }
        }

        public ObservableCollection<Sound> DownloadCompletedSounds
        {
            get
            {
                return SoundManager.Instance.DownloadCompletedSounds;
            }
        }

        public bool DownloadCompleteNotification
        {
            get
            {
                return _downloadCompleteNotification;
            }
            set
            {
                _downloadCompleteNotification = value;
                settings.IsDownloadCompletedSoundOn = value;
                NotifyPropertyChanged(nameof(DownloadCompleteNotification));
            }
        }

        public DateTime DownloadFeedFromDate
        {
            get
            {
                return _downloadFeedFromDate;
            }
            set
            {
                _downloadFeedFromDate = value;
                NotifyPropertyChanged(nameof(DownloadFeedFromDate));
            }
        }

        public bool DownloadNotification
        {
            get
            {
                return _downloadNotification;
            }
            set
            {
                _downloadNotification = value;
                settings.ShowNotificationDownloadCompletion = value;
                NotifyPropertyChanged(nameof(DownloadNotification));
            }
        }

        public string DownloadSpeedLimit
        {
            get
            {
                return _downloadSpeedLimit;
            }
            set
            {
                _downloadSpeedLimit = value;
                NotifyPropertyChanged(nameof(DownloadSpeedLimit));
            }
        }

        public bool DownloadUrlImmediately
        {
            get
            {
                return _downloadUrlImmediately;
            }
            set
            {
                _downloadUrlImmediately = value;
                NotifyPropertyChanged(nameof(DownloadUrlImmediately));
            }
        }

        /// <summary>
        /// A toggle over AutoSubtitlesOption. True picks the first option's code, false sets null.
        /// The getter derives its state from that null check, so there is no separate backing
        /// field.
        /// </summary>
        public bool EnableAutoSubtitlesOption
        {
            get
            {
                return AutoSubtitlesOption != null;
            }
            set
            {
                if (value)
                {
                    AutoSubtitlesOption = AutoSubtitlesOptions[0].Code;
                }
                else
                {
                    AutoSubtitlesOption = null;
                }

                NotifyPropertyChanged(nameof(EnableAutoSubtitlesOption));
            }
        }

        /// <summary>
        /// Advanced output settings apply only to PC profiles. Any other TargetDevice, or no
        /// selection, disables them.
        /// </summary>
        public bool EnableOutputAdvancedSettings
        {
            get
            {
                return SelectedCustomProfile != null && SelectedCustomProfile.TargetDevice == VideoConversionProfile.TargetDevices.PC;
            }
        }

        /// <summary>
        /// True only when a snapshot exists, a feed is selected and that feed has IsSaved false.
        /// The UndoSaveFeed command uses this as its CanExecute, and DoUndoSaveFeed checks it
        /// again.
        /// </summary>
        public bool EnableFeedUndo
        {
            get{
                return _undoFeed != null && SelectedFeed != null && !CheckFeedSaved(SelectedFeed);
            }
        }

        /// <summary>
        /// Stored as an integer. Any value above 0 reads as true, for example a stored 2, while
        /// setting writes exactly 1 or 0 and saves at once.
        /// </summary>
        public bool CheckForUpdates
        {
            get
            {
                return ApplicationSettings.Instance.CheckForUpdates > 0;
            }
            set
            {
                ApplicationSettings.Instance.CheckForUpdates = value ? 1 : 0;
                ApplicationSettings.Instance.Save();
                NotifyPropertyChanged(nameof(CheckForUpdates));
            }
        }

        /// <summary>
        /// Writes and saves immediately. ExecuteSaveSettings copies the same value again before its
        /// own save.
        /// </summary>
        public bool SoundNotifications
        {
            get
            {
                return ApplicationSettings.Instance.EnableSoundNotifications;
            }
            set
            {
                ApplicationSettings.Instance.EnableSoundNotifications = value;
                ApplicationSettings.Instance.Save();
                NotifyPropertyChanged(nameof(SoundNotifications));
            }
        }

        public bool EnableHardwareAcceleration
        {
            get
            {
                return ApplicationSettings.Instance.EnableHardwareAcceleration;
            }
            set
            {
                ApplicationSettings.Instance.EnableHardwareAcceleration = value;
                ApplicationSettings.Instance.Save();
                NotifyPropertyChanged(nameof(EnableHardwareAcceleration));
            }
        }

        /// <summary>
        /// Writes and saves immediately. ExecuteSaveSettings separately compares the stored value
        /// before and after its own write to decide whether to raise HistoryCatcherSettingsChanged.
        /// </summary>
        public bool EnableHistoryCatcher
        {
            get
            {
                return ApplicationSettings.Instance.EnableHistoryCatcher;
            }
            set
            {
                ApplicationSettings.Instance.EnableHistoryCatcher = value;
                ApplicationSettings.Instance.Save();
                NotifyPropertyChanged(nameof(EnableHistoryCatcher));
            }
        }

        public bool EnableSaveFeed
        {
            get
            {
                return _enableSaveFeed;
            }
            set
            {
                _enableSaveFeed = value;
                NotifyPropertyChanged(nameof(EnableSaveFeed));
            }
        }

        /// <summary>
        /// A toggle over SubtitlesAlternativeLanguage. True sets the code of the first Languages
        /// entry, false sets null, and the getter tests for null.
        /// </summary>
        public bool EnableSubtitlesAlternativeLanguage
        {
            get
            {
                return SubtitlesAlternativeLanguage != null;
            }
            set
            {
                if (value)
                {
                    SubtitlesAlternativeLanguage = Languages[0].Code;
                }
                else
                {
                    SubtitlesAlternativeLanguage = null;
                }

                NotifyPropertyChanged(nameof(EnableSubtitlesAlternativeLanguage));
            }
        }

        /// <summary>
        /// Unlike the other subtitle toggles, the getter uses IsNullOrEmpty, so an empty code also
        /// reads as switched off.
        /// </summary>
        public bool EnableSubtitlesDownloadOption
        {
            get
            {
                return !string.IsNullOrEmpty(SubtitlesDownloadOption);
            }
            set
            {
                if (value)
                {
                    SubtitlesDownloadOption = SubtitlesDownloadOptions[0].Code;
                }
                else
                {
                    SubtitlesDownloadOption = null;
                }

                NotifyPropertyChanged(nameof(EnableSubtitlesDownloadOption));
            }
        }

        public bool EnableSubtitlesPreferredLanguage
        {
            get
            {
                return SubtitlesPreferredLanguage != null;
            }
            set
            {
                if (value)
                {
                    SubtitlesPreferredLanguage = Languages[0].Code;
                }
                else
                {
                    SubtitlesPreferredLanguage = null;
                }

                NotifyPropertyChanged(nameof(EnableSubtitlesPreferredLanguage));
            }
        }

        public bool ErrorNotification
        {
            get
            {
                return _errorNotification;
            }
            set
            {
                _errorNotification = value;
                settings.ShowNotificationError = value;
                NotifyPropertyChanged(nameof(ErrorNotification));
            }
        }

        public ObservableCollection<Sound> ErrorOccurredSounds
        {
            get
            {
                return SoundManager.Instance.ErrorOccurredSounds;
            }
        }

        /// <summary>
        /// Updates the SoundManager selection and copies value.File into settings without saving.
        /// </summary>
        public Sound ErrorSound
        {
            get
            {
                return SoundManager.Instance.ErrorOccurredSound;
            }
            set
            {
                SoundManager.Instance.ErrorOccurredSound = value;
                settings.ErrorSound = value.File;
                NotifyPropertyChanged(nameof(ErrorSound));
            }
        }

        public bool ErrorSoundNotification
        {
            get
            {
                return _errorSoundNotification;
            }
            set
            {
                _errorSoundNotification = value;
                settings.IsErrorOccurredSoundOn = value;
                NotifyPropertyChanged(nameof(ErrorSoundNotification));
            }
        }

        /// <summary>
        /// The option object comes from the IntegrationSettings singleton. The getter also writes a
        /// debug trace on every read.
        /// </summary>
        public FacebookIntegrationOption FacebookIntegration
        {
            get
            {
                System.Diagnostics.Debug.WriteLine("SettingsViewModel >>>> FacebookIntegration");
                return integrationSettings.GetIntegrationOption<FacebookIntegrationOption>();
            }
            set
            {
                integrationSettings.SetIntegrationOption(value);
                NotifyPropertyChanged(nameof(FacebookIntegration));
            }
        }

       public ConversionProfileList FavoriteProfiles
        {
            get
            {
                return _favoriteProfiles;
            }
            set
            {
                _favoriteProfiles = value;
                NotifyPropertyChanged(nameof(FavoriteProfiles));
            }
        }

        public string FeedFileLocation
        {
            get
            {
                return _feedFileLocation;
            }
            set
            {
                _feedFileLocation = value;
                NotifyPropertyChanged(nameof(FeedFileLocation));
            }
        }
        /// <summary>
        /// Raises the change notification even when the same collection is assigned again, so the
        /// view rebinds either way.
        /// </summary>
        public ObservableCollection<FeedDescription> Feeds
        {
            get
            {
                return _feeds;
            }
            set
            {
                if (_feeds != value)
                {
                    _feeds = value;
                }

                NotifyPropertyChanged(nameof(Feeds));
            }
        }

        public List<GenericComboItem> FeedsUpdateRegularity
        {
            get
            {
                return _feedsUpdateRegularity;
            }
            set
            {
                _feedsUpdateRegularity = value;
                NotifyPropertyChanged(nameof(FeedsUpdateRegularity));
            }
        }

        /// <summary>
        /// The getter returns an empty string with no feed or no location. The setter wraps the
        /// text in a new ResourceLocation and marks the feed unsaved. Any exception, including one
        /// from building the location, is swallowed and leaves Location and IsSaved unchanged.
        /// </summary>
        public string FeedUrl
        {
            get
            {
                if (SelectedFeed == null || SelectedFeed.Location == null)
                    return string.Empty;

                return SelectedFeed.Location.URL;
            }
            set
            {
                try
                {
                    SelectedFeed.Location = new ResourceLocation(value);
                    SelectedFeed.IsSaved = false;
                }
                catch { }
                NotifyPropertyChanged(nameof(FeedUrl));
            }
        }

        public List<GenericComboItem> FileFormats
        {
            get
            {
                return _fileFormats;
            }
            set
            {
                _fileFormats = value;
                NotifyPropertyChanged(nameof(FileFormats));
            }
        }
        /// <summary>
        /// These three entries have no Id, so AddNewFolderItem finds no LastUsed slot here and
        /// returns null for a path that is not already listed.
        /// </summary>
        public ObservableCollection<GenericComboItem> FlashFolders { get; private set; }

        /// <summary>
        /// A non-empty value is stored after being placed into the list's LastUsed entry if no
        /// entry has it yet. An empty value comes from choosing the BrowseFolders entry, whose Code
        /// is null, and starts a folder dialog instead.
        /// </summary>
        public string FolderForFlashFiles
        {
            get { return _folderForFlashFiles; }
            set
            {
                // While a browse started by this setter is running, _addFolderInProgress makes
                // every assignment that arrives meanwhile a no-op, so the value from the dialog is
                // the one that sticks.
                if (!_addFolderInProgress)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (FlashFolders.FirstOrDefault(itm => itm.Code == value) == null)
                        {
                            AddNewFolderItem(value, FlashFolders);
                        }

                        _folderForFlashFiles = value;
                        NotifyPropertyChanged(nameof(FolderForFlashFiles));
                    }
                    else
                    {
                        _addFolderInProgress = true;
                        // On cancel AddNewFolder returns the first list entry, so the folder falls
                        // back to that entry's Code rather than staying empty.
                        GenericComboItem item = AddNewFolder(_folderForFlashFiles, FlashFolders);
                        _folderForFlashFiles = item.Code;
                        NotifyPropertyChanged(nameof(FolderForFlashFiles));
                        _addFolderInProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same logic as FolderForFlashFiles, applied to AudioFolders, whose LastUsed entry takes
        /// any new path.
        /// </summary>
        public string FolderForMusicFiles
        {
            get { return _folderForMusicFiles; }
            set
            {
                if (!_addFolderInProgress)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (AudioFolders.FirstOrDefault(itm => itm.Code == value) == null)
                        {
                            AddNewFolderItem(value, AudioFolders);
                        }

                        _folderForMusicFiles = value;
                        NotifyPropertyChanged(nameof(FolderForMusicFiles));
                    }
                    else
                    {
                        _addFolderInProgress = true;
                        GenericComboItem item = AddNewFolder(_folderForMusicFiles, AudioFolders);
                        _folderForMusicFiles = item.Code;
                        NotifyPropertyChanged(nameof(FolderForMusicFiles));
                        _addFolderInProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same logic as FolderForFlashFiles, applied to VideoFolders. For example, browsing to a
        /// new path writes it into the LastUsed item and selects it.
        /// </summary>
        public string FolderForVideoFiles
        {
            get { return _folderForVideoFiles; }
            set
            {
                if (!_addFolderInProgress)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (VideoFolders.FirstOrDefault(itm => itm.Code == value) == null)
                        {
                            AddNewFolderItem(value, VideoFolders);
                        }
                        
                        _folderForVideoFiles = value;
                        NotifyPropertyChanged(nameof(FolderForVideoFiles));
                    }
                    else
                    {
                        _addFolderInProgress = true;
                        GenericComboItem item = AddNewFolder(_folderForVideoFiles, VideoFolders);
                        _folderForVideoFiles = item.Code;
                        NotifyPropertyChanged(nameof(FolderForVideoFiles));
                        _addFolderInProgress = false;
                    }
                }
            }
        }

        public double GridPadding
        {
            get
            {
                return 35;
            }
        }

        /// <summary>
        /// Asks the functionality manager whether the History function is available.
        /// ExecuteSaveSettings runs the same check before writing EnableHistoryCatcher.
        /// </summary>
        public bool HistoryCatcherEnabled
        {
            get
            {
                return FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.History, false);
            }
        }

        /// <summary>
        /// Stored inverted in _integrateContextMenuAll. Setting true stores false, and a
        /// notification is raised only when the stored value actually changes.
        /// </summary>
        public bool IntegrateContextMenuFavorites
        {
            get
            {
                return !_integrateContextMenuAll;
            }
            set
            {
                var newVal = !value;
                if (_integrateContextMenuAll != newVal)
                {
                    _integrateContextMenuAll = !value;
                    NotifyPropertyChanged(nameof(IntegrateContextMenuFavorites));
                }
            }
        }

        /// <summary>
        /// Raised by the SelectedFeed setter so that feed-only controls enable or disable with the
        /// selection.
        /// </summary>
        public bool IsFeedSelected
        {
            get { return SelectedFeed != null; }
        }

        public List<GenericComboItem> Languages
        {
            get
            {
                return _languages;
            }
            set
            {
                _languages = value;
                NotifyPropertyChanged(nameof(Languages));
            }
        }

        public bool LaunchAtStartup
        {
            get
            {
                return _launchAtStartup;
            }
            set
            {
                _launchAtStartup = value;
                NotifyPropertyChanged(nameof(LaunchAtStartup));
            }
        }

        public bool MonitorClipboard
        {
            get
            {
                return _monitorClipboard;
            }
            set
            {
                _monitorClipboard = value;
                NotifyPropertyChanged(nameof(MonitorClipboard));
            }
        }

        public bool NewRssNotification
        {
            get
            {
                return _newRssNotification;
            }
            set
            {
                _newRssNotification = value;

                settings.ShowNotificationNewRSSDownloads = value;
                NotifyPropertyChanged(nameof(NewRssNotification));
            }
        }

        /// <summary>
        /// Preview of the selected feed's file name. Each placeholder is replaced with a fixed
        /// sample or the current date and time, then ".mp4" is appended. For example "%format%"
        /// alone gives "mp4.mp4". It returns null with no feed selected.
        /// </summary>
        public string OutputFeedFileNameExample
        {
            get
            {
                if (SelectedFeed == null)
                    return null;

                string output = SelectedFeed.DownloadFileNameFormat.Trim();

                output = output.Replace("%brand%", "TelmeLin");
                output = output.Replace("%title%", "The Beatles");
                output = output.Replace("%download-date%", DateTime.Now.ToString("yyyy-MM-dd"));
                output = output.Replace("%cat%", "unknown");
                output = output.Replace("%res%", "1920x1080");
                output = output.Replace("%source%", "YouTube");
                output = output.Replace("%download-time%", DateTime.Now.ToString("HH:mm:ss"));
                output = output.Replace("%size%", "40MB");
                // The feed preview uses "04:05:00" for %length%, while OutputFileNameExample uses
                // "04h05m00s".
                output = output.Replace("%length%", "04:05:00");
                output = output.Replace("%format%", "mp4");
                output = output.Replace("%upload-date%", DateTime.Now.ToString("yyyy-MM-dd"));
                output = output.Replace("%upload-time%", DateTime.Now.ToString("HH:mm:ss"));

                // TrimStart runs after the replacements, so a template that started with a
                // placeholder such as " %res%" previews as "1920x1080.mp4" with no leading space.
                return output.TrimStart() + ".mp4";
            }
        }

        public ObservableCollection<OutputFileFormatViewModel> OutputFileFormats { get; set; }

        /// <summary>
        /// Preview for the global output file name format. For example "%res% (%length%)" becomes
        /// "1920x1080 (04h05m00s).mp4". LoadSettings gives SelectedOutputFileFormat a value,
        /// falling back to "%title% %brand%".
        /// </summary>
        public string OutputFileNameExample
        {
            get
            {
                string output = SelectedOutputFileFormat;

                output = output.Replace("%brand%", "TelmeLin");
                output = output.Replace("%title%", "The Beatles");
                output = output.Replace("%download-date%", DateTime.Now.ToString("yyyy-MM-dd"));
                output = output.Replace("%cat%", "unknown");
                output = output.Replace("%res%", "1920x1080");
                output = output.Replace("%source%", "YouTube");
                output = output.Replace("%download-time%", DateTime.Now.ToString("HH:mm:ss"));
                output = output.Replace("%size%", "40MB");
                output = output.Replace("%length%", "04h05m00s");
                output = output.Replace("%format%", "mp4");
                output = output.Replace("%upload-date%", DateTime.Now.ToString("yyyy-MM-dd"));
                output = output.Replace("%upload-time%", DateTime.Now.ToString("HH:mm:ss"));

                return output.TrimStart() + ".mp4";
            }
        }

        public List<GenericComboItem> PlayOptions
        {
            get
            {
                return _playOptions;
            }
            set
            {
                _playOptions = value;
                NotifyPropertyChanged(nameof(PlayOptions));
            }
        }

        /// <summary>
        /// Builds a new list from the manager's groups on every read, so the result is a snapshot
        /// and callers cannot add groups through it.
        /// </summary>
        public List<ProfileGroup> ProfileGroups
        {
            get
            {
                return ConversionProfileManager.Instance.Groups.ToList();
            }
        }

        public bool ProfileParametersEnabled
        {
            get
            {
                return _profileParametersEnabled;
            }
            set
            {
                _profileParametersEnabled = value;
                NotifyPropertyChanged(nameof(ProfileParametersEnabled));
            }
        }

        public Visibility ProfileParametersVisibility
        {
            get
            {
                return _profileParametersVisibility;
            }
            set
            {
                _profileParametersVisibility = value;
                NotifyPropertyChanged(nameof(ProfileParametersVisibility));
            }
        }

        public string ProxyAddress
        {
            get
            {
                return _proxyAddress;
            }
            set
            {
                _proxyAddress = value;
                NotifyPropertyChanged(nameof(ProxyAddress));
            }
        }

        public string ProxyPassword
        {
            get
            {
                return _proxyPassword;
            }
            set
            {
                _proxyPassword = value;
                NotifyPropertyChanged(nameof(ProxyPassword));
            }
        }

        public string ProxyPort
        {
            get
            {
                return _proxyPort;
            }
            set
            {
                _proxyPort = value;
                NotifyPropertyChanged(nameof(ProxyPort));
            }
        }

        public string ProxyUser
        {
            get
            {
                return _proxyUser;
            }
            set
            {
                _proxyUser = value;
                NotifyPropertyChanged(nameof(ProxyUser));
            }
        }

        public bool RestoreWindowPosition
        {
            get
            {
                return _restoreWindowPosition;
            }
            set
            {
                _restoreWindowPosition = value;
                NotifyPropertyChanged(nameof(RestoreWindowPosition));
            }
        }

        public bool RunOnStartup
        {
            get
            {
                return _runOnStartup;
            }
            set
            {
                _runOnStartup = value;
                NotifyPropertyChanged(nameof(RunOnStartup));
            }
        }

        public ObservableCollection<SchedulePlan> SchedulePlans
        {
            get
            {
                return _schedulePlans;
            }
            set
            {
                _schedulePlans = value;
                NotifyPropertyChanged(nameof(SchedulePlans));
            }
        }

        /// <summary>
        /// An index into CloseButtonActions. ExecuteSaveSettings casts it to
        /// ApplicationSettings.CloseActions, so the item order must match that enum. The
        /// constructor default of 2 selects the third entry.
        /// </summary>
        public int SelectedCloseButtonAction
        {
            get
            {
                return _selectedCloseButtonAction;
            }
            set
            {
                _selectedCloseButtonAction = value;
                NotifyPropertyChanged(nameof(SelectedCloseButtonAction));
            }
        }

        /// <summary>
        /// Moves this view model's PropertyChanged handler from the old profile to the new one, so
        /// edits to the selected profile trigger autosave. A zero quality and an empty file
        /// location are filled in, and the supported file formats are refreshed.
        /// </summary>
        public VideoConversionProfile SelectedCustomProfile
        {
            get
            {
                return _selectedCustomProfile;
            }
            set
            {
                if (value == null)
                {
                    _selectedCustomProfile = null;
                }
                else
                {
                    if (_selectedCustomProfile != null)
                    {
                        _selectedCustomProfile.PropertyChanged -= SelectedCustomProfile_PropertyChanged;
                    }

                    _selectedCustomProfile = value;
                    _selectedCustomProfile.PropertyChanged += SelectedCustomProfile_PropertyChanged;

                    if (_selectedCustomProfile.PreferedQuality == 0)
                    {
                        // VideoQualities[0] has code "1", so a profile with PreferedQuality 0 gets
                        // 1.
                        _selectedCustomProfile.PreferedQuality = Convert.ToInt32(VideoQualities[0].Code);
                    }

                    if (string.IsNullOrEmpty(_selectedCustomProfile.FileLocation))
                    {
                        // An empty location defaults to the first VideoFolders entry, the My
                        // Videos path.
                        _selectedCustomProfile.FileLocation = VideoFolders[0].Code;
                    }

                    FillSupportedFileFormats(CurrentConverterOption);
                }
                NotifyPropertyChanged(nameof(SelectedCustomProfile));
                NotifyPropertyChanged(nameof(CurrentConverterOption));
                NotifyPropertyChanged(nameof(EnableOutputAdvancedSettings));
            }
        }

        /// <summary>
        /// Before switching, the setter offers to save the outgoing feed's unsaved edits, unless
        /// DoUndoSaveFeed has suppressed that. It then stores the new feed, takes a fresh undo
        /// snapshot and refreshes the dependent notifications.
        /// </summary>
        public FeedDescription SelectedFeed
        {
            get
            {
                return _selectedFeed;
            }
            set
            {
                if (!_preventSaveFeedNotification)
                {
                    HandleFeedChanged(false);
                }

                //we need to save previously selected feed anyway
                _selectedFeed = value;

                if (_selectedFeed != null)
                {
                    // The snapshot is a clone, so later edits to the selected feed do not change
                    // it.
                    _undoFeed = (FeedDescription)_selectedFeed.Clone();
                }
                else
                {
                    _undoFeed = null;
                }
                NotifyPropertyChanged(nameof(EnableFeedUndo));
                // Saving is possible whenever any feed is selected, saved or not.
                EnableSaveFeed = _selectedFeed != null;

                NotifyPropertyChanged(nameof(SelectedFeed));

                NotifyPropertyChanged(nameof(IsFeedSelected));
                // SelectedOutputFeedFileFormat reads from the selected feed, so it must be re-read
                // after every switch.
                NotifyPropertyChanged(nameof(SelectedOutputFeedFileFormat));
            }
        }

        public string SelectedFeedsUpdateRegularity
        {
            get
            {
                return _selectedFeedsUpdateRegularity;
            }
            set
            {
                _selectedFeedsUpdateRegularity = value;
                NotifyPropertyChanged(nameof(SelectedFeedsUpdateRegularity));
            }
        }

        public string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                _selectedLanguage = value;
                NotifyPropertyChanged(nameof(SelectedLanguage));
            }
        }
        /// <summary>
        /// Holds the language loaded from settings. Setting it raises no change notification.
        /// </summary>
        public string LastSelectedLanguage
        {
            get
            {
                return _lastSelectedLanguage;
            }
            set
            {
                _lastSelectedLanguage = value;
            }
        }
        /// <summary>
        /// Writes into the selected feed with leading whitespace removed, then refreshes the
        /// preview. With no feed selected the assignment is ignored.
        /// </summary>
        public string SelectedOutputFeedFileFormat
        {
            get
            {
                return SelectedFeed?.DownloadFileNameFormat;
            }
            set
            {
                if (SelectedFeed != null)
                {
                    SelectedFeed.DownloadFileNameFormat = value.TrimStart();
                    NotifyPropertyChanged(nameof(SelectedOutputFeedFileFormat));
                    NotifyPropertyChanged(nameof(OutputFeedFileNameExample));
                }
            }
        }

        /// <summary>
        /// Every change also refreshes OutputFileNameExample, which is computed from this value.
        /// </summary>
        public string SelectedOutputFileFormat
        {
            get
            {
                return _selectedOutputFileFormat;
            }
            set
            {
                _selectedOutputFileFormat = value;
                NotifyPropertyChanged(nameof(SelectedOutputFileFormat));
                NotifyPropertyChanged(nameof(OutputFileNameExample));
            }
        }

        SchedulePlan _selectedPlan;
        /// <summary>
        /// Assigning the same plan again does nothing. Otherwise the PropertyChanged handler moves
        /// to the new plan, so editing any field of the selected plan saves all plans.
        /// </summary>
        public SchedulePlan SelectedPlan
        {
            get
            {
                return _selectedPlan;
            }
            set
            {
                if (_selectedPlan != value)
                {
                    if (_selectedPlan != null)
                    {
                        _selectedPlan.PropertyChanged -= _selectedPlan_PropertyChanged;
                    }

                    _selectedPlan = value;
                    _selectedPlan.PropertyChanged += _selectedPlan_PropertyChanged;

                    NotifyPropertyChanged(nameof(SelectedPlan));
                    NotifyPropertyChanged(nameof(CanEditSchedule));
                }
            }
        }

        /// <summary>
        /// Every property change on the selected plan writes the whole SchedulePlans list into
        /// settings and saves it.
        /// </summary>
        void _selectedPlan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ExecuteSaveScheduleCommand(null);
        }

        public string SelectedPlayOption
        {
            get
            {
                return _selectedPlayOption;
            }
            set
            {
                _selectedPlayOption = value;
                NotifyPropertyChanged(nameof(SelectedPlayOption));
            }
        }

        /// <summary>
        /// The getter resolves the selected feed's ConversionProfileIdentity by searching
        /// ProfileGroups and their Groups. The setter stores the identity and marks the feed
        /// unsaved. With a null value or no feed it only raises a notification.
        /// </summary>
        public ProfileGroup SelectedProfile
        {
            get
            {
                if(SelectedFeed == null)
                {
                    return null;
                }
                else if(!string.IsNullOrEmpty(SelectedFeed.ConversionProfileIdentity))
                {
                    return ProfileGroups.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == SelectedFeed.ConversionProfileIdentity);
                }

                return null;
            }
            set
            {
                if (value != null && SelectedFeed != null)
                {
                    SelectedFeed.ConversionProfileIdentity = value.Identity;
                    SelectedFeed.IsSaved = false;
                }

                NotifyPropertyChanged(nameof(SelectedProfile));
            }
        }

        public string SelectedWorkingArea
        {
            get
            {
                return _selectedWorkingArea;
            }
            set
            {
                _selectedWorkingArea = value;
                NotifyPropertyChanged(nameof(SelectedWorkingArea));
            }
        }

        /// <summary>
        /// Writes and saves immediately. ValidateSettings also checks this flag: when it is true,
        /// the stored DefaultDirectory must not be empty.
        /// </summary>
        public bool ShowSaveConfirmation
        {
            get
            {
                return _showSaveConfirmation;
            }
            set
            {
                _showSaveConfirmation = value;
                NotifyPropertyChanged(nameof(ShowSaveConfirmation));
                settings.ShowSaveConfirmation = value;
                settings.Save();
            }
        }
        /// <summary>
        /// Writes and saves immediately. ExecuteSaveSettings writes it again, together with
        /// LowSpaceThreshold.
        /// </summary>
        public bool MonitorDiskSpace
        {
            get
            {
                return _monitorDiskSpace;
            }
            set
            {
                _monitorDiskSpace = value;
                NotifyPropertyChanged(nameof(MonitorDiskSpace));
                settings.MonitorDiskSpace = value;
                settings.Save();
            }
        }
        public int LowSpaceThreshold
        {
            get
            {
                return _lowSpaceMgb;
            }
            set
            {
                _lowSpaceMgb = value;
                NotifyPropertyChanged(nameof(LowSpaceThreshold));
            }
        }

        public List<GenericComboItem> ShutdownTypes
        {
            get
            {
                return _shutdownTypes;
            }
            set
            {
                _shutdownTypes = value;
                NotifyPropertyChanged(nameof(ShutdownTypes));
            }
        }

        public List<GenericComboItem> SchedulerTypes
        {
            get
            {
                return _schedulerTypes;
            }
            set
            {
                _schedulerTypes = value;
                NotifyPropertyChanged(nameof(SchedulerTypes));
            }
        }
        
        public string SubtitlesAlternativeLanguage
        {
            get
            {
                return _subtitlesAlternativeLanguage;
            }
            set
            {
                _subtitlesAlternativeLanguage = value;
                NotifyPropertyChanged(nameof(SubtitlesAlternativeLanguage));
            }
        }

        public string SubtitlesDownloadOption
        {
            get
            {
                return _subtitlesDownloadOption;
            }
            set
            {
                _subtitlesDownloadOption = value;
                NotifyPropertyChanged(nameof(SubtitlesDownloadOption));
            }
        }

        public List<GenericComboItem> SubtitlesDownloadOptions
        {
            get
            {
                return _subtitlesDownloadOptions;
            }
            set
            {
                _subtitlesDownloadOptions = value;
                NotifyPropertyChanged(nameof(SubtitlesDownloadOptions));
            }
        }

        public bool SubtitlesNotAvailableShowLanguages
        {
            get
            {
                return _subtitlesNotAvailableShowLanguages;
            }
            set
            {
                _subtitlesNotAvailableShowLanguages = value;
                NotifyPropertyChanged(nameof(SubtitlesNotAvailableShowLanguages));
            }
        }

        public string SubtitlesNotAvailableOption
        {
            get
            {
                return _subtitlesNotAvailableOption;
            }
            set
            {
                _subtitlesNotAvailableOption = value;
                NotifyPropertyChanged(nameof(SubtitlesNotAvailableOption));
            }
        }

        public bool SubtitlesNotAvailableOptionEnabled
        {
            get
            {
                return _subtitlesNotAvailableOptionEnabled;
            }
            set
            {
                _subtitlesNotAvailableOptionEnabled = value;
                NotifyPropertyChanged(nameof(SubtitlesNotAvailableOptionEnabled));
            }
        }

        public List<GenericComboItem> SubtitlesNotAvailableOptions
        {
            get
            {
                return _subtitlesNotAvailableOptions;
            }
            set
            {
                _subtitlesNotAvailableOptions = value;
                NotifyPropertyChanged(nameof(SubtitlesNotAvailableOptions));
            }
        }
        
        /// <summary>
        /// The reset goes through the SubtitlesNotAvailableOption property, so the view sees that
        /// change before this property's own notification.
        /// </summary>
        public string SubtitlesPreferredLanguage
        {
            get
            {
                return _subtitlesPreferredLanguage;
            }
            set
            {
                _subtitlesPreferredLanguage = value;

                // if blank we need to reset the last picker to default
                // (can't have settings picker open and >>none<< selected)
                if (String.IsNullOrEmpty(_subtitlesPreferredLanguage))
                {
                    SubtitlesNotAvailableOption = ((int)ApplicationSettings.NoPreferredLanguageOption.DoNotDownloadSubtitles).ToString();
                }

                NotifyPropertyChanged(nameof(SubtitlesPreferredLanguage));
            }
        }

        public string[] SupportedFileFormats
        {
            get
            {
                return _supportedFileFormats;
            }
            set
            {
                _supportedFileFormats = value;
                NotifyPropertyChanged(nameof(SupportedFileFormats));
            }
        }

        /// <summary>
        /// Mirrors UseProxy. The UseProxy setter raises both notifications so the test button
        /// follows the checkbox.
        /// </summary>
        public bool TestProxyEnabled
        {
            get
            {
                return UseProxy;
            }
        }

        public TwitterIntegrationOption TwitterIntegration
        {
            get
            {
                return integrationSettings.GetIntegrationOption<TwitterIntegrationOption>();
            }
            set
            {
                integrationSettings.SetIntegrationOption(value);
                NotifyPropertyChanged(nameof(TwitterIntegration));
            }
        }

        public bool UseProxy
        {
            get
            {
                return _useProxy;
            }
            set
            {
                _useProxy = value;
                NotifyPropertyChanged(nameof(UseProxy));
                NotifyPropertyChanged(nameof(TestProxyEnabled));
            }
        }

        public bool UseProxyOnlyWhenNecessary
        {
            get
            {
                return _useProxyOnlyWhenNecessary;
            }
            set
            {
                _useProxyOnlyWhenNecessary = value;
                NotifyPropertyChanged(nameof(UseProxyOnlyWhenNecessary));
            }
        }

        /// <summary>
        /// Choices for the video folder: My Videos, Downloads, a LastUsed entry seeded from the
        /// last favourite disk location, and a BrowseFolders entry whose null Code opens a dialog.
        /// </summary>
        public ObservableCollection<GenericComboItem> VideoFolders { get; private set; }

        public List<GenericComboItem> VideoQualities
        {
            get
            {
                return _videoQualities;
            }
            set
            {
                _videoQualities = value;
                NotifyPropertyChanged(nameof(VideoQualities));
            }
        }

        public YouTubeIntegrationOption YoutubeIntegration
        {
            get
            {
                return integrationSettings.GetIntegrationOption<YouTubeIntegrationOption>();
            }
            set
            {
                integrationSettings.SetIntegrationOption(value);
                NotifyPropertyChanged(nameof(YoutubeIntegration));
            }
        }

        /// <summary>
        /// The window passed to the constructor. It is used as the dialog owner, for confirmation
        /// messages and to reopen the connection settings after a failed proxy test.
        /// </summary>
        protected MainWindow MainWindow
        {
            get;
            set;
        }

        #endregion //Properties--

        #region Public Methods

        /// <summary>
        /// Only suppresses finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs when the settings tab changes. It logs into the YouTube integration when the
        /// Integration tab is chosen, and offers to save an edited feed when the RSS tab is left.
        /// </summary>
        public void ExecuteChangeWorkingArea(object parameter)
        {
            // Guards against re-entry while a login or a save prompt is still in progress.
            if (_changingWorkingArea)
                return;

            _changingWorkingArea = true;

            // Login is tried only when not logged in and the connection is ready. An exception
            // clears the guard and returns early, so the RSS check below is skipped in that case.
            if (SelectedWorkingArea == "Integration")
            {
                try
                {
                    if (!YoutubeIntegration.IsLoggedIn && YoutubeIntegration.IsConnectionReady)
                    {
                        YoutubeIntegration.LogIn();
                    }
                }
                catch
                {
                    _changingWorkingArea = false;
                    return;
                }
            }

            // The parameter must be the tab control's SelectionChangedEventArgs. Its RemovedItems
            // hold the tab being left.
            SelectionChangedEventArgs args = (SelectionChangedEventArgs)parameter;
            bool rssTabLeft = false;

            foreach (object removedItem in args.RemovedItems)
            {
                TabItem tab = removedItem as TabItem;
                if (tab != null && tab.Name == "tabRss")
                {
                    rssTabLeft = true;
                }
            }

            // Passing true makes an undo reselect the restored feed, so the RSS list keeps a
            // selection after leaving the tab.
            if (rssTabLeft)
            {
                HandleFeedChanged(true);
            }

            _changingWorkingArea = false;
        }

        /// <summary>
        /// Marks a mouse event as handled when it lands on a Sound that is only a group header, so
        /// header rows in the sound lists cannot be selected.
        /// </summary>
        public void ExecuteCheckIfGroupSelected(object param)
        {
            MouseButtonEventArgs args = param as MouseButtonEventArgs;
            if (args != null)
            {
                FrameworkElement element = args.OriginalSource as FrameworkElement;
                if (element != null)
                {
                    Sound sound = element.DataContext as Sound;
                    if (sound != null && sound.IsGroupName)
                    {
                        args.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// With a KeyEventArgs parameter only the Delete key acts. Any other parameter, including
        /// null, deletes at once. Only CustomProfiles changes; the manager's list is rebuilt on the
        /// next profile save.
        /// </summary>
        public void ExecuteDeleteActiveProfile(object parameter)
        {
            KeyEventArgs keyArgs = parameter as KeyEventArgs;
            if (keyArgs != null && keyArgs.Key != Key.Delete)
                return;

            if (SelectedCustomProfile != null)
            {
                CustomProfiles.Remove(SelectedCustomProfile);
            }
        }

        /// <summary>
        /// Shows the folder dialog owned by the application's main window. ShowDialog returns a
        /// nullable bool, and a cancelled dialog yields false and an empty output path.
        /// </summary>
        public bool GetFolderVista(string defaultLocation, out string output)
        {
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog()
            {
                Description = "Please select a folder.",
                UseDescriptionForTitle = true
            };

            Window owner = Window.GetWindow(Application.Current.MainWindow);
            bool selected = dialog.ShowDialog(owner).Value;
            output = selected ? dialog.SelectedPath : string.Empty;
            return selected;
        }

        /// <summary>
        /// Same effect as the SelectedProfile setter but without a change notification. The feed is
        /// marked unsaved so a prompt follows when the feed changes.
        /// </summary>
        public void SetOutputProfile(ProfileGroup group)
        {
            if (SelectedFeed != null)
            {
                SelectedFeed.ConversionProfileIdentity = group.Identity;
                SelectedFeed.IsSaved = false;
            }
        }

        /// <summary>
        /// Fills the selected feed's URL and name from outside. The URL goes through FeedUrl, so
        /// the feed is marked unsaved. The last feed in Feeds is then selected, which runs the save
        /// check and takes a new undo snapshot.
        /// </summary>
        public void SetPreData(string url, string title)
        {
            FeedUrl = url;
            SelectedFeed.Name = title;
            NotifyPropertyChanged(nameof(Feeds));
            SelectedFeed = Feeds[Feeds.Count - 1];
        }

        #endregion //Public Methods

        #region Private Methods---

        
        /// <summary>
        /// True while a folder setter is running a browse. All three folder setters check it and
        /// ignore assignments until it clears.
        /// </summary>
        bool _addFolderInProgress = false;
        private readonly IntegrationSettings integrationSettings = IntegrationSettings.Instance;
        /// <summary>
        /// Set by DoUndoSaveFeed while it swaps in a restored feed, so the SelectedFeed setter does
        /// not prompt to save during the swap.
        /// </summary>
        bool _preventSaveFeedNotification = false;
        private bool _changingWorkingArea = false;
        bool _downloadAutoSubtitles = false;
        /// <summary>
        /// A one-shot flag. CancelChangeLanguage sets it so that the next ExecuteChangeLanguage run
        /// does nothing and clears it.
        /// </summary>
        bool _cancelSelectedLanguage = false;
        Visibility _profileParametersVisibility = Visibility.Hidden;

        /// <summary>
        /// Finds the list item under a point. It hit-tests the ListBox, then walks up the visual
        /// tree until ItemContainerGenerator recognises an item container, returning that item or
        /// null when the walk reaches the ListBox itself.
        /// </summary>
        private static object GetDataFromListBox(ListBox source, Point point)
        {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                // ItemFromContainer returns UnsetValue for elements that are not item containers,
                // so the loop climbs one parent per pass, for example from a TextBlock through a
                // Border to the ListBoxItem.
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);
                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    // Reaching the ListBox means the point was on empty space or on the scroll
                    // area, not on an item.
                    if (element == source)
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs when the YouTube integration adds feeds. The editable list is rebuilt from
        /// FeedsManager, which replaces the current Feeds collection with fresh saved clones.
        /// </summary>
        private void _integrationOptionYouTube_FeedsAdded(object sender, EventArgs e)
        {
            FillFeeds();
        }

        /// <summary>
        /// Opens a folder dialog. A chosen path reuses the matching list item or becomes the
        /// LastUsed item; a cancelled dialog returns the first list item.
        /// </summary>
        private GenericComboItem AddNewFolder(string defaultFolder, IList<GenericComboItem> targetItemList)
        {
            string final = GetFolder(defaultFolder);
            
            if (!string.IsNullOrEmpty(final))
            {
                var item = targetItemList.FirstOrDefault(item1 => item1.Code == final);
                return item == null ? AddNewFolderItem(final, targetItemList) : item;
            }
            else
            {
                return targetItemList[0];
            }
        }

        /// <summary>
        /// Returns the item whose Code equals the path. Otherwise the path is written into the
        /// LastUsed item, which is returned. Lists without a LastUsed item, such as FlashFolders,
        /// get null back.
        /// </summary>
        private GenericComboItem AddNewFolderItem(string folderPath, IList<GenericComboItem> targetItemList)
        {
            var item = targetItemList.FirstOrDefault(x => x.Code == folderPath);

            if (item == null)
            {
                //look for lastused combo-item
                GenericComboItem lastUsedItem = targetItemList.FirstOrDefault(x => x.Id == "LastUsed");

                if (lastUsedItem != null)
                {
                    // The LastUsed item is reused rather than a new item being added, so each list
                    // keeps a fixed number of entries and only the latest custom path is listed.
                    lastUsedItem.Code = folderPath;
                }

                return lastUsedItem;
            }
            else
            {
                return item;
            }
        }

        /// <summary>
        /// Binds a checkbox one way to a text field's Text through Contains2BoolConverter with the
        /// tag as the converter parameter, updating as the text changes.
        /// </summary>
        private void BindFileFormatItem(CheckBox chkItem, string tag, FrameworkElement txtField)
        {
            Binding bindingOutputFileFormat = new Binding()
            {
                Source = txtField,
                Path = new PropertyPath("Text"),
                Converter = new Contains2BoolConverter(),
                ConverterParameter = tag,
                Mode = BindingMode.OneWay, 
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            chkItem.SetBinding(CheckBox.IsCheckedProperty, bindingOutputFileFormat);
        }

        /// <summary>
        /// Returns true for a blank path or an existing folder. For a missing folder it checks that
        /// the path is well formed, then asks whether to create it; only a yes creates the folder
        /// and returns true.
        /// </summary>
        private async Task<bool> CheckDirectory(string dir)
        {
            bool res = true;

            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            {
                string title = LocExtension.GetString("ApplicationName");

                try
                {
                    // Used only to validate the path. The FileInfo constructor throws on a
                    // malformed path, such as one with illegal characters, and that exception is
                    // reported and turns the result to false.
                    var tmp = new FileInfo(dir);
                }
                catch (Exception ex)
                {
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"SettingsViewModel.CheckDirectory: {ex.Message}");
                    await UIHelper.ShowNotificationMessage(dir + "\r\n" + ex.Message, null, null);
                    res = false;
                }

                if (res)
                {
                    DialogResult dialogRes = await UIHelper.ShowConfirmationMessage(string.Format(LocExtension.GetString("SpecifiedPathNotExists"), dir) + "\r\n" + LocExtension.GetString("CreateNewFolder"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"), null, null);

                    if (dialogRes == DialogResult.Positive)
                    {
                        res = true;
                        // Directory.CreateDirectory also creates any missing parent folders along
                        // the path.
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    else
                    {
                        res = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// A null feed counts as saved, so having no selection never triggers a save prompt.
        /// </summary>
        private bool CheckFeedSaved(FeedDescription feed)
        {
            return feed == null || feed.IsSaved;
        }

        /// <summary>
        /// Toggles one placeholder in the global format. If the placeholder text is absent, its
        /// template is appended; otherwise both the spaced and the trimmed forms are removed. For
        /// example, with format "%title% %res%", choosing %res% removes " %res%" and leaves
        /// "%title%".
        /// </summary>
        private void ProcessOutputFileFormatSelection(OutputFileFormatViewModel fileFormatViewModel)
        {
            if (!SelectedOutputFileFormat.Contains(fileFormatViewModel.FormatTemplate.Trim()))
            {
                // Templates already start with a space, so appending to a non-empty format adds
                // two spaces. For example "%title%" plus " %res%" becomes "%title%  %res%".
                string addition = string.IsNullOrEmpty(_selectedOutputFileFormat) ? fileFormatViewModel.FormatTemplate : " " + fileFormatViewModel.FormatTemplate;
                SelectedOutputFileFormat += addition;
            }
            else
            {
                SelectedOutputFileFormat = SelectedOutputFileFormat.Replace(fileFormatViewModel.FormatTemplate, string.Empty).Replace(fileFormatViewModel.FormatTemplate.Trim(), string.Empty);
            }

            // The item is unselected again, so the list acts as a set of triggers rather than
            // keeping a checked state.
            fileFormatViewModel.IsSelected = false;
        }

        /// <summary>
        /// Removes the selected feed from the editable list only, and only when the RemoveRss
        /// function is available. FeedsManager is not touched here.
        /// </summary>
        private void DeleteFeedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.RemoveRss))
            {
                if (_feeds.Count > 0 && SelectedFeed != null)
                {
                    Feeds.Remove(SelectedFeed);
                }
            }
        }

        /// <summary>
        /// Refreshes the Feeds binding and the YouTube integration's button state once the removal
        /// has finished.
        /// </summary>
        private void DeleteFeedWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NotifyPropertyChanged(nameof(Feeds));

            if (YoutubeIntegration != null)
            {
                YoutubeIntegration.UpdateButtonsState();
            }
        }

        /// <summary>
        /// Rolls back the selected feed's edits. A feed that FeedsManager does not know is removed
        /// from the list. A known feed is replaced in place by a fresh saved clone of the manager's
        /// copy, optionally selecting it again.
        /// </summary>
        private void DoUndoSaveFeed(FeedDescription feed, bool restorePrevSelection)
        {
            if (EnableFeedUndo)
            {
                if (SelectedFeed != null)
                {
                    //look for clean feed description
                    var availableFeed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == SelectedFeed.Id);

                    // There is no stored copy, so the feed was never saved. It is dropped and the
                    // last remaining feed, or null, becomes selected.
                    if (availableFeed == null)
                    {
                        Feeds.Remove(SelectedFeed);
                        SelectedFeed = Feeds.LastOrDefault();
                    }
                    else
                    {
                        FeedDescription fd;

                        if (SelectedFeed != null)
                        {
                            // Looks the feed up again by Id to find its index, in case the list
                            // holds a different object for it than SelectedFeed.
                            var dirtyFeed = Feeds.FirstOrDefault(f => f.Id == SelectedFeed.Id);
                            int selectedIndex;

                            if (dirtyFeed != null)
                            {
                                selectedIndex = Feeds.IndexOf(dirtyFeed);
                            }
                            else
                            {
                                selectedIndex = Feeds.IndexOf(SelectedFeed);
                            }

                            if (selectedIndex >= 0)
                            {
                                try
                                {
                                    fd = (FeedDescription)availableFeed.Clone();
                                    fd.IsSaved = true;
                                    // Replacing a list item can push a new selection back through
                                    // the binding. The flag keeps that from starting another save
                                    // prompt until the finally block clears it.
                                    _preventSaveFeedNotification = true;
                                    Feeds[selectedIndex] = fd;

                                    if (restorePrevSelection)
                                    {
                                        // Only when asked to restore the selection is the clean
                                        // clone selected, which also takes a new undo snapshot.
                                        SelectedFeed = fd;
                                    }
                                }
                                finally
                                {
                                    _preventSaveFeedNotification = false;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the stored plan list with a copy of the current SchedulePlans and saves it. The
        /// plan change handler calls this for every edit.
        /// </summary>
        private void ExecuteSaveScheduleCommand(object param)
        {
            settings.SchedulePlans = new SerializableList<SchedulePlan>(SchedulePlans);

            settings.Save();
        }

        /// <summary>
        /// Opens the advanced settings dialog for the selected profile. On confirmation the codec,
        /// size, filter and audio values are copied back, the profiles are saved and the window is
        /// closed.
        /// </summary>
        private void ExecuteOpenOutputAdvancedCommand(object param)
        {
            if (SelectedCustomProfile == null)
                return;

            WindowAdvancedProfile f = new WindowAdvancedProfile(SelectedCustomProfile) { Owner = MainWindow };
            f.ShowDialog();

            var dataContext = f.DataContext as AdvancedProfileModel;
            // A dialog that was not confirmed leaves the profile untouched.
            if (!dataContext.DialogResult)
                return;

            SelectedCustomProfile.VideoCodec = dataContext.VideoCodec;
            SelectedCustomProfile.VideoBitrate = Convert.ToInt32(dataContext.VideoBitrate);

            SelectedCustomProfile.Width = dataContext.VideoSizeWidth;
            SelectedCustomProfile.Height = dataContext.VideoSizeHeight;
            
            SelectedCustomProfile.IgnoreAspectRatio = dataContext.IgnoreAspectRatio;
            SelectedCustomProfile.TwoPassEncoding = dataContext.TwoPassEncoding;
            SelectedCustomProfile.Deinterlace = dataContext.Deinterlace;
            SelectedCustomProfile.UseMotionEstimation = dataContext.MotionEstimation;

            SelectedCustomProfile.AudioCodec = dataContext.AudioCodec;
            SelectedCustomProfile.AudioBitrate = Convert.ToInt32(dataContext.AudioBitrate);
            SelectedCustomProfile.AudioSampleRate = Convert.ToInt32(dataContext.AudioSampleRate);

            // With custom volume off, the level is set to 0 regardless of the value in the dialog.
            if (dataContext.CustomVolumeLevel)
            {
                SelectedCustomProfile.VolumeLevel = dataContext.VolumeLevel;
            }
            else
            {
                SelectedCustomProfile.VolumeLevel = 0;
            }

            SelectedCustomProfile.NormalizeAudioVolume = dataContext.NormalizeAudio;

            // Profiles are saved before the dialog window is closed.
            ConversionProfileManager.Instance.SaveProfiles();
            f.Close();
        }

        /// <summary>
        /// Adds a default plan when the TimeScheduleChange function is available. It is stored in
        /// settings, saved, added to the bound list and then selected.
        /// </summary>
        private void ExecuteAddScheduleCommand(object param)
        {
            if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.TimeScheduleChange))
                return;

            // A GUID with the dashes removed and upper-cased, 32 hex characters, for example
            // "3F2504E04F8911D39A0C0305E82C3301".
            string id = Guid.NewGuid().ToString().Replace("-", string.Empty).ToUpper();

            SchedulePlan plan = new SchedulePlan(id)
            {
                Name = LocExtension.GetString("DefaultSchedulePlanName"),
                Type = ShedulerType.DownloadScheduler,
                Enabled = true
            };

            // The default window is 02:00 to 05:00 on today's date.
            DateTime startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
            DateTime endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 5, 0, 0);

            plan.SchedulerStartTime = startDate;
            plan.SchedulerEndTime = endDate;

            // Day slots 1 to 5 are switched on and slots 0 and 6 off.
            plan.ActiveDays[0] = false;
            plan.ActiveDays[1] = true;
            plan.ActiveDays[2] = true;
            plan.ActiveDays[3] = true;
            plan.ActiveDays[4] = true;
            plan.ActiveDays[5] = true;
            plan.ActiveDays[6] = false;

            settings.SchedulePlans.Add(plan);
            settings.Save();

            SchedulePlans.Add(plan);

            // Selecting the new plan attaches the change handler, so edits to it are saved from
            // then on.
            SelectedPlan = plan;
        }

        private void ExecuteChangeFeedSelection(object param)
        {
            if (SelectedFeed != null)
            {
            }
        }

        /// <summary>
        /// Writes the flash folder into settings and saves at once.
        /// </summary>
        private void ExecuteChangeFolderForFlashFiles(object param)
        {
            ApplicationSettings.Instance.DefaultFlashDirectory = FolderForFlashFiles;
            ApplicationSettings.Instance.Save();
        }

        /// <summary>
        /// Warns when the music folder equals the flash folder but saves it anyway after the
        /// message.
        /// </summary>
        private async void ExecuteChangeFolderForMusicFiles(object param)
        {
            if (FolderForMusicFiles == FolderForFlashFiles && !string.IsNullOrEmpty(FolderForMusicFiles))
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("SameFoldersWarning"), null, null);
            }

            ApplicationSettings.Instance.DefaultMusicDirectory = FolderForMusicFiles;
            ApplicationSettings.Instance.Save();
        }

        /// <summary>
        /// Warns when the video folder equals the flash folder, then saves it as DefaultDirectory
        /// regardless.
        /// </summary>
        private async void ExecuteChangeFolderForVideoFiles(object parameter)
        {
            if (FolderForVideoFiles == FolderForFlashFiles && !string.IsNullOrEmpty(FolderForVideoFiles))
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("SameFoldersWarning"), null, null);
            }

            ApplicationSettings.Instance.DefaultDirectory = FolderForVideoFiles;
            ApplicationSettings.Instance.Save();
        }

        /// <summary>
        /// Applies the selected language to the UI, stores and saves it, then raises
        /// LanguageChanged. After CancelChangeLanguage it skips one run instead and clears the
        /// flag.
        /// </summary>
        private void ExecuteChangeLanguage(object parameter)
        {
            if (!_cancelSelectedLanguage)
            {
                // An empty code, which is the automatic entry, falls back to the installed UI
                // culture. Any other code is turned into a CultureInfo, which throws for names it
                // does not recognise.
                LocalizationManager.UICulture = string.IsNullOrEmpty(SelectedLanguage) ? CultureInfo.InstalledUICulture : new CultureInfo(SelectedLanguage);

                settings.Language = SelectedLanguage;
                settings.Save();

                LanguageChanged?.Invoke(this, new EventArgs());
            }
            else _cancelSelectedLanguage = false;
        }

        /// <summary>
        /// Same culture change and save as ExecuteChangeLanguage, but it ignores the cancel flag
        /// and raises no LanguageChanged event.
        /// </summary>
        public void SaveChangeLanguage()
        {
            LocalizationManager.UICulture = string.IsNullOrEmpty(SelectedLanguage) ? CultureInfo.InstalledUICulture : new CultureInfo(SelectedLanguage);

            settings.Language = SelectedLanguage;
            settings.Save();
        }
        /// <summary>
        /// Restores the given language to the UI and settings. It sets the one-shot flag first, so
        /// the ChangeLanguage run that follows the SelectedLanguage change is skipped.
        /// </summary>
        public void CancelChangeLanguage(string lastSelectedLanguage)
        {
            _cancelSelectedLanguage = true;
            LocalizationManager.UICulture = string.IsNullOrEmpty(lastSelectedLanguage) ? CultureInfo.InstalledUICulture : new CultureInfo(lastSelectedLanguage);

            settings.Language = lastSelectedLanguage;
            settings.Save();
            SelectedLanguage = lastSelectedLanguage;
        }
        /// <summary>
        /// Enables or disables the subtitle language combo boxes, found by name in the window
        /// passed in, to match the download option. Any failure, such as a parameter that is not a
        /// Window, is only logged.
        /// </summary>
        private void ExecuteChangeSubtitlesDownloadOption(object param)
        {
            try
            {
                Window window = param as Window;
                ComboBox ccComboBox = window.FindName("cmbDownloadCC") as ComboBox;
                ComboBox ccLanuageComboBox = window.FindName("cbLanguageCC") as ComboBox;
                ComboBox ccLanuageAltComboBox = window.FindName("cbLanguageCCAlt") as ComboBox;
                ComboBox ccLanuageNAComboBox = window.FindName("cbLanguageCCNA") as ComboBox;
                switch (SubtitlesDownloadOption)
                {
                    // Codes "0" and "1" enable the language pickers. When the preferred language
                    // is an empty string, the not-available option is forced to "1" and its picker
                    // disabled.
                    case "0":
                    case "1":
                        ccLanuageComboBox.IsEnabled = true;
                        ccLanuageAltComboBox.IsEnabled = true;
                        ccLanuageNAComboBox.IsEnabled = true;
                        if (SubtitlesPreferredLanguage == string.Empty)
                        {
                            SubtitlesNotAvailableOption = "1";
                            ccLanuageNAComboBox.IsEnabled = false;
                        }
                        break;
                    // Code "2" turns subtitles off. Clearing the preferred language through its
                    // setter first resets the not-available option, which is then set to "0"
                    // explicitly.
                    case "2":
                        SubtitlesPreferredLanguage = string.Empty;
                        ccLanuageComboBox.IsEnabled = false;
                        ccLanuageAltComboBox.IsEnabled = false;
                        SubtitlesNotAvailableOption = "0";
                        ccLanuageNAComboBox.IsEnabled = false;
                        break;
                }

                // The combo boxes were changed directly, so this notification is raised to let the
                // bound enable state re-read.
                NotifyPropertyChanged(nameof(SubtitlesNotAvailableOptionEnabled));
            }
            catch(Exception ex)
            {
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"SettingsViewModel.ExecuteChangeSubtitlesDownloadOption: {ex.Message}");
            }
           
        }

        /// <summary>
        /// Clears the video cache. With tasks active it asks first: a yes suspends the task
        /// manager, stops active tasks, clears and resumes, while the other callback clears without
        /// stopping tasks.
        /// </summary>
        private async void ExecuteClearCache(object param)
        {
            TaskManager manager = TaskManager.Instance;

            if (manager.IsActive)
            {
                await UIHelper.ShowConfirmationMessage("Active downloads ongoing. Do you want to continue?", (MessageWindowViewModel mwvm) =>
                {
                    manager.Suspend();
                    manager.StopAllActiveTasks(false);
                    VideoCache.Instance.ClearCache();
                    manager.Resume();
                }, (MessageWindowViewModel mwvm) =>
                {
                    VideoCache.Instance.ClearCache();
                }, false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"), null);
            }
            else
            {
                VideoCache.Instance.ClearCache();
            }
        }

        /// <summary>
        /// Clones the selected profile under a unique name and inserts it right after the original,
        /// selecting it, when custom profile management is available.
        /// </summary>
        private void ExecuteCopyProfile(object parameter)
        {
            if (SelectedCustomProfile == null)
                return;

            var newProfile = (VideoConversionProfile)SelectedCustomProfile.Clone();
            var baseName = $"{newProfile.Name} {LocExtension.GetString("Copy")}";
            var finalName = baseName;
            int cnt = 1;
            // Appends a counter until neither the manager nor CustomProfiles has the name. For
            // example, if "Mine Copy" is taken, "Mine Copy (1)" is tried, then "Mine Copy (2)".
            while (ConversionProfileManager.Instance.Find(finalName) != null || (CustomProfiles.FirstOrDefault(p => p.Name == finalName)) != null)
            {
                finalName = $"{baseName} ({cnt})";
                cnt++;
            }

            newProfile.Name = finalName;

            // The availability check comes after naming, so without the function the copy is built
            // and then discarded.
            if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.CustomProfileMgmt))
            {
                // Finds the original's position by reference, so the copy lands directly below it
                // in the list.
                var target = CustomProfiles.Select((Value, Index) => new { Value, Index })
                    .Single(p => p.Value == SelectedCustomProfile);

                CustomProfiles.Insert(target.Index + 1, newProfile);
                SelectedCustomProfile = CustomProfiles[target.Index + 1];
            }
        }

        /// <summary>
        /// Adds a new unsaved-looking feed with default values and selects it. On the free version
        /// a plus-features prompt comes first, and the auto-download feed count is checked against
        /// the Auto_DL_3plus function.
        /// </summary>
        private async void ExecuteCreateNewFeed(object param)
        {
            DialogResult result;
            if (FunctionalityManagementCore.Instance.Version == ApplicationVersion.Free && !FunctionalityManagementCore.Instance.DowngradeMessageShown)
            {
                result = await UIHelper.ShowPlusFeaturesWarning(PlusFeatureWarnings.ForPremiumVersion, null);
                switch (result)
                {
                    // A positive answer opens registration on the main window and ends the
                    // command. A negative answer opens the features page in the browser and
                    // carries on.
                    case DialogResult.Positive:
                        {
                            var mainWindow = (MainWindow)((App)Application.Current).MainWindow;
                            if (mainWindow != null)
                            {
                                mainWindow.Register();
                                return;
                            }
                            break;
                        }
                    case DialogResult.Negative:
                        {
                            Process.Start("https://product.example/features");
                            break;
                        }
                }
            }

            // The flag is cleared on every path that reaches this line, so the prompt can appear
            // again next time.
            FunctionalityManagementCore.Instance.DowngradeMessageShown = false;
            if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.RemoveRss, false))
            {
                var autoFeeds = Feeds.Where(f => f.AutoDownload).ToList();

                // With three or more auto-download feeds already in the list, adding one needs the
                // Auto_DL_3plus function; without it nothing is added.
                if (autoFeeds.Count >= 3)
                {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Auto_DL_3plus, false))
                        return;
                }

                string conversionProfileIdentity = "VideoOptionOriginal";

                
                // New feeds start with the original-format profile and the stored output format,
                // or "%title% %brand%" when none is stored.
                FeedDescription newFeed = new FeedDescription()
                {
                    Name = LocExtension.GetString("DefaultFeedName"),
                    AutoDownload = false,
                    ConversionProfileIdentity = conversionProfileIdentity,
                    DownloadFileNameFormat = string.IsNullOrEmpty(settings.OutputFileFormat) ? "%title% %brand%" : settings.OutputFileFormat
                };
                
                Feeds.Add(newFeed);

                NotifyPropertyChanged(nameof(Feeds));
                
                // Selecting the new feed first offers to save edits of the previously selected
                // feed.
                SelectedFeed = Feeds[Feeds.Count - 1];
                // Marked saved although FeedsManager does not hold it yet. ExecuteSaveFeed decides
                // new versus existing by Id lookup in FeedsManager, not by this flag.
                SelectedFeed.IsSaved = true;
                // Both assignments set the file name format to "%title% %brand%", replacing the
                // format from the initializer. The second also refreshes the preview.
                SelectedFeed.DownloadFileNameFormat = "%title% %brand%";
                SelectedOutputFeedFileFormat = "%title% %brand%";
            }
        }

        /// <summary>
        /// Deletion itself is left to whoever handles DeleteActiveFeedRequest.
        /// </summary>
        private void ExecuteDeleteActiveFeed(object parameter)
        {
            DeleteActiveFeedRequest?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// When the selected profile has no matching converter option, one of each kind is created:
        /// generic, PC, TV, 3GP and GIF. They are added to the device list and published through
        /// TargetDevices.
        /// </summary>
        private void ExecuteLoadConverterOptions(object param)
        {
            if (CurrentConverterOption == null)
            {
                if (_targetDevices == null)
                {
                    _targetDevices = new List<UI.VideoConversion.ConverterOptions>();
                }

                UI.VideoConversion.ConverterOptions conv;

                conv = new UI.VideoConversion.ConverterOptions();
                InitConverterOption(conv);

                conv = new ConverterOptionsPC();
                InitConverterOption(conv);

                conv = new ConverterOptionsTV();
                InitConverterOption(conv);

                conv = new ConverterOptions3GP();
                InitConverterOption(conv);

                conv = new ConverterOptionsGif();
                InitConverterOption(conv);

                TargetDevices = _targetDevices;
            }
        }

        /// <summary>
        /// Adds a PC profile with a fresh GUID identity when custom profile management is available
        /// and selects it. The setter then defaults its quality and file location.
        /// </summary>
        private void ExecuteNewProfile(object parameter)
        {
            if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.CustomProfileMgmt))
            {
                CustomProfiles.Add(new VideoConversionProfile()
                {
                    Name = LocExtension.GetString("DefaultProfileName"),
                    Identity = Guid.NewGuid().ToString(),
                    TargetDevice = VideoConversionProfile.TargetDevices.PC
                });
                SelectedCustomProfile = CustomProfiles[CustomProfiles.Count - 1];
            }
        }

        /// <summary>
        /// The delete entry in the profile menu is hidden for built-in profiles and shown for
        /// custom ones.
        /// </summary>
        private void ExecuteOpenProfileMenu(object parameter)
        {
            DeleteProfileVisibility = ConversionProfileManager.Instance.DefaultProfiles.Contains(SelectedCustomProfile) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ExecutePlaySound(object param)
        {
            if (param is Sound)
            {
                (param as Sound).Play();
            }
        }

        /// <summary>
        /// Selects the profile under the mouse, then starts a move drag with it.
        /// DragDrop.DoDragDrop blocks until the drop finishes.
        /// </summary>
        private void ExecuteProfilesDragDrop(object param)
        {
            ListBox listBox = (ListBox)param;
            object objToDrag = GetDataFromListBox(listBox, Mouse.GetPosition(listBox));
            if (objToDrag != null)
            {
                if (objToDrag is VideoConversionProfile)
                {
                    SelectedCustomProfile = objToDrag as VideoConversionProfile;
                }

                DragDrop.DoDragDrop(listBox, objToDrag, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// After confirmation the plan is removed from settings by PlanId and saved, then removed
        /// from the bound list, and the first remaining plan is selected.
        /// </summary>
        private async void ExecuteRemoveScheduleCommand(object param)
        {
            if(SelectedPlan!=null)
                await MainWindow.ShowConfirmationMessage(LocExtension.GetString("RemoveScheduleConfirmation"),
                    (MessageWindowViewModel messageWindowViewModel) =>
                    {
                        // Matched by PlanId rather than by reference, since the stored list and
                        // the bound list can hold different objects.
                        var item = settings.SchedulePlans.FirstOrDefault(p => p.PlanId == SelectedPlan.PlanId);
                        if (item != null)
                        {
                            settings.SchedulePlans.Remove(item);
                            settings.Save();
                        }

                        try
                        {
                            SchedulePlans.Remove(SelectedPlan);
                            if (SchedulePlans != null && SchedulePlans.Count > 0)
                            {
                                SelectedPlan = SchedulePlans[0];
                            }
                        }
                        catch { }
                    });
        }

        /// <summary>
        /// Validates and stores the selected feed. A feed already in FeedsManager is replaced at
        /// its index after a chain of checks; a new feed only passes the plan and auto-download
        /// gates before being appended. FeedsManager is then saved.
        /// </summary>
        private async void ExecuteSaveFeed(object param)
        {
            var oldFeed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault(f => f.Id == SelectedFeed.Id);

            if (oldFeed != null)
            {
                // A missing folder must be created or the save is abandoned.
                if (!await CheckDirectory(SelectedFeed.DefaultLocation))
                    return;

                if (SelectedFeed.Location == null)
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("UrlParamRequired"), null, null);
                    return;
                }

                if (!Regex.IsMatch(SelectedFeed.Location.URL, urlExp))
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidRssURL"), null, null);
                    return;
                }

                if (string.IsNullOrEmpty(SelectedFeed.ConversionProfileIdentity))
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("NoConversionProfileSpecified"), null, null);
                    return;
                }

                // An empty download folder is filled with the default directory and the save stops
                // with a notice, so the user saves again after reviewing it.
                if (string.IsNullOrEmpty(SelectedFeed.DefaultLocation))
                {
                    SelectedFeed.DefaultLocation = ApplicationSettings.Instance.DefaultDirectory;
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("SelectedFeedDefaultFolderNotification"), null, null);
                    return;
                }

                //Not satisfactory since it does not clean the text field but is enough protection 
                if (!ValidateFeed(SelectedFeed))
                {
                    await UIHelper.ShowNotificationMessage(string.Format(LocExtension.GetString("FeedInvalid"), SelectedFeed.Name), null, null);
                    return;
                }

                // On the free version this gate applies only to auto-download feeds and only when
                // the downgrade message has not been shown.
                if (FunctionalityManagementCore.Instance.Version == ApplicationVersion.Free && SelectedFeed.AutoDownload && !FunctionalityManagementCore.Instance.DowngradeMessageShown)
                {
                    DialogResult result = await UIHelper.ShowPlusFeaturesWarning(PlusFeatureWarnings.ForPremiumVersion, null);
                    switch (result)
                    {
                        case DialogResult.Positive:
                            {
                                var mainWindow = (MainWindow)((App)Application.Current).MainWindow;
                                if (mainWindow != null)
                                {
                                    mainWindow.Register();
                                    return;
                                }
                                break;
                            }
                        case DialogResult.Negative:
                            {
                                Process.Start("https://product.example/features");
                                break;
                            }
                    }

                    FunctionalityManagementCore.Instance.DowngradeMessageShown = false;

                    var autoFeeds = Feeds.Where(f=>f.AutoDownload).ToList();

                    // The count covers every auto-download feed in the editable list. For example
                    // four such feeds need the Auto_DL_3plus function here, where three pass.
                    if (autoFeeds != null && autoFeeds.Count >= 4)
                    {
                        if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Auto_DL_3plus, false))
                            return;
                    }
                }

                // The feed is marked saved before it is cloned, so the stored copy is also saved.
                SelectedFeed.IsSaved = true;

                var index = FeedsManager.Instance.FeedDescriptions.IndexOf(oldFeed);
                // Replaces the stored entry at the same index, keeping the manager's order.
                FeedsManager.Instance.FeedDescriptions[index] = (FeedDescription)SelectedFeed.Clone();
            }
            else
            {
                // New feed branch: the plus-features prompt is shown to free users whether or not
                // the feed auto-downloads.
                if (FunctionalityManagementCore.Instance.Version == ApplicationVersion.Free && !FunctionalityManagementCore.Instance.DowngradeMessageShown)
                {
                    DialogResult result = await UIHelper.ShowPlusFeaturesWarning(PlusFeatureWarnings.ForPremiumVersion, null);
                    switch (result)
                    {
                        case DialogResult.Positive:
                            {
                                var mainWindow = (MainWindow)((App)Application.Current).MainWindow;
                                if (mainWindow != null)
                                {
                                    mainWindow.Register();
                                    return;
                                }
                                break;
                            }
                        case DialogResult.Negative:
                            {
                                Process.Start("https://product.example/features");
                                break;
                            }
                    }
                }

                FunctionalityManagementCore.Instance.DowngradeMessageShown = false;

                var autoFeeds = Feeds.Where(f => f.AutoDownload).ToList();

                // For a new feed the threshold is three auto-download feeds rather than four.
                if (autoFeeds != null && autoFeeds.Count >= 3)
                {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.Auto_DL_3plus, false))
                        return;
                }

                SelectedFeed.IsSaved = true;

                FeedsManager.Instance.FeedDescriptions.Add((FeedDescription)SelectedFeed.Clone());
            }

            // Persists FeedsManager after either branch has updated it.
            SyncronizeFeedsToSource();
        }

        /// <summary>
        /// Rebuilds the manager's profile list as all custom profiles followed by the default ones,
        /// then saves it. Any edit to the selected profile calls this through its change handler.
        /// </summary>
        private void ExecuteSaveSelectedCustomProfile(object param)
        {
            if (SelectedCustomProfile == null)
                return;

            ConversionProfileManager.Instance.Profiles.Clear();

            ConversionProfileManager.Instance.Profiles.Add(CustomProfiles);

            ConversionProfileManager.Instance.Profiles.Add(ConversionProfileManager.Instance.DefaultProfiles);
            ConversionProfileManager.Instance.SaveProfiles();
        }

        /// <summary>
        /// With a proxy enabled, the proxy is tested first: success saves it, failure reopens the
        /// connection settings. With no proxy the values are saved directly.
        /// </summary>
        public async void AutoSaveProxySettings()
        {
            if(UseProxy)
            {
                var success = await TestProxyAuto();
                if (success)
                {
                    ExecuteSaveProxyCommand(null);
                }
                else
                {
                    if (MainWindow != null)
                    {
                        MainWindow.OpenSettingsConnections();
                    }
                }
            }
            else
                ExecuteSaveProxyCommand(null);
        }        

        /// <summary>
        /// Copies the proxy fields only when at least one differs from the stored values, then
        /// always saves. NotifyProxySettingsChanged runs after all fields are written.
        /// </summary>
        private void ExecuteSaveProxyCommand(object param)
        {
            if (ProxyAddress != settings.HttpProxy
                || ProxyPort != settings.HttpPort
                || ProxyUser != settings.ProxyUser
                || ProxyPassword != settings.ProxyPassword
                || UseProxy != settings.HttpProxyUse)
            {
                int proxyPort;
                // The port is kept only if it parses as an integer. For example "8080" is stored
                // and "80a" becomes null.
                settings.HttpPort = int.TryParse(ProxyPort, out proxyPort) ? ProxyPort : null;
                settings.HttpProxyUse = UseProxy;
                settings.HttpProxyUseOnlyWhenNecessary = UseProxyOnlyWhenNecessary;
                settings.HttpProxy = ProxyAddress;
                settings.ProxyUser = ProxyUser;
                settings.ProxyPassword = ProxyPassword;
                settings.NotifyProxySettingsChanged();
            }

            settings.Save();
        }


        /// <summary>
        /// Collects messages without changing anything and returns true only when there are none.
        /// Folder comparisons are exact string matches, so two null folders count as equal.
        /// Concurrent conversions may be empty, which counts as 1, or 1 to 5. Non-numeric text is
        /// reported as invalid. The cache size must parse as a long.
        /// </summary>
        public bool ValidateSettings(out List<string> validationErrors)
        {
            validationErrors = new List<string>();

            if (FolderForMusicFiles == FolderForFlashFiles)
            {
                validationErrors.Add(LocExtension.GetString("AutoandDefaultDirectoryWarningMessage"));
            }

            if (FolderForVideoFiles == FolderForFlashFiles)
            {
                validationErrors.Add(LocExtension.GetString("AutoandDefaultMusicDirectoryWarningMessage"));
            }

            int concurrentConversions = DefaultConcurentConversions;
            if (!string.IsNullOrEmpty(ConcurrentConversions) && !int.TryParse(ConcurrentConversions, out concurrentConversions))
            {
                // A failed TryParse already leaves 0, but the explicit Min - 1 makes sure the
                // range check below reports it.
                concurrentConversions = MinConcurentConversions - 1;
            }

            if (concurrentConversions < MinConcurentConversions || concurrentConversions > MaxConcurentConversions)
            {
                validationErrors.Add(LocExtension.GetString("InvalidSettingsValue"));
            }

            // The check reads the stored DefaultDirectory, not the pending FolderForVideoFiles.
            if (ShowSaveConfirmation && string.IsNullOrEmpty(settings.DefaultDirectory))
            {
                validationErrors.Add(string.Format(LocExtension.GetString("FlashDefaultFolderRequired"), LocExtension.GetString("ShowSaveConfirmation"), LocExtension.GetString("UseDefaultDirectory")));
            }

            long cacheFolderSize;

            if (!long.TryParse(CacheFolderSize, out cacheFolderSize))
            {
                validationErrors.Add(LocExtension.GetString("InvalidMaxCacheFolderSize"));
            }

            return validationErrors.Count == 0;
        }

        /// <summary>
        /// Copies every pending value into settings, checks the three folders, rebuilds the profile
        /// lists and favourites, then saves settings and profiles and logs a confirmation.
        /// Exceptions are logged and shown as a message.
        /// </summary>
        private async void ExecuteSaveSettings(object param)
        {
            try
            {
                if (SelectedCustomProfile != null)
                { 
                    // A custom profile with a blank name gets a fixed default name before the
                    // profiles are saved.
                    if (string.IsNullOrEmpty(SelectedCustomProfile.Name)) SelectedCustomProfile.Name = "New output profile";
                }
                // The subtitle, clipboard and acceleration values below are written before the
                // folder checks. If a check fails, the method returns without Save, but those
                // values stay in the in-memory settings.
                settings.SchedulePlans = new SerializableList<SchedulePlan>(SchedulePlans);

                settings.MonitorClipboard = MonitorClipboard;
                settings.CCPreferredLanguage = SubtitlesPreferredLanguage;
                settings.CCAlternativeLanguage = SubtitlesAlternativeLanguage;
                settings.CCNoPreferredLanguage = SubtitlesNotAvailableShowLanguages ? ApplicationSettings.NoPreferredLanguageOption.ShowSubtitleLanguages : ApplicationSettings.NoPreferredLanguageOption.DoNotDownloadSubtitles;
                // Convert.ToInt16 of a null string gives 0, so a disabled option maps to enum
                // value 0.
                settings.AutoDownloadSubtitles = (ApplicationSettings.AutoDownloadSubtitlesOption)((int)Convert.ToInt16(AutoSubtitlesOption));
                settings.EnableHardwareAcceleration = EnableHardwareAcceleration;
                settings.EnableSoundNotifications = SoundNotifications;

                settings.DownloadClosedCaptions = (ApplicationSettings.DownloadCCChoice)((int)Convert.ToInt16(SubtitlesDownloadOption));

                // Folders are checked in this order: video, flash, music. The first one refused or
                // invalid stops the whole save.
                if (!await CheckDirectory(FolderForVideoFiles))
                    return;

                if (!await CheckDirectory(FolderForFlashFiles))
                    return;

                if (!await CheckDirectory(FolderForMusicFiles))
                    return;

                settings.DownloadAutoSubtitles = DownloadAutoSubtitles;

                settings.DefaultDirectory = FolderForVideoFiles;
                settings.DefaultMusicDirectory = FolderForMusicFiles;
                settings.DefaultFlashDirectory = FolderForFlashFiles;

                //add automatic directory to last used history
                var lastVideoFolder = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().FirstOrDefault();
                // The reversed list's first element is the last favourite location. The current
                // video folder is appended only when that entry exists on disk and differs from
                // it.
                if (lastVideoFolder != null && Directory.Exists(lastVideoFolder) && lastVideoFolder != FolderForVideoFiles)
                {
                    ApplicationSettings.Instance.FavoriteDiskLocations.Add(FolderForVideoFiles);
                }

                var lastAudioFolder = ApplicationSettings.Instance.FavoriteAudioDiskLocations.Reverse().FirstOrDefault();
                if (lastAudioFolder != null && Directory.Exists(lastAudioFolder) && lastAudioFolder != FolderForMusicFiles)
                {
                    ApplicationSettings.Instance.FavoriteAudioDiskLocations.Add(FolderForMusicFiles);
                }

                // The flash folder is stored both as DefaultFlashDirectory and as
                // AutomaticDirectory.
                settings.AutomaticDirectory = FolderForFlashFiles;

                // Same proxy update as ExecuteSaveProxyCommand, but without its own save; the save
                // at the end covers it.
                if (ProxyAddress != settings.HttpProxy
                    || ProxyPort != settings.HttpPort
                    || ProxyUser != settings.ProxyUser
                    || ProxyPassword != settings.ProxyPassword
                    || UseProxy != settings.HttpProxyUse)
                {
                    int proxyPort;
                    settings.HttpPort = int.TryParse(ProxyPort, out proxyPort) ? ProxyPort : null;
                    settings.HttpProxyUse = UseProxy;
                    settings.HttpProxyUseOnlyWhenNecessary = UseProxyOnlyWhenNecessary;
                    settings.HttpProxy = ProxyAddress;
                    settings.ProxyUser = ProxyUser;
                    settings.ProxyPassword = ProxyPassword;
                    settings.NotifyProxySettingsChanged();
                }

                settings.Language = SelectedLanguage;

                // The combo codes are minutes as text, for example "180" is stored as 180.
                // Int32.Parse would throw if the value were not one of the numeric codes.
                settings.FeedsUpdateRegularity = Int32.Parse(SelectedFeedsUpdateRegularity);

                settings.LaunchAtStartup = LaunchAtStartup;

                // Same rebuild as ExecuteSaveSelectedCustomProfile: custom profiles first, then
                // the defaults.
                ConversionProfileManager.Instance.Profiles.Clear();

                ConversionProfileManager.Instance.Profiles.Add(CustomProfiles);

                ConversionProfileManager.Instance.Profiles.Add(ConversionProfileManager.Instance.DefaultProfiles);

                settings.MaxConcurentDownloads = ConcurrentDownloads;

                // int.Parse throws on non-numeric text. That lands in the general catch and shows
                // UnableToSaveSettings, so ValidateSettings is the place to report it nicely
                // beforehand.
                int concurrentConversions = string.IsNullOrEmpty(ConcurrentConversions) ? DefaultConcurentConversions : int.Parse(ConcurrentConversions);
                settings.MaxConcurentConversions = concurrentConversions;

                int downloadSpeedLimit;

                // Negative or non-numeric limits become 0. For example "-5" and "abc" both store
                // 0, while "300" stores 300.
                if (!string.IsNullOrEmpty(DownloadSpeedLimit) && int.TryParse(DownloadSpeedLimit, out downloadSpeedLimit))
                {
                    settings.MaxDownloadSpeedLimit = downloadSpeedLimit > 0 ? downloadSpeedLimit : 0;
                }
                else
                {
                    settings.MaxDownloadSpeedLimit = 0;
                }

                settings.MonitorDiskSpace = MonitorDiskSpace;
                settings.LowSpaceThreshold = LowSpaceThreshold;
                settings.DownloadURLImmediately = DownloadUrlImmediately;

                settings.ShowSaveConfirmation = ShowSaveConfirmation;

                settings.DefaultCloseAction = (ApplicationSettings.CloseActions)SelectedCloseButtonAction;

                settings.ClearFinishedDownloadsOnRestart = ClearOnRestart;

                bool oldHistoryCatcher = settings.EnableHistoryCatcher;

                // EnableHistoryCatcher is written only when the History function is available, and
                // the event fires only if the stored value actually changed.
                if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.History, false))
                {
                    settings.EnableHistoryCatcher = EnableHistoryCatcher;
                }


                if (oldHistoryCatcher != settings.EnableHistoryCatcher)
                {
                    HistoryCatcherSettingsChanged?.Invoke(this, new EventArgs());
                }

                // Megabytes to bytes: "500" becomes 500 * 1024 * 1024 = 524288000. long.Parse
                // throws on bad text, just like the concurrency parse above.
                settings.MaxCacheFolderSizeBytes = (long.Parse(CacheFolderSize) * 1024 * 1024);

                settings.RestoreDefaultPosition = RestoreWindowPosition;
                settings.DeletionConfirmation = ConfirmOnDelete;

                settings.IntegrateMenuFavoritesOnly = IntegrateContextMenuFavorites;

                // Code "0" from InitPlayOptions means the external player.
                settings.IsExternalPlayer = SelectedPlayOption == "0";

                // Completed tasks are persisted exactly when finished downloads are not cleared on
                // restart.
                TaskManager.Instance.PersisCompletedTasks = !settings.ClearFinishedDownloadsOnRestart;

                // The stored favourites are rebuilt from the manager's current list, skipping
                // duplicate identities.
                if (settings.FavoriteConversionProfiles == null)
                {
                    settings.FavoriteConversionProfiles = new SerializableList<string>();
                }
                else
                {
                    settings.FavoriteConversionProfiles.Clear();
                }

                foreach (var fp in ConversionProfileManager.Instance.FavoritesProfiles)
                {
                    if (!settings.FavoriteConversionProfiles.Contains(fp.Identity))
                    {
                        settings.FavoriteConversionProfiles.Add(fp.Identity);
                    }
                }

                ConversionProfileManager.Instance.UpdateCustomAndFavoritesProfiles();

                settings.OutputFileFormat = SelectedOutputFileFormat;

                // Settings are saved before profiles. If the profile save throws, the settings are
                // already persisted.
                settings.Save();
                ConversionProfileManager.Instance.SaveProfiles();

                LogManager.Instance.Add(new LogItem() { Type = LogItemType.Info, Description = LocExtension.GetString("SettingsSaved"), Occured = DateTime.Now });
            }
            catch (TelmeLinException vde)
            {
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"SettingsViewModel.ExecuteSaveSettings: {vde.Message}");

                await UIHelper.ShowNotificationMessage(vde.Message, null, null);
            }
            catch (Exception ex)
            {
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"SettingsViewModel.ExecuteSaveSettings: {ex.Message}");

                await UIHelper.ShowNotificationMessage(LocExtension.GetString("UnableToSaveSettings"), null, null);
            }
        }

        /// <summary>
        /// The parameter chooses the target. True resets the selected feed's format, false resets
        /// the global format, which is written into settings without a save.
        /// </summary>
        private void ExecuteSetDefaultFileFormat(object parameter)
        {
            if ((bool)parameter)
            {
                SelectedOutputFeedFileFormat = "%title% %brand%";
                NotifyPropertyChanged(nameof(OutputFeedFileNameExample));
            }
            else
            {
                SelectedOutputFileFormat = "%title% %brand%";
                NotifyPropertyChanged(nameof(OutputFileNameExample));

                settings.OutputFileFormat = SelectedOutputFileFormat;
            }
           
        }

        /// <summary>
        /// Starts a proxy test with the current fields. Exceptions thrown before its first await
        /// are swallowed here.
        /// </summary>
        private void ExecuteTestProxy(object parameter)
        {
            try
            {
                TestCurrentProxy();
            }
            catch { }
        }

        private void ExecuteOutputFileFormatCheckedCommand(object param)
        {
            ProcessOutputFileFormatSelection(param as OutputFileFormatViewModel);
        }

        /// <summary>
        /// Undo always restores the selection, unlike the call made when a feed switch is declined.
        /// </summary>
        private void ExecuteUndoSaveFeed(object param)
        {
            DoUndoSaveFeed(param as FeedDescription, true);
        }

        
        /// <summary>
        /// Fills the editable list with clones of FeedsManager's feeds, each marked saved. Edits
        /// stay separate from the stored copies until ExecuteSaveFeed writes them back.
        /// </summary>
        private void FillFeeds()
        {
            List<FeedDescription> items = new List<FeedDescription>();

            foreach (FeedDescription desc in FeedsManager.Instance.FeedDescriptions)
            {
                FeedDescription fd = (FeedDescription)desc.Clone();
                fd.IsSaved = true;
                items.Add(fd);
            }

            Feeds = new ObservableCollection<FeedDescription>(items);
        }

        /// <summary>
        /// Publishes the converter's supported formats. A selected profile without a format gets
        /// the first supported one; with an empty list the format is left as it is.
        /// </summary>
        private void FillSupportedFileFormats(UI.VideoConversion.ConverterOptions converter)
        {
            if (converter == null)
                return;

            SupportedFileFormats = converter.SupportedFileFormats;

            if (converter.SupportedFileFormats != null && converter.SupportedFileFormats.Length > 0 && SelectedCustomProfile != null)
            {
                if (string.IsNullOrEmpty(SelectedCustomProfile.FileFormat))
                {
                    SelectedCustomProfile.FileFormat = converter.SupportedFileFormats[0];
                }
            }
        }

        /// <summary>
        /// Returns the chosen folder, or null when the dialog was cancelled.
        /// </summary>
        private string GetFolder(string defaultLocation)
        {
            bool res = GetFolderVista(defaultLocation, out string output);
            if (!res)
            {
                output = null;
            }
            return output;
        }

        /// <summary>
        /// When the selected feed has unsaved edits and the RemoveRss function is available, asks
        /// whether to keep them. Yes runs ExecuteSaveFeed, no rolls back through DoUndoSaveFeed.
        /// </summary>
        private async void HandleFeedChanged(bool restoreSelection)
        {
            bool doSaveFeed = Feeds.Count >= 0 && FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.RemoveRss, false) && !CheckFeedSaved(SelectedFeed);

            if (doSaveFeed)
            {
                DialogResult dialogRes = await UIHelper.ShowConfirmationMessage(LocExtension.GetString("FaceBookPostErrorMessage"), false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"), null, null);

                if (dialogRes == DialogResult.Positive)
                {
                    try
                    {
                        // Saving goes through the same checks as the SaveFeed command, so a failed
                        // check leaves the feed unsaved.
                        ExecuteSaveFeed(SelectedFeed);
                    }
                    catch(TelmeLinException vde)
                    {
                        GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"SettingsViewModel.HandleFeedChanged: {vde.Message}");

                        await UIHelper.ShowNotificationMessage(vde.Message, null, null);
                    }
                    catch (Exception ex)
                    {
                        GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, $"SettingsViewModel.HandleFeedChanged: {ex.Message}");

                        LogManager.Instance.Add(new LogItem() { 
                            Type = LogItemType.Error, 
                            Description = ex.Message, 
                            Occured = DateTime.Now, 
                            Exception = ex});
                    }
                }
                else
                {
                    // The restoreSelection flag from the caller decides whether the restored clone
                    // is selected again.
                    DoUndoSaveFeed(SelectedFeed, restoreSelection);
                }
            }
        }

        /// <summary>
        /// Codes are the enum values as text, so LoadSettings and ExecuteSaveSettings can convert
        /// between this list and AutoDownloadSubtitlesOption.
        /// </summary>
        private List<GenericComboItem> InitAutoSubtitlesOptions()
        {
            string[,] data =
            {
                {((int)ApplicationSettings.AutoDownloadSubtitlesOption.Never).ToString(), LocExtension.GetString("SubtitlesNever") },
                {((int)ApplicationSettings.AutoDownloadSubtitlesOption.WhenPreferredAvailable).ToString(), LocExtension.GetString("SubtitlesWhenPreferred") }
            };

            return InitListSource(data);
        }


        /// <summary>
        /// The item order matches the CloseActions values, because SelectedCloseButtonAction is
        /// used as both list index and enum value.
        /// </summary>
        private List<string> InitCloseButtonActions()
        {
            List<string> items = new List<string>()
            {
                LocExtension.GetString("CloseOption1"),
                LocExtension.GetString("CloseOption2"),
                LocExtension.GetString("CloseOption3")
            };
            return items;
        }

        /// <summary>
        /// Creates every command. Most can always run; schedule saving, profile saving, feed
        /// deletion, plan removal and undo depend on the current selection or undo state.
        /// </summary>
        private void InitCommands()
        {
            SaveScheduleCommand = new RelayCommand(ExecuteSaveScheduleCommand, param => SelectedPlan != null);
            SaveSelectedCustomProfile = new RelayCommand(ExecuteSaveSelectedCustomProfile, param => SelectedCustomProfile != null);
            DeleteActiveFeed = new RelayCommand(ExecuteDeleteActiveFeed, param => SelectedFeed != null);

            ChangeLanguage = new RelayCommand(ExecuteChangeLanguage, param => true);
            NewProfile = new RelayCommand(ExecuteNewProfile, param => true);
            OpenProfileMenu = new RelayCommand(ExecuteOpenProfileMenu, param => true);
            CopyProfile = new RelayCommand(ExecuteCopyProfile, param => true);
            DeleteActiveProfile = new RelayCommand(ExecuteDeleteActiveProfile, param => true);
            ChangeWorkingArea = new RelayCommand(ExecuteChangeWorkingArea, param => true);
            TestProxy = new RelayCommand(ExecuteTestProxy, param => true);
            SetDefaultFileFormat = new RelayCommand(ExecuteSetDefaultFileFormat, param => true);
            ChangeFolderForVideoFiles = new RelayCommand(ExecuteChangeFolderForVideoFiles, param => true);
            ChangeFolderForMusicFiles = new RelayCommand(ExecuteChangeFolderForMusicFiles, param => true);
            ChangeFolderForFlashFiles = new RelayCommand(ExecuteChangeFolderForFlashFiles, param => true);
            ClearCache = new RelayCommand(ExecuteClearCache, param => true);
            CreateNewFeed = new RelayCommand(ExecuteCreateNewFeed, param => true);
            ChangeFeedSelection = new RelayCommand(ExecuteChangeFeedSelection, param => true);
            SaveFeed = new RelayCommand(ExecuteSaveFeed, param => true);

            LoadConverterOptions = new RelayCommand(ExecuteLoadConverterOptions, param => true);
            ProfilesDragDrop = new RelayCommand(ExecuteProfilesDragDrop, param => true);
            PlaySound = new RelayCommand(ExecutePlaySound, param => true);

            ChangeSubtitlesDownloadOption = new RelayCommand(ExecuteChangeSubtitlesDownloadOption, param => true);
            SaveProxyCommand = new RelayCommand(ExecuteSaveProxyCommand, param => true);

            SaveSettings = new RelayCommand(ExecuteSaveSettings, param => true);

            CheckIfGroupSelected = new RelayCommand(ExecuteCheckIfGroupSelected, param => true);

            UndoSaveFeed = new RelayCommand(ExecuteUndoSaveFeed, param => EnableFeedUndo);

            RemoveScheduleCommand = new RelayCommand(ExecuteRemoveScheduleCommand, param => SelectedPlan!=null);

            AddScheduleCommand = new RelayCommand(ExecuteAddScheduleCommand, param => true);

            OpenOutputAdvancedCommand = new RelayCommand(ExecuteOpenOutputAdvancedCommand, param => true);
            OutputFileFormatCheckedCommand = new RelayCommand(ExecuteOutputFileFormatCheckedCommand);
        }

        /// <summary>
        /// Converters without a name get the enum name of their TargetDevice, for example "PC",
        /// before being added to the device list.
        /// </summary>
        private void InitConverterOption(UI.VideoConversion.ConverterOptions converter)
        {
            if (string.IsNullOrEmpty(converter.Name))
            {
                converter.Name = Enum.GetName(typeof(VideoConversionProfile.TargetDevices), converter.TargetDevice);
            }

            _targetDevices.Add(converter);
        }

        /// <summary>
        /// Builds the video, audio and flash folder lists. The video and audio lists end with a
        /// LastUsed entry and a BrowseFolders entry, which the folder setters depend on.
        /// </summary>
        private void InitDefaultFolders()
        {
            // The Downloads folder is derived as a sibling of the Documents folder, for example
            // C:\Users\me\Documents gives C:\Users\me\Downloads.
            string folder = Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "Downloads"); 

            VideoFolders = new ObservableCollection<GenericComboItem>()
            {
                new GenericComboItem()
                {
                    Id = "MyVid",
                    Name = LocExtension.GetString("MyVideos"),
                    Code = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)
                },
                new GenericComboItem()
                {
                    Id = "MyDocs",
                    Name = LocExtension.GetString("MyDownloads"),
                    Code = folder
                },
                new GenericComboItem()
                {
                    Id = "LastUsed",
                    Name = LocExtension.GetString("LastUsed"),
                    Code = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().FirstOrDefault()
                },
                new GenericComboItem()
                {
                    Id = "CustomPath",
                    Name = LocExtension.GetString("BrowseFolders"),
                    Code = null
                }
            };

            AudioFolders = new ObservableCollection<GenericComboItem>()
            {
                new GenericComboItem()
                {
                    Id = "MyMusic",
                    Name = LocExtension.GetString("MyMusic"),
                    Code = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)
                },
                new GenericComboItem()
                {
                    Id = "MyDocs",
                    Name = LocExtension.GetString("MyDownloads"),
                    Code = folder
                },
                new GenericComboItem()
                {
                    Id = "LastUsed",
                    Name = LocExtension.GetString("LastUsed"),
                    Code =  ApplicationSettings.Instance.FavoriteAudioDiskLocations.Reverse().FirstOrDefault()
                },
                new GenericComboItem()
                {
                    Id = "CustomPath",
                    Name = LocExtension.GetString("BrowseFolders"),
                    Code = null
                }
            };

            FlashFolders = new ObservableCollection<GenericComboItem>()
            {
                new GenericComboItem()
                {
                    Name = LocExtension.GetString("MyMusic"),
                    Code = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)
                },
                new GenericComboItem()
                {
                    Name = LocExtension.GetString("MyDownloads"),
                    Code = folder
                },
                new GenericComboItem()
                {
                    Name = LocExtension.GetString("BrowseFolders"),
                    Code = null
                }
            };
        }

        /// <summary>
        /// Syncs the Facebook option and forwards its token event through FacebookTokenReceived.
        /// Any exception during setup is swallowed.
        /// </summary>
        private void InitFacebookIntegrationOption()
        {
            try
            {
                var integrationOption = FacebookIntegration;

                integrationOption.SyncState();

                integrationOption.TokenReceived = (sender, e) =>
                {
                    FacebookTokenReceived.Invoke(sender, e);
                };
            }
            catch { }
        }

        /// <summary>
        /// Codes are intervals in minutes, from "10" up to "2880", which is 48 hours.
        /// </summary>
        private List<GenericComboItem> InitFeedsUpdateRegularity()
        {
            string[,] data =
            {
                    { "10", LocExtension.GetString("Every10Min") }, 
                    { "30", LocExtension.GetString("Every30Min") },
                    { "60", LocExtension.GetString("Every1Hr") },
                    { "180", LocExtension.GetString("Every3Hr") }, 
                    { "360", LocExtension.GetString("Every6Hr") },
                    { "720", LocExtension.GetString("Every12Hr") },
                    { "1440", LocExtension.GetString("Every24Hr") },
                    { "2880", LocExtension.GetString("Every48Hr") }
                };

            return InitListSource(data);
        }

        /// <summary>
        /// Keeps one profile per identity, the first one seen, drops predefined ones, and sorts the
        /// rest by name. The second OrderBy is stable, so the name order holds within each group.
        /// </summary>
        private ObservableCollection<VideoConversionProfile> InitializeCustomProfiles()
        {
            var allCustomProfiles = ConversionProfileManager.Instance.Profiles
                .GroupBy(p => p.Identity)
                .Select(g => g.First())
                .Where(p => !p.IsPredefinedFormat)
                .ToList();

            if (allCustomProfiles.Any())
            {
                return new ObservableCollection<VideoConversionProfile>(new List<VideoConversionProfile>(allCustomProfiles.OrderBy(p => p.Name).OrderBy(p=>p.IsPredefinedFormat)));
            }

            return new ObservableCollection<VideoConversionProfile>();
        }

        private List<GenericComboItem> InitializeFileFormats()
        {
            string[,] data =
            {
                { "avi", "AVI" }, 
                { "mpeg", "MPEG" },
                { "mp4", "MP4" }, 
                { "m4v", "M4V" }, 
                { "mkv", "MKV" }, 
                { "ogm", "OGM" },
                { "mp3", "MP3" }, 
                { "wmv", "WMV" }, 
                { "wma", "WMA" }, 
                { "flv", "FLV" },
                { "aac", "AAC" }, 
                { "ac3", "AC3" }, 
                { "gif", "GIF" }
            };

            return InitListSource(data);
        }

        /// <summary>
        /// The first entry is the automatic choice with an empty code, followed by every supported
        /// language keyed by its culture name.
        /// </summary>
        private List<GenericComboItem> InitializeLanguages()
        {
            _languages = new List<GenericComboItem>()
            {
                new GenericComboItem() { Name = LocExtension.GetString("LangAuto"), Code = string.Empty }
            };

            foreach (var info in SupportedLanguages.Languages)
            {
                _languages.Add(new GenericComboItem() { Name = info.Name, Code = info.Code.Name });
            }

            SelectedLanguage = _languages.ElementAt(0).Code;
            return _languages;
        }

        /// <summary>
        /// Turns a two-column array into combo items. Length / 2 is the row count, for example 16
        /// cells give 8 items.
        /// </summary>
        private List<GenericComboItem> InitListSource(string[,] data)
        {
            List<GenericComboItem> res = new List<GenericComboItem>();

            for (int i = 0, ln = data.Length / 2; i < ln; i++)
            {
                res.Add(new GenericComboItem()
                {
                    Code = data[i, 0],
                    Name = data[i, 1]
                });
            }

            return res;
        }

        /// <summary>
        /// The first entry is a disabled placeholder. Each template starts with a space, which
        /// ProcessOutputFileFormatSelection relies on when appending and removing; %source% is
        /// wrapped in brackets and %length% in parentheses.
        /// </summary>
        private ObservableCollection<OutputFileFormatViewModel> InitOutputFileFormats()
        {
            ObservableCollection<OutputFileFormatViewModel> res = new ObservableCollection<OutputFileFormatViewModel>();

            //place holder
            OutputFileFormatViewModel item = new OutputFileFormatViewModel() { Text = LocExtension.GetString("PlaceholderTip"), IsEnabled = false };
            res.Add(item);

            //%brand% - TelmeLin
            item = new OutputFileFormatViewModel() { Text = @"%brand% - We appreciate you sharing our brand-name if you pass any files on to friends!", FormatTemplate = " %brand%" };
            res.Add(item);

            //%title% - Video title
            item = new OutputFileFormatViewModel() { Text = "%title% - Original video title", FormatTemplate = " %title%" };
            res.Add(item);

            //%format% - Format name
            item = new OutputFileFormatViewModel() { Text = "%format% - Name of the selected output format", FormatTemplate = " %format%" };
            res.Add(item);

            //%res% - Resolution (1920 x 1080)
            item = new OutputFileFormatViewModel() { Text = "%res% - Resolution of the video", FormatTemplate = " %res%" };
            res.Add(item);

            //%source% - URL Source
            item = new OutputFileFormatViewModel() { Text = "%source - Video website from which it has been downloaded", FormatTemplate = " [%source%]" };
            res.Add(item);

            //%download-date% - download date
            item = new OutputFileFormatViewModel() { Text = "%download-date% - Date the video is downloaded in YYYY-MM-DD format", FormatTemplate = " %download-date%" };
            res.Add(item);

            //%download-time% - download time
            item = new OutputFileFormatViewModel() { Text = "%download-time% - Time the video is downloaded in HH:mm:ss format", FormatTemplate = " %download-time%" };
            res.Add(item);

            //%size% - File size
            item = new OutputFileFormatViewModel() { Text = "%size% - Size of the resulting file in GB or MB", FormatTemplate = " %size%" };
            res.Add(item);

            //%length% - File length
            item = new OutputFileFormatViewModel() { Text = "%length% - Length of the video in (HH:)mm:ss format", FormatTemplate = " (%length%)" };
            res.Add(item);

            //%upload-date% - 'Creation' time
            item = new OutputFileFormatViewModel() { Text = "%upload-date% - Date the video was uploaded in YYYY-MM-DD format", FormatTemplate = " %upload-date%" };
            res.Add(item);

            //%upload-time% - 'Creation' time
            item = new OutputFileFormatViewModel() { Text = "%upload-time% - Time the video was uploaded in HH:mm:ss format", FormatTemplate = " %upload-time%" };
            res.Add(item);

            return res;
        }

        /// <summary>
        /// "0" and "1" match the IsExternalPlayer mapping used by LoadSettings and
        /// ExecuteSaveSettings.
        /// </summary>
        private List<GenericComboItem> InitPlayOptions()
        {
            string[,] data =
            {
                    { "0", LocExtension.GetString("ExternalPlayer") }, 
                    { "1", LocExtension.GetString("InternalPlayer") }
                };

            return InitListSource(data);
        }
        private List<GenericComboItem> InitSchedulerTypes()
        {
            string[,] data =
            {
                    { "0", LocExtension.GetString("DownloadScheduler") }, 
                    { "1", LocExtension.GetString("ConversionScheduler") }
                };

            return InitListSource(data);
        }

        private List<GenericComboItem> InitShutdownTypes()
        {
            string[,] data =
            {
                    { "0", LocExtension.GetString("Shutdown") },
                    { "1", LocExtension.GetString("Sleep") },
                    { "2", LocExtension.GetString("Hibernate") }
                };

            return InitListSource(data);
        }

        /// <summary>
        /// Codes "0", "1" and "2" are the cases handled by ExecuteChangeSubtitlesDownloadOption.
        /// </summary>
        private List<GenericComboItem> InitSubtitlesDownloadOptions()
        {
            string[,] data =
            {
                    { "0", LocExtension.GetString("OptionAsk") },
                    { "1", LocExtension.GetString("OptionYes") },
                    { "2", LocExtension.GetString("OptionNo") }
                };

            return InitListSource(data);
        }

        private List<GenericComboItem> InitSubtitlesNotAvailableOptions()
        {
            string[,] data =
            {
                    { "0", LocExtension.GetString("DoNotDownloadSubtitles") },
                    { "1", LocExtension.GetString("ShowSubtitleLanguages") }
                };

            return InitListSource(data);
        }

        /// <summary>
        /// The first code, "1", is the default that the SelectedCustomProfile setter gives a
        /// profile with quality 0.
        /// </summary>
        private List<GenericComboItem> InitVideoQualities()
        {
            string[,] data =
            {
                { "1", ProfilesQuality.SD480 }, 
                { "100", ProfilesQuality.HD }, 
                { "1000", ProfilesQuality.FHD }, 
                { "2000", ProfilesQuality.UHD }
            };

            return InitListSource(data);
        }

        
        /// <summary>
        /// Forwards the YouTube option's token events, syncs its state, logs in when the connection
        /// is ready, refreshes its buttons and rebuilds Feeds when it adds feeds. Any exception
        /// stops the setup silently.
        /// </summary>
        private void InitYouTubeIntegrationOption()
        {
            try
            {
                var integrationOption = YoutubeIntegration;

                // The callbacks are set before SyncState and LogIn, so token events raised during
                // those calls already reach subscribers.
                integrationOption.TokenReceived = (sender, e) =>
                {
                    YoutubeTokenReceived?.Invoke(sender, e);
                };

                integrationOption.TokenRevoked = (sender, e) =>
                {
                    YoutubeTokenRevoked?.Invoke(sender, e);
                };

                integrationOption.SyncState();

                if (integrationOption.IsConnectionReady)
                {
                    integrationOption.LogIn();
                }

                integrationOption.UpdateButtonsState();
                integrationOption.FeedsAdded += _integrationOptionYouTube_FeedsAdded;
            }
            catch { }
        }

        /// <summary>
        /// Copies stored settings into the view model's properties. Several of the setters it uses
        /// write and save themselves, so loading also rewrites settings such as ClearOnRestart,
        /// ShowSaveConfirmation and the sound switch.
        /// </summary>
        public void LoadSettings()
        {
            // No feed was selected before, so the save check in the setter finds nothing unsaved.
            SelectedFeed = Feeds.Count > 0 ? Feeds[0] : null;


            SelectedLanguage = settings.Language;
            LastSelectedLanguage = settings.Language;

            InitYouTubeIntegrationOption();
            InitFacebookIntegrationOption();

            if (settings.SchedulePlans != null && settings.SchedulePlans.Count > 0)
            {
                // The bound list is a copy of the stored plans, so adding to it does not touch the
                // stored list; ExecuteSaveScheduleCommand writes it back.
                SchedulePlans = new ObservableCollection<SchedulePlan>(settings.SchedulePlans);
            }
            else
            {
                SchedulePlans = new ObservableCollection<SchedulePlan>();
            }

            if (SchedulePlans != null && SchedulePlans.Count > 0)
            {
                SelectedPlan = SchedulePlans[0];
            }

            SelectedCloseButtonAction = (int)settings.DefaultCloseAction;

            // A stored 0 keeps the constructor's default of 60.
            if (settings.FeedsUpdateRegularity != 0)
            {
                SelectedFeedsUpdateRegularity = settings.FeedsUpdateRegularity.ToString();
            }

            SelectedPlayOption = settings.IsExternalPlayer ? "0" : "1";

            EnableHistoryCatcher = settings.EnableHistoryCatcher; 

            LaunchAtStartup = settings.LaunchAtStartup;

            RestoreWindowPosition = settings.RestoreDefaultPosition;

            ClearOnRestart = settings.ClearFinishedDownloadsOnRestart;

            ConfirmOnDelete = settings.DeletionConfirmation;

            IntegrateContextMenuFavorites = settings.IntegrateMenuFavoritesOnly;

            //subtitle option
            DownloadAutoSubtitles = settings.DownloadAutoSubtitles;

            UseProxy = settings.HttpProxyUse;
            UseProxyOnlyWhenNecessary = settings.HttpProxyUseOnlyWhenNecessary;
            ProxyAddress = settings.HttpProxy;
            ProxyUser = settings.ProxyUser;
            ProxyPassword = settings.ProxyPassword;
            ProxyPort = settings.HttpPort;

            this.EnableHardwareAcceleration = settings.EnableHardwareAcceleration;
            MonitorClipboard = settings.MonitorClipboard;

            // An empty stored format falls back to "%title% %brand%", so OutputFileNameExample
            // always has a value to work on.
            SelectedOutputFileFormat = string.IsNullOrEmpty(settings.OutputFileFormat) ? "%title% %brand%" : settings.OutputFileFormat;

            //folders
            CheckDefaultAudioVideoFolderPermission();

            FolderForFlashFiles = settings.AutomaticDirectory;

            // Bytes to megabytes with integer division, for example 524288000 gives "500", while a
            // value that is not a whole multiple rounds down.
            CacheFolderSize = (settings.MaxCacheFolderSizeBytes / 1048576).ToString();

            ConcurrentDownloads = settings.MaxConcurentDownloads;
            DownloadSpeedLimit = settings.MaxDownloadSpeedLimit.ToString();
            // Stored values of 0 or below show as the default of 1.
            ConcurrentConversions = settings.MaxConcurentConversions > 0 ? settings.MaxConcurentConversions.ToString() : DefaultConcurentConversions.ToString();

            DownloadUrlImmediately = settings.DownloadURLImmediately;

            ShowSaveConfirmation = settings.ShowSaveConfirmation;
            MonitorDiskSpace = settings.MonitorDiskSpace;
            LowSpaceThreshold = settings.LowSpaceThreshold;

            DownloadCompleteNotification = settings.IsDownloadCompletedSoundOn;
            // Passing null through the setter clears the stored sound file rather than leaving an
            // old name.
            if (SoundManager.Instance.DownloadCompletedSound != null)
            {
                DownloadCompletedSound = SoundManager.Instance.DownloadCompletedSound;
            }
            else
            {
                DownloadCompletedSound = null;
            }

            ConversionCompleteNotification = settings.IsConversionCompletedSoundOn;
            ConversionCompletedSound = SoundManager.Instance.ConversionCompletedSound;

            ErrorSoundNotification = settings.IsErrorOccurredSoundOn;
            ErrorSound = SoundManager.Instance.ErrorOccurredSound;

            SoundNotifications = ApplicationSettings.Instance.EnableSoundNotifications;

            DownloadNotification = settings.ShowNotificationDownloadCompletion;
            ConversionNotification = settings.ShowNotificationConversionCompletion;
            ErrorNotification = settings.ShowNotificationError;
            NewRssNotification = settings.ShowNotificationNewRSSDownloads;
            ClipboardUrlNotification = settings.ShowNotificationClipboardUrl;

            //subtitle option
            SubtitlesNotAvailableOption = Convert.ToInt16(settings.CCNoPreferredLanguage).ToString();
            SubtitlesNotAvailableShowLanguages = (settings.CCNoPreferredLanguage == ApplicationSettings.NoPreferredLanguageOption.ShowSubtitleLanguages ? true : false);
            AutoSubtitlesOption = Convert.ToInt16(settings.AutoDownloadSubtitles).ToString();
            SubtitlesDownloadOption = Convert.ToInt16(settings.DownloadClosedCaptions).ToString();
            SubtitlesPreferredLanguage = settings.CCPreferredLanguage;
            // With no preferred language, the not-available option is forced to
            // DoNotDownloadSubtitles and saved, then shown again from the stored value.
            if (string.IsNullOrEmpty(SubtitlesPreferredLanguage))
            {
                settings.CCNoPreferredLanguage = ApplicationSettings.NoPreferredLanguageOption.DoNotDownloadSubtitles;
                settings.Save();
                SubtitlesNotAvailableOption = Convert.ToInt16(settings.CCNoPreferredLanguage).ToString();
            }
            SubtitlesAlternativeLanguage = settings.CCAlternativeLanguage;

        }

        /// <summary>
        /// Uses the stored default and music folders when they differ from the download directory
        /// and are accessible. An inaccessible one is replaced by a Videos or Audios subfolder of
        /// the download directory, which is created, saved and made the current folder.
        /// </summary>
        private void CheckDefaultAudioVideoFolderPermission()
        {
            string downloadDir = settings.DefaultDownloadDirectory;
            // audioDir holds DefaultDirectory, which feeds FolderForVideoFiles, while videoDir
            // holds DefaultMusicDirectory, which feeds FolderForMusicFiles.
            string audioDir = settings.DefaultDirectory;
            string videoDir = settings.DefaultMusicDirectory;

            if (audioDir != null && audioDir != downloadDir)
            {
                if (VD.Core.Common.NativeImplementation.FileAccess.DirectoryHasPermission(audioDir, false) == false)
                {
                    // For example a download directory of D:\Downloads gives D:\Downloads\Videos.
                    string videoDirTest = downloadDir + @"\Videos";
                    DirectoryInfo d = Directory.CreateDirectory(videoDirTest);
                    // Removing before adding moves the path to the end of the list, which is the
                    // entry that last-used lookups read.
                    settings.FavoriteDiskLocations.Remove(videoDirTest);
                    settings.FavoriteDiskLocations.Add(videoDirTest);

                    settings.DefaultDirectory = videoDirTest;
                    settings.Save();
                    FolderForVideoFiles = videoDirTest;
                }
                else
                {
                    FolderForVideoFiles = audioDir;
                }
            }
            if (videoDir != null && videoDir != downloadDir)
            {
                if (VD.Core.Common.NativeImplementation.FileAccess.DirectoryHasPermission(videoDir, false) == false)
                {
                    string audioDirTest = downloadDir + @"\Audios";
                    DirectoryInfo d = Directory.CreateDirectory(audioDirTest);
                    settings.FavoriteAudioDiskLocations.Remove(audioDirTest);
                    settings.FavoriteAudioDiskLocations.Add(audioDirTest);
                    settings.DefaultMusicDirectory = audioDirTest;
                    settings.Save();
                    FolderForMusicFiles = audioDirTest;
                }
                else
                {
                    FolderForMusicFiles = videoDir;
                }
            }
        }

        /// <summary>
        /// Any change on the selected profile saves all profiles. A TargetDevice change first
        /// refreshes the supported formats and the advanced settings switch.
        /// </summary>
        void SelectedCustomProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetDevice")
            {
                FillSupportedFileFormats(CurrentConverterOption);
                NotifyPropertyChanged(nameof(EnableOutputAdvancedSettings));
            }

            ExecuteSaveSelectedCustomProfile(null);
        }

        #endregion //Private Methods

        #region Commands

        public ICommand SaveScheduleCommand { get; private set; }
        public ICommand SaveSelectedCustomProfile { get; private set; }
        public ICommand OpenOutputAdvancedCommand { get; private set; }
        public ICommand AddScheduleCommand { get; private set; }
        public ICommand ChangeFeedSelection { get; private set; }

        public ICommand ChangeFolderForFlashFiles { get; private set; }

        public ICommand ChangeFolderForMusicFiles { get; private set; }

        public ICommand ChangeFolderForVideoFiles { get; private set; }

        public ICommand ChangeLanguage { get; private set; }

        public ICommand ChangeSubtitlesDownloadOption { get; private set; }

        public ICommand ChangeTargetDevice { get; private set; }

        public ICommand ChangeWorkingArea { get; private set; }
        
        public ICommand CheckIfGroupSelected { get; private set; }

        public ICommand ClearCache { get; private set; }
        public ICommand CopyProfile { get; private set; }
        public ICommand CreateNewFeed { get; private set; }

        public ICommand DeleteActiveFeed { get; private set; }
        public ICommand DeleteActiveProfile { get; private set; }

        public ICommand LoadConverterOptions { get; private set; }
        public ICommand NewProfile { get; private set; }

        public ICommand OpenProfileMenu { get; private set; }
        public ICommand PlaySound { get; private set; }
        public ICommand ProfilesDragDrop { get; private set; }
        public ICommand RemoveScheduleCommand { get; private set; }
        public ICommand SaveFeed { get; private set; }
        public ICommand SaveProxyCommand { get; private set; }
        public ICommand SaveSettings { get; private set; }
        public ICommand SetDefaultFileFormat { get; private set; }
        public ICommand TestProxy { get; private set; }
        public ICommand UndoSaveFeed { get; private set; }
        public ICommand OutputFileFormatCheckedCommand { get; private set; }
        #endregion //Commands--

        #region Private Methods

        /// <summary>
        /// Persists FeedsManager after ExecuteSaveFeed has updated its list.
        /// </summary>
        private void SyncronizeFeedsToSource()
        {
            FeedsManager.Instance.Save();
        }
        /// <summary>
        /// Tests the proxy from the current fields, reports a failure to the user and returns the
        /// result for AutoSaveProxySettings.
        /// </summary>
        private async Task<bool> TestProxyAuto()
        {
            int proxyPort;
            // A port that does not parse leaves 0 in proxyPort, which is what the test then uses.
            int.TryParse(ProxyPort, out proxyPort);
            HttpHelper httpHelper = new HttpHelper();
            ProxyParameters parameters = new ProxyParameters()
            {
                Address = ProxyAddress,
                Password = ProxyPassword,
                Port = proxyPort,
                Username = ProxyUser
            };

            NotifyPropertyChanged(nameof(TestProxyEnabled));

            var testResult = NetworkManager.Instance.TestProxy(parameters);

            if (!testResult)
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("ProxyTestFailed"), null, null);
            }

            return testResult;
        }

        /// <summary>
        /// Same test as TestProxyAuto, but it reports success as well as failure and returns
        /// nothing.
        /// </summary>
        private async void TestCurrentProxy()
        {
            int proxyPort;
            int.TryParse(ProxyPort, out proxyPort);
            HttpHelper httpHelper = new HttpHelper();
            ProxyParameters parameters = new ProxyParameters()
            {
                Address = ProxyAddress,
                Password = ProxyPassword,
                Port = proxyPort,
                Username = ProxyUser
            };

            NotifyPropertyChanged(nameof(TestProxyEnabled));

            var testResult = VD.Core.Common.NetworkManager.Instance.TestProxy(parameters);

            if (testResult)
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("ProxyTestSuccess"), null, null);
            }
            else
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("ProxyTestFailed"), null, null);
            }
        }

        /// <summary>
        /// Requires a name and a URL. Feeds that auto-download must also have a download folder and
        /// a conversion profile.
        /// </summary>
        private bool ValidateFeed(FeedDescription feed)
        {
            return !string.IsNullOrEmpty(feed.Name) && 
                feed.Location != null && 
                !string.IsNullOrEmpty(feed.Location.URL) && 
                (!feed.AutoDownload || (feed.AutoDownload && !string.IsNullOrEmpty(feed.DefaultLocation) && !string.IsNullOrEmpty(feed.ConversionProfileIdentity)));
        }

        #endregion //Private Methods
    }
}
