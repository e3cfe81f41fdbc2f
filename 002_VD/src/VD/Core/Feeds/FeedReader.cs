using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using VD.Core.Models;

namespace VD.Core.Feeds
{
    /// <summary>
    /// Turns the text of a feed into its videos: RSS 2.0 (Vimeo, SoundCloud, DailyMotion), Atom
    /// (YouTube channel feeds), the YouTube Data API v3 JSON of playlistItems and search, and the
    /// Coub timeline JSON.
    /// </summary>
    internal static class FeedReader
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        private static readonly XNamespace ITunes = "http://www.itunes.com/dtds/podcast-1.0.dtd";

        /// <summary>
        /// The videos in data, read from url. nextPageToken is the YouTube API's token of the next
        /// page, else empty; error is the message of an error the YouTube API answered, else null.
        /// Throws XmlException or JsonException on text that is not a feed.
        /// </summary>
        public static List<FeedItemInfo> Read(string data, string url, out string nextPageToken, out string error)
        {
            nextPageToken = string.Empty;
            error = null;
            string site = SiteName(url);
            List<FeedItemInfo> items;
            string text = data.TrimStart();
            if (text.StartsWith("{", StringComparison.Ordinal))
            {
                var json = JObject.Parse(text);
                if (json["error"] != null)
                {
                    error = (string)json.SelectToken("error.message") ?? json["error"].ToString();
                    return new List<FeedItemInfo>();
                }
                nextPageToken = (string)json["nextPageToken"] ?? string.Empty;
                items = json["coubs"] != null ? ReadCoub(json) : ReadYouTube(json);
            }
            else
            {
                var root = XDocument.Parse(text).Root;
                items = root.Name == Atom + "feed" ? ReadAtom(root) : ReadRss(root);
            }
            foreach (var item in items)
            {
                item.Site = site;
                item.SiteAPI = site.ToLowerInvariant();
            }
            return items;
        }

        private static List<FeedItemInfo> ReadYouTube(JObject json)
        {
            var items = new List<FeedItemInfo>();
            foreach (var entry in json["items"] ?? new JArray())
            {
                var snippet = entry["snippet"];
                string videoId = (string)snippet?.SelectToken("resourceId.videoId")
                    ?? (entry["id"] is JObject ? (string)entry["id"]["videoId"] : null);
                if (string.IsNullOrEmpty(videoId))
                {
                    continue;
                }
                var thumbnails = snippet?["thumbnails"];
                items.Add(new FeedItemInfo
                {
                    LinkUrl = "https://www.youtube.com/watch?v=" + videoId,
                    VideoName = (string)snippet?["title"],
                    Description = (string)snippet?["description"],
                    ThumnailUrl = (string)(thumbnails?.SelectToken("medium.url") ?? thumbnails?.SelectToken("high.url") ?? thumbnails?.SelectToken("default.url")),
                    Published = Date((string)snippet?["publishedAt"])
                });
            }
            return items;
        }

        private static List<FeedItemInfo> ReadCoub(JObject json)
        {
            var items = new List<FeedItemInfo>();
            foreach (var coub in json["coubs"])
            {
                string permalink = (string)coub["permalink"];
                if (string.IsNullOrEmpty(permalink))
                {
                    continue;
                }
                string picture = (string)coub["picture"]
                    ?? ((string)coub.SelectToken("image_versions.template"))?.Replace("%{version}", "med");
                var item = new FeedItemInfo
                {
                    LinkUrl = "https://coub.com/view/" + permalink,
                    VideoName = (string)coub["title"],
                    ThumnailUrl = picture,
                    Published = Date((string)coub["published_at"] ?? (string)coub["created_at"])
                };
                double? seconds = (double?)coub["duration"];
                if (seconds.HasValue)
                {
                    item.Duration = TimeSpan.FromSeconds(seconds.Value);
                }
                items.Add(item);
            }
            return items;
        }

        private static List<FeedItemInfo> ReadRss(XElement root)
        {
            var items = new List<FeedItemInfo>();
            foreach (var entry in root.Descendants("item"))
            {
                var guid = entry.Element("guid");
                string link = (string)entry.Element("link");
                if (string.IsNullOrWhiteSpace(link) && guid != null && (string)guid.Attribute("isPermaLink") != "false")
                {
                    link = guid.Value;
                }
                if (string.IsNullOrWhiteSpace(link))
                {
                    continue;
                }
                var image = entry.Descendants(Media + "content")
                    .FirstOrDefault(c => (string)c.Attribute("medium") == "image" || ((string)c.Attribute("type") ?? string.Empty).StartsWith("image/", StringComparison.Ordinal));
                var enclosure = entry.Elements("enclosure")
                    .FirstOrDefault(c => ((string)c.Attribute("type") ?? string.Empty).StartsWith("image/", StringComparison.Ordinal));
                var item = new FeedItemInfo
                {
                    LinkUrl = link.Trim(),
                    VideoName = (string)entry.Element("title"),
                    Description = (string)entry.Element("description") ?? (string)entry.Descendants(Media + "description").FirstOrDefault(),
                    ThumnailUrl = (string)entry.Descendants(Media + "thumbnail").FirstOrDefault()?.Attribute("url")
                        ?? (string)image?.Attribute("url")
                        ?? (string)entry.Element(ITunes + "image")?.Attribute("href")
                        ?? (string)enclosure?.Attribute("url"),
                    Published = Date((string)entry.Element("pubDate"))
                };
                item.Duration = Duration((string)entry.Element(ITunes + "duration")
                    ?? (string)entry.Descendants(Media + "content").FirstOrDefault()?.Attribute("duration"));
                items.Add(item);
            }
            return items;
        }

        private static List<FeedItemInfo> ReadAtom(XElement root)
        {
            var items = new List<FeedItemInfo>();
            foreach (var entry in root.Elements(Atom + "entry"))
            {
                var link = entry.Elements(Atom + "link")
                    .FirstOrDefault(l => (string)l.Attribute("rel") == null || (string)l.Attribute("rel") == "alternate");
                string href = (string)link?.Attribute("href");
                if (string.IsNullOrWhiteSpace(href))
                {
                    continue;
                }
                items.Add(new FeedItemInfo
                {
                    LinkUrl = href,
                    VideoName = (string)entry.Element(Atom + "title"),
                    Description = (string)entry.Descendants(Media + "description").FirstOrDefault()
                        ?? (string)entry.Element(Atom + "summary") ?? (string)entry.Element(Atom + "content"),
                    ThumnailUrl = (string)entry.Descendants(Media + "thumbnail").FirstOrDefault()?.Attribute("url"),
                    Published = Date((string)entry.Element(Atom + "published") ?? (string)entry.Element(Atom + "updated"))
                });
            }
            return items;
        }

        /// <summary>
        /// A date as feeds write it (RFC 822 in RSS, ISO 8601 elsewhere) in local time, or
        /// DateTime.MinValue when there is none.
        /// </summary>
        private static DateTime Date(string text)
        {
            DateTimeOffset date;
            if (!string.IsNullOrWhiteSpace(text)
                && DateTimeOffset.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
            {
                return date.LocalDateTime;
            }
            return default(DateTime);
        }

        /// <summary>
        /// "HH:MM:SS", "MM:SS" or a number of seconds.
        /// </summary>
        private static TimeSpan Duration(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return TimeSpan.Zero;
            }
            double seconds = 0;
            foreach (var part in text.Trim().Split(':'))
            {
                double value;
                if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return TimeSpan.Zero;
                }
                seconds = seconds * 60 + value;
            }
            return TimeSpan.FromSeconds(seconds);
        }

        private static string SiteName(string url)
        {
            string host = new Uri(url).Host.ToLowerInvariant();
            if (host.Contains("googleapis.com") || host.Contains("youtube.com"))
            {
                return "YouTube";
            }
            if (host.Contains("vimeo.com"))
            {
                return "Vimeo";
            }
            if (host.Contains("soundcloud.com"))
            {
                return "SoundCloud";
            }
            if (host.Contains("dailymotion.com"))
            {
                return "DailyMotion";
            }
            if (host.Contains("coub.com"))
            {
                return "Coub";
            }
            return host.StartsWith("www.", StringComparison.Ordinal) ? host.Substring(4) : host;
        }
    }
}
