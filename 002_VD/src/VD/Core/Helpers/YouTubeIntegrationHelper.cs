// Stand-in for the Google (YouTube) sign-in service, which is not rebuilt: a token that the
// sign-in page hands back in its address is kept; no code is exchanged and no token renewed.
using VD.Core.Settings;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Keeps the Google tokens of the YouTube sign-in in GoogleAccessToken and GoogleRefreshToken.
    /// </summary>
    public static class YouTubeIntegrationHelper
    {
        /// <summary>
        /// Keeps the access token that the sign-in page's address carries (access_token=); an
        /// address with only a code leaves the settings as they were.
        /// </summary>
        public static void ProcessToken(string url)
        {
            string accessToken = string.IsNullOrEmpty(url) ? null : url.JustAfter("access_token=", "&");
            if (string.IsNullOrEmpty(accessToken))
            {
                return;
            }
            var settings = ApplicationSettings.Instance;
            settings.GoogleAccessToken = accessToken;
            settings.Save();
        }

        /// <summary>
        /// Would renew GoogleAccessToken with GoogleRefreshToken; the service is not rebuilt, so the
        /// token stays as it is.
        /// </summary>
        public static void RequestNewToken()
        {
        }
    }
}
