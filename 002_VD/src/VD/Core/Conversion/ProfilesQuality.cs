namespace VD.Core.Conversion
{
    /// <summary>
    /// The names of the quality levels that the screens offer for a profile.
    /// </summary>
    public static class ProfilesQuality
    {
        public const string QVGA = "240p";
        public const string SD480 = "480p";
        public const string HD = "720p HD";
        public const string FHD = "1080p Full HD";
        public const string UHD = "2160p 4K";
        public const string UHD8K = "4320p 8K";
    }
}
