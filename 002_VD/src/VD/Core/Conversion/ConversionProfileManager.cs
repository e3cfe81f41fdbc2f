using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Settings;

namespace VD.Core.Conversion
{
    /// <summary>
    /// The conversion profiles: the program's own (Profiles.json, shipped in the core) in their
    /// groups, the user's custom ones (kept in the application-data folder), and the ones used
    /// last, which head the tree of groups that the screens list.
    /// </summary>
    public class ConversionProfileManager
    {
        /// <summary>
        /// The profile that keeps a download as it comes.
        /// </summary>
        public const string DEFAULT_PROFILE_ID = "VideoOptionOriginal";

        private const int FavoritesCount = 5;
        private const string LastUsedCaptionId = "LastUsed";
        private const string CustomCaptionId = "Custom";

        private static readonly object InstanceLock = new object();
        private static ConversionProfileManager _instance;

        private static readonly JsonSerializerSettings DataSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore
        };

        private class ProfileData
        {
            public List<VideoConversionProfile> Profiles { get; set; }

            public List<ProfileGroup> Groups { get; set; }
        }

        public static ConversionProfileManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = new ConversionProfileManager());
                }
            }
        }

        public static string ProfilesLocation => Path.Combine(ApplicationSettings.LocalAppData, "profiles.json");

        private ConversionProfileManager()
        {
            ProfileData data;
            using (var stream = typeof(ConversionProfileManager).Assembly.GetManifestResourceStream("VD.Core.Conversion.Profiles.json"))
            using (var reader = new StreamReader(stream))
            {
                data = JsonConvert.DeserializeObject<ProfileData>(reader.ReadToEnd(), DataSettings);
            }
            foreach (var profile in data.Profiles)
            {
                profile.IsPredefinedFormat = true;
            }
            DefaultProfiles.Add(data.Profiles);
            Groups = data.Groups;
            Profiles.Add(DefaultProfiles);
            Profiles.Add(LoadCustomProfiles());
            UpdateCustomAndFavoritesProfiles();
        }

        /// <summary>
        /// Raised when the profiles used last changed.
        /// </summary>
        public event EventHandler FavoritesChanged;

        /// <summary>
        /// Every profile: the program's own and the user's.
        /// </summary>
        public ConversionProfileList Profiles { get; } = new ConversionProfileList();

        /// <summary>
        /// The program's own profiles.
        /// </summary>
        public ConversionProfileList DefaultProfiles { get; } = new ConversionProfileList();

        /// <summary>
        /// The profiles used last, the newest first.
        /// </summary>
        public ConversionProfileList FavoritesProfiles { get; private set; } = new ConversionProfileList();

        /// <summary>
        /// The root groups of the tree: the profiles used last, the program's groups, the user's.
        /// </summary>
        public List<ProfileGroup> Groups { get; }

        /// <summary>
        /// The profile with the name, or null.
        /// </summary>
        public VideoConversionProfile Find(string name)
        {
            return Profiles.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// The profile itself with the identity, or null.
        /// </summary>
        public VideoConversionProfile FindById(string identity)
        {
            return Profiles.FirstOrDefault(p => p.Identity == identity);
        }

        /// <summary>
        /// A copy of the profile that the group's leaf stands for, or null.
        /// </summary>
        public VideoConversionProfile FromProfileGroup(ProfileGroup group)
        {
            var profile = group == null ? null : FindById(group.Identity);
            return profile == null ? null : (VideoConversionProfile)profile.Clone();
        }

        /// <summary>
        /// Puts the profile first among the ones used last, which the settings keep.
        /// </summary>
        public void AddFavoritesProfiles(VideoConversionProfile profile)
        {
            var settings = ApplicationSettings.Instance;
            var identities = settings.FavoriteConversionProfiles;
            identities.Remove(profile.Identity);
            identities.Insert(0, profile.Identity);
            while (identities.Count > FavoritesCount)
            {
                identities.RemoveAt(FavoritesCount);
            }
            settings.Save();
            UpdateCustomAndFavoritesProfiles();
            CallFavoritesChanged();
        }

        /// <summary>
        /// Makes the groups of the profiles used last and of the user's profiles again from the
        /// lists.
        /// </summary>
        public void UpdateCustomAndFavoritesProfiles()
        {
            FavoritesProfiles = new ConversionProfileList();
            FavoritesProfiles.Add(ApplicationSettings.Instance.FavoriteConversionProfiles.Select(FindById).Where(p => p != null).ToList());
            Groups.RemoveAll(g => g.CaptionId == LastUsedCaptionId || g.CaptionId == CustomCaptionId);
            if (FavoritesProfiles.Count > 0)
            {
                Groups.Insert(0, GroupOf(FavoritesProfiles, LastUsedCaptionId, "Last used", ProfileGroupIcons.favorites, 0));
            }
            var custom = Profiles.Where(p => !p.IsPredefinedFormat).ToList();
            if (custom.Count > 0)
            {
                Groups.Add(GroupOf(custom, CustomCaptionId, "Custom", ProfileGroupIcons.custom, Groups.Count + 1));
            }
        }

        /// <summary>
        /// Writes the user's profiles.
        /// </summary>
        public void SaveProfiles()
        {
            var custom = Profiles.Where(p => !p.IsPredefinedFormat).ToList();
            File.WriteAllText(ProfilesLocation, JsonConvert.SerializeObject(custom, Formatting.Indented, DataSettings));
        }

        public void CallFavoritesChanged()
        {
            FavoritesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The streams of a video that suit the profile, the best first: for an audio profile the
        /// audio streams by bitrate, else those of the profile's quality and below. With
        /// usePreferedStreamType, a profile that tries the original keeps those of its stream type
        /// when there are any.
        /// </summary>
        public static List<ResourceLocation> FindSuitableMirror(List<ResourceLocation> mirrors, VideoConversionProfile profile,
            bool usePreferedStreamType = true)
        {
            var candidates = (mirrors ?? new List<ResourceLocation>()).Where(m => m != null && !string.IsNullOrEmpty(m.URL)).ToList();
            bool audioProfile = (profile.Identity ?? string.Empty).Contains("Audio") || (profile.FileFormat ?? string.Empty).TrimStart('.') == "mp3";
            if (audioProfile && candidates.Any(m => m.AudioOnly))
            {
                return candidates.Where(m => m.AudioOnly).OrderByDescending(m => m.Bitrate).ToList();
            }
            int nextQualityLevel = Utils.NextQualityLevel((VideoQuality)profile.PreferedQuality);
            var suitable = candidates.Where(m => m.VideoStreamQuality < nextQualityLevel).OrderByDescending(m => m.VideoStreamQuality).ToList();
            if (usePreferedStreamType && profile.TryOriginal && profile.PreferedStreamType.HasValue
                && suitable.Any(m => m.StreamType == profile.PreferedStreamType.Value))
            {
                return suitable.Where(m => m.StreamType == profile.PreferedStreamType.Value).ToList();
            }
            return suitable;
        }

        private static ProfileGroup GroupOf(IEnumerable<VideoConversionProfile> profiles, string captionId, string caption,
            ProfileGroupIcons icon, int order)
        {
            return new ProfileGroup
            {
                Identity = captionId,
                CaptionId = captionId,
                Caption = caption,
                Icon = icon,
                Order = order,
                Groups = profiles.Select(p => new ProfileGroup
                {
                    Identity = p.Identity,
                    Caption = p.Name,
                    Icon = icon,
                    IsSelectable = true,
                    IsPremium = p.IsPremium
                }).ToList()
            };
        }

        private static List<VideoConversionProfile> LoadCustomProfiles()
        {
            try
            {
                if (File.Exists(ProfilesLocation))
                {
                    return JsonConvert.DeserializeObject<List<VideoConversionProfile>>(File.ReadAllText(ProfilesLocation), DataSettings)
                        ?? new List<VideoConversionProfile>();
                }
            }
            catch (JsonException)
            {
            }
            catch (IOException)
            {
            }
            return new List<VideoConversionProfile>();
        }
    }
}
