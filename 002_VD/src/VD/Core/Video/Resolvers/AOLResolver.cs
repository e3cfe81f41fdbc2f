/*
 * Resolves an AOL video page to a direct MP4 stream. It reads a player address from the page HTML,
 * downloads that player script, cuts a JSON object out of it, and reads the title, thumbnail,
 * duration and stream URLs from that object. The title and length hooks return empty strings
 * because ResolveVideoURL takes the title from the JSON and puts the duration on the returned
 * location.
 */
namespace VD.Core.Video.Resolvers
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Enums;
    using Helpers;
    using Localization;
    using Models;
    using Newtonsoft.Json.Linq;

    public class AOLResolver : BaseResolver
    {
        public const string SiteName        = "AOL";
        public const string URL_PATTERN     = @"[http://]?(\w*.)?aol.com/video/((view)|(show)|(channel))/";
        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "aol.com" };

        public static ResourceLocation MainPageOfServer 
           => new ResourceLocation(@"http://www.aol.com");

        protected override string GetTitle(string pageData)
           => string.Empty;

        protected override string ReadVideoLength(string pageData)
           => string.Empty;

        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            metaData = null;
            // The page must reference the delivery.vidible.tv host. The text JustAfter returns
            // after it, up to a quote, becomes the path of the player script; without it nothing
            // else can be found.
            var vp = StringHelper.JustAfter(pageData, "delivery.vidible.tv/", "\"");
            if (string.IsNullOrEmpty(vp))
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));

            vp = "https://delivery.vidible.tv/" + vp;
                    
            var content = GetData(new ResourceLocation(vp), 35000);

            // Two JustAfter passes skip past two opening braces and stop at "};". The cut lacks
            // its outer braces, so they are added back before parsing.
            var jsonString = ("{" + StringHelper.JustAfter(StringHelper.JustAfter(content, "{"), "{", "};")).Trim() + "}";

            // Regex.Unescape turns escape sequences such as \" in the script text into plain
            // characters so the result parses as JSON.
            jsonString = Regex.Unescape(jsonString);

            try
            {
                var jData = JObject.Parse(jsonString);

                // Only the first entry of bid.videos is used.
                var entityData = jData["bid"]["videos"][0];

                videoTitle = entityData["name"].ToString();


                var thumbnail = entityData["fullsizeThumbnail"].ToString();
                var urlsJSON  = entityData["videoUrls"];

                var strDuration = entityData["metadata"]["duration"].ToString();
                // The duration is read as milliseconds and cut to whole seconds, e.g. 90500
                // becomes 90. Text that does not parse leaves 0, and 0 is kept as is.
                int.TryParse(strDuration, out int duration);
                if(duration>0)
                    duration = (int)TimeSpan.FromMilliseconds(duration).TotalSeconds;

                
                ResourceLocation result = null;
                foreach (var videoUrl in urlsJSON)
                {
                    var videoUrlStr = videoUrl.ToString();
                    // The first URL containing .mp4 is chosen and other formats are skipped. That
                    // single match is also the only mirror.
                    if (videoUrlStr.Contains(".mp4"))
                    {
                        result = new ResourceLocation(videoUrlStr)
                        {
                            ThumbnailUrl = thumbnail,
                            Duration = duration,
                            StreamType = VideoStreamTypes.MP4
                        };
                        break;
                    }
                }

                if (result == null)
                    throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));

                mirrors = new ResourceLocation[1] { result };
                return result;
            }
            catch
            {
                // Every failure inside the try ends in this same localized exception, including a
                // missing JSON key and the no-MP4 case above, so callers see one error whichever
                // step failed.
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
            }
        }
    }
}
