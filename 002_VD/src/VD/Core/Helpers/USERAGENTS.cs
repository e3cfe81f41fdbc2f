namespace VD.Core.Helpers
{
    /// <summary>
    /// The browsers HttpHelper can present itself as.
    /// </summary>
    public enum USERAGENTS
    {
        /// <summary>Chrome on a Windows desktop.</summary>
        Default,
        /// <summary>Firefox on a Windows desktop.</summary>
        FIREFOX,
        /// <summary>No User-Agent header at all, as an API client sends.</summary>
        NONE,

        // Other names of Default, as the apps' files call it.
        DEFAULT = Default,
        BROWSER = Default,
        CHROME_WINDOWS = Default,
        STANDARD_DESKTOP_CHROME = Default
    }
}
