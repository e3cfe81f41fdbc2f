using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Video.Embedded
{
    /// <summary>
    /// Finds embedded players in a page's HTML: the addresses of its iframes, embeds, objects and
    /// its og:video meta tags that a resolver takes.
    /// </summary>
    public class PlayerEmbeddedDetector : IEmbeddedDetector
    {
        private const int TimeoutMs = 30000;

        private static readonly Regex[] Patterns =
        {
            new Regex("<iframe[^>]+src\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex("<embed[^>]+src\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex("<object[^>]+data\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex("<meta[^>]+property\\s*=\\s*[\"']og:video(?::url|:secure_url)?[\"'][^>]+content\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase | RegexOptions.Compiled)
        };

        public List<string> Links { get; } = new List<string>();

        public void ProcessUrl(string url)
        {
            Links.Clear();
            if (string.IsNullOrEmpty(url))
                return;
            string html = new HttpHelper().GetData(new ResourceLocation(url), TimeoutMs, USERAGENTS.Default);
            Links.AddRange(FindLinks(url, html));
        }

        /// <summary>
        /// The embedded video addresses in html, made absolute against pageUrl, each once.
        /// </summary>
        public static IEnumerable<string> FindLinks(string pageUrl, string html)
        {
            if (string.IsNullOrEmpty(html))
                return Enumerable.Empty<string>();
            Uri baseUri;
            Uri.TryCreate(pageUrl, UriKind.Absolute, out baseUri);
            var found = new List<string>();
            foreach (var pattern in Patterns)
            {
                foreach (Match match in pattern.Matches(html))
                {
                    string link = WebUtility.HtmlDecode(match.Groups[1].Value.Trim());
                    if (link.StartsWith("//", StringComparison.Ordinal))
                        link = (baseUri != null ? baseUri.Scheme : "https") + ":" + link;
                    Uri absolute;
                    if (baseUri != null ? !Uri.TryCreate(baseUri, link, out absolute) : !Uri.TryCreate(link, UriKind.Absolute, out absolute))
                        continue;
                    string address = absolute.ToString();
                    if (address.GetHandlerByURL() != null && !found.Contains(address))
                        found.Add(address);
                }
            }
            return found;
        }
    }
}
