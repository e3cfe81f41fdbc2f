using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using VD.Core.Messages;

namespace VD.Core.Settings
{
    /// <summary>
    /// The user's settings, kept as XML in the application-data folder: read on first use of
    /// Instance, written by Save. A missing or unreadable file gives the defaults.
    /// </summary>
    public class ApplicationSettings
    {
        public enum DownloadCCChoice
        {
            Yes
        }

        private static readonly object InstanceLock = new object();
        private static ApplicationSettings _instance;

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

        public void Save()
        {
            using (var stream = File.Create(SettingsLocation))
            {
                new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
            }
        }

        public bool DownloadAutoSubtitles { get; set; }

        public DownloadCCChoice DownloadClosedCaptionsImmediately { get; set; }

        public string CCPreferredLanguage { get; set; }

        public string CCAlternativeLanguage { get; set; }

        public string CCLanguageSelected { get; set; }

        public bool HttpProxyUse { get; set; }

        public string HttpProxy { get; set; }

        public string HttpPort { get; set; }

        public string ProxyUser { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// The folder downloads go to when no other is chosen.
        /// </summary>
        public string DefaultDirectory { get; set; } = string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos))
            ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

        /// <summary>
        /// The folders chosen last for downloads, the newest last.
        /// </summary>
        public ObservableCollection<string> FavoriteDiskLocations { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The pattern of the names of downloaded files, e.g. "%title%"; empty for the profile's.
        /// </summary>
        public string OutputFileFormat { get; set; }

        /// <summary>
        /// How many downloads run at once; the others wait in the queue.
        /// </summary>
        public int ConcurrentDownloads { get; set; } = 3;

        /// <summary>
        /// The most a download reads at once, in KiB; 0 for no limit.
        /// </summary>
        public long MaxDownloadSpeedLimit { get; set; }

        /// <summary>
        /// Whether a download waits when the free space of the download drive falls below
        /// LowSpaceThreshold megabytes.
        /// </summary>
        public bool MonitorDiskSpace { get; set; }

        public long LowSpaceThreshold { get; set; } = 500;

        public bool AutoPostToTwitter { get; set; }
    }
}
