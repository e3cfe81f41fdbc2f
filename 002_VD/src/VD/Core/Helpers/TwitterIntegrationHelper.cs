using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using VD.Core.Models;
using VD.Core.Settings;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Signs the user in to Twitter with OAuth 1.0a and posts messages in the user's name. The
    /// requests are signed with the HMAC-SHA1 the caller hands in (the Mac app's HMACryptor);
    /// the user's token and secret are those of ApplicationSettings. Every call fails plainly
    /// (an empty answer or false) when Twitter does not answer as OAuth says.
    /// </summary>
    public class TwitterIntegrationHelper
    {
        private const string RequestTokenUrl = "https://api.twitter.com/oauth/request_token";
        private const string AccessTokenUrl = "https://api.twitter.com/oauth/access_token";
        private const string UpdateStatusUrl = "https://api.twitter.com/1.1/statuses/update.json";
        private const string CallbackUrl = "https://videoapp.example";
        private const string ConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
        private const string ConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

        /// <summary>
        /// The most characters a message has; the post window counts to it.
        /// </summary>
        public const int MessageLimit = 140;

        private readonly HMAC _hmac;

        public TwitterIntegrationHelper(HMAC hmac)
        {
            _hmac = hmac;
        }

        /// <summary>
        /// A request token for the sign-in page (api.twitter.com/oauth/authorize), which comes
        /// back to the program's address with it; empty when Twitter gives none.
        /// </summary>
        public string GetTwitterRequestToken()
        {
            var answer = Send(RequestTokenUrl, new Dictionary<string, string> { { "oauth_callback", CallbackUrl } },
                new Dictionary<string, string>(), null);
            return answer != null && answer.Get("oauth_callback_confirmed") == "true" ? answer.Get("oauth_token") ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Exchanges the address the sign-in page came back with (its oauth_token and
        /// oauth_verifier) for the user's access token, and its secret in tokenSecret; both
        /// empty when Twitter gives none.
        /// </summary>
        public string GetAccessToken(string responseUrl, out string tokenSecret)
        {
            tokenSecret = string.Empty;
            int query = (responseUrl ?? string.Empty).IndexOf('?');
            var values = HttpUtility.ParseQueryString(query < 0 ? string.Empty : responseUrl.Substring(query + 1));
            string token = values.Get("oauth_token");
            string verifier = values.Get("oauth_verifier");
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(verifier))
            {
                return string.Empty;
            }
            var answer = Send(AccessTokenUrl, new Dictionary<string, string> { { "oauth_token", token } },
                new Dictionary<string, string> { { "oauth_verifier", verifier } }, null);
            if (answer == null || string.IsNullOrEmpty(answer.Get("oauth_token")) || string.IsNullOrEmpty(answer.Get("oauth_token_secret")))
            {
                return string.Empty;
            }
            tokenSecret = answer.Get("oauth_token_secret");
            return answer.Get("oauth_token");
        }

        /// <summary>
        /// Posts text (the video's title or a note, and its address) in the signed-in user's name;
        /// with fitToLimit a longer text is cut to MessageLimit characters. False when the user
        /// is not signed in or Twitter refuses the post.
        /// </summary>
        public bool PostMessage(string text, bool fitToLimit)
        {
            var settings = ApplicationSettings.Instance;
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(settings.TwitterAccessToken) || string.IsNullOrEmpty(settings.TwitterTokenSecret))
            {
                return false;
            }
            if (fitToLimit && text.Length > MessageLimit)
            {
                text = text.Substring(0, MessageLimit);
            }
            string json = Post(UpdateStatusUrl, new Dictionary<string, string> { { "oauth_token", settings.TwitterAccessToken } },
                new Dictionary<string, string> { { "status", text } }, settings.TwitterTokenSecret);
            return json != null && json.Contains("\"id_str\"");
        }

        private System.Collections.Specialized.NameValueCollection Send(string url, Dictionary<string, string> oauth,
            Dictionary<string, string> form, string tokenSecret)
        {
            string answer = Post(url, oauth, form, tokenSecret);
            return answer == null ? null : HttpUtility.ParseQueryString(answer);
        }

        /// <summary>
        /// POSTs the form to url with an OAuth header signed over the oauth and form values; the
        /// answer's text, or null when the request fails.
        /// </summary>
        private string Post(string url, Dictionary<string, string> oauth, Dictionary<string, string> form, string tokenSecret)
        {
            var parameters = new Dictionary<string, string>(oauth)
            {
                { "oauth_consumer_key", ConsumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture) },
                { "oauth_version", "1.0" }
            };
            string signed = string.Join("&", parameters.Concat(form)
                .Select(p => Escape(p.Key) + "=" + Escape(p.Value))
                .OrderBy(p => p, StringComparer.Ordinal));
            string baseString = "POST&" + Escape(url) + "&" + Escape(signed);
            _hmac.Key = Encoding.ASCII.GetBytes(Escape(ConsumerSecret) + "&" + Escape(tokenSecret ?? string.Empty));
            parameters["oauth_signature"] = Convert.ToBase64String(_hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));

            var resource = new ResourceLocation(url);
            try
            {
                using (var client = new HttpHelper().GetHttpClient(resource, 35000))
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    request.Headers.TryAddWithoutValidation("Authorization",
                        "OAuth " + string.Join(", ", parameters.Select(p => Escape(p.Key) + "=\"" + Escape(p.Value) + "\"")));
                    request.Content = new StringContent(string.Join("&", form.Select(p => Escape(p.Key) + "=" + Escape(p.Value))),
                        Encoding.UTF8, "application/x-www-form-urlencoded");
                    using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult() : null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Percent-encoding as OAuth 1.0 asks: all but letters, digits and "-._~".
        /// </summary>
        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
