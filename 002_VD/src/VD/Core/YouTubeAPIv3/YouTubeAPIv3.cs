using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json.Linq;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.YouTubeAPIv3
{
    /// <summary>
    /// Searches through the YouTube Data API v3 with the signed-in user's access token. The page
    /// token of the last search is kept for the next page.
    /// </summary>
    public class YouTubeAPIv3
    {
        private const string SearchUrl = "https://www.googleapis.com/youtube/v3/search?part=snippet&maxResults={0}&q={1}&type={2}&pageToken={3}";
        private const string ChannelFeedUrl = "https://www.youtube.com/feeds/videos.xml?channel_id={0}";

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
    }
}
