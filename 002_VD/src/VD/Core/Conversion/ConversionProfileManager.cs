using System.Collections.Generic;
using System.Linq;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Conversion
{
    /// <summary>
    /// The conversion profiles and the choice of a video's streams for one of them.
    /// </summary>
    public class ConversionProfileManager
    {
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
            bool audioProfile = (profile.Identity ?? string.Empty).Contains("Audio") || profile.FileFormat == ".mp3";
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
    }
}
