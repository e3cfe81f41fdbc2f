using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using VD.Core.Enums;
using VD.Core.Messages;
using VD.Core.Models;

namespace VD.Core.Settings
{
    /// <summary>
    /// The user's settings, kept as XML in the application-data folder: read on first use of
    /// Instance, written by Save. A missing or unreadable file gives the defaults. The settings
    /// that a page of the settings window shows carry that page's group.
    /// </summary>
    public class ApplicationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// What happens when the main window is closed.
        /// </summary>
        public enum CloseActions
        {
            Quit = 0,
            MinimizeToTray = 1,
            ShowPrompt = 2
        }

        /// <summary>
        /// Whether closed captions are downloaded. The settings pages store 0 (ask), 1 (yes, in
        /// the preferred language) and 2 (no); PREFERRED_LANGUAGE is another name of Yes.
        /// AUTO_CAPTIONS takes the automatic captions for one download.
        /// </summary>
        public enum DownloadCCChoice
        {
            ASK = 0,
            Yes = 1,
            PREFERRED_LANGUAGE = Yes,
            NEVER = 2,
            AUTO_CAPTIONS = 3
        }

        /// <summary>
        /// What is done when a video has no captions in the preferred or alternative language;
        /// DOWNLOAD_WITHOUT_CC is another name of DoNotDownloadSubtitles.
        /// </summary>
        public enum NoPreferredLanguageOption
        {
            DoNotDownloadSubtitles = 0,
            DOWNLOAD_WITHOUT_CC = DoNotDownloadSubtitles,
            ShowSubtitleLanguages = 1
        }

        /// <summary>
        /// Whether automatic downloads (feeds) take subtitles; NONE is another name of Never.
        /// </summary>
        public enum AutoDownloadSubtitlesOption
        {
            Never = 0,
            NONE = Never,
            WhenPreferredAvailable = 1
        }

        private static readonly object InstanceLock = new object();
        private static readonly object SaveLock = new object();
        private static ApplicationSettings _instance;

        private bool _enableHistoryCatcher = true;
        private int _deviceListened;
        private bool _winPCapStartSuccess;

        /// <summary>
        /// Raised when a setting that views watch changes (EnableHistoryCatcher, DeviceListened,
        /// WinPCapStartSuccess), and for each proxy setting on NotifyProxySettingsChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after Save has written the file.
        /// </summary>
        public event EventHandler Saved;

        /// <summary>
        /// A command started when the program quits; empty for none. Not kept between runs.
        /// </summary>
        public static string RunOnExit { get; set; } = string.Empty;

        public static string LocalAppData => MessageManager.LocalAppData;

        public static string SettingsLocation => Path.Combine(LocalAppData, "settings.xml");

        /// <summary>
        /// The folder of the download cache, where downloads are written before they are moved to
        /// their target.
        /// </summary>
        public static string CacheLocation
        {
            get
            {
                string path = Path.Combine(LocalAppData, "Cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The list of unfinished downloads, kept between runs.
        /// </summary>
        public static string TasksLocation => Path.Combine(LocalAppData, "tasks.json");

        /// <summary>
        /// The list of finished downloads and conversions, kept between runs.
        /// </summary>
        public static string CompletedTasksLocation => Path.Combine(LocalAppData, "completed.xml");

        public static ApplicationSettings Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        private static ApplicationSettings Load()
        {
            try
            {
                if (File.Exists(SettingsLocation))
                {
                    using (var stream = File.OpenRead(SettingsLocation))
                    {
                        return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return new ApplicationSettings();
        }

        /// <summary>
        /// Writes the settings to SettingsLocation, then raises Saved.
        /// </summary>
        public void Save()
        {
            lock (SaveLock)
            {
                using (var stream = File.Create(SettingsLocation))
                {
                    new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
                }
            }
            Saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tells the watchers of PropertyChanged that the proxy settings were changed.
        /// </summary>
        public void NotifyProxySettingsChanged()
        {
            foreach (var name in new[] { nameof(HttpProxyUse), nameof(HttpProxyUseOnlyWhenNecessary), nameof(HttpProxy), nameof(HttpPort), nameof(ProxyUser), nameof(ProxyPassword) })
            {
                OnPropertyChanged(name);
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Subtitles

        [ApplicationSettings(ApplicationSettingsGroup.Subtitles)]
        public bool DownloadAutoSubtitles { get; set; }

        /// <summary>
        /// Whether the user has answered the question about automatic subtitles.
        /// </summary>
        public bool DownloadAutoSubtitlesSet { get; set; }

        /// <summary>
        /// The choice of the settings page: ask, yes (preferred language) or never.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Subtitles)]
        public DownloadCCChoice DownloadClosedCaptions { get; set; } = DownloadCCChoice.ASK;

        /// <summary>
        /// The choice for the download being added; the YouTube resolver fetches captions only
        /// when it is Yes and DownloadClosedCaptions is not Never.
        /// </summary>
        public DownloadCCChoice DownloadClosedCaptionsImmediately { get; set; } = DownloadCCChoice.Yes;

        [ApplicationSettings(ApplicationSettingsGroup.Subtitles)]
        public string CCPreferredLanguage { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Subtitles)]
        public string CCAlternativeLanguage { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Subtitles)]
        public NoPreferredLanguageOption CCNoPreferredLanguage { get; set; }

        /// <summary>
        /// The language code picked for the download being added; empty for the preferred and
        /// alternative languages.
        /// </summary>
        public string CCLanguageSelected { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Subtitles)]
        public AutoDownloadSubtitlesOption AutoDownloadSubtitles { get; set; }

        // Connections

        [ApplicationSettings(ApplicationSettingsGroup.Connections)]
        public bool HttpProxyUse { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Connections)]
        public bool HttpProxyUseOnlyWhenNecessary { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Connections)]
        public string HttpProxy { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Connections)]
        public string HttpPort { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Connections)]
        public string ProxyUser { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Connections)]
        public string ProxyPassword { get; set; }

        // Downloads

        /// <summary>
        /// The folder downloads go to when no other is chosen.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public string DefaultDirectory { get; set; } = UserFolder(Environment.SpecialFolder.MyVideos);

        /// <summary>
        /// The folder audio downloads go to when no other is chosen.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public string DefaultMusicDirectory { get; set; } = UserFolder(Environment.SpecialFolder.MyMusic);

        /// <summary>
        /// The folder that holds the Videos and Audios folders made when a default folder cannot
        /// be written.
        /// </summary>
        public string DefaultDownloadDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

        /// <summary>
        /// The folder of one-click (flash) downloads.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public string AutomaticDirectory { get; set; } = UserFolder(Environment.SpecialFolder.MyVideos);

        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public string DefaultFlashDirectory { get; set; }

        /// <summary>
        /// The folders chosen last for downloads, the newest last.
        /// </summary>
        public ObservableCollection<string> FavoriteDiskLocations { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The folders chosen last for audio downloads, the newest last.
        /// </summary>
        public ObservableCollection<string> FavoriteAudioDiskLocations { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The pattern of the names of downloaded files, e.g. "%title%"; empty for the profile's.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public string OutputFileFormat { get; set; } = "%title% %brand%";

        /// <summary>
        /// How many downloads run at once; the others wait in the queue.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public int MaxConcurentDownloads { get; set; } = 3;

        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public int MaxConcurentConversions { get; set; } = 1;

        /// <summary>
        /// The most a download reads at once, in KiB; 0 for no limit.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public long MaxDownloadSpeedLimit { get; set; }

        /// <summary>
        /// The most the download cache may hold, in bytes.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public long MaxCacheFolderSizeBytes { get; set; } = 500L * 1024 * 1024;

        /// <summary>
        /// Whether a download waits when the free space of the download drive falls below
        /// LowSpaceThreshold megabytes.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public bool MonitorDiskSpace { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public int LowSpaceThreshold { get; set; } = 500;

        /// <summary>
        /// Whether a URL given to the program is downloaded at once.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public bool DownloadURLImmediately { get; set; }

        /// <summary>
        /// Whether the save dialog is shown before a download starts.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public bool ShowSaveConfirmation { get; set; } = true;

        [ApplicationSettings(ApplicationSettingsGroup.Downloads)]
        public bool DownloadPrivateVideosWithBrowser { get; set; }

        /// <summary>
        /// Whether the original videos are kept after they are converted.
        /// </summary>
        public bool KeepOriginalVideos { get; set; }

        /// <summary>
        /// Whether downloaded subtitles are put into the video file.
        /// </summary>
        public bool EnableEmbedSubtitlesIntoVideo { get; set; }

        // Conversion

        /// <summary>
        /// The id of the conversion profile chosen last; null for the default profile.
        /// </summary>
        public string ConversionProfileIdentify { get; set; }

        /// <summary>
        /// The ids of the conversion profiles marked as favourites.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Conversion)]
        public SerializableList<string> FavoriteConversionProfiles { get; set; } = new SerializableList<string>();

        // General

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public string Language { get; set; }

        /// <summary>
        /// How often the feeds are checked, in minutes.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public int FeedsUpdateRegularity { get; set; } = 60;

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public CloseActions DefaultCloseAction { get; set; } = CloseActions.ShowPrompt;

        /// <summary>
        /// Whether pages opened in the browser are kept in the history.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool EnableHistoryCatcher
        {
            get { return _enableHistoryCatcher; }
            set
            {
                if (_enableHistoryCatcher != value)
                {
                    _enableHistoryCatcher = value;
                    OnPropertyChanged(nameof(EnableHistoryCatcher));
                }
            }
        }

        /// <summary>
        /// Whether copied video URLs are picked up.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool MonitorClipboard { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool LaunchAtStartup { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool ProvideUsageInformation { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool ClearFinishedDownloadsOnRestart { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool DeletionConfirmation { get; set; } = true;

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool EnableHardwareAcceleration { get; set; }

        /// <summary>
        /// 1 to look for updates at start, 0 not to.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public int CheckForUpdates { get; set; } = 1;

        /// <summary>
        /// Whether videos are played in an outside player.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool IsExternalPlayer { get; set; }

        /// <summary>
        /// Whether the main window opens where it was last closed.
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool RestoreDefaultPosition { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.General)]
        public bool IntegrateMenuFavoritesOnly { get; set; }

        // Notifications

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool EnableSoundNotifications { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool IsDownloadCompletedSoundOn { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool IsConversionCompletedSoundOn { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool IsErrorOccurredSoundOn { get; set; }

        /// <summary>
        /// The sound played when a download ends (a file, or a system sound's name).
        /// </summary>
        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public string DownloadCompleteSound { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public string ConversionCompleteSound { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public string ErrorSound { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool ShowNotificationDownloadCompletion { get; set; } = true;

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool ShowNotificationConversionCompletion { get; set; } = true;

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool ShowNotificationError { get; set; } = true;

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool ShowNotificationClipboardUrl { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool ShowNotificationNewRSSDownloads { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Notifications)]
        public bool ShowNotificationNewVideosInFeed { get; set; }

        // Integration

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public bool AutoPostToTwitter { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public bool AutoPostToFacebook { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string FacebookAccessToken { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string TwitterAccessToken { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string TwitterTokenSecret { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string GoogleAccessToken { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string GoogleRefreshToken { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string YouTubeEmail { get; set; }

        [ApplicationSettings(ApplicationSettingsGroup.Integration)]
        public string YouTubePassword { get; set; }

        // Lists kept by the tabs

        /// <summary>
        /// The names of the sites ticked for searches.
        /// </summary>
        public SerializableList<string> SearchSites { get; set; } = new SerializableList<string>();

        /// <summary>
        /// Page addresses the history does not show again.
        /// </summary>
        public SerializableList<string> IgnoredHistoryUrls { get; set; } = new SerializableList<string>();

        /// <summary>
        /// Addresses the clipboard monitor does not pick up again.
        /// </summary>
        public SerializableList<string> IgnoredClipboardUrls { get; set; } = new SerializableList<string>();

        /// <summary>
        /// The times downloads and conversions may run in; none for any time.
        /// </summary>
        public SerializableList<SchedulePlan> SchedulePlans { get; set; } = new SerializableList<SchedulePlan>();

        /// <summary>
        /// What is offered for an address that is both a video and a playlist.
        /// </summary>
        public PlaylistVideoChoice AmbiguousUrlChoice { get; set; }

        // How the tabs show and order their items

        /// <summary>
        /// The view mode shared by the tabs that follow one choice.
        /// </summary>
        public ExplorerMode ViewExplorerMode { get; set; }

        public ExplorerMode ViewModeClipboard { get; set; }

        public ExplorerMode ViewModeConvert { get; set; }

        public ExplorerMode ViewModeDownload { get; set; }

        public ExplorerMode ViewModeFollow { get; set; }

        public ExplorerMode ViewModeHistory { get; set; }

        public ExplorerMode ViewModeSearch { get; set; }

        public ClipboardSort ClipboardSortOption { get; set; }

        public DownloadsSort DownloadSortOption { get; set; }

        public HistorySort HistorySortOption { get; set; }

        /// <summary>
        /// The order of the feeds list (Mac).
        /// </summary>
        public SortOption FeedsSortOption { get; set; }

        /// <summary>
        /// The order of the search results (Mac).
        /// </summary>
        public SortOption SearchSortOption { get; set; }

        /// <summary>
        /// Whether the feed list has been moved to the current file format.
        /// </summary>
        public bool FeedsFormatUpdated { get; set; }

        public bool MyFeedsFormatUpdated { get; set; }

        // Uses counted in free mode

        /// <summary>
        /// When the history was first used.
        /// </summary>
        public DateTime? LHDT { get; set; }

        /// <summary>
        /// How many times the history was used.
        /// </summary>
        public int LNH { get; set; }

        /// <summary>
        /// How many files were converted.
        /// </summary>
        public int LNC { get; set; }

        /// <summary>
        /// When the last conversion was counted.
        /// </summary>
        public DateTime? LNCDT { get; set; }

        // Licence notes

        /// <summary>
        /// The trial code, encrypted.
        /// </summary>
        public string TrialCode { get; set; }

        /// <summary>
        /// The expiry date of the trial code, encrypted.
        /// </summary>
        public string TrialCodeExpireDate { get; set; }

        public bool TrialLicenseUsed { get; set; }

        public bool LicenseRevokedNotified { get; set; }

        public bool OldLicenseNotified { get; set; }

        public bool RewindUpgradeShown { get; set; }

        /// <summary>
        /// Whether the program may start itself again after it quits.
        /// </summary>
        public bool RelaunchAllowed { get; set; }

        // History capture state

        /// <summary>
        /// The number of the network device the history capture listens on; 0 for none.
        /// </summary>
        public int DeviceListened
        {
            get { return _deviceListened; }
            set
            {
                if (_deviceListened != value)
                {
                    _deviceListened = value;
                    OnPropertyChanged(nameof(DeviceListened));
                }
            }
        }

        /// <summary>
        /// Whether the packet capture of the history started.
        /// </summary>
        public bool WinPCapStartSuccess
        {
            get { return _winPCapStartSuccess; }
            set
            {
                if (_winPCapStartSuccess != value)
                {
                    _winPCapStartSuccess = value;
                    OnPropertyChanged(nameof(WinPCapStartSuccess));
                }
            }
        }

        // Windows and columns

        public double LastWindowPosLeft { get; set; }

        public double LastWindowPosTop { get; set; }

        public double LastWindowWidth { get; set; } = 1024;

        public double LastWindowHeight { get; set; } = 700;

        /// <summary>
        /// Whether the main window was maximized (or minimized) when it was closed.
        /// </summary>
        public WindowState LastWindowState { get; set; }

        public double LastPlayerPosLeft { get; set; }

        public double LastPlayerPosTop { get; set; }

        public double LastPlayerWidth { get; set; } = 640;

        public double LastPlayerHeight { get; set; } = 360;

        public double LastPlaylistPlayerPosLeft { get; set; }

        public double LastPlaylistPlayerPosTop { get; set; }

        public double LastPlaylistPlayerWidth { get; set; } = 640;

        public double LastPlaylistPlayerHeight { get; set; } = 360;

        /// <summary>
        /// Whether the event list is shown (Mac).
        /// </summary>
        public bool DisplayEventsList { get; set; }

        /// <summary>
        /// Where the event list starts, in percent of the window height from the top (Mac).
        /// </summary>
        public int EventListPositionMac { get; set; } = 75;

        /// <summary>
        /// Whether the save dialog opens with its details shown (Mac).
        /// </summary>
        public bool MacSaveDialogExpanded { get; set; }

        // The widths of the download list's columns.

        public int PriorityIndexColumnVisible { get; set; } = 26;

        public int HelpColumnVisible { get; set; } = 26;

        public int IconColumnVisible { get; set; } = 26;

        public int VideoColumnVisible { get; set; } = 170;

        public int ProgressColumnVisible { get; set; } = 154;

        public int EtaColumnVisible { get; set; } = 150;

        public int StatusInfoColumnVisible { get; set; } = 110;

        public int SizeColumnVisible { get; set; } = 70;

        public int OutputFormatColumnVisible { get; set; } = 100;

        public int FileNameColumnVisible { get; set; } = 100;

        public int FolderPathColumnVisible { get; set; } = 100;

        public int FilePathColumnVisible { get; set; } = 100;

        public int CreatedColumnVisible { get; set; } = 100;

        public int VideoBitrateColumnVisible { get; set; } = 100;

        public int AudioCodecColumnVisible { get; set; } = 100;

        public int AudioBitrateColumnVisible { get; set; } = 100;

        public int WidthColumnVisible { get; set; } = 100;

        public int HeightColumnVisible { get; set; } = 100;

        public int SampleRateColumnVisible { get; set; } = 100;

        public int VideoLengthColumnVisible { get; set; } = 110;

        private static string UserFolder(Environment.SpecialFolder folder)
        {
            string path = Environment.GetFolderPath(folder);
            return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : path;
        }
    }
}
