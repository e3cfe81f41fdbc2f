// Stand-in for the Twitter sign-in and posting service, which is not rebuilt: no sign-in is
// granted and nothing is posted; every call fails plainly, as when Twitter does not answer.
using System.Security.Cryptography;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Signs the user in to Twitter and posts messages in the user's name, with the HMAC the
    /// caller hands in (the Mac app's HMACryptor). Stand-in: nothing is granted or posted.
    /// </summary>
    public class TwitterIntegrationHelper
    {
        /// <summary>
        /// The most characters a message has; the post window counts to it.
        /// </summary>
        public const int MessageLimit = 140;

        public TwitterIntegrationHelper(HMAC hmac)
        {
        }

        /// <summary>
        /// The address of Twitter's sign-in page for a new request token; empty, as no token is granted.
        /// </summary>
        public string GetTwitterRequestToken()
        {
            return string.Empty;
        }

        /// <summary>
        /// The user's access token from the sign-in page's answer; empty, as no sign-in is granted.
        /// </summary>
        public string GetAccessToken(string responseUrl, out string tokenSecret)
        {
            tokenSecret = string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Posts the text (cut to MessageLimit with fitToLimit); false, as nothing is posted.
        /// </summary>
        public bool PostMessage(string text, bool fitToLimit)
        {
            return false;
        }
    }
}
