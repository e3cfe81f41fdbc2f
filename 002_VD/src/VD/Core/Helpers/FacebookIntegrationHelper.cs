using VD.Core.Settings;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Keeps the Facebook access token the sign-in page gave.
    /// </summary>
    public static class FacebookIntegrationHelper
    {
        /// <summary>
        /// Stores the token in ApplicationSettings.FacebookAccessToken and saves the settings.
        /// urlOrToken is the token itself or an address carrying it as access_token=; nothing is
        /// stored when it carries none.
        /// </summary>
        public static void ProcessToken(string urlOrToken)
        {
            if (string.IsNullOrEmpty(urlOrToken))
            {
                return;
            }
            string token = urlOrToken.Contains("access_token=") ? urlOrToken.JustAfter("access_token=", "&") : urlOrToken.Trim();
            if (string.IsNullOrEmpty(token))
            {
                return;
            }
            ApplicationSettings.Instance.FacebookAccessToken = token;
            ApplicationSettings.Instance.Save();
        }
    }
}
