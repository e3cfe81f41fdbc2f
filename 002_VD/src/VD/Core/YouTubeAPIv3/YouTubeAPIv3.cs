using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.YouTubeAPIv3
{
    /// <summary>
    /// Searches through the YouTube Data API v3 with the signed-in user's access token. The page
    /// token of the last search is kept for the next page. Also gives the feed address of a
    /// playlist or channel, and the signed-in user's own playlists and subscriptions.
    /// </summary>
    public class YouTubeAPIv3
    {
        private const string SearchUrl = "https://www.googleapis.com/youtube/v3/search?part=snippet&maxResults={0}&q={1}&type={2}&pageToken={3}";
        private const string ChannelFeedUrl = "https://www.youtube.com/feeds/videos.xml?channel_id={0}";
        private const string PlaylistItemsUrl = "https://www.googleapis.com/youtube/v3/playlistItems?part=snippet&playlistId={0}&maxResults={1}";
        private const string ChannelsUrl = "https://www.googleapis.com/youtube/v3/channels?part=contentDetails&";
        private const string SubscriptionsUrl = "https://www.googleapis.com/youtube/v3/subscriptions?part=snippet&mine=true&maxResults=50&pageToken={0}";

        public static string AccessToken { get; set; }

        public static string SearchPageToken { get; set; }

        /// <summary>
        /// Adds what the search found to results and returns the feed of the first channel found,
        /// or an empty string. A Username search lists channels, Playlist playlists, any other
        /// type videos.
        /// </summary>
        public static string Search(SearchType type, string criterion, IList<MovieInfo> results, int count)
        {
            string kind = type == SearchType.Username ? "channel" : type == SearchType.Playlist ? "playlist" : "video";
            var resource = new ResourceLocation(string.Format(SearchUrl, count, HttpUtility.UrlEncode(criterion), kind,
                HttpUtility.UrlEncode(SearchPageToken ?? string.Empty)));
            if (!string.IsNullOrEmpty(AccessToken))
            {
                resource.Headers["Authorization"] = "Bearer " + AccessToken;
            }
            var json = JObject.Parse(new HttpHelper().GetData(resource, 35000, USERAGENTS.Default));
            SearchPageToken = (string)json["nextPageToken"] ?? string.Empty;

            string feedUrl = string.Empty;
            foreach (var item in json["items"] ?? new JArray())
            {
                var snippet = item["snippet"];
                var movie = new MovieInfo
                {
                    VideoName = (string)snippet?["title"],
                    Description = (string)snippet?["description"],
                    ThumnailUrl = (string)snippet?.SelectToken("thumbnails.default.url"),
                    Site = "YouTube",
                    SiteAPI = "youtube"
                };
                DateTime published;
                if (DateTime.TryParse((string)snippet?["publishedAt"], out published))
                {
                    movie.Published = published;
                }
                string channelId = (string)item.SelectToken("id.channelId");
                string playlistId = (string)item.SelectToken("id.playlistId");
                string videoId = (string)item.SelectToken("id.videoId");
                if (!string.IsNullOrEmpty(videoId))
                {
                    movie.LinkUrl = "https://www.youtube.com/watch?v=" + videoId;
                }
                else if (!string.IsNullOrEmpty(playlistId))
                {
                    movie.LinkUrl = "https://www.youtube.com/playlist?list=" + playlistId;
                }
                else if (!string.IsNullOrEmpty(channelId))
                {
                    movie.LinkUrl = "https://www.youtube.com/channel/" + channelId;
                    movie.IsUser = true;
                    if (string.IsNullOrEmpty(feedUrl))
                    {
                        feedUrl = string.Format(ChannelFeedUrl, channelId);
                    }
                }
                results.Add(movie);
            }
            return feedUrl;
        }

        /// <summary>
        /// The API address of the videos of a playlist, ending with "&amp;pageToken=" and pageToken.
        /// id is a playlist id; a channel id ("UC...") stands for the channel's uploads playlist.
        /// With channelID or userID, the uploads playlist of that channel or user name is looked
        /// up instead. With useAccessToken the signed-in user's AccessToken is part of the
        /// address. Empty when there is no id or the lookup fails.
        /// </summary>
        public static string GetPlayListUrl(string id, int maxResult = 50, bool useAccessToken = false, string pageToken = "", string channelID = "", string userID = "")
        {
            string playlistId = id;
            if (!string.IsNullOrEmpty(channelID) && channelID.StartsWith("UC", StringComparison.Ordinal))
            {
                playlistId = "UU" + channelID.Substring(2);
            }
            else if (!string.IsNullOrEmpty(channelID) || !string.IsNullOrEmpty(userID))
            {
                string query = !string.IsNullOrEmpty(channelID) ? "id=" + Uri.EscapeDataString(channelID) : "forUsername=" + Uri.EscapeDataString(userID);
                playlistId = (string)RequestJson(ChannelsUrl + query, AccessToken)?.SelectToken("items[0].contentDetails.relatedPlaylists.uploads");
            }
            else if (playlistId != null && playlistId.StartsWith("UC", StringComparison.Ordinal))
            {
                playlistId = "UU" + playlistId.Substring(2);
            }
            if (string.IsNullOrEmpty(playlistId))
            {
                return string.Empty;
            }
            string url = string.Format(PlaylistItemsUrl, Uri.EscapeDataString(playlistId), maxResult);
            if (useAccessToken && !string.IsNullOrEmpty(AccessToken))
            {
                url += "&access_token=" + Uri.EscapeDataString(AccessToken);
            }
            return url + "&pageToken=" + Uri.EscapeDataString(pageToken ?? string.Empty);
        }

        /// <summary>
        /// The ids of the signed-in user's uploads, favorites and likes playlists (empty where
        /// the account has none). False when the account's channel could not be read.
        /// </summary>
        public static bool GetMyPlaylists(string accessToken, out string uploadsId, out string favoritesId, out string likesId)
        {
            var playlists = RequestJson(ChannelsUrl + "mine=true", accessToken)?.SelectToken("items[0].contentDetails.relatedPlaylists");
            uploadsId = (string)playlists?["uploads"] ?? string.Empty;
            favoritesId = (string)playlists?["favorites"] ?? string.Empty;
            likesId = (string)playlists?["likes"] ?? string.Empty;
            return playlists != null;
        }

        /// <summary>
        /// All the channels the signed-in user subscribes to, or null when they could not be
        /// read.
        /// </summary>
        public static List<SubscriptionItem> GetMySubscriptions(string accessToken)
        {
            var subscriptions = new List<SubscriptionItem>();
            string pageToken = string.Empty;
            do
            {
                var page = RequestJson(string.Format(SubscriptionsUrl, Uri.EscapeDataString(pageToken)), accessToken);
                if (page == null)
                {
                    return null;
                }
                subscriptions.AddRange(page["items"]?.ToObject<List<SubscriptionItem>>() ?? new List<SubscriptionItem>());
                pageToken = (string)page["nextPageToken"];
            }
            while (!string.IsNullOrEmpty(pageToken));
            return subscriptions;
        }

        /// <summary>
        /// The API's answer to url, signed with the access token when there is one; null when the
        /// request fails or the API answers an error.
        /// </summary>
        private static JObject RequestJson(string url, string accessToken)
        {
            var resource = new ResourceLocation(url);
            if (!string.IsNullOrEmpty(accessToken))
            {
                resource.Headers["Authorization"] = "Bearer " + accessToken;
            }
            try
            {
                var json = JObject.Parse(new HttpHelper().GetData(resource, 35000, USERAGENTS.Default));
                return json["error"] == null ? json : null;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is JsonException)
            {
                return null;
            }
        }
    }
}
