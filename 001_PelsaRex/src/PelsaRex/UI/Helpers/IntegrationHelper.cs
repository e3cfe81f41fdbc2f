using System;
using System.Diagnostics;
using VD.Core.ErrorManagement;

namespace PelsaRex.UI.Helpers
{
    /// <summary>
    /// Shares a video page through the sites' share pages, opened in the user's browser, where the
    /// user signs in and posts.
    /// </summary>
    public static class IntegrationHelper
    {
        private const string FacebookShareUrl = "https://www.facebook.com/sharer/sharer.php?u={0}";
        private const string TwitterShareUrl = "https://twitter.com/intent/tweet?url={0}";

        public static void ShareVideoOnFaceBook(string videoUrl)
        {
            if (string.IsNullOrEmpty(videoUrl))
                return;
            OpenInBrowser(string.Format(FacebookShareUrl, Uri.EscapeDataString(videoUrl)));
        }

        /// <summary>
        /// Opens the tweet page for videoUrl with message (when given) as the tweet's text; with
        /// addHashTag the app's hash tag is added.
        /// </summary>
        public static void ShareVideoOnTwitter(string message, string videoUrl, bool addHashTag)
        {
            if (string.IsNullOrEmpty(videoUrl))
                return;
            string url = string.Format(TwitterShareUrl, Uri.EscapeDataString(videoUrl));
            if (!string.IsNullOrEmpty(message))
                url += "&text=" + Uri.EscapeDataString(message);
            if (addHashTag)
                url += "&hashtags=TelmeLin";
            OpenInBrowser(url);
        }

        private static void OpenInBrowser(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorException("IntegrationHelper.OpenInBrowser", e);
            }
        }
    }
}
