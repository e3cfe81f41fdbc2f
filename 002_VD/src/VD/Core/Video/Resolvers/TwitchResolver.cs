/*
 * Resolves Twitch links into downloadable HLS or MP4 locations and picks the path from the video
 * id taken from the URL: a numeric id is a VOD, a non-numeric id is a clip slug, and an empty id
 * means a live channel. Clips go through one GraphQL request that returns direct MP4 sources. VODs
 * and live channels first fetch an access token and signature, then request an m3u8 master
 * playlist whose entries become mirrors. A last API call fills in the title and thumbnail. The
 * field videoLength keeps the most recent VOD length.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    public class TwitchResolver : BaseResolver
    {
        public const string SiteName = "Twitch";
        /// <summary>
        /// Spells out both cases of each letter, so "TWITCH.tv" and "twitch.TV" both match.
        /// </summary>
        public const string URL_PATTERN = @"(?:[Tt][Ww][Ii][Tt][Cc][Hh]\.[Tt][Vv])";
        public const string VALID_URLPREFIX = @"http://www.twitch.tv/";
        public static string[] VIDEO_STREAM_DOMAINS = new[] { "twitch.tv" };

        /// <summary>
        /// Set only when a VOD is resolved, from the "length" value of the video API response.
        /// </summary>
        private int videoLength = 0;

        public static ResourceLocation MainPageOfServer
        {
            // Builds a new instance on every read, so callers can change the result without
            // affecting later reads.
            get { return new ResourceLocation("http://twitch.com/"); }
        }

        /// <summary>
        /// Returns empty because ResolveVideoURL fills the title itself, from the API.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns empty because durations are put on each mirror in ResolveVideoURL.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            return string.Empty;
        }

        /// <summary>
        /// Any exception becomes an empty result, which ResolveVideoURL treats as a live channel
        /// link.
        /// </summary>
        private string parseVODId(string url)
        {
            try
            {
                // Drops the "//" after the scheme so that only path separators are left for the
                // steps that follow.
                var procurl = url.Replace("//", "");
                var vodLocation = StringHelper.JustAfter(procurl, "/");
                var vid = StringHelper.JustAfter(vodLocation, "/");
                vid = StringHelper.JustAfter(vid, "/");
                return vid;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any failure, whether a request error, bad JSON or a missing key, sets both outputs to
        /// empty. The playlist request then goes ahead with an empty token and signature.
        /// </summary>
        private void GetVODToken(string tokenUrl, out string token, out string sig)
        {
            try
            {
                var httpHelper = new HttpHelper();
                var txt = httpHelper.GetTwitchResponseString(tokenUrl, string.Empty);
                var obj = JObject.Parse(txt);

                token = obj["token"].ToString();
                sig = obj["sig"].ToString();
            }
            catch (Exception)
            {
                token = string.Empty;
                sig = string.Empty;
            }
        }

        /// <summary>
        /// Walks the master playlist line by line. An #EXT-X-MEDIA line counts only when the next
        /// line is #EXT-X-STREAM, and the line after that holds the URL of the variant.
        /// </summary>
        private List<ResourceLocation> GetMirrorsFromM3UUrl(string url, bool isLive = false)
        {
            var httpHelper = new HttpHelper();
            var txt = httpHelper.GetTwitchResponseString(url, string.Empty);
            var resultMirrors = new List<ResourceLocation>();
            // Splits on '\n' only, so any '\r' stays on each line; the URL line is trimmed below
            // for this reason.
            var lines = txt.Split(Convert.ToChar("\n"));
            var linesCount = lines.Length;
            var index = 0;
            foreach (var line in lines)
            {
                if (line.StartsWith("#EXT-X-MEDIA") && linesCount > index
                    && lines[index + 1].StartsWith("#EXT-X-STREAM"))
                {
                    var type = StringHelper.JustAfter(line, "GROUP-ID=\"", "\"");

                    if (type == "chunked")
                    {
                        // index has to be advanced before continue, otherwise it would fall behind
                        // the foreach position and every later lookup of lines[index + 1] would
                        // read the wrong line.
                        index++;
                        continue;
                    }

                    var streamData = lines[index + 1];

                    // The URL goes into both URL and M3U8Location, so the mirror points at the
                    // variant playlist and not at a media file.
                    var mirror = new F4MResourceLocation
                    {
                        URL = lines[index + 2].Trim(),
                        M3U8Location = new ResourceLocation(lines[index + 2].Trim()),
                        StreamType = VideoStreamTypes.MP4,
                        IsLive = isLive
                    };

                    // get resolution
                    var resolutionTxt = StringHelper.JustAfter(streamData, "RESOLUTION=", ",");

                    // The audio_only group is kept as a mirror with a flag. It normally has no
                    // RESOLUTION, so its quality is left unset.
                    if (type == "audio_only") mirror.AudioOnly = true;

                    if (!string.IsNullOrEmpty(resolutionTxt))
                    {
                        // For "RESOLUTION=1280x720," the text before the "x" gives width 1280 and
                        // the text after gives height 720.
                        var videoWidthTxt = StringHelper.JustBefore(resolutionTxt, "x").Trim();
                        var videoHeightTxt = StringHelper.JustAfter(resolutionTxt, "x").Trim();

                        int videoWidth;
                        if (int.TryParse(videoWidthTxt, out videoWidth))
                        {
                            mirror.VideoWidth = videoWidth;
                        }

                        int videoHeight;
                        if (int.TryParse(videoHeightTxt, out videoHeight))
                        {
                            mirror.VideoHeight = videoHeight;
                            // Quality ranking: above 720 gives 2000, 720 gives 1000, 480 gives
                            // 100, 360 gives 1, below 360 gives -100, and other heights such as
                            // 540 also give 1.
                            if (mirror.VideoHeight > 720)
                            {
                                mirror.VideoStreamQuality = 2000;
                            }
                            else if (mirror.VideoHeight == 720)
                            {
                                mirror.VideoStreamQuality = 1000;
                            }
                            else if (mirror.VideoHeight == 480)
                            {
                                mirror.VideoStreamQuality = 100;
                            }
                            else if (mirror.VideoHeight == 360)
                            {
                                mirror.VideoStreamQuality = 1;
                            }
                            else if (mirror.VideoHeight < 360)
                            {
                                mirror.VideoStreamQuality = -100;
                            }
                            else
                            {
                                mirror.VideoStreamQuality = 1;
                            }
                        }
                    }

                    resultMirrors.Add(mirror);
                }

                index++;
            }

            return resultMirrors;
        }

        /// <summary>
        /// The title starts as "Unknown" and the thumbnail as empty. Both stay that way when the
        /// response is empty, has no matching channel, or any step throws.
        /// </summary>
        private void GetChannelData(string url, out string title, out string thumbUrl)
        {
            title = "Unknown";
            thumbUrl = string.Empty;

            try
            {
                var httpHelper = new HttpHelper();
                var txt = httpHelper.GetTwitchResponseString(url, string.Empty);

                if (txt == string.Empty) return;

                var obj = JObject.Parse(txt);

                // The first search result with a non-empty status is used, and the loop stops
                // there.
                foreach (var ch in obj["channels"])
                {
                    var status = ch["status"].Value<string>();
                    if (!string.IsNullOrEmpty(status))
                    {
                        title = ch["display_name"].Value<string>();
                        thumbUrl = ch["profile_banner"].Value<string>();
                        return;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Has no try/catch, so network, JSON and missing-key errors go up to ResolveVideoURL. Only
        /// an empty response returns with the defaults.
        /// </summary>
        private void GetVideoData(string url, out string title, out string thumbUrl, out int length)
        {
            title = "Unknown";
            thumbUrl = string.Empty;
            length = 0;

            var httpHelper = new HttpHelper();
            var txt = httpHelper.GetTwitchResponseString(url, string.Empty);

            if (txt == string.Empty) return;

            var obj = JObject.Parse(txt);

            title = obj["title"].ToString();
            thumbUrl = obj["thumbnails"]["medium"][0]["url"].ToString();
            // obj["length"] is read as a whole number and used as the duration on every VOD
            // mirror.
            length = Convert.ToInt32(obj["length"]);
        }

        /// <summary>
        /// Sends one GraphQL query for the clip and builds one MP4 mirror per entry in
        /// videoQualities. Returns the first mirror, or null when anything throws.
        /// </summary>
        private ResourceLocation ProcessClip(string slug, out string videoTitle, out string clipThumbnail,
            out int clipDuration, out ResourceLocation[] mirrors)
        {
            mirrors = null;
            videoTitle = clipThumbnail = string.Empty;
            clipDuration = 0;
            var locations = new List<ResourceLocation>();
            // Backslashes are escaped before quotes, so the backslashes added for quotes are not
            // doubled. For example, a"b becomes a\"b inside the query string literal.
            var safeSlug = slug.Replace("\\", "\\\\").Replace("\"", "\\\"");

            // The query aliases thumbnailURL three times at fixed sizes. Only the "medium" alias
            // (480x272) is read back.
            var reqObj = new ReqSchema<string>(
                    "{clip(slug: \"" + safeSlug + "\") {\n" +
                    "durationSeconds\n" +
                    "id\n" +
                    "tiny: thumbnailURL(width: 86, height: 45)\n" +
                    "small: thumbnailURL(width: 260, height: 147)\n" +
                    "medium: thumbnailURL(width: 480, height: 272)\n" +
                    "title\n" +
                    "videoQualities {\n" +
                    "frameRate\n" +
                    "quality\n" +
                    "sourceURL\n" +
                    "}" +
                    "}}");

            try
            {
                var reqJson = JsonConvert.SerializeObject(reqObj);
                var httpHelper = new HttpHelper();
                var txt = httpHelper.GetTwitchResponseString("https://gql.twitch.tv/gql", reqJson);

                // parse the result
                var obj = JObject.Parse(txt)["data"]["clip"];
                videoTitle = obj["title"].Value<string>();
                clipDuration = obj["durationSeconds"].Value<int>();
                clipThumbnail = obj["medium"].Value<string>();

                foreach (var vidquality in obj["videoQualities"])
                {
                    var mirror = new ResourceLocation
                    {
                        URL = vidquality["sourceURL"].Value<string>(),
                        ThumbnailUrl = clipThumbnail,
                        Duration = clipDuration,
                        StreamType = VideoStreamTypes.MP4,
                        RawStreamType = "video/mp4"
                    };

                    var videoHeight = vidquality["quality"].Value<int>();
                    mirror.VideoHeight = videoHeight;
                    // Uses the same quality ranking as the playlist mirrors. Width and Resolution
                    // are filled only for heights 720, 480 and 360 and for heights above 720,
                    // which are all labelled 1920x1080.
                    if (mirror.VideoHeight > 720)
                    {
                        mirror.VideoStreamQuality = 2000;
                        mirror.Resolution = "1920x1080";
                        mirror.VideoWidth = 1920;
                    }
                    else if (mirror.VideoHeight == 720)
                    {
                        mirror.VideoStreamQuality = 1000;
                        mirror.Resolution = "1280x720";
                        mirror.VideoWidth = 1280;
                    }
                    else if (mirror.VideoHeight == 480)
                    {
                        mirror.VideoStreamQuality = 100;
                        mirror.Resolution = "720x480";
                        mirror.VideoWidth = 720;
                    }
                    else if (mirror.VideoHeight == 360)
                    {
                        mirror.VideoStreamQuality = 1;
                        mirror.Resolution = "640x360";
                        mirror.VideoWidth = 640;
                    }
                    else if (mirror.VideoHeight < 360)
                    {
                        mirror.VideoStreamQuality = -100;
                    }
                    else
                    {
                        mirror.VideoStreamQuality = 1;
                    }

                    locations.Add(mirror);
                }

                mirrors = locations.ToArray();
                return mirrors[0];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Works out the kind of link from the parsed id, resolves the mirrors, then adds the title
        /// and thumbnail. The mirror returned is the first one in playlist order.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors,
            out VideoMetaData metaData)
        {
            metaData = null;
            var isLiveVideo = false;
            var vid = parseVODId(url);
            if (string.IsNullOrEmpty(vid))
            {
                isLiveVideo = true;
                // For a live link, the channel name is the last path segment; trailing slashes
                // are dropped first so it is not left empty.
                var split = url.Replace("//", "/").TrimEnd(Convert.ToChar("/")).Split(Convert.ToChar("/"));
                vid = split[split.Length - 1];
            }
            else
            {
                int intVod;
                if (!int.TryParse(vid, out intVod))
                {
                    // Clips return early and never reach the token or playlist requests. If
                    // ProcessClip fails, mirrors is null and the clip is reported as invalid.
                    var clip = ProcessClip(vid, out videoTitle, out var clipThumbnail, out var clipDuration, out mirrors);
                    if (mirrors == null) throw new TelmeLinException("Invalid VOD Id");
                    foreach (var m in mirrors)
                    {
                        m.ThumbnailUrl = clipThumbnail;
                        m.Duration = clipDuration;
                    }

                    return clip;
                }
            }

            // The token endpoint path differs for live channels and VODs, and the channel name or
            // numeric VOD id goes straight into the path.
            var tokenUrl = isLiveVideo
                ? "http://api.twitch.tv/api/channels/" + vid + "/access_token"
                : "http://api.twitch.tv/api/vods/" + vid + "/access_token";
            GetVODToken(tokenUrl, out var token, out var sig);

            var rnd = new Random();
            // Gives a value from 0 to 998999, which is sent only as the "p" parameter of the live
            // playlist URL.
            var random = rnd.Next(999999);
            var strRandom = random.ToString();

            // Live playlists take the token as token/sig, and VOD playlists take it as
            // nauth/nauthsig.
            var m3u8Url = isLiveVideo
                ? "http://usher.twitch.tv/api/channel/hls/" + vid + ".m3u8?player=twitchweb&token=" + token +
                  "&sig=" + sig + "&allow_audio_only=true&allow_source=true&type=any&p=" + strRandom
                : "http://usher.twitch.tv/vod/" + vid + "?nauth=" + token + "&nauthsig=" + sig + "&allow_source=true&allow_audio_only=true&allow_spectre=true&player=twitchweb";

            var mirrorsList = GetMirrorsFromM3UUrl(m3u8Url, isLiveVideo);
            // A playlist with no usable entries, which includes a failed token request, is
            // reported as an invalid id.
            if (mirrorsList.Count == 0) throw new TelmeLinException("Invalid VOD Id");

            if (!isLiveVideo)
            {
                // get the video title from the API
                var apiVID = "v" + vid;
                var apiUrl = "https://api.twitch.tv/v5/videos/" + apiVID;
                GetVideoData(apiUrl, out var vidTitle, out var thumbUrl, out var len);
                videoTitle = vidTitle;
                videoLength = len;
                foreach (var m in mirrorsList)
                {
                    m.ThumbnailUrl = thumbUrl;
                    m.Duration = len;
                }
            }
            else
            {
                var channel = System.Web.HttpUtility.UrlEncode(vid);
                var apiUrl = "https://api.twitch.tv/v5/search/channels?query=" + channel;
                GetChannelData(apiUrl, out var title, out var thumbUrl);
                // If the channel lookup fails, the title becomes "Unknown's LIVE stream on
                // Twitch". No duration is set for live mirrors.
                videoTitle = title + "'s LIVE stream on Twitch";

                foreach (var m in mirrorsList)
                {
                    m.ThumbnailUrl = thumbUrl;
                }
            }

            mirrors = mirrorsList.ToArray();
            return mirrorsList[0];
        }
    }
}
