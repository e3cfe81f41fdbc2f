/*
 * Runs a SoundCloud search of one of four kinds. The search type picks one API URL, the JSON comes
 * back through HttpHelper, and the same type picks one of five parsers that turn it into MovieInfo
 * items. Playlist and user results carry a GroupID of "playlist_" or "user_" plus their id. When
 * such a GroupID is passed back as the criterion of a PlaylistContent search, its prefix chooses
 * between the playlist-tracks URL and the user-tracks URL. A user-tracks search also adds one RSS
 * feed entry to the result. An exception inside the main try ends the search and returns what was
 * gathered so far, which is normally an empty list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Helpers;
using System.Web;
using VD.Core.Enums;

namespace VD.Core.Video.Search
{
    public class SoundCloudSearcher: IVideoSearcher
    {
        /// <summary>
        /// Sent as the client_id query parameter of every API URL below. The RSS feed URL does not
        /// use it.
        /// </summary>
        private const string CLIENT_ID = "YOUR_SOUNDCLOUD_CLIENT_ID";

        /// <summary>
        /// In every API template, {0} is the client id and {1} is the query or id. Where they
        /// appear, {2} is the page size (count) and {3} is the offset (startIndex), even where the
        /// placeholders are written out of order in the URL.
        /// </summary>
        private const string SEARCH_URL_TEMPLATE = "http://api.soundcloud.com/tracks.json?client_id={0}&q={1}&limit={2}&offset={3}";
        private const string USER_RESOLVE_URL = "http://api.soundcloud.com/resolve?url=https://soundcloud.com/{1}&client_id={0}";
        private const string PLAYLIST_SEARCH_URL = "https://api-v2.soundcloud.com/search/playlists?q={1}&limit={2}&offset={3}&client_id={0}";
        private const string USERNAME_SEARCH_URL = "http://api.soundcloud.com/users/{1}/tracks.json?client_id={0}&limit={2}&offset={3}";
        private const string PLAYLIST_CONTENT_SEARCH_URL = "http://api.soundcloud.com/playlists/{1}?client_id={0}&limit={2}&offset={3}";
        private const string USER_SEARCH_URL = "https://api-v2.soundcloud.com/search/users?q={1}&limit={2}&offset={3}&client_id={0}";
        /// <summary>
        /// Unlike the API templates, this takes only the numeric user id, as {0}.
        /// </summary>
        private const string USER_FEED_URL = "http://feeds.soundcloud.com/users/soundcloud:users:{0}/sounds.rss";
      

        public string Name
        {
            get
            {
                return "soundcloud.com";
            }
           
        }

        /// <summary>
        /// Results is set to an empty list before anything can fail, so callers always get a
        /// non-null list to iterate.
        /// </summary>
        public SearchResult SearchVideos(Enums.SearchType type, string criterion, int startIndex, int count)
        {
            var result = new SearchResult();
            result.Results = new List<MovieInfo>();

            var nethelper = new HttpHelper();

            string feedurl = string.Empty;
            var userid = string.Empty;

            #region resolve userid
            // Username resolution runs before the main request. The user search below goes by
            // the name, so a name that resolves to no user still gets its matches.
            if (type == VD.Core.Enums.SearchType.Username)
            {
                string query = string.Format(USER_RESOLVE_URL, CLIENT_ID, criterion);

                var data = nethelper.GetData(new Models.ResourceLocation(query), 35000, USERAGENTS.Default);

                if (!string.IsNullOrEmpty(data))
                {
                    userid = data.JustAfter("\"id\":", ",");
                }
            }
            #endregion resolve userid

            try
            {
                var r = new SearchResult();
                var usertracksSc = false;
                // This keyword tracks URL is the default. Any type not matched below, Keyword
                // included, keeps it and is later parsed by ParseJSONResponseKeyword.
                string resquery = string.Format(SEARCH_URL_TEMPLATE, CLIENT_ID, HttpUtility.UrlEncode(criterion), count, startIndex); 
                if (type == VD.Core.Enums.SearchType.Playlist)
                {
                    resquery = string.Format(PLAYLIST_SEARCH_URL, CLIENT_ID, HttpUtility.UrlEncode(criterion), count, startIndex);
                }
                else if (type == VD.Core.Enums.SearchType.PlaylistContent)
                {
                    // The criterion is expected as "prefix_id", so "playlist_123" gives id "123".
                    // A criterion with no underscore makes splitted[1] throw, and the catch below
                    // then returns the empty result.
                    var splitted = criterion.Split(Convert.ToChar("_"));
                    var id = splitted[1];
                    if (criterion.StartsWith("playlist_"))
                    {
                        resquery = string.Format(PLAYLIST_CONTENT_SEARCH_URL, CLIENT_ID, id, count, startIndex);
                    }
                    else if (criterion.StartsWith("user_"))
                    {
                        
                        // Tells the parse step that this response is a bare array of tracks rather
                        // than a playlist object.
                        usertracksSc = true;
                        // This is the only place feedurl is set, so only user-tracks searches get
                        // a feed entry.
                        feedurl = string.Format(USER_FEED_URL, id);
                        resquery = string.Format(USERNAME_SEARCH_URL, CLIENT_ID, id, count, startIndex);
                    }

                }
                else if (type == VD.Core.Enums.SearchType.Username)
                {
                    resquery = string.Format(USER_SEARCH_URL, CLIENT_ID, HttpUtility.UrlEncode(criterion), count, startIndex);
                }

                

                // Every type makes one request here. The parser chain below tests the types in the
                // same order as the URL chain above, so any new type must be added to both chains.
                var json = nethelper.GetData(new Models.ResourceLocation(resquery), 35000, USERAGENTS.Default);
                if (type == VD.Core.Enums.SearchType.Playlist)
                {
                    r.Results = ParseJSONResponsePlaylists(json);
                }
                else if (type == VD.Core.Enums.SearchType.PlaylistContent)
                {
                    if (!usertracksSc)
                    {
                        r.Results = ParseJSONResponseContent(json);
                    }
                    else
                    {
                        r.Results = ParseJSONResponseUserContent(json);
                    }
                }
                else if (type == VD.Core.Enums.SearchType.Username)
                {
                    r.Results = ParseJSONResponseUser(json);
                }
                else
                {
                    r.Results = ParseJSONResponseKeyword(json);
                }
                
                // Items are copied into the outer result only after parsing succeeds. A parse
                // exception therefore leaves the returned list empty.
                foreach (var item in r.Results)
                {
                    result.Results.Add(item);
                }
            }
            catch
            {
                // This return skips the feed entry, so a failed user-tracks search carries no feed
                // either.
                return result;
            }

            // A successful user-tracks search reaches this point with feedurl set.
            if (!string.IsNullOrEmpty(feedurl))
            {
                result.Feeds = new List<Feeds.FeedInfo>();
                result.Feeds.Add(new Core.Feeds.FeedInfo() { Url = feedurl, Caption = "Soundcloud channel" });
            }
            return result;
        }

        /// <summary>
        /// Maps the v2 user search response, whose users sit in a "collection" array. Each user
        /// becomes an item flagged with IsUser, and GroupSize holds its track count.
        /// </summary>
        private IList<MovieInfo> ParseJSONResponseUser(string json)
        {
            var result = new List<MovieInfo>();
            var root = JsonConvert.DeserializeObject<SoundCloudUsersRootObject>(json);
            var items = root.collection;
            foreach (var item in items)
            {
                var movie = new MovieInfo();
                movie.VideoName = item.username;
                movie.ThumnailUrl = item.avatar_url;
                movie.LinkUrl = item.permalink_url;
                movie.GroupSize = item.track_count;
                // The "user_" prefix is what the PlaylistContent branch of SearchVideos looks for
                // when this id comes back as a criterion.
                movie.GroupID = "user_" + item.id.ToString();
                movie.IsUser = true;

                result.Add(movie);
            }
            return result;
        }

        private IList<MovieInfo> ParseJSONResponseUserContent(string json)
        {
            var result = new List<MovieInfo>();
            // The user tracks endpoint returns a top-level JSON array, not an object wrapping a
            // collection.
            var root = JsonConvert.DeserializeObject<List<SoundCloudUserContentRootObject>>(json);
            foreach (var item in root)
            {
                // Each track is mapped inside its own try, so a track whose mapping throws is
                // dropped and the rest are kept. In ParseJSONResponseContent, by contrast, one bad
                // track throws to the caller and empties the whole result.
                try
                {
                    var movie = new MovieInfo();
                    // The artwork falls back to the uploader's avatar when the track has none.
                    movie.ThumnailUrl = string.IsNullOrEmpty(item.artwork_url) ? item.user.avatar_url : item.artwork_url;
                    movie.VideoName = item.title;
                    // Published is set only when created_at parses. On failure TryParse overwrites
                    // the DateTime.Now start value, and that value is never assigned anyway.
                    var published = DateTime.Now;
                    if (DateTime.TryParse(item.created_at, out published))
                    {
                        movie.Published = published;
                    }
                    // The duration is in milliseconds. For example, 215000 becomes 3 minutes 35
                    // seconds.
                    movie.Duration = TimeSpan.FromMilliseconds((double)item.duration);
                    movie.LinkUrl = item.permalink_url;

                    result.Add(movie);
                }
                catch
                {
                }
            }
            return result;
        }

        private IList<MovieInfo> ParseJSONResponseContent(string json)
        {
            var result = new List<MovieInfo>();
            // A single playlist response holds its tracks in a "tracks" array.
            var root = JsonConvert.DeserializeObject<ContentRootObject>(json);
            var items = root.tracks;
            foreach (var item in items)
            {
                var movie = new MovieInfo();
                movie.ThumnailUrl = string.IsNullOrEmpty(item.artwork_url) ? item.user.avatar_url : item.artwork_url;
                movie.VideoName = item.title;                        
                var published = DateTime.Now;
                if (DateTime.TryParse(item.created_at, out published))
                {
                    movie.Published = published;
                }
                movie.Duration = TimeSpan.FromMilliseconds((double)item.duration);
                movie.LinkUrl = item.permalink_url;

                result.Add(movie);
            }
            return result;
        }

        private IList<MovieInfo> ParseJSONResponsePlaylists(string json)
        {
            var result = new List<MovieInfo>();
            // Maps the v2 playlist search response, read from its "collection" array. Each
            // playlist becomes a group whose GroupSize is its track count.
            var root = JsonConvert.DeserializeObject<PlaylistsRootObject>(json);
            var items = root.collection;
            foreach (var item in items)
            {
                var movie = new MovieInfo();
                movie.ThumnailUrl = string.IsNullOrEmpty(item.artwork_url) ? item.user.avatar_url : item.artwork_url;
                movie.VideoName = item.title;
                // The "playlist_" prefix is routed back to PLAYLIST_CONTENT_SEARCH_URL when this
                // id is used as a PlaylistContent criterion.
                movie.GroupID = "playlist_" + item.id.ToString();
                movie.GroupSize = item.track_count;
                movie.LinkUrl = item.permalink_url;
                var published = DateTime.Now;
                if (DateTime.TryParse(item.created_at, out published))
                {
                    movie.Published = published;
                }
                movie.Duration = TimeSpan.FromMilliseconds((double)item.duration);

                result.Add(movie);
            }
            return result;
        }

        private IList<MovieInfo> ParseJSONResponseKeyword(string json)
        {
            var result = new List<MovieInfo>();

            // The keyword search returns a top-level array. This is the only SoundCloud parser
            // that HTML-decodes the title and description.
            var searchResult = JsonConvert.DeserializeObject<List<SoundCloudResult>>(json);
            foreach (var item in searchResult)
            {
                var movie = new MovieInfo()
                    {
                        LinkUrl = item.permalink_url,
                        ThumnailUrl = string.IsNullOrEmpty(item.artwork_url) ? item.user.avatar_url : item.artwork_url
                        , VideoName = HttpUtility.HtmlDecode(item.title)
                        , Description = HttpUtility.HtmlDecode(item.description)
                        , Duration = TimeSpan.FromMilliseconds((double)item.duration)
                    };
                result.Add(movie);
            }
            return result;
        }
    }
}
