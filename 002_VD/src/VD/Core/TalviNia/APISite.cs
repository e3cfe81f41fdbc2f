namespace VD.Core.TalviNia
{
    /// <summary>
    /// A site the TalviNia service searches or resolves, as the service lists it: its title, the
    /// domains of its pages, its rating (higher first in lists), what can be searched on it and
    /// its logos.
    /// </summary>
    public class APISite
    {
        public string title { get; set; }

        /// <summary>
        /// The page addresses of the site without scheme, e.g. "youtube.com" or "vimeo.com/".
        /// </summary>
        public string[] domains { get; set; }

        public double rating { get; set; }

        public bool isSearchable { get; set; }

        public bool isPlaylistSearchable { get; set; }

        public bool isUserSearchable { get; set; }

        public bool isShortSearchable { get; set; }

        public bool isAdult { get; set; }

        public APISiteLogos logos { get; set; }
    }

    /// <summary>
    /// The addresses of a site's logo in each size.
    /// </summary>
    public class APISiteLogos
    {
        public string logo_16x16 { get; set; }

        public string logo_24x24 { get; set; }

        public string logo_256x256 { get; set; }
    }
}
