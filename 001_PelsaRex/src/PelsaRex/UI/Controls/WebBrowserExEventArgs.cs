using System.ComponentModel;

namespace PelsaRex.UI.Controls
{
    /// <summary>
    /// The browser is about to open Url; setting Cancel stops it.
    /// </summary>
    public class WebBrowserExBeforeNavigate2EventArgs : CancelEventArgs
    {
        public WebBrowserExBeforeNavigate2EventArgs(string url, string targetFrameName, string postData, string headers)
        {
            Url = url;
            TargetFrameName = targetFrameName;
            PostData = postData;
            Headers = headers;
        }

        public string Url { get; private set; }

        public string TargetFrameName { get; private set; }

        public string PostData { get; private set; }

        public string Headers { get; private set; }
    }

    /// <summary>
    /// Opening Url failed with StatusCode; setting Cancel keeps the browser's error page from showing.
    /// </summary>
    public class WebBrowserExNavigateErrorEventArgs : CancelEventArgs
    {
        public WebBrowserExNavigateErrorEventArgs(string url, string frame, int statusCode)
        {
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
        }

        public string Url { get; private set; }

        public string Frame { get; private set; }

        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// A page asks for a new window showing Url, opened from UrlContext; setting Cancel stops it.
    /// </summary>
    public class WebBrowserExNewWindow3EventArgs : CancelEventArgs
    {
        public WebBrowserExNewWindow3EventArgs(string url, string urlContext, uint flags)
        {
            Url = url;
            UrlContext = urlContext;
            Flags = flags;
        }

        public string Url { get; private set; }

        public string UrlContext { get; private set; }

        public uint Flags { get; private set; }
    }
}
