namespace VD.Core.Interfaces
{
    /// <summary>
    /// What the app does for the core with the user's browser and accounts.
    /// </summary>
    public interface IIntegrationManager
    {
        /// <summary>
        /// Opens url in the app's browser so that the site's page can be read from there.
        /// </summary>
        void RedirectToBrowser(string url, string websiteTitle);

        /// <summary>
        /// Posts the text with the video's page to the user's Twitter account.
        /// </summary>
        void PostToTwitter(string text, string videoPageUrl, bool isSilent);
    }
}
