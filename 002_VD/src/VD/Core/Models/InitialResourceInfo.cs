using System;
using System.Collections.Generic;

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
