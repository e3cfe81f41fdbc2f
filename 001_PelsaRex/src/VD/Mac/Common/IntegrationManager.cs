using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using VD.Core.Broadcasts;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Messages;
using VD.Core.Common;
using TelmeLin;
using TelmeLin.Common;

namespace VD.Mac.Common
{
	/// <summary>
	/// Integration manager that shows alerts and browser prompts on the main thread and fetches
	/// pages using the shared cookie store.
	/// </summary>
	public class IntegrationManager : IIntegrationManager
	{
        /// <summary>
        /// The main controller.
        /// </summary>
        private readonly VDMainController mainController;

        /// <summary>
        /// Initializes new instance of now playing integration manager
        /// </summary>
        public IntegrationManager(VDMainController _mainController)
        {
            mainController = _mainController;
        }

        /// <summary>
        /// Displays the alert.
        /// </summary>
	    public void DisplayAlert(string alert)
        {
            // Callers may be on a background thread, while AppKit alerts must run on the main
            // thread.
            mainController.InvokeOnMainThread(delegate 
            {
                Helper.ShowAlert(alert, NSAlertStyle.Warning, false);
            });
        }

        /// <summary>
        /// browser
        /// </summary>
        /// <param name="url">URL.</param>
        public void RedirectToBrowser(string url, string websiteTitle)
        {
            mainController.InvokeOnMainThread(delegate 
            {
                Helper.LaunchAuthBrowserQuestion(mainController.Storyboard, url, websiteTitle);
            });
        }

        /// <summary>
        /// Gets the auth page.
        /// </summary>
        /// <returns>The auth page.</returns>
        /// <param name="url">URL.</param>
        /// <param name="host">Host.</param>
        private string GetAuthPage(string url, string host)
        {
            VD.Core.Helpers.HttpHelper helper = new VD.Core.Helpers.HttpHelper();
            string responseFromServer = string.Empty;

            //get cookies
            string cookies = GetCookies(host);
            // With no stored cookies the page is fetched as an anonymous browser request, with a
            // 35000 timeout value.
            if (string.IsNullOrEmpty(cookies))
                return helper.GetData(new VD.Core.Models.ResourceLocation(url),35000, VD.Core.Helpers.USERAGENTS.BROWSER);

            //continue with prepare cookie request
            string webhost = host;
            if (webhost.StartsWith("http"))
                webhost = StringHelper.JustAfter(host, "://");

            try
            {
                CookieContainer cookieJar = new CookieContainer();
                // SetCookies reads a comma-separated "name=value" list, which is the shape
                // GetCookies builds.
                cookieJar.SetCookies(new Uri(url), cookies);

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.CookieContainer = cookieJar;

                request.Method = "GET";
                request.KeepAlive = true;
                request.Host = webhost;
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/535.2 (KHTML, like Gecko) Chrome/15.0.874.121 Safari/535.2";
                request.ProtocolVersion = HttpVersion.Version11;

                //make the request
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                // Get the stream containing content returned by the server.
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    //get response from server
                    responseFromServer = sr.ReadToEnd();
                }

                // Clean up the streams.
                response.Close();

                return responseFromServer;
            }
            catch (Exception)
            {
                // Any request or read failure returns whatever was read so far, which is an empty
                // string if the failure came before reading.
                return responseFromServer;
            }
        }

        /// <summary>
        /// Gets the cookies for the specified host
        /// </summary>
        /// <returns>The cookies.</returns>
        /// <param name="host">Host.</param>
        private string GetCookies(string host)
        {
            // Reads the shared cookie storage for the host and joins the cookies as "name=value,
            // name=value".
            NSUrl url = new NSUrl(host);
            string cookies = string.Empty;

            //get the cookies for th specified url
            NSHttpCookie[] cookiesforurl = NSHttpCookieStorage.SharedStorage.CookiesForUrl(url);

            foreach (NSHttpCookie cookie in cookiesforurl)
            {
                string obj = cookie.ToString();

                // The name and value are cut out of the cookie's text description, between the
                // label and the following line break.
                string name = StringHelper.JustBefore(StringHelper.JustAfter(obj, "name:"), Environment.NewLine);
                string value = StringHelper.JustBefore(StringHelper.JustAfter(obj, "value:"), Environment.NewLine);

                string addino = name + "=" + value + ", ";

                cookies += addino;
            }

            if (!string.IsNullOrEmpty(cookies))
            {
                // Two characters are removed to drop the trailing ", "; for example, "a=1, b=2, "
                // becomes "a=1, b=2".
                cookies = cookies.Remove(cookies.Length - 1);
                cookies = cookies.Remove(cookies.Length - 1);
            }

            return cookies;
        }

        /// <summary>
        /// Gets the facebook authorized page.
        /// </summary>
        /// <returns>The facebook authorized page.</returns>
        /// <param name="url">URL.</param>
        public string GetFacebookAuthorizedPage(string url)
        {
            return GetAuthPage(url, "https://www.facebook.com");
        }

        /// <summary>
        /// Gets the facebook token.
        /// </summary>
        /// <returns>The facebook token.</returns>
        public string GetFacebookToken()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the google token.
        /// </summary>
        /// <returns>The google token.</returns>
        public string GetGoogleToken()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the twitter token.
        /// </summary>
        /// <returns>The twitter token.</returns>
        public string GetTwitterToken()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the you tube authorized page.
        /// </summary>
        /// <returns>The you tube authorized page.</returns>
        /// <param name="url">URL.</param>
        public string GetYouTubeAuthorizedPage(string url)
        {
            return string.Empty;
        }

        /// <summary>
        /// Posts to facebook.
        /// </summary>
        /// <param name="videoPageUrl">Video page URL.</param>
        /// <param name="title">Title.</param>
        public void PostToFacebook(string videoPageUrl, string title, bool isSilent)
        {
        }

        /// <summary>
        /// Posts to twitter.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="videoPageUrl">Video page URL.</param>
        public void PostToTwitter(string text, string videoPageUrl, bool isSilent)
        {
        }
        
        /// <summary>
        /// Renews the facebook token.
        /// </summary>
        /// <returns>The facebook token.</returns>
	    public string RenewFacebookToken()
        {
            return string.Empty;
        }

		/// <summary>
		/// Renews the google token.
		/// </summary>
		/// <returns>The google token.</returns>
        public string RenewGoogleToken()
        {
            return string.Empty;
        }
	}
}
