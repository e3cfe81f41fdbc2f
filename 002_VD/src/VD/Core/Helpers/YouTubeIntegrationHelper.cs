using System;
using System.Web;
using Newtonsoft.Json.Linq;
using VD.Core.Models;
using VD.Core.Settings;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Keeps the Google tokens of the YouTube sign-in: exchanges the code the sign-in page
    /// (accounts.google.com/o/oauth2/auth) gave for an access and a refresh token, and renews the
    /// access token with the refresh token. A call Google does not answer leaves the settings as
    /// they were.
    /// </summary>
    public static class YouTubeIntegrationHelper
    {
        private const string TokenUrl = "https://accounts.google.com/o/oauth2/token";
        private const string RedirectUri = "urn:ietf:wg:oauth:2.0:oob:auto";
        private const string ClientId = "YOUR_YOUTUBE_CLIENT_ID";
        private const string ClientSecret = "YOUR_YOUTUBE_CLIENT_SECRET";

        /// <summary>
        /// Exchanges the code (or a page title or address carrying it as code=) for the tokens,
        /// and stores them in GoogleAccessToken and GoogleRefreshToken.
        /// </summary>
        public static void ProcessToken(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            string code = url.Contains("code=") ? url.JustAfter("code=", "&") : url.Trim();
            var answer = Ask("code=" + HttpUtility.UrlEncode(code) + "&redirect_uri=" + HttpUtility.UrlEncode(RedirectUri)
                + "&grant_type=authorization_code");
            string accessToken = (string)answer?["access_token"];
            if (string.IsNullOrEmpty(accessToken))
            {
                return;
            }
            var settings = ApplicationSettings.Instance;
            settings.GoogleAccessToken = accessToken;
            settings.GoogleRefreshToken = (string)answer["refresh_token"] ?? settings.GoogleRefreshToken;
            settings.Save();
        }

        /// <summary>
        /// Renews GoogleAccessToken with GoogleRefreshToken; does nothing when there is none.
        /// </summary>
        public static void RequestNewToken()
        {
            var settings = ApplicationSettings.Instance;
            if (string.IsNullOrEmpty(settings.GoogleRefreshToken))
            {
                return;
            }
            var answer = Ask("refresh_token=" + HttpUtility.UrlEncode(settings.GoogleRefreshToken) + "&grant_type=refresh_token");
            string accessToken = (string)answer?["access_token"];
            if (string.IsNullOrEmpty(accessToken))
            {
                return;
            }
            settings.GoogleAccessToken = accessToken;
            settings.Save();
        }

        private static JObject Ask(string form)
        {
            var resource = new ResourceLocation(TokenUrl)
            {
                PostData = form + "&client_id=" + HttpUtility.UrlEncode(ClientId) + "&client_secret=" + HttpUtility.UrlEncode(ClientSecret)
            };
            try
            {
                return JObject.Parse(new HttpHelper().GetData(resource, 35000, USERAGENTS.Default));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
