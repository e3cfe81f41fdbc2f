/*
 * Searches YouTube by fetching its web pages and their embedded JSON, turning keyword, playlist
 * and channel searches and playlist listings into MovieInfo items. Search stores the caller's
 * continuation token in pageToken, and the three search methods append it to the results URL.
 * Every item they return carries the token for the following page, which the caller passes back on
 * its next call. All fetches go through GetJSONResponseWithRetries, and most parse failures are
 * swallowed so whatever was gathered is still returned.
 */
namespace VD.Core.Video.Search
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Enums;
    using Helpers;
    using Models;
    using Newtonsoft.Json.Linq;

    public class YouTubeHTMLSearcher
    {
        /// <summary>
        /// Continuation token for the current Search call; empty means the first page. It is
        /// overwritten by every Search, so one instance follows one paging sequence at a time.
        /// </summary>
        private string pageToken = String.Empty;

        public YouTubeHTMLSearcher()
        {
        }

        /// <summary>
        /// Returns true only when at least one item was found. A SearchType the switch does not
        /// handle keeps the empty list and returns false.
        /// </summary>
        public bool Search(SearchType type, string criteria, string token, out List<MovieInfo> results)
        {
            pageToken = token;
            results = new List<MovieInfo>();

            switch(type)
            {
                case SearchType.Keyword:
                    results = GetVideos(criteria);
                    break;
                case SearchType.Playlist:
                    results = GetPlaylists(criteria);
                    break;
                case SearchType.Username:
                    results = GetChannels(criteria);
                    break;
                case SearchType.PlaylistContent:
                    var tmpPlaylist = criteria;
                    // A channel id beginning UC becomes an id beginning UU with the rest kept,
                    // e.g. UCxyz becomes UUxyz, and is then read as a playlist.
                    if (tmpPlaylist.StartsWith("UC"))
                        tmpPlaylist = "UU" + StringHelper.JustAfter(tmpPlaylist, "UC");
                    // Ids beginning RD, UL or PU are read by walking watch pages. Every other id,
                    // including a UU id made above, goes through the paged playlist endpoint.
                    if (new [] { "RD", "UL", "PU" }.Any(tmpPlaylist.StartsWith))

                        results = ExtractMixedPlaylistVideos(tmpPlaylist);
                    else
                        results = ExtractPlaylistVideos(tmpPlaylist);
                    break;
            }

            return results.Count > 0;
        }

        /// <summary>
        /// Responses shorter than 20 characters count as failed. After the first request it retries
        /// with a 33 ms pause while the counter is at most 5, so there are at most 7 requests. The
        /// last response is returned even if still short, and callers check its length again.
        /// </summary>
        private string GetJSONResponseWithRetries(string url)
        {
            var httpHelper = new HttpHelper();
            var counter = 0;
            var result = httpHelper.GetYouTubeResponseString(url);
            while (result.Length < 20)
            {
                if (counter > 5)
                    break;

                System.Threading.Thread.Sleep(33);
                result = httpHelper.GetYouTubeResponseString(url);
                counter++;
            }
            return result;
        }

        /// <summary>
        /// Each round loads the watch page of a video within the playlist and adds the side-panel
        /// entries not seen before. The next round starts from the last entry of that panel.
        /// </summary>
        private List<MovieInfo> ExtractMixedPlaylistVideos(string playlistId)
        {
            var items = new List<MovieInfo>();
            try
            {
                // The starting video id is the last 11 characters of the playlist id. An id
                // shorter than that throws here, and the catch returns the empty list.
                var firstVideoId = playlistId.Substring(playlistId.Length - 11);
                
                var c = 0;
                while (!String.IsNullOrEmpty(firstVideoId))
                {
                    System.Threading.Thread.Sleep(1);
                    // Caps the walk at 16 rounds (c from 0 to 15), bounding the number of
                    // requests.
                    if (c > 15)
                        break;
                    c++;

                    var url = "https://youtube.com/watch?v=" + firstVideoId + "&list=" + playlistId;
                    var response = GetJSONResponseWithRetries(url);

                    // The JSON sits in the page script between the ytInitialData assignment and
                    // the ytInitialPlayerResponse one. If either marker is missing, the items
                    // gathered so far are returned.
                    var json = StringHelper.JustAfter(response, "window[\"ytInitialData\"] = ", "window[\"ytInitialPlayerResponse\"]");
                    if (String.IsNullOrEmpty(json))
                        return items;

                    // Cuts back to the last semicolon so JObject.Parse sees only the object,
                    // without the statement end.
                    json = json.Substring(0, json.LastIndexOf(';'));

                    var jData = JObject.Parse(json);

                    var playlist = jData.SelectToken("contents.twoColumnWatchNextResults.playlist.playlist");

                    if (playlist == null)
                        return items;

                    var videos = playlist["contents"];

                    var newItems = new List<MovieInfo>();

                    foreach (var videoToken in videos)
                    {
                        var smInfo = new MovieInfo
                        {
                          Site        = "YouTube",
                          SiteAPI     = "youtube",
                          SiteIconUrl = "https://api.vendorhost.example/logos/16x16/youtube.png"
                        };
                        
                        // Any missing field other than the length throws and ends the whole walk, but the
                        // items gathered so far are still returned by the catch.
                        var videoId = videoToken["playlistPanelVideoRenderer"]["videoId"].ToString();
                        smInfo.LinkUrl  = "https://www.youtube.com/watch?v=" + videoId;
                        smInfo.VideoName = videoToken["playlistPanelVideoRenderer"]["title"]["simpleText"].ToString();
                        // The last entry in thumbnails is used, not the first as in keyword
                        // results.
                        var lastThumbnailIndex = videoToken["playlistPanelVideoRenderer"]["thumbnail"]["thumbnails"].ToList().Count - 1;
                        smInfo.ThumnailUrl  = videoToken["playlistPanelVideoRenderer"]["thumbnail"]["thumbnails"][lastThumbnailIndex]["url"].ToString();
                        var strLength = videoToken["playlistPanelVideoRenderer"].SelectToken("lengthText.simpleText")?.Value<string>(); //"18:45"
                        if (!String.IsNullOrEmpty(strLength))
                        {
                            var length = TimeSpan.Zero;
                            // The number of colons picks the format. "18:45" has one colon and
                            // parses as mm:ss to 18 min 45 s; "1:02:03" has two and is tried with
                            // hh, then with h. Any other count, or text that fails both patterns,
                            // gives a zero duration.
                            var colonCount = strLength.ToCharArray().Count(ch => ch == ':');
                            if (colonCount == 2)
                            {
                                if (!TimeSpan.TryParseExact(strLength, @"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out length))
                                    TimeSpan.TryParseExact(strLength, @"h\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out length);
                            }
                            else if (colonCount == 1)
                            {
                                if (!TimeSpan.TryParseExact(strLength, @"mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out length))
                                    TimeSpan.TryParseExact(strLength, @"m\:ss", System.Globalization.CultureInfo.InvariantCulture, out length);
                            }

                            smInfo.Duration = length;
                        }

                        // Duplicates are checked by LinkUrl only against items from earlier
                        // rounds.
                        var alreadyHaveItem = items.FirstOrDefault(v => v.LinkUrl == smInfo.LinkUrl);
                        if (alreadyHaveItem == null)
                            newItems.Add(smInfo);

                        // After the loop this holds the id of the panel's last entry, which starts
                        // the next round's watch URL.
                        firstVideoId = videoId;
                    }
                    // A round with no new entries stops the walk; otherwise requests would
                    // continue up to the 16-round cap.
                    if (newItems.Count == 0)
                    {
                        firstVideoId = string.Empty;
                        break;
                    }
                    else
                    {
                        items.AddRange(newItems);
                    }
                }
                return items;
            }
            catch
            {
                return items;
            }
        }

        /// <summary>
        /// Reads a regular playlist. The first request loads the playlist page with pbj=1, and
        /// later ones pass the continuation token to browse_ajax, until a page has no
        /// continuations. There is no try here, so a parse failure reaches the caller of Search.
        /// </summary>
        private List<MovieInfo> ExtractPlaylistVideos(string playlistId)
        {
            var items = new List<MovieInfo>();
            string nextPageToken = string.Empty;

            var running = true;
            while (running)
            {
                var url = String.IsNullOrEmpty(nextPageToken) ? "https://www.youtube.com/playlist?list=" + playlistId + "&pbj=1" :
                    "https://www.youtube.com/browse_ajax?" + "ctoken=" + nextPageToken + "&continuation=" + nextPageToken ;
                var response = GetJSONResponseWithRetries(url);

                // A failed fetch returns what the earlier pages gave.
                if (response.Length < 20)
                    return items;

                var jsonArr        = JArray.Parse(response);
                // Element [1] of the response array holds the data. A first page keeps the list
                // under the tabs path and a continuation page keeps it under continuationContents,
                // so both paths are tried.
                var jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnBrowseResultsRenderer.tabs[0].tabRenderer.content.sectionListRenderer.contents[0].itemSectionRenderer.contents[0].playlistVideoListRenderer");

                //if new page
                if(jsonVideoItems == null)
                    jsonVideoItems = jsonArr.SelectToken("[1].response.continuationContents.playlistVideoListContinuation");

                if (jsonVideoItems == null)
                    return items;

                // The token read here is both the loop condition and the PageToken stored on each
                // item of this page.
                if (jsonVideoItems["continuations"] != null)
                    nextPageToken = jsonVideoItems["continuations"][0]["nextContinuationData"]["continuation"].Value<string>();
                else
                    nextPageToken = string.Empty;

                running = !string.IsNullOrEmpty(nextPageToken);

                var videosJSON     = jsonVideoItems["contents"].ToList();
                foreach (var vItem in videosJSON)
                {
                    // fromPlaylist makes ProcessVideoJToken read playlistVideoRenderer entries.
                    // Entries it cannot read return null and are skipped.
                    var item = ProcessVideoJToken(vItem, nextPageToken, true);
                    if(item != null)
                        items.Add(item);
                }

                if (string.IsNullOrEmpty(nextPageToken))
                    break;

                System.Threading.Thread.Sleep(1);
            }
            return items;
        }

        /// <summary>
        /// Reads a playlist's title and first thumbnail from the same watch page the mixed-playlist
        /// walk uses. playlistUrl is set before any request, so it is returned even when nothing is
        /// found. Any failure leaves the title and thumbnail empty, and the thumbnail becomes null
        /// if its path is missing. The Substring runs before the try, so an id shorter than 11
        /// characters throws to the caller.
        /// </summary>
        public void GetSingleVideoPlaylistInfo(string playlistId, out string playlistTitle, out string thumbnailUrl, out string playlistUrl)
        {
            playlistTitle = thumbnailUrl = String.Empty;
            var firstVideoId = playlistId.Substring(playlistId.Length - 11);
            var url = "https://youtube.com/watch?v=" + firstVideoId + "&list=" + playlistId;
            playlistUrl = url;

            try
            {
                var response = GetJSONResponseWithRetries(url);
                    
                    var json = StringHelper.JustAfter(response, "window[\"ytInitialData\"] = ", "window[\"ytInitialPlayerResponse\"]");
                        
                    if (String.IsNullOrEmpty(json))
                        return;
                        
                    json = json.Substring(0, json.LastIndexOf(';'));
                    
                    var jData = JObject.Parse(json);

                    var playlist = jData.SelectToken("contents.twoColumnWatchNextResults.playlist.playlist");

                    if(playlist == null)
                        return;

                    playlistTitle  = playlist["title"].Value<string>();
                    thumbnailUrl   = playlist.SelectToken("contents.[0].playlistPanelVideoRenderer.thumbnail.thumbnails.[0].url")?.Value<string>();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Channel search: loads the results page with pbj=1 and a channel filter in sp, adding the
        /// stored pageToken as ctoken and continuation. Only channelRenderer entries become items.
        /// Any exception ends the walk and returns the items read before it.
        /// </summary>
        private List<MovieInfo> GetChannels(string criteria)
        {
            var items = new List<MovieInfo>();
            var url = "https://www.youtube.com/results?pbj=1&search_query=" + HttpUtility.UrlEncode(criteria) + "&sp=CAASAhAC";
            if (!String.IsNullOrEmpty(pageToken))
            {
                var nextPageParts = "&ctoken=" + pageToken + "&continuation=" + pageToken;
                url += nextPageParts;
            }
            
            var result = GetJSONResponseWithRetries(url);

            if (result.Length < 20)
                return items;
            
            try
            {
                var jsonArr = JArray.Parse(result);
                // On a first page the results sit in section [0] or [1]; if [0] contains no
                // channelRenderer text, [1] is used. Continuation pages use one of two other
                // paths, tried in order.
                var jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnSearchResultsRenderer.primaryContents.sectionListRenderer.contents.[0].itemSectionRenderer");
                if (jsonVideoItems == null) //new page
                {
                    jsonVideoItems = jsonArr.SelectToken("[1].response.continuationContents.itemSectionContinuation");

                    if (jsonVideoItems == null)
                        jsonVideoItems = jsonArr.SelectToken("[1].response.onResponseReceivedCommands[0].appendContinuationItemsAction.continuationItems[0].itemSectionRenderer");
                }
                else if (jsonVideoItems.ToString().IndexOf("channelRenderer") == -1)
                    jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnSearchResultsRenderer.primaryContents.sectionListRenderer.contents.[1].itemSectionRenderer");


                // If every path failed, jsonVideoItems is null and this throws, so the catch
                // returns an empty list.
                var videosJSON = jsonVideoItems["contents"].ToList();

                var nextPageToken = string.Empty;

                try
                {
                    // The next token comes from continuations if present, otherwise from the first
                    // "token" value after "continuationCommand" in the raw text. This has its own
                    // try so that a missing token does not lose the page's results.
                    if (jsonVideoItems["continuations"]!=null)
                        nextPageToken   = jsonVideoItems["continuations"][0]["nextContinuationData"]["continuation"].Value<string>();
                    
                    if (string.IsNullOrEmpty(nextPageToken))
                    {
                        var idx = StringHelper.JustAfter(result, "\"continuationCommand\"");
                        if (!string.IsNullOrEmpty(idx))
                        {
                            nextPageToken = StringHelper.JustAfter(idx, "\"token\":\"", "\"");
                        }
                    }
                }
                catch
                {
                }

                foreach (var vItem in videosJSON)
                {
                    var smInfo = new MovieInfo
                    {
                        Site        = "YouTube",
                        SiteAPI     = "youtube",
                        SiteIconUrl = "https://api.vendorhost.example/logos/16x16/youtube.png",
                        PageToken = nextPageToken
                    };

                    var channelRenderer = vItem["channelRenderer"];
                    if (channelRenderer != null)
                    {
                        var channelId = channelRenderer["channelId"].Value<string>();
                        smInfo.LinkUrl      = "https://www.youtube.com/channel/" + channelId;
                        smInfo.GroupID      = channelId;
                        smInfo.IsUser       = true;
                        smInfo.VideoName     = channelRenderer["title"]["simpleText"].Value<string>();
                        // Thumbnail URLs starting with // have no scheme, so https: is added.
                        smInfo.ThumnailUrl   = channelRenderer.SelectToken("thumbnail.thumbnails")[0]["url"].ToString();
                        if (smInfo.ThumnailUrl.StartsWith("//"))
                            smInfo.ThumnailUrl = "https:" + smInfo.ThumnailUrl;

                        //try to obtain video count
                        if (channelRenderer.SelectToken("videoCountText.runs[0].text") != null)
                        {
                            var countText = channelRenderer.SelectToken("videoCountText.runs[0].text").ToString();
                            if (!String.IsNullOrEmpty(countText))
                            {
                                // Separators are removed before parsing, e.g. "1,234" becomes
                                // 1234. Text that is still not a number leaves GroupSize unset.
                                countText = countText.Replace(",",String.Empty).Replace(".", String.Empty);
                                if (Int32.TryParse(countText, out Int32 val))
                                    smInfo.GroupSize = val;
                            }
                        }
                        items.Add(smInfo);
                    }
                }
            }
            catch
            {
            }

            return items;
        }

        /// <summary>
        /// Playlist search: the same request, location and token logic as GetChannels, with a
        /// playlist filter in sp and playlistRenderer entries. GroupSize comes from videoCount, and
        /// a missing field ends the walk, returning what was read before it.
        /// </summary>
        private List<MovieInfo> GetPlaylists(string criteria)
        {
            var items = new List<MovieInfo>();
            var url = "https://www.youtube.com/results?pbj=1&search_query=" + HttpUtility.UrlEncode(criteria) + "&sp=EgIQAw%253D%253D";
            if (!String.IsNullOrEmpty(pageToken))
            {
                var nextPageParts = "&ctoken=" + pageToken + "&continuation=" + pageToken;
                url += nextPageParts;
            }

            var result = GetJSONResponseWithRetries(url);

            if (result.Length < 20)
                return items;

            try
            {
                var jsonArr        = JArray.Parse(result);
                var jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnSearchResultsRenderer.primaryContents.sectionListRenderer.contents.[0].itemSectionRenderer");

                //if new page
                if (jsonVideoItems == null)
                {
                    jsonVideoItems = jsonArr.SelectToken("[1].response.continuationContents.itemSectionContinuation");
                    if (jsonVideoItems == null)
                        jsonVideoItems = jsonArr.SelectToken("[1].response.onResponseReceivedCommands[0].appendContinuationItemsAction.continuationItems[0].itemSectionRenderer");
                }
                else if (jsonVideoItems.ToString().IndexOf("playlistRenderer") == -1)
                    jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnSearchResultsRenderer.primaryContents.sectionListRenderer.contents.[1].itemSectionRenderer");

                var videosJSON     = jsonVideoItems["contents"].ToList();

                var nextPageToken = string.Empty;

                try
                {
                    if (jsonVideoItems["continuations"] != null)
                        nextPageToken      = jsonVideoItems["continuations"][0]["nextContinuationData"]["continuation"].Value<string>();
                    if (string.IsNullOrEmpty(nextPageToken))
                    {
                        var idx = StringHelper.JustAfter(result, "\"continuationCommand\"");
                        if (!string.IsNullOrEmpty(idx))                        
                            nextPageToken = StringHelper.JustAfter(idx, "\"token\":\"", "\"");
                    }
                }
                catch
                {
                }

                foreach (var vItem in videosJSON)
                {
                    var smInfo = new MovieInfo
                    {
                      Site        = "YouTube",
                      SiteAPI     = "youtube",
                      SiteIconUrl = "https://api.vendorhost.example/logos/16x16/youtube.png",
                      PageToken = nextPageToken
                    };

                    var playlistRenderer = vItem["playlistRenderer"];
                    if (playlistRenderer != null)
                    {
                        var playlistId = playlistRenderer["playlistId"].Value<string>();
                        smInfo.LinkUrl      = "https://www.youtube.com/playlist?list=" + playlistId;
                        smInfo.GroupID      = playlistId;
                        smInfo.VideoName    = playlistRenderer["title"]["simpleText"].Value<string>();
                        // Uses the first thumbnail of the first thumbnail set.
                        smInfo.ThumnailUrl  = playlistRenderer.SelectToken("thumbnails.[0].thumbnails")[0]["url"].ToString();

                        smInfo.GroupSize    = playlistRenderer["videoCount"].Value<int>();
                        items.Add(smInfo);
                    }
                }
            }
            catch
            {
            }

            return items;
        }

        /// <summary>
        /// Video keyword search: the same request, location and token logic as GetChannels, with a
        /// video filter in sp. Each entry goes through ProcessVideoJToken with fromPlaylist false.
        /// </summary>
        private List<MovieInfo> GetVideos(string criteria)
        {
            var items = new List<MovieInfo>();
            var url = "https://www.youtube.com/results?pbj=1&search_query=" + HttpUtility.UrlEncode(criteria) + "&sp=EgIQAQ%253D%253D";
            if (!String.IsNullOrEmpty(pageToken))
            {
                var nextPageParts = "&ctoken=" + pageToken + "&continuation=" + pageToken;
                url += nextPageParts;
            }

            var result = GetJSONResponseWithRetries(url);

            if (result.Length < 20)
                return items;

            try
            {
                var jsonArr        = JArray.Parse(result);
                var jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnSearchResultsRenderer.primaryContents.sectionListRenderer.contents.[0].itemSectionRenderer");

                //if new page
                if (jsonVideoItems == null)
                {
                    jsonVideoItems = jsonArr.SelectToken("[1].response.continuationContents.itemSectionContinuation");
                    if (jsonVideoItems == null)
                        jsonVideoItems = jsonArr.SelectToken("[1].response.onResponseReceivedCommands[0].appendContinuationItemsAction.continuationItems[0].itemSectionRenderer");
                }
                else if (jsonVideoItems.ToString().IndexOf("videoRenderer") == -1)
                    jsonVideoItems = jsonArr.SelectToken("[1].response.contents.twoColumnSearchResultsRenderer.primaryContents.sectionListRenderer.contents.[1].itemSectionRenderer");
                
                var videosJSON     = jsonVideoItems["contents"].ToList();

                var nextPageToken = string.Empty;

                try
                {
                    if (jsonVideoItems["continuations"] != null)
                        nextPageToken      = jsonVideoItems["continuations"][0]["nextContinuationData"]["continuation"].Value<string>();
                    if (string.IsNullOrEmpty(nextPageToken))
                    {
                       var idx = StringHelper.JustAfter(result, "\"continuationCommand\"");
                        if (!string.IsNullOrEmpty(idx))
                            nextPageToken = StringHelper.JustAfter(idx, "\"token\":\"", "\"");
                    }
                }
                catch
                {
                }

                foreach (var vItem in videosJSON)
                {
                    var item = ProcessVideoJToken(vItem, nextPageToken);
                    if (item != null)
                        items.Add(item);
                }
            }
            catch
            {
            }


            return items;
        }

        /// <summary>
        /// Builds one MovieInfo from an entry, or returns null if the renderer or any required
        /// field is missing. Search entries use videoRenderer, a runs[0].text title and the first
        /// thumbnail. Playlist entries use playlistVideoRenderer, a simpleText title and the last
        /// thumbnail.
        /// </summary>
        private MovieInfo ProcessVideoJToken(JToken jsonItem, string newPageToken, bool fromPlaylist = false)
        {
            try
            {
                var smInfo = new MovieInfo
                {
                    Site        = "YouTube",
                    SiteAPI     = "youtube",
                    SiteIconUrl = "https://api.vendorhost.example/logos/16x16/youtube.png",
                    PageToken   = newPageToken
                };

                var videoRenderer = fromPlaylist ? jsonItem["playlistVideoRenderer"] : jsonItem["videoRenderer"];
                if (videoRenderer == null)
                    return null;

                var videoId = videoRenderer["videoId"].Value<string>();
                smInfo.LinkUrl = "https://www.youtube.com/watch?v=" + videoId;

                smInfo.VideoName = fromPlaylist ? videoRenderer["title"]["simpleText"].Value<string>() : videoRenderer["title"]["runs"][0]["text"].Value<string>();
                if (!fromPlaylist)
                    smInfo.ThumnailUrl = videoRenderer.SelectToken("thumbnail.thumbnails")[0]["url"].ToString();
                else
                {
                    var lastThumbnailIndex = videoRenderer["thumbnail"]["thumbnails"].ToList().Count - 1;
                    smInfo.ThumnailUrl = videoRenderer.SelectToken("thumbnail.thumbnails")[lastThumbnailIndex]["url"].ToString();
                }

                var strLength = videoRenderer.SelectToken("lengthText.simpleText")?.Value<string>(); //"18:45"
                if (!String.IsNullOrEmpty(strLength))
                {
                    var length = TimeSpan.Zero;
                    // Uses the same colon-count rule as the watch-page walk. One colon means mm:ss
                    // or m:ss, two mean hh:mm:ss or h:mm:ss, and anything else gives zero.
                    var colonCount = strLength.ToCharArray().Count(c => c == ':');
                    if (colonCount == 2)
                    {
                        if (!TimeSpan.TryParseExact(strLength, @"hh\:mm\:ss",System.Globalization.CultureInfo.InvariantCulture, out length))
                            TimeSpan.TryParseExact(strLength, @"h\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out length);
                    }
                    else if (colonCount == 1)
                    {
                        if (!TimeSpan.TryParseExact(strLength, @"mm\:ss", System.Globalization.CultureInfo.InvariantCulture, out length))
                            TimeSpan.TryParseExact(strLength, @"m\:ss", System.Globalization.CultureInfo.InvariantCulture, out length);
                    }

                    smInfo.Duration = length; 
                }

                // The description is optional and may stay null.
                smInfo.Description = videoRenderer.SelectToken("descriptionSnippet.runs[0].text")?.Value<string>();

                return smInfo;
            }
            catch
            {
                return null;
            }
        }
    }
}
