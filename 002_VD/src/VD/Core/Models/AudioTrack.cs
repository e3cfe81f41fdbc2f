namespace VD.Core.Models
{
    /// <summary>
    /// One of a video's audio tracks (a language or a commentary), as the site lists it.
    /// </summary>
    public class AudioTrack
    {
        public string Id { get; set; }

        public string LanguageCode { get; set; }

        public string Name { get; set; }

        public ResourceLocation Location { get; set; }

        /// <summary>
        /// The track the site plays unless another is chosen.
        /// </summary>
        public bool IsDefaultTrack { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? LanguageCode : Name;
        }
    }
}
