/*
 * Value pair holding the document title and page URL for captured RTMP data.
 */
namespace PelsaRex.Instrumentation
{
    public struct RtmpCapturedData
    {
        public string DocumentTitle;
        public string PageUrl;
    }
}
