using PelsaRex.ViewModel;
using VD.Core.Settings;

namespace PelsaRex.Instrumentation.Integration
{
    /// <summary>
    /// The Facebook sign-in, used to share videos.
    /// </summary>
    public class FacebookIntegrationOption : CommonIntegrationOption
    {
        public override string IntegrationName
        {
            get { return "Facebook"; }
        }

        public override string AccessToken
        {
            get { return ApplicationSettings.Instance.FacebookAccessToken; }
            protected set { ApplicationSettings.Instance.FacebookAccessToken = value; }
        }

        /// <summary>
        /// Takes the access token out of what the sign-in window got back; a response without one
        /// leaves the option as it was.
        /// </summary>
        public void ProcessToken(string responseData, WABViewModel authLogic)
        {
            AcceptToken(GetResponseValue(responseData, "access_token"));
        }
    }
}
