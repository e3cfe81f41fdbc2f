using System.Collections.Generic;
using System.Net;
using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// One address of a stream or page, with what is known of its stream and how it has to be
    /// requested (headers, cookies, referer, post data). Higher VideoStreamQuality is better.
    /// </summary>
    public class ResourceLocation
    {
        public ResourceLocation()
        {
        }

        public ResourceLocation(string url)
        {
            URL = url;
        }

        public ResourceLocation(string url, int videoStreamQuality)
        {
            URL = url;
            VideoStreamQuality = videoStreamQuality;
        }

        public string URL { get; set; }

        public string Referer { get; set; }

        public string SiteName { get; set; }

        /// <summary>
        /// Request headers; after a request that was not allowed to follow a redirect, the
        /// response's Location header is kept here too.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        public List<Cookie> Cookies { get; set; } = new List<Cookie>();

        public bool AllowAutoRedirect { get; set; } = true;

        public string PostData { get; set; }

        public string PostDataRequest { get; set; }

        public VideoStreamTypes StreamType { get; set; }

        public string RawStreamType { get; set; }

        public int VideoStreamQuality { get; set; }

        public int VideoWidth { get; set; }

        public int VideoHeight { get; set; }

        public string Resolution { get; set; }

        public int Bitrate { get; set; }

        public int Fps { get; set; }

        /// <summary>
        /// Length in seconds; 0 when unknown.
        /// </summary>
        public int Duration { get; set; }

        public string ThumbnailUrl { get; set; }

        public bool IsLive { get; set; }

        public bool AudioOnly { get; set; }

        public bool VideoOnly { get; set; }

        /// <summary>
        /// The stream that goes with this one, e.g. the audio of a video-only stream.
        /// </summary>
        public ResourceLocation RelatedResource { get; set; }

        public List<string> ChunksUrl { get; set; }

        public string SRTData { get; set; }

        public string AutoSRTData { get; set; }

        public bool RateRestricted { get; set; }

        public long FileSizeLong { get; set; }

        public long InitialPosition { get; set; }

        public long EndPosition { get; set; }

        public override string ToString()
        {
            return URL;
        }
    }
}
