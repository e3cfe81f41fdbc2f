/*
 * Resolves a 56.com page to a playable stream address by one of two routes, and keeps the outcome
 * for the next call. ResolveVideoURL first returns and clears any result stored in the shared
 * _56ComObjectHolder. Otherwise it takes the page title and, if the page has a sohuVideoInfo
 * block, asks getSohuLocation for a single location. If not, it finds a video id and turns each
 * file listed by the JSON info service into a mirror by following its redirect. Both routes store
 * title, metadata, mirrors and result in the holder and set the videoLength field that
 * ReadVideoLength returns, so that value stays empty until a resolve has run.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    // Class for 56.com direct link resolver
    public class FiftySixResolver : BaseResolver
    {
        public const string SiteName = "56.com";
        public new static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://www.56.com/"); }
        }
        public const string URL_PATTERN = @"[http://]?(\w*.)?[5][6]\.[cC][oO][mM]/[a-z0-9]";
        public static string[] VIDEO_STREAM_DOMAINS = new[]{
            @"56.com"
        };
        /// <summary>
        /// Hides the base member. Only the two resolve routes write it, each time with text from
        /// StringHelper.FormatDurationInSeconds.
        /// </summary>
        private new string videoLength = string.Empty;
        /// <summary>
        /// {0} receives the id found in the page or cut from the URL.
        /// </summary>
        private const string VIDEOINFO_URL = "http://vxml.56.com/json/{0}/?src=site&ref=www.56.com";
        private const string SOHU_VIDEOINFO_URL = @"http://my.tv.sohu.com/play/videonew.do?vid={0}";
        protected override string GetTitle(string pageData)
        {
            return StringHelper.JustAfter(pageData, "<title>", "</title>").Trim();
        }
        protected override string ReadVideoLength(string pageData)
        {
            return videoLength;
        }
        /// <summary>
        /// Builds fixed metadata: the page title doubles as subtitle, tags are the site name,
        /// rating is 0 and VideoUrl stays empty.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            string subTitle = videoTitle;
            string tags = SiteName;
            string producer = string.Empty;
            string comment = "Downloaded using TelmeLin (www.videograb.example)";
            var contentProvider = "http://www.56.com/";
            var videoUrl = string.Empty;
            return new VideoMetaData()
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = videoUrl
            };
        }
        /// <summary>
        /// Makes two requests: the first fetches JSON for the vid found inside the sohuVideoInfo
        /// block, and the second queries the allot host and reads the "url" value of its reply. Any
        /// exception, such as a missing field or a failed request, yields null, which
        /// ResolveVideoURL turns into an error.
        /// </summary>
        private ResourceLocation getSohuLocation(string pageData)
        {
            try
            {
                var id =
                    StringHelper.JustAfter(StringHelper.JustAfter(pageData, "sohuVideoInfo"), "vid: '", "'");
                RootObject_Sohu r = JsonConvert.DeserializeObject<RootObject_Sohu>(GetData(new ResourceLocation(string.Format(SOHU_VIDEOINFO_URL, id)), 35000));
                // An empty su list leaves nothing to put in the second request, so the lookup
                // stops here.
                if (r.data.su.Count == 0)
                {
                    return null;
                }
                var imgurl = r.data.coverImg;
                // Only the first entries of clipsDuration, ck and su feed the request built below.
                var duration = r.data.clipsDuration.FirstOrDefault();
                videoLength = StringHelper.FormatDurationInSeconds(duration.ToString());
                var allot = r.allot;
                var ck = r.data.ck.FirstOrDefault();
                // ugu and ugcode come from the page markup, not from the JSON reply, so both
                // sources are needed.
                var ugu = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "sohuVideoInfo"), "ugu: '", "'");
                var ugucode = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "sohuVideoInfo"), "ugcode: '", "'");
                var syst = r.syst.ToString();
                var videoId = r.id;
                var tvId = r.tvid.ToString();
                var md5file = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "var videoInfo"), "\"md5file\":\"", "\"");
                var newv = r.data.su.FirstOrDefault();
                // Every value is appended as is, without URL encoding.
                var infourl = "http://" + allot + "/yp2p?prot=9&new=" + newv + "&key=" + ck + "&vid=" + videoId + "&tvid=" + tvId + "&uid=" + syst + "&md=" + md5file + "&ugu=" + ugu + "&ugucode=" + ugucode;
                return new ResourceLocation(StringHelper.JustAfter(GetData(new ResourceLocation(infourl), 35000), "\"url\":\"", "\"")) { ThumbnailUrl = imgurl, Duration = duration };
            }
            catch
            {
                return null;
            }
        }
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            // A Result stored by an earlier call is returned whatever url is passed in. The holder
            // is then cleared, so each stored result is handed out once.
            if (_56ComObjectHolder.Result != null)
            {
                videoTitle = _56ComObjectHolder.VideoTitle;
                metaData = _56ComObjectHolder.VideoMetaData;
                mirrors = _56ComObjectHolder.Mirrors;
                ResourceLocation res = _56ComObjectHolder.Result;
                _56ComObjectHolder.VideoTitle = string.Empty;
                _56ComObjectHolder.VideoMetaData = null;
                _56ComObjectHolder.Mirrors = null;
                _56ComObjectHolder.Result = null;
                return res;
            }
            videoTitle = GetTitle(pageData);
            // The presence of the sohuVideoInfo marker selects the first route.
            if (pageData.IndexOf("sohuVideoInfo", StringComparison.CurrentCulture) != -1)
            {
                var videoLocation = getSohuLocation(pageData);
                if (videoLocation == null)
                {
                    throw new Exception(LocExtension.GetString("UnableToObtainInitialInfo"));
                }
                mirrors = new[] { videoLocation };

                metaData = GetVideoMetaData(pageData, videoTitle);
                _56ComObjectHolder.VideoTitle = videoTitle;
                _56ComObjectHolder.VideoMetaData = metaData;
                _56ComObjectHolder.Mirrors = mirrors;
                _56ComObjectHolder.Result = videoLocation;
                return videoLocation;
            }
            // The id is the text after "id": up to the next comma inside the videoInfo script.
            var id = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "var videoInfo"), "\"id\":", ",");

            if (string.IsNullOrEmpty(id))
            {
                id = url;
                while (id.IndexOf("/", StringComparison.CurrentCulture) != -1)
                {
                    id = StringHelper.JustAfter(id, "/");
                }
                if (id.IndexOf(".", StringComparison.CurrentCulture) != -1)
                {
                    id = StringHelper.JustBefore(id, ".");
                }
            }
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
            // Set before the try so the catch can tell whether any mirror was built.
            mirrors = null;
            try
            {
                var infourl = string.Format(VIDEOINFO_URL, id);
                RootObject_56Video r = JsonConvert.DeserializeObject<RootObject_56Video>(GetData(new ResourceLocation(infourl), 35000));
                var imgurl = r.info.img;
                // The service gives the duration in milliseconds, so "125000" becomes 125 seconds.
                var duration = (int)TimeSpan.FromMilliseconds(Convert.ToInt32(r.info.duration)).TotalSeconds;
                videoLength = StringHelper.FormatDurationInSeconds(duration.ToString());
                if (r.info.rfiles.Count == 0)
                {
                    throw new Exception(LocExtension.GetString("UnableToObtainInitialInfo"));
                }
                mirrors = new ResourceLocation[r.info.rfiles.Count];
                var i = 0;
                foreach (Rfile_56Video rfile in r.info.rfiles)
                {
                    // With redirects turned off, the request stops at the first response, and that
                    // response's Location header becomes the mirror's address.
                    var mirrorResourceLocation = new ResourceLocation(rfile.url);
                    mirrorResourceLocation.AllowAutoRedirect = false;
                    GetData(mirrorResourceLocation, 35000);

                    var mirror = new ResourceLocation(mirrorResourceLocation.Headers["Location"])
                    {
                        ThumbnailUrl = imgurl,
                        Duration = duration
                    };
                    mirrors[i] = mirror;
                    i++;
                }
                metaData = GetVideoMetaData(pageData, videoTitle);
                _56ComObjectHolder.VideoTitle = videoTitle;
                _56ComObjectHolder.VideoMetaData = metaData;
                _56ComObjectHolder.Mirrors = mirrors;
                // The first mirror is the result, and the holder keeps it for the next call.
                _56ComObjectHolder.Result = mirrors[0];

                return mirrors[0];
            }
            catch
            {
                // If a later rfile fails after the first mirror was filled, the partly filled
                // array is still returned with mirrors[0] as the result; the remaining slots stay
                // null.
                if (mirrors != null && mirrors.ToList().Count > 0 && mirrors[0] != null)
                {
                    metaData = GetVideoMetaData(pageData, videoTitle);
                    _56ComObjectHolder.VideoTitle = videoTitle;
                    _56ComObjectHolder.VideoMetaData = metaData;
                    _56ComObjectHolder.Mirrors = mirrors;
                    _56ComObjectHolder.Result = mirrors[0];
                    return mirrors[0];
                }
                throw new Exception(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
        }

    }
}
