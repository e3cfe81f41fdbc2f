namespace VD.Core.Models
{
    /// <summary>
    /// A subtitle track a site offers for a video.
    /// </summary>
    public class SubtitleInfo
    {
        public string LanguageCode { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// The track the save dialog selects first (the user's preferred language).
        /// </summary>
        public bool IsDefaultSelected { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? LanguageCode : Name;
        }
    }
}
