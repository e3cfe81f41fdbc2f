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
    }
}
