/*
 * Marks the site as adult content and resolves a video page into a single stream. It reads the
 * title from <title>, the stream URL from a setVideoUrlHigh call with a setVideoUrlLow fallback,
 * the thumbnail from og:image, and the duration in seconds from og:duration. It returns one
 * location with no mirrors, plus metadata built from the page.
 */
using System;
using System.Text;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Localization;

namespace VD.Core.Video.Resolvers
{
    public class XVideosResolver : BaseResolver
    {
        public const string SiteName = "XVideos";

        public static ResourceLocation MainPageOfServer
        {
            get { return new ResourceLocation("http://www.xvideos.com/"); }
        }

        /// <summary>
        /// Unanchored, so it matches anywhere in a URL. The bracketed letter pairs make the host
        /// match without regard to case.
        /// </summary>
        public const string URL_PATTERN = @"(?:[Xx][Vv][Ii][Dd][Ee][Oo][Ss].[Cc][Oo][Mm]/video*)";

        public override bool IsAdultContent() { return true; }

        protected override string GetTitle(string pageData)
        {
            return StringHelper.JustAfter(pageData, "<title>", "</title>");
        }

        /// <summary>
        /// Formats og:duration seconds with Utils.GetDuration. A missing or non-numeric value gives
        /// an empty string.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            var min = StringHelper.JustAfter(pageData, "\"og:duration\" content=\"", "\"");
            if (!string.IsNullOrEmpty(min))
            {
                int seconds;
                if(int.TryParse(min, out seconds))
                {
                    return Utils.GetDuration(seconds);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Reads the same og:duration value as an integer, so "95" gives 95. A missing or
        /// non-numeric value gives 0.
        /// </summary>
        private int GetDuration(string pageData)
        {
            var min = StringHelper.JustAfter(pageData, "\"og:duration\" content=\"", "\"");
            if (!string.IsNullOrEmpty(min))
            {
                int seconds;
                if (int.TryParse(min, out seconds))
                {
                    return seconds;
                }
                else
                {
                    return 0;
                }
            }
            else
                return 0;
        }


        protected override ResourceLocation ResolveVideoURL(string url, string pageData, 
            out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            videoTitle = GetTitle(pageData);
            mirrors = null;
            metaData = GetVideoMetaData(pageData, videoTitle);
            metaData.VideoUrl = url;

            // Prefers the high-quality URL and uses the low one only when the high one is absent.
            // It throws when neither is present.
            var videoUrl = StringHelper.JustAfter(pageData, "setVideoUrlHigh('", "'");
            if (string.IsNullOrEmpty(videoUrl))
                videoUrl = StringHelper.JustAfter(pageData, "setVideoUrlLow('", "'");

            if (string.IsNullOrEmpty(videoUrl))
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));

            string thumbUrl = StringHelper.JustAfter(pageData, "<meta property=\"og:image\" content=\"", "\"");
            int duration = GetDuration(pageData);

            return new ResourceLocation(videoUrl)
            {
                ThumbnailUrl = thumbUrl,
                Duration = duration,
                SiteName = SiteName.ToLower()
            };
        }

        /// <summary>
        /// The description is read up to the closing quote and bracket. The producer and URL stay
        /// empty, and the caller sets the URL.
        /// </summary>
        private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
        {
            var subTitle = StringHelper.JustAfter(pageData, "name=\"description\" content=\"", "\">");
            var tags = SiteName;
            var comment = "Downloaded using TelmeLin (www.mediatool.example)";
            var producer = "";
            var url = "";
            var contentProvider = "http://www.xvideos.com";

            return new VideoMetaData()
            {
                Title = videoTitle,
                SubTitle = subTitle,
                Rating = 0,
                Tags = tags,
                Producer = producer,
                Comment = comment,
                ContentProvider = contentProvider,
                VideoUrl = url
            };
        }

        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "xvideos.com" };
    }
}
