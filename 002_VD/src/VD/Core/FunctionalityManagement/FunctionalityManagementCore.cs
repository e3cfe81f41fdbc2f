using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Settings;

namespace VD.Core.FunctionalityManagement
{
    /// <summary>
    /// Decides which functions the program may use. Without a licence that the licence check
    /// accepts the program is the free version and the Plus-only functions are refused. The licence
    /// check is the host program's: its LicenseFactory.LicenseHelper, found in HostAssembly, says
    /// whether the key is genuine, expired or a running trial. Until the host is set, or when it
    /// has no licence check, the program is the free version.
    /// </summary>
    public class FunctionalityManagementCore
    {
        private static readonly LimitedFunctions[] FreeFunctions =
        {
            LimitedFunctions.BrowserIntegration,
            LimitedFunctions.History,
            LimitedFunctions.RemoveRss,
            LimitedFunctions.SINGLE_TIME_SUBSCRIPTIONS,
            LimitedFunctions.SaveSearchFeeds
        };

        private Assembly _hostAssembly;
        private PropertyInfo _licenseHelperProperty;

        public static FunctionalityManagementCore Instance { get; } = new FunctionalityManagementCore();

        /// <summary>
        /// Where the edition of the last run is kept, to notice a licence that has ended.
        /// </summary>
        private static string StateLocation => Path.Combine(ApplicationSettings.LocalAppData, "functionality.json");

        /// <summary>
        /// The host program, whose licence check decides the edition.
        /// </summary>
        public Assembly HostAssembly
        {
            get => _hostAssembly;
            set
            {
                _hostAssembly = value;
                _licenseHelperProperty = FindLicenseHelper(value);
            }
        }

        /// <summary>
        /// Set once the user has been told that the program went back to the free version, so that
        /// a screen does not stack its own upgrade prompt on it; the screens clear it again.
        /// </summary>
        public bool DowngradeMessageShown { get; set; }

        /// <summary>
        /// Plus for a genuine licence that has not expired, Trial for a running trial, Free
        /// otherwise.
        /// </summary>
        public ApplicationVersion Version
        {
            get
            {
                object license = GetLicenseHelper();
                if (Flag(license, "IsGenuine") && !Flag(license, "IsExpired"))
                {
                    return ApplicationVersion.Plus;
                }
                if (Flag(license, "IsTrialActivated") && !Flag(license, "IsTrialExpired"))
                {
                    return ApplicationVersion.Trial;
                }
                return ApplicationVersion.Free;
            }
        }

        /// <summary>
        /// A genuine key of an earlier major version, which has to be upgraded.
        /// </summary>
        public bool IsOldLicense
        {
            get
            {
                object license = GetLicenseHelper();
                return Flag(license, "IsGenuine") && !Flag(license, "IsV6Key");
            }
        }

        /// <summary>
        /// Whether the function may be used now: always in the Plus version and during a trial,
        /// in the free version only for the free functions. A refusal with showPopup set puts the
        /// upgrade message into the event log.
        /// </summary>
        public bool CheckAvailability(LimitedFunctions function, bool showPopup = false)
        {
            ApplicationVersion version = Version;
            if (version == ApplicationVersion.Plus || version == ApplicationVersion.Trial || FreeFunctions.Contains(function))
            {
                return true;
            }
            if (showPopup)
            {
                AddWarning(WarningKey(WarningFromLimitedFunction(function)));
            }
            return false;
        }

        /// <summary>
        /// The upgrade message that belongs to a refused function.
        /// </summary>
        public PlusFeatureWarnings WarningFromLimitedFunction(LimitedFunctions function)
        {
            switch (function)
            {
                case LimitedFunctions.ADD_SUBSCRIPTIONS:
                case LimitedFunctions.AddUnlimitedSubscriptions:
                case LimitedFunctions.Auto_DL_3plus:
                case LimitedFunctions.FreeAccountAutoDowaload:
                case LimitedFunctions.AutoSubscription_noLimits:
                case LimitedFunctions.SINGLE_TIME_SUBSCRIPTIONS:
                case LimitedFunctions.SaveSearchFeeds:
                case LimitedFunctions.RemoveRss:
                    return PlusFeatureWarnings.LimitedFeeds;
                case LimitedFunctions.MULTIPLE_DOWNLOADS_OPTION:
                case LimitedFunctions.BatchDownload:
                case LimitedFunctions.unlimited_multi_downloads:
                    return PlusFeatureWarnings.LimitedBatchDownloads;
                case LimitedFunctions.EmbeddedVideoAnalysing:
                    return PlusFeatureWarnings.EmbeddedDetectionLimitation;
                case LimitedFunctions.PlaylistFeature:
                case LimitedFunctions.Playlist_ACHPlaylist:
                case LimitedFunctions.tracking_playlist:
                    return PlusFeatureWarnings.LimitedPlaylistDownloads;
                case LimitedFunctions.MaximumDailyConversionLimit:
                case LimitedFunctions.ConversionFeature:
                    return PlusFeatureWarnings.LimitedConversions;
                case LimitedFunctions.History:
                case LimitedFunctions.HistoryCatcher:
                case LimitedFunctions.HistoryFeature:
                case LimitedFunctions.CacheHistory:
                    return PlusFeatureWarnings.LimitedHistory;
                case LimitedFunctions.ConvertToCustomPresets:
                case LimitedFunctions.CustomProfileMgmt:
                    return PlusFeatureWarnings.LimitedCustomProfiles;
                case LimitedFunctions.ScheduleTasks:
                case LimitedFunctions.TimeScheduleChange:
                    return PlusFeatureWarnings.LimitedScheduler;
                case LimitedFunctions.DownloadVideosAbove1080p:
                    return PlusFeatureWarnings.LimitedHighResolution;
                default:
                    return PlusFeatureWarnings.PremiumVersionOnly;
            }
        }

        /// <summary>
        /// Puts a warning into the event log when the key or the trial has run out.
        /// </summary>
        public Task WarnLicenseExpired()
        {
            object license = GetLicenseHelper();
            if (Flag(license, "IsGenuine") && Flag(license, "IsExpired"))
            {
                AddWarning("LicenseExpired");
            }
            else if (Flag(license, "IsTrialActivated") && Flag(license, "IsTrialExpired"))
            {
                AddWarning("TrialExpired");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts a warning into the event log, once, when the program is the free version after a
        /// run as Plus or trial, and sets DowngradeMessageShown. The edition is kept in a file of
        /// its own for the next run.
        /// </summary>
        public Task WarnVersionDowngrade()
        {
            ApplicationVersion version = Version;
            ApplicationVersion? last = null;
            try
            {
                if (File.Exists(StateLocation))
                {
                    last = JsonConvert.DeserializeObject<State>(File.ReadAllText(StateLocation))?.LastVersion;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
            }
            if (version == ApplicationVersion.Free && (last == ApplicationVersion.Plus || last == ApplicationVersion.Trial))
            {
                AddWarning(WarningKey(PlusFeatureWarnings.DowngradeMessageAppVersion));
                DowngradeMessageShown = true;
            }
            if (last != version)
            {
                try
                {
                    File.WriteAllText(StateLocation, JsonConvert.SerializeObject(new State { LastVersion = version }));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
            return Task.CompletedTask;
        }

        // The host's static LicenseHelper property of its LicenseFactory class.
        private static PropertyInfo FindLicenseHelper(Assembly host)
        {
            if (host == null)
            {
                return null;
            }
            Type[] types;
            try
            {
                types = host.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.Name == "LicenseFactory")
                .Select(t => t.GetProperty("LicenseHelper", BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(p => p != null);
        }

        private object GetLicenseHelper()
        {
            try
            {
                return _licenseHelperProperty?.GetValue(null);
            }
            catch (Exception)
            {
                // A licence check that fails accepts nothing.
                return null;
            }
        }

        private static bool Flag(object license, string name)
        {
            if (license == null)
            {
                return false;
            }
            try
            {
                return license.GetType().GetProperty(name)?.GetValue(license) is bool value && value;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void AddWarning(string key)
        {
            LogManager.Instance.Add(new LogItem
            {
                Type = LogItemType.Warning,
                Description = LocExtension.GetString(key),
                Occured = DateTime.Now
            });
        }

        // The message's text key, which is the name of the value the Plus-features window shows.
        private static string WarningKey(PlusFeatureWarnings warning)
        {
            switch (warning)
            {
                case PlusFeatureWarnings.LimitedBatchDownloads: return "LimitedBatchDownloads";
                case PlusFeatureWarnings.LimitedFeeds: return "LimitedFeeds";
                case PlusFeatureWarnings.LimitedConversions: return "LimitedConversions";
                case PlusFeatureWarnings.LimitedHistory: return "LimitedHistory";
                case PlusFeatureWarnings.LimitedPlaylistDownloads: return "LimitedPlaylistDownloads";
                case PlusFeatureWarnings.LimitedHighResolution: return "LimitedHighResolution";
                case PlusFeatureWarnings.LimitedCustomProfiles: return "LimitedCustomProfiles";
                case PlusFeatureWarnings.LimitedScheduler: return "LimitedScheduler";
                case PlusFeatureWarnings.EmbeddedDetectionLimitation: return "EmbeddedDetectionLimitation";
                case PlusFeatureWarnings.DowngradeMessageAppVersion: return "DowngradeMessageAppVersion";
                default: return "PremiumVersionOnly";
            }
        }

        private class State
        {
            public ApplicationVersion LastVersion { get; set; }
        }
    }
}
