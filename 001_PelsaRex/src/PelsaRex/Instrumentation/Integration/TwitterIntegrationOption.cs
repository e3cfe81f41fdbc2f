using System;
using VD.Core.Settings;

namespace PelsaRex.Instrumentation.Integration
{
    /// <summary>
    /// The Twitter sign-in, used to share videos.
    /// </summary>
    public class TwitterIntegrationOption : CommonIntegrationOption
    {
        public override string IntegrationName
        {
            get { return "Twitter"; }
        }

        public override string AccessToken
        {
            get { return ApplicationSettings.Instance.TwitterAccessToken; }
            protected set { ApplicationSettings.Instance.TwitterAccessToken = value; }
        }

        public override void LogOut()
        {
            ApplicationSettings.Instance.TwitterTokenSecret = null;
            base.LogOut();
        }

        /// <summary>
        /// Takes the token and its secret out of what the sign-in window got back
        /// ("oauth_token=...&amp;oauth_token_secret=...").
        /// </summary>
        public void AuthenticationWindow_TokenReceived(string responseData)
        {
            string secret = GetResponseValue(responseData, "oauth_token_secret");
            if (!string.IsNullOrEmpty(secret))
                ApplicationSettings.Instance.TwitterTokenSecret = secret;
            AcceptToken(GetResponseValue(responseData, "oauth_token"));
        }
    }
}
