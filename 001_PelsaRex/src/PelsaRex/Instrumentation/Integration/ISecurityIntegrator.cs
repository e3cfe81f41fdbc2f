/*
 * Site security hook made of a URL-matching regex, a request decorator and a per-URL cookie
 * lookup.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace PelsaRex.Instrumentation.Integration
{
    public interface ISecurityIntegrator
    {
        Regex SiteUrlValidator { get; }
        void EmbedSecurityOptions(HttpWebRequest request);
        string GetSecurityCookies(string url);
    }
}
