using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Settings;

namespace VD.Core.Feeds
{
    /// <summary>
    /// The feeds the user follows, kept in the application-data folder: read on first use of
    /// Instance, written by Save. DownloadFeedItemData reads a feed's videos.
    /// </summary>
    public class FeedsManager
    {
        private static readonly object InstanceLock = new object();
        private static readonly object SaveLock = new object();
        private static FeedsManager _instance;

        public static string FeedsLocation => Path.Combine(ApplicationSettings.LocalAppData, "feeds.json");

        public static FeedsManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        /// <summary>
        /// Raised after Save wrote the feeds.
        /// </summary>
        public event EventHandler OnSaved;

        /// <summary>
        /// The followed feeds; adding or removing one raises CollectionChanged.
        /// </summary>
        public SerializableList<FeedDescription> FeedDescriptions { get; } = new SerializableList<FeedDescription>();

        public void Save()
        {
            lock (SaveLock)
            {
                File.WriteAllText(FeedsLocation, JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
            }
            OnSaved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Whether a followed feed already reads this address, or was made from this page: the
        /// same address apart from http/https, "www.", a final "/" and its pageToken and
        /// access_token parameters.
        /// </summary>
        public static bool FeedExists(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            string key = FeedKey(url);
            return Instance.FeedDescriptions.ToList().Any(f => FeedKey(f.Url) == key || FeedKey(f.OriginalUrl) == key);
        }

        /// <summary>
        /// Reads the feed's videos from its address. Each one gets the feed (Feed, FeedType) and
        /// IsNew when the feed's stored videos don't have its address yet; the feed's stored
        /// videos themselves are left as they are. With paged, the YouTube page continuationToken
        /// is read, else the first page; continuationToken is then the next page's token, or
        /// empty. A token, when given, signs the YouTube API request. apiError tells that the
        /// feed could not be read or the API answered an error; the videos are then none.
        /// </summary>
        public static IEnumerable<FeedItemInfo> DownloadFeedItemData(FeedDescription description, string token, ref string continuationToken, out bool apiError, bool paged)
        {
            string message;
            string pageToken = paged ? continuationToken : null;
            var items = Read(description, token, ref pageToken, out message);
            continuationToken = pageToken;
            apiError = message != null;
            return items;
        }

        /// <summary>
        /// Reads the feed's videos as the other overload does, from the YouTube page tab (empty
        /// for the first page); message is why the feed could not be read, else empty.
        /// </summary>
        public static IEnumerable<FeedItemInfo> DownloadFeedItemData(FeedDescription description, string tab, out string message, out bool apiError)
        {
            string pageToken = tab;
            var items = Read(description, null, ref pageToken, out message);
            apiError = message != null;
            message = message ?? string.Empty;
            return items;
        }

        private static List<FeedItemInfo> Read(FeedDescription description, string token, ref string pageToken, out string error)
        {
            string url = description.Url;
            bool youTubeApi = url != null && url.Contains("googleapis.com/youtube/");
            if (youTubeApi && !string.IsNullOrEmpty(pageToken))
            {
                url = Regex.IsMatch(url, "[?&]pageToken=")
                    ? Regex.Replace(url, "([?&]pageToken=)[^&]*", "${1}" + Uri.EscapeDataString(pageToken))
                    : url + "&pageToken=" + Uri.EscapeDataString(pageToken);
            }
            pageToken = string.Empty;
            List<FeedItemInfo> items;
            try
            {
                var resource = new ResourceLocation(url);
                string bearer = !string.IsNullOrEmpty(token) ? token : YouTubeAPIv3.YouTubeAPIv3.AccessToken;
                if (youTubeApi && !url.Contains("access_token=") && !string.IsNullOrEmpty(bearer))
                {
                    resource.Headers["Authorization"] = "Bearer " + bearer;
                }
                string data = new HttpHelper().GetData(resource, 35000, USERAGENTS.Default);
                items = FeedReader.Read(data, url, out pageToken, out error);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is XmlException
                || ex is JsonException || ex is UriFormatException || ex is InvalidOperationException || ex is ArgumentException)
            {
                error = ex.Message;
                return new List<FeedItemInfo>();
            }

            var stored = new HashSet<string>((description.FeedItems ?? new SerializableList<DownloadedFeedItems>()).ToList().Select(f => f.Url));
            foreach (var item in items)
            {
                item.Feed = description;
                item.FeedType = description.FeedType;
                item.IsNew = !stored.Contains(item.LinkUrl);
            }
            description.Contents = items;
            return items;
        }

        /// <summary>
        /// The address without scheme, "www.", final "/", pageToken and access_token, so that
        /// two spellings of one feed compare equal; null for none.
        /// </summary>
        private static string FeedKey(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            string key = Regex.Replace(url.Trim(), "^[a-zA-Z]+://(www\\.)?", string.Empty);
            key = Regex.Replace(key, "[?&](pageToken|access_token)=[^&]*", string.Empty);
            return key.TrimEnd('/');
        }

        private static FeedsManager Load()
        {
            try
            {
                if (File.Exists(FeedsLocation))
                {
                    return JsonConvert.DeserializeObject<FeedsManager>(File.ReadAllText(FeedsLocation)) ?? new FeedsManager();
                }
            }
            catch (JsonException)
            {
            }
            catch (IOException)
            {
            }
            return new FeedsManager();
        }
    }
}
