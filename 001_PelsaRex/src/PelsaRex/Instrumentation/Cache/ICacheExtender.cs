/*
 * Maps a requested URL to a replacement URL string for the cache layer.
 */
namespace PelsaRex.Instrumentation.Cache
{
    internal interface ICacheExtender
    {
        string GetMappedURL(string requestedURL);
    }
}
