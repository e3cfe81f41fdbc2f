using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VD.Core.Models
{
    /// <summary>
    /// What BaseResolver.GetInitialResourceInfo learned of a page before its download starts.
    /// Duration is the formatted length ("hh:mm:ss"), empty when unknown.
    /// </summary>
    public class InitialResourceInfo
    {
        public string Title { get; set; }

        public string Duration { get; set; }

        /// <summary>
        /// The length in whole seconds: Duration read as "hh:mm:ss", "mm:ss" or plain seconds,
        /// else the longest length a mirror knows; 0 when unknown.
        /// </summary>
        public int DurationInSeconds
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Duration))
                {
                    int seconds = 0;
                    bool valid = true;
                    foreach (var part in Duration.Trim().Split(':'))
                    {
                        double value;
                        if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < 0)
                        {
                            valid = false;
                            break;
                        }
                        seconds = seconds * 60 + (int)value;
                    }
                    if (valid && seconds > 0)
                    {
                        return seconds;
                    }
                }
                return Mirrors == null || Mirrors.Count == 0 ? 0 : Math.Max(0, Mirrors.Max(m => m.Duration));
            }
        }

        public string Thumbnail { get; set; }

        public ResourceLocation OriginalURL { get; set; }

        public ResourceLocation MappedUrl { get; set; }

        public List<ResourceLocation> Mirrors { get; set; }

        public VideoMetaData MetaDataInfo { get; set; }

        public SerializableDictionary<ResourceLocation, ResourceLocation[]> EpisodeParts { get; set; }

        public bool IsThisEpisodePart { get; set; }

        public DateTime? UploadDate { get; set; }

        public DateTime Timestamp { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool WasThisInfoSniffed { get; set; }

        /// <summary>
        /// The subtitle tracks the site offers, when the resolver found any.
        /// </summary>
        public List<SubtitleInfo> Subtitles { get; set; }

        /// <summary>
        /// The audio tracks the site offers, when the resolver found more than one.
        /// </summary>
        public List<AudioTrack> AudioTracks { get; set; }
    }
}
