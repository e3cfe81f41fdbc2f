/*
 * Turns YouTube watch, embed and short links into downloadable stream locations, and also reads
 * playlists, subtitles and page metadata. CommonResolveVideoURL is the main path. It refetches the
 * page until a player-script path appears and downloads that script for signature decoding. It
 * then returns a live HLS stream if there is one; otherwise it reads the player-response JSON and
 * flattens each format into a record that ParsePageFmtURL parses. Video-only streams are paired
 * with the best audio stream, and DASH manifest entries are added. The fields jsScript, baseUrl
 * and decipher are set while a video is resolved and read by the per-format parsers, so those
 * parsers see whatever the latest resolve left behind. Subtitles come from timedtext list and data
 * requests or from caption tracks in the page, and are converted from XML cues to SRT text.
 * Playlists are tried through an HTML searcher first and then through a paged search API.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Linq;
using System.Collections.Specialized;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Enums;
using VD.Core.Interfaces;
using VD.Core.Settings;
using VD.Core.Models;
using VD.Core.Video.Cache;
using VD.Core.TalviNia;
using VD.Core.Video.Search;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace VD.Core.Video.Resolvers
{
    /// <summary>
    /// One instance carries state between calls (the cached decipher, player script, base URL and
    /// playlist paging), so a resolve or a paged playlist walk on one instance affects later calls
    /// on the same instance.
    /// </summary>
    public class YouTubeResolver : BaseResolver, IPlaylistDownloader, IVideoInfoAnalyzer, IURLNormalizer {


        /// <summary>
        /// Set once and then kept: both format parsers assign it only while it is null, so the
        /// first decipher an instance receives is used for every later signature, and decipher
        /// arguments passed after that are ignored.
        /// </summary>
        private YouTubeSignatureDecipher decipher;
        /// <summary>
        /// Text of the player script downloaded by CommonResolveVideoURL, passed to every
        /// DecodeSignature call; it stays empty until a resolve has run.
        /// </summary>
        string jsScript = string.Empty;

        /// <summary>
        /// Both signature strings are reset to empty at the start of each resolve.
        /// </summary>
        private string validSigs;
        private string badSigs;

        /// <summary>
        /// Matches either a "/playlist?list=" link (group T1) or a "/watch...list=" link (group
        /// T2). Only the domain letters match in any case, through character classes. Each group
        /// takes everything after "list=", so later query parameters are captured too.
        /// </summary>
        public static string PLAYLIST_PATTERN = @"((?:)[Yy][Oo][Uu][Tt][Uu][Bb][Ee]\.[Cc][Oo][Mm]\/playlist[?]list=(?<T1>(.*)))|((?:)[Yy][Oo][Uu][Tt][Uu][Bb][Ee]\.[Cc][Oo][Mm]\/watch(.*)list=(?<T2>(.*)))";
        public static string[] VIDEO_STREAM_DOMAINS = new string[] { "youtube.com" };
        /// <summary>
        /// {0} is the video id and {1} the language code taken from a track in the list response.
        /// </summary>
        private static readonly string CC_DATA_URL = "http://www.youtube.com/api/timedtext?v={0}&lang={1}";
        /// <summary>
        /// The response is XML whose "track id" elements name the available languages; GetSRTData,
        /// ClosedCaptionsExist and GetAvailableSubtitleLanguages all scan it.
        /// </summary>
        private static readonly string CC_LIST_URL = "http://www.youtube.com/api/timedtext?v={0}&type=list";
        public const string SiteName = "YouTube";
        public const string URL_PATTERN = @"^(?:https?\:\/\/)?(?:www\.)?(?:youtu\.be\/|youtube\.com\/(?:embed\/|v\/|watch\?v\=))([\w-]{10,12})(?:$|\&|\?\#).*";
        public const string VALID_URLPREFIX = @"http://www.youtube.com/watch?v={0}";
        /// <summary>
        /// Starts at 1 and counts paged requests in GetPlaylistVideos; once it is above 1 and no
        /// next-page token is left, a paged call returns an empty list to signal the end.
        /// </summary>
        public int PlaylistNextPageNumber { get; set; } = 1;
        /// <summary>
        /// {0} is the video id, {1} the escaped embed-player address used as the referring page,
        /// and {2} the "sts" number scraped from the embed page.
        /// </summary>
        private const string GetVideoInfoUrlPattern = "https://www.youtube.com/get_video_info?video_id={0}&el=embedded&gl=US&hl=en&eurl={1}&asv=3&sts={2}";
        /// <summary>
        /// Captures the value of a "/s/&lt;value&gt;" path segment in a DASH manifest URL;
        /// CommonResolveVideoURL decodes it and replaces the whole segment with
        /// "/signature/&lt;decoded&gt;".
        /// </summary>
        private readonly Regex _dashManifestEncryptedSignatureRegex = new Regex(@"/s/([\w\.]+)", RegexOptions.Singleline);

        public YouTubeResolver()
        {


        }

        /// <summary>
        /// Item count for the first search-API request; the follow-up requests in unpaged mode
        /// always ask for 50.
        /// </summary>
        public int PlaylistPageSize { get; set; } = 50;
        /// <summary>
        /// Set to the URL being resolved and handed to DecodeSignature with every encrypted
        /// signature.
        /// </summary>
        private string baseUrl = string.Empty;
        /// <summary>
        /// Token returned by the last paged API request; an empty token after the first page means
        /// no more pages.
        /// </summary>
        public string PlaylistNextPageToken { get; set; }
        /// <summary>
        /// Holds the path found after "/s/player/" in the page, then the absolute script URL built
        /// from it.
        /// </summary>
        private string jsUrl = string.Empty;

        /// <summary>
        /// Matches one track element and captures lang_code (two non-space characters, or letters
        /// and hyphens) and lang_original. lang_code must come before lang_original, and other
        /// lowercase attributes with simple word values may sit around both.
        /// </summary>
        private string _track_regexp = @"<track id=""[0-9]+""(\s[a-z]*=\""([\w|\s]*)\"")*\slang_code=""(?'lang_code'\S{2}|[a-zA-Z-]{2,})""(\s[a-z]*=\""([\w|\s]*)\"")*\slang_original=\""(?'lang_original'[^""]*)\""";

        /// <summary>
        /// Builds a new location object on every access.
        /// </summary>
        public static ResourceLocation MainPageOfServer => new ResourceLocation("http://youtube.com/");

        /// <summary>
        /// Maps an itag number to "video/audio", "video" or "audio". ParsePageFmtURL checks only
        /// for "video" to flag a stream as video-only, so itags missing from the table are treated
        /// as carrying audio.
        /// </summary>
        private readonly Dictionary<string, string> Itags =
          new Dictionary<string, string>() {
          {"5","video/audio"},	// FLV	400x240	H.263	MP3	64	flv
          {"6","video/audio"},	// FLV	450x270	H.263	MP3	64	flv
          {"17","video/audio"},	// 3GP	176x144	MPEG-4 Visual	AAC	24	3gp
          {"18","video/audio"},	// MP4	640x360	H.264	AAC	96	mp4
          {"22","video/audio"},	// MP4	1280x720	H.264	AAC	192	mp4
          {"34","video/audio"},	// FLV	640x360	H.264	AAC	128	flv
          {"35","video/audio"},	// FLV	854x480	H.264	AAC	128	flv
          {"36","video/audio"},	// 3GP	320x240	MPEG-4 Visual	AAC	38	3gp
          {"37","video/audio"},	// MP4	1920x1080	H.264	AAC	192	mp4
          {"38","video/audio"},	// MP4	4096x3072	H.264	AAC	192	mp4
          {"43","video/audio"},	// WebM	640x360	VP8	Vorbis	128	webm
          {"44","video/audio"},	// WebM	854x480	VP8	Vorbis	128	webm
          {"45","video/audio"},	// WebM	1280x720	VP8	Vorbis	192	webm
          {"46","video/audio"},	// WebM	1920x1080	VP8	Vorbis	192	webm
          {"59","video/audio"},	// MP4	854x480	H.264	AAC	128	mp4
          {"78","video/audio"},	// MP4	854x480	H.264	AAC	128	mp4
          {"82","video/audio"},	// MP4	640x360	H.264	AAC	128	mp4
          {"83","video/audio"},	// MP4	854x480	H.264	AAC	128	mp4
          {"84","video/audio"},	// MP4	1280x720	H.264	AAC	192	mp4
          {"85","video/audio"},	// MP4	1920x1080	H.264	AAC	192	mp4
          {"91","video/audio"},	// MP4	256x144	H.264	AAC	48	mp4
          {"92","video/audio"},	// MP4	426x240	H.264	AAC	48	mp4
          {"93","video/audio"},	// MP4	640x360	H.264	AAC	128	mp4
          {"94","video/audio"},	// MP4	854x480	H.264	AAC	128	mp4
          {"95","video/audio"},	// MP4	1280x720	H.264	AAC	256	mp4
          {"96","video/audio"},	// MP4	1920x1080	H.264	AAC	256	mp4
          {"100","video/audio"},	// WebM	640x360	VP8	Vorbis	128	webm
          {"101","video/audio"},	// WebM	854x480	VP8	Vorbis	192	webm
          {"102","video/audio"},	// WebM	1280x720	VP8	Vorbis	192	webm
          {"132","video/audio"},	// MP4	426x240	H.264	AAC	48	mp4
          {"133","video"},	// MP4	426x240	H.264		200	mp4
          {"134","video"},	// MP4	640x360	H.264		700	mp4
          {"135","video"},	// MP4	854x480	H.264		1200	mp4
          {"136","video"},	// MP4	1280x720	H.264		2500	mp4
          {"137","video"},	// MP4	1920x1080	H.264		4500	mp4
          {"138","video"},	// MP4	4096x2160	H.264		14500	mp4
          {"139","audio"},	// MP4	AAC @ 48	mp4
          {"140","audio"},	// MP4	AAC @ 128	mp4
          {"141","audio"},	// MP4	AAC @ 256	mp4
          {"151","video/audio"},	// MP4-TS	72p	H.264	AAC	24	ts
          {"160","video"},	// MP4	256x144	H.264	11	mp4
          {"167","video"},	// WebM	640x360	VP8		600	webm
          {"168","video"},	// WebM	854x480	VP8		1200	webm
          {"169","video"},	// WebM	1280x720	VP8		2500	webm
          {"170","video"},	// WebM	1920x1080	VP8		4500	webm
          {"171","audio"},	// WebM	Vorbis @ 128	webm
          {"172","audio"},	// WebM	Vorbis @ 192 	webm
          {"212","video"},	// MP4	1280x720	H.216		1000	mp4
          {"218","video"},	// WebM	640x360	VP8		700	webm
          {"219","video"},	// WebM	854x480	VP8		1200	webm
          {"242","video"},	// webM	426x240	V8		100	webm
          {"243","video"},	// webM	640x360	V8		500	webm
          {"244","video"},	// WebM	854x480	VP8		900	webm
          {"245","video"},	// WebM	854x480	VP8		900	webm
          {"246","video"},	// WebM	854x480	VP9		1300	webm
          {"247","video"},	// WebM	1280x720	VP9		2350	webm
          {"248","video"},	// WebM	1920x1080	VP8		4550	webm
           {"249","audio"},	// WEBM	opus (low)	48	webm
          {"250","audio"},	// WEBM	opus (med)	64	webm
          {"251","audio"},	// WEBM	opus (high)	128	webm
          {"256","audio"},	// MP4A	aac (adaptive)	192	 mp4a
          {"258","audio"},	// MP4A	aac (adaptive)	384	 mp4a
          {"264","video"},	// MP4	1440p	asc		9000-13000	mp4
          {"266","video"},	// MP4	2160p	H.264		15500-25000	mp4
          {"271","video"},	// WebM	1440p	VP9		9000-13000	webm
          {"272","video"},	// WebM	4320p	VP9		2000-25000	webm
          {"278","video"},	// WebM	144p	VP9		80	webm
          {"298","video"},	// MP4	720p	H.264		3500	mp4
          {"299","video"},	// MP4	1080p	H.264		5500	mp4
          {"300","video/audio"},	// TS	720p	H.264	AAC	48	ts
          {"301","video/audio"},	// TS	1080p	H.264	AAC	128	ts
          {"302","video"},	// WebM	720p	VP9		2500	webm
          {"303","video"},	// WebM	1080p	VP9		5000	webm
          {"308","video"},	// WebM	1440p	VP9		10000	webm
          {"313","video"},	// WebM	2160p	VP9		13500	webm
          {"315","video"},	// WebM	2160p60	VP9		20000	webm
          {"325","video/audio"},	// MP4	720p+	dtsc (DTS Express)	192	tts
          {"327","audio"},	// MP4A	dtse (DTS Express) 	96	mp4a
          {"328","video/audio"},	// MP4	1080p+	ec-3			eac3
          {"330","video"},	// WebM	144p HDR, HFR	VP9.2	256	100	webm
          {"331","video"},	// WebM	240p HDR, HFR	VP9.2	256	200	webm
          {"332","video"},	// WebM	360p HDR, HFR	VP9.2	256	400	webm
          {"333","video"},	// WebM	480p HDR, HFR	VP9.2	256	800	webm
          {"334","video"},	// WebM	720p HDR, HFR	VP9.2	256	1600	webm
          {"335","video"},	// WebM	1080p HDR, HFR	VP9.2	256	3200	webm
          {"336","video"},	// WebM	1440p HDR, HFR	VP9.2	256	6400	webm
          {"337","video"},	// WebM	2160p HDR, HFR	VP9.2	256	12800	webm
          {"338","audio"},	// WebM	opus (VBR)	~4	webm
          {"339","audio"},	// WebM	opus (VBR)	~8	webm
          {"394","video"},	// MP4	144p	AV1		10	mp4
          {"395","video"},	// MP4	240p	AV1		30	mp4
          {"396","video"},	// MP4	360p	AV1		75	mp4
          {"397","video"},	// MP4	480p	AV1		125	mp4
          {"398","video"},	// MP4	720p	AV1		160	mp4
          {"399","video"},	// MP4	1080p	AV1		250	mp4
          {"400","video"},	// MP4	1440p	AV1		450	mp4
          {"401","video"},	// MP4	2160p	AV1		800	mp4
          {"597","video"},	// MP4	144p	H.264	mp4	88	mp4
          {"598","video"},	// WebM	144p	VP9		91	webm
          {"599","audio"},	// M4A	xhe (Ultra Low Bitrate)	~32	mp4
          {"600","audio"},	// WebM	opus (SuperLow Bitrate)	~17	webm

    };


        /// <summary>
        /// Takes the id from the text after "/embed/", after "youtu.be/" up to "?", or after "v="
        /// up to "&amp;". For example, "watch?v=abc&amp;t=5" gives "abc". When no id is found this
        /// way, it fetches the page and reads its videoId meta content instead. The result is never
        /// null.
        /// </summary>
        public string GetVideoId(string url)
        {
            string result;
            if (url.Contains("/embed/"))
            {
                result = StringHelper.JustAfter(url, "/embed/");
            }
            else if (url.Contains("youtu.be/"))
            {
                result = StringHelper.JustAfter(url, "youtu.be/", "?");
            }
            else
            {
                result = StringHelper.JustAfter(url, "v=", "&");
            }

            if (string.IsNullOrEmpty(result))
                result = StringHelper.JustAfter(this.GetData(new ResourceLocation(url), 35000), "\"videoId\" content=\"", "\"");

            return result ?? string.Empty;
        }

        /// <summary>
        /// Parses one entry of the older url_encoded_fmt_stream_map: "&amp;"-separated key=value
        /// pairs, where each value is the text between the first and second "=". It returns null
        /// when the entry's URL carries no non-empty clen parameter. Otherwise it appends the
        /// signature and builds a location whose rank, type and size come from the quality, type
        /// and size or itag fields.
        /// </summary>
        public ResourceLocation ParseFmtURL(string fmtURL, string playerLocation, YouTubeSignatureDecipher signatureDecipher)
        {
            string url = string.Empty;
            string quality = string.Empty;
            string resolution = string.Empty;
            int qualityLabel = 0;
            int width = 0;
            string sig = string.Empty;
            string sp = string.Empty;
            string type = string.Empty;
            string extension = string.Empty;
            int itag = 0;
            int bitrate = 0;
            string stream = string.Empty;
            VideoStreamTypes streamType;
            int videoStreamQuality;
            int fps = 0;
            // A decipher kept from an earlier call wins over the one passed in.
            if (decipher == null)
            {
                decipher = signatureDecipher;
            }

            // For example, "itag=22&quality=hd720&url=..." gives three pairs, read in order; keys
            // not listed below are ignored.
            string[] array = fmtURL.Split('&');

            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                string[] array2 = text.Split('=');
                switch (array2[0])
                {
                    case "url":
                        // As soon as the unescaped URL is seen without a clen value, the whole
                        // entry is dropped by returning null, whatever the other pairs hold.
                        url = Uri.UnescapeDataString(array2[1]);
                        if (!string.IsNullOrEmpty(Regex.Match(url, @"clen=([^&]*)", RegexOptions.Singleline).Groups[1].Value)) continue;
                        return null;
                    case "quality": quality = array2[1]; continue;
                    case "quality_label":
                        {
                            int.TryParse(array2[1], out qualityLabel);
                        }
                        continue;
                    // A size such as "1280x720" sets the resolution string and width 1280; a width
                    // that does not parse stays 0.
                    case "size":
                        resolution = array2[1];
                        try
                        {
                            width = Convert.ToInt32(StringHelper.JustBefore(array2[1], "x"));
                        }
                        catch { }
                        continue;
                    case "bitrate":
                        int.TryParse(array2[1], out bitrate);
                        continue;
                    case "sig": sig = array2[1]; continue;
                    case "sp": sp = array2[1]; continue;
                    // An encrypted signature is decoded with the player script and base URL; if no
                    // decipher exists yet, one is built from the player location and kept for
                    // later calls.
                    case "s":
                        {
                            if (decipher == null)
                            {
                                decipher = new YouTubeSignatureDecipher(playerLocation);
                            }
                            sig = decipher.DecodeSignature(array2[1], this.jsScript, UseAPIForSignatureDecoding, baseUrl);

                            continue;
                        }
                    // Both "type" and "mimeType" feed the same variable, so whichever comes last
                    // in the entry wins.
                    case "type":
                        type = array2[1];
                        continue;
                    case "mimeType":
                        type = array2[1];
                        continue;
                    case "itag":
                        // A non-numeric itag makes Convert throw out of this method.
                        itag = Convert.ToInt32(array2[1]);
                        continue;
                    // The stream value is kept URL-decoded for building a URL when no "url" pair
                    // supplies one.
                    case "stream": stream = WebUtility.UrlDecode(array2[1]); continue;
                    case "fps":
                        {
                            int.TryParse(array2[1], out fps);
                        }
                        continue;
                    // A connection value counts only when it names rtmp; it then replaces the URL,
                    // and the location built below becomes an RTMP location.
                    case "conn":
                        {
                            if (array2[1].Contains("rtmp"))
                            {
                                url = Uri.UnescapeDataString(array2[1]);
                            }

                            continue;
                        }
                    default:
                        continue;
                }
            }

            // The ratebypass parameter is added only when the URL does not already mention it.
            if (!url.Contains("ratebypass")) url = url + "&ratebypass=yes";

            // When sp is "sig", the signature goes under "signature"; otherwise it goes under
            // "sig". For example, sp=sig with sig=ABC appends "&signature=ABC".
            string signatureArgument = (sp == "sig") ? "signature" : "sig";

            if (string.IsNullOrEmpty(url))
            {
                url = stream + "&" + signatureArgument + "=" + sig;
            }
            else
            {
                // A signature is appended only when one was read or decoded from the entry.
                if (!string.IsNullOrEmpty(sig))
                {
                    url = url + "&" + signatureArgument + "=" + sig;
                }
            }

            // The type is still percent-encoded here, so the extension is the text between
            // "video%2F" and "%3B". For example, "video%2Fwebm%3B+codecs" gives "webm". "web" also
            // maps to WebM, and anything unknown falls back to MP4.
            string extensionFromType = StringHelper.JustAfter(type, "video%2F", "%3B");
            switch (extensionFromType)
            {
                case "mp4":
                    streamType = VideoStreamTypes.MP4;
                    break;
                case "web":
                    streamType = VideoStreamTypes.WebM;
                    break;
                case "webm":
                    streamType = VideoStreamTypes.WebM;
                    break;
                case "x-flv":
                    streamType = VideoStreamTypes.FLV;
                    break;
                case "3gpp":
                    streamType = VideoStreamTypes.ThreeGP;
                    break;

                default:
                    streamType = VideoStreamTypes.MP4;
                    break;
            }

            // Turns the quality name into a rank that CommonResolveVideoURL sorts in descending
            // order. "hd1080" ranks 2001, "medium" ranks 100, and any unlisted name ranks 5.
            switch (quality)
            {
                case "hd3072":
                    videoStreamQuality = 4005;
                    break;
                case "highres":
                    videoStreamQuality = 2003;
                    break;
                case "hd1080":
                    videoStreamQuality = 2001;
                    break;

                case "hd720":
                    videoStreamQuality = 1000;
                    break;
                case "large":
                    videoStreamQuality = 101;
                    break;
                case "medium":
                    videoStreamQuality = 100;
                    break;

                default:
                    videoStreamQuality = 5;
                    break;
            }

            // The itag table fills resolution, height and width only when the entry gave no size.
            // Itags not listed here leave the resolution empty and the height 0.
            if (string.IsNullOrEmpty(resolution) && itag > 0)
            {

                switch (itag)
                {
                    case 5:
                        resolution = "400x240";
                        qualityLabel = 240;
                        width = 400;
                        break;
                    case 6:
                        resolution = "450x270";
                        qualityLabel = 270;
                        width = 450;
                        break;
                    case 17:
                        resolution = "176x144";
                        qualityLabel = 144;
                        width = 176;
                        break;
                    case 18:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 22:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 34:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 35:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 36:
                        resolution = "320x240";
                        qualityLabel = 240;
                        width = 320;
                        break;
                    case 37:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 38:
                        resolution = "4096x3072";
                        qualityLabel = 3072;
                        width = 4096;
                        break;
                    case 43:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 44:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 45:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 46:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 82:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 83:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 84:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 85:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 100:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 101:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 102:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 133:
                        resolution = "320x240";
                        qualityLabel = 240;
                        width = 320;
                        break;
                    case 134:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 135:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 136:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 137:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 138:
                        resolution = "4096x2160";
                        qualityLabel = 2160;
                        width = 4096;
                        break;
                    case 160:
                        resolution = "176x144";
                        qualityLabel = 144;
                        width = 176;
                        break;
                    case 298:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 299:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 266:
                        resolution = "4096x2160";
                        qualityLabel = 2160;
                        width = 4096;
                        break;
                    case 167:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 168:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 169:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 170:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 218:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 219:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 242:
                        resolution = "320x240";
                        qualityLabel = 240;
                        width = 320;
                        break;
                    case 243:
                        resolution = "640x360";
                        qualityLabel = 360;
                        width = 640;
                        break;
                    case 244:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 245:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 246:
                        resolution = "854x480";
                        qualityLabel = 480;
                        width = 854;
                        break;
                    case 247:
                        resolution = "1280x720";
                        qualityLabel = 720;
                        width = 1280;
                        break;
                    case 248:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 271:
                        resolution = "176x1440";
                        qualityLabel = 1440;
                        width = 176;
                        break;
                    case 303:
                        resolution = "1920x1080";
                        qualityLabel = 1080;
                        width = 1920;
                        break;
                    case 308:
                        resolution = "176x1440";
                        qualityLabel = 1440;
                        width = 176;
                        break;
                    case 302:
                        resolution = "4096x2160";
                        qualityLabel = 2160;
                        width = 4096;
                        break;
                    case 272:
                        resolution = "4096x2160";
                        qualityLabel = 2160;
                        width = 4096;
                        break;
                    case 313:
                        resolution = "4096x2160";
                        qualityLabel = 2160;
                        width = 4096;
                        break;
                    case 315:
                        resolution = "4096x2160";
                        qualityLabel = 2160;
                        width = 4096;
                        break;
                }

            }

            ResourceLocation resourceLocation;
            // Plain URLs become HTTP locations with the player location as referer; URLs starting
            // with rtmp, or carrying "&rtmpe=yes", get an RTMP location built from both.
            if (!url.StartsWith("rtmp", StringComparison.CurrentCulture) && !url.Contains("&rtmpe=yes"))
            {
                resourceLocation = new ResourceLocation(url);
                resourceLocation.Referer = playerLocation;
            }
            else
            {
                resourceLocation = new RTMPResourceLocation(url, playerLocation);
            }
            resourceLocation.VideoStreamQuality = videoStreamQuality;
            resourceLocation.StreamType = streamType;
            resourceLocation.Resolution = resolution;
            resourceLocation.VideoHeight = qualityLabel;
            resourceLocation.Fps = fps;
            resourceLocation.Bitrate = bitrate;
            resourceLocation.VideoWidth = width;

            return resourceLocation;
        }

        /* Following function parses video urls from webpages instead of the info_ urls*/
        public ResourceLocation ParsePageFmtURL(string fmtURL, YouTubeSignatureDecipher signatureDecipher)
        {
            string url = string.Empty;
            string signature = string.Empty;
            string encryptedSignature = string.Empty;
            string stream = string.Empty;
            ResourceLocation resLocation = new ResourceLocation();
            var array = Regex.Split(fmtURL, @"\\u0026");

            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                // Splitting at the first "=" only keeps values that themselves contain "=", such
                // as cipher query strings, in one piece.
                string[] array2 = new Regex("=").Split(text, 2);
                string key = array2[0];
                string value = array2[1];
                // Pairs with an empty value are skipped entirely.
                if (!string.IsNullOrEmpty(value))
                {
                    switch (key)
                    {
                        // A cipher value is a query string of its own; its "sig", "s", "sp" and
                        // "url" parts are read the same way as the top-level keys, and the "s"
                        // part is URL-decoded before being deciphered.
                        case "signatureCipher":
                        case "cipher":
                            {
                                string[] ciphers = Regex.Split(value, "&");
                                for (int j = 0; j < ciphers.Length; j++)
                                {
                                    string[] parts = Regex.Split(ciphers[j], "=");
                                    if (parts != null && parts.Length >= 2)
                                    {
                                        switch (parts[0])
                                        {
                                            case "sig":
                                            case "signature":
                                                signature = parts[1];
                                                break;
                                            case "s":
                                                if (decipher == null)
                                                {
                                                    decipher = signatureDecipher;
                                                }
                                                string cipher = HttpUtility.UrlDecode(parts[1]);
                                                signature = decipher.DecodeSignature(cipher, this.jsScript, false, baseUrl);
                                                break;
                                            case "sp":
                                                encryptedSignature = parts[1];
                                                break;
                                            case "url":
                                                url = Uri.UnescapeDataString(parts[1]);
                                                break;
                                        }
                                    }
                                }
                                break;
                            }
                        case "itag":
                            {
                                // Only itags the table marks as "video" get the video-only flag;
                                // ParseAdaptiveFormats later pairs such streams with an audio
                                // stream.
                                if (Itags.ContainsKey(value) && Itags[value] == "video")
                                {
                                    resLocation.VideoOnly = true;
                                }
                                break;
                            }
                        case "url":
                            {
                                // As in ParseFmtURL, a URL without a clen value drops the whole
                                // record at once.
                                url = Uri.UnescapeDataString(value);
                                if (!string.IsNullOrEmpty(Regex.Match(url, @"clen=([^&]*)", RegexOptions.Singleline).Groups[1].Value)) break;
                                return null;
                            }
                        case "width":
                            {
                                // Width and height can arrive in either order; whichever comes
                                // second builds the resolution, for example width 1280 then height
                                // 720 gives "1280x720". A value that does not parse skips to the
                                // next pair.
                                int width = 0;
                                if (!int.TryParse(value, out width)) continue;
                                resLocation.VideoWidth = width;
                                if (resLocation.VideoHeight > 0 && string.IsNullOrEmpty(resLocation.Resolution))
                                {
                                    resLocation.Resolution = width.ToString() + "x" + resLocation.VideoHeight.ToString();
                                }
                                break;
                            }
                        case "height":
                            {
                                int height = 0;
                                if (!int.TryParse(value, out height)) continue;
                                resLocation.VideoHeight = height;
                                if (resLocation.VideoWidth > 0 && string.IsNullOrEmpty(resLocation.Resolution))
                                {
                                    resLocation.Resolution = resLocation.VideoWidth.ToString() + "x" + height.ToString();
                                }
                                break;
                            }
                        case "bitrate":
                            {
                                int bitrate = 0;
                                if (!int.TryParse(value, out bitrate)) continue;
                                resLocation.Bitrate = bitrate;
                                break;
                            }
                        case "fps":
                            {
                                int fps = 0;
                                if (!int.TryParse(value, out fps)) continue;
                                resLocation.Fps = fps;
                                break;
                            }
                        // The raw type is the subtype after "/", such as "mp4" for "video/mp4",
                        // and is what ParseAdaptiveFormats compares. Any type mentioning "audio"
                        // marks the stream as audio-only. A video subtype that Utils cannot map
                        // leaves StreamType unset.
                        case "mimeType":
                            {
                                resLocation.RawStreamType = StringHelper.JustAfter(value, "/", ";").Trim();
                                if (value.Contains("audio"))
                                {
                                    resLocation.AudioOnly = true;
                                    resLocation.StreamType = VideoStreamTypes.AudioOnly;
                                }
                                else
                                {
                                    VideoStreamTypes vtype;
                                    if (!Utils.StreamTypeFromString(resLocation.RawStreamType, out vtype))
                                        break;
                                    resLocation.StreamType = vtype;
                                }

                                break;
                            }
                        case "contentLength":
                            {
                                // A length that does not parse leaves the file size unset.
                                long length = 0;
                                if (!long.TryParse(value, out length)) break;
                                resLocation.FileSizeLong = length;
                                break;
                            }

                        case "sig":
                        case "signature":
                            {
                                signature = value;
                                break;
                            }
                        // The decipher argument is used only when no decipher is kept yet;
                        // signatures are decoded without the API option.
                        case "s":
                            {
                                if (decipher == null)
                                {
                                    decipher = signatureDecipher;
                                }
                                signature = decipher.DecodeSignature(value, this.jsScript, false, baseUrl);
                                break;
                            }
                        case "sp":
                            {
                                encryptedSignature = value;
                                break;
                            }
                        case "stream":
                            {
                                stream = WebUtility.UrlDecode(value);
                                break;
                            }

                    }

                }
            }

            // Without an sp value the signature goes under "&signature="; with one, the sp value
            // itself becomes the parameter name, so sp=sig gives "&sig=".
            string sigargument = string.IsNullOrEmpty(encryptedSignature) ? "&signature=" : "&" + encryptedSignature + "=";

            if (string.IsNullOrEmpty(url)) return null;
            if (!url.Contains("ratebypass=")) url += "&ratebypass=yes";
            // A signature is added only when a decipher was passed and the URL does not already
            // carry "signature=".
            if (signatureDecipher != null && !url.Contains("signature="))
            {
                if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(signature))
                {
                    url = url + sigargument + signature;
                }
                else if (!string.IsNullOrEmpty(signature))
                {
                    url = stream + sigargument + signature;
                }
            }

            resLocation.URL = url;
            // Without a resolution the rank is 1, the lowest this method gives.
            if (!string.IsNullOrEmpty(resLocation.Resolution))
            {
                resLocation.VideoStreamQuality = QualityFromResolution(resLocation.Resolution);
            }
            else
            {
                resLocation.VideoStreamQuality = 1;
            }
            return resLocation;
        }

        /// <summary>
        /// Maps exact landscape resolution strings to ranks, for example "1280x720" gives 1000 and
        /// "854x480" gives 101. Any other string, including portrait sizes such as "1080x1920",
        /// ranks 1.
        /// </summary>
        private static int QualityFromResolution(string resolution)
        {
            switch (resolution)
            {
                case "7680x4320":
                    return 8000;
                case "3840x2160":
                case "3840x1920":
                    return 4005;
                case "2560x1440":
                case "2560x1280":
                    return 4003;
                case "1920x1080":
                    return 2000;
                case "1280x720":
                    return 1000;
                case "854x480":
                    return 101;
                case "640x360":
                    return 6;
                case "426x240":
                    return 2;
                case "256x144":
                    return 1;



            }

            return 1;
        }

        /// <summary>
        /// Reads streamingData.dashManifestUrl from the player-response JSON. It gives null when
        /// either key is missing, and an empty string for empty input or JSON that fails to parse;
        /// callers test with IsNullOrEmpty.
        /// </summary>
        private string GetDashManifestUrlFromPlayerConfig(string playerResponseRaw)
        {
            if (string.IsNullOrEmpty(playerResponseRaw))
            {
                return string.Empty;
            }

            try
            {
                JObject parsedJSon = JObject.Parse(playerResponseRaw);
                return parsedJSon["streamingData"]?["dashManifestUrl"]?.Value<string>();
            }
            catch { }

            return string.Empty;
        }

        private string GetFmtStringFromPlayerConfig(string playerConfigRaw, bool forAdaptive = false)
        {
            if (!string.IsNullOrEmpty(playerConfigRaw))
            {
                string key = (forAdaptive) ? "adaptiveFormats" : "formats";
                JObject parsedJSon = JObject.Parse(playerConfigRaw);
                // Accepts either a config whose "args.player_response" holds the player response
                // as a JSON string, or the player response object itself.
                var jToken = parsedJSon["args"] != null
                    ? JObject.Parse(parsedJSon["args"]["player_response"].Value<string>())["streamingData"][key]
                    : parsedJSon["streamingData"][key];
                string result = string.Empty;
                foreach (var formatJSONString in jToken)
                {
                    JObject format = JObject.Parse(formatJSONString.ToString());
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += "__________";
                    }

                    string formats = string.Empty;
                    foreach (var parameter in format)
                    {
                        if (!string.IsNullOrEmpty(formats))
                        {
                            formats += @"\u0026";
                        }

                        string key1 = parameter.Key;
                        string value = parameter.Value.ToString();
                        // The codecs parameter is dropped, so "video/mp4; codecs=..." becomes
                        // "video/mp4".
                        if (parameter.Key == "mimeType")
                        {
                            value = StringHelper.JustBefore(value, ";");
                        }

                        // A "cipher" object is re-emitted as top-level url, s and sp pairs so
                        // ParsePageFmtURL reads them directly. "signatureCipher" passes through
                        // unchanged and is split by ParsePageFmtURL instead.
                        if (parameter.Key == "cipher")
                        {
                            NameValueCollection cipherCollection = HttpUtility.ParseQueryString(parameter.Value.ToString()); ;
                            formats += "url=" + cipherCollection.Get("url") + @"\u0026";
                            formats += "s=" + cipherCollection.Get("s") + @"\u0026";
                            formats += "sp=" + cipherCollection.Get("sp");
                        }
                        else
                        {
                            formats += key1 + "=" + value;
                        }
                    }

                    result += formats;
                }

                return result;
            }

            return string.Empty;
        }

        #region DASH Video parsing
        /// <summary>
        /// Reads a DASH MPD document. The first representation of the first audio adaptation set
        /// becomes a shared audio stream, linked as RelatedResource to every video entry. Every
        /// video entry is typed MP4 and ranked by height. The method returns null when no video
        /// entry was added. Each video representation needs frameRate, width and height attributes,
        /// and each parent needs a mimeType; a missing one throws, and the caller's catch then
        /// drops all DASH links.
        /// </summary>
        private ResourceLocation[] ParseDASHLinks(string dashManifest, List<ResourceLocation> existingMirrors, bool for60fps = true)
        {
            XDocument xDoc = XDocument.Parse(dashManifest);
            XNamespace xmlns = xDoc.Root.GetDefaultNamespace();
            XNamespace xmlnsYt = xDoc.Root.GetNamespaceOfPrefix("yt");
            ResourceLocation audioLocation = null;
            List<XElement> audioElements = xDoc.Root.Descendants(xmlns + "AdaptationSet").Where(t => t.Attribute("mimeType").Value.Contains("audio")).ToList();
            if (audioElements != null && audioElements.Count > 0)
            {
                XElement audioRepr = audioElements[0].Descendants(xmlns + "Representation").ToList()[0];
                audioLocation = new ResourceLocation();
                // BaseURL text still holds the "amp;" left over from "&amp;", and stripping it
                // restores plain "&" separators.
                audioLocation.URL = audioRepr.Element(xmlns + "BaseURL").Value.Replace("amp;", string.Empty);
                audioLocation.AudioOnly = true; ;
            }

            List<XElement> res = xDoc.Root.Descendants(xmlns + "Representation").ToList();
            List<ResourceLocation> lst = new List<ResourceLocation>();
            foreach (XElement el in res)
            {


                // Skips representations whose parent adaptation set is an audio type.
                if (!el.Parent.Attribute("mimeType").Value.Contains("audio/"))
                {
                    string fps = el.Attribute("frameRate").Value;
                    // When for60fps is set, a representation whose frame rate is not "60" is
                    // skipped if its height is unparsable or zero, or if an existing mirror
                    // already has that height. Only 60 fps streams and heights the formats lacked
                    // are added.
                    if (fps != "60" & for60fps)
                    {
                        int height = 0;
                        Int32.TryParse(el.Attribute("height").Value, out height);
                        if (height <= 0 || existingMirrors.FirstOrDefault(m => m.VideoHeight == height) != null) continue;
                    }
                    string url = el.Element(xmlns + "BaseURL").Value.Replace("amp;", string.Empty);
                    // DASH URLs take parameters as path segments, so the parameter is appended as
                    // "ratebypass/yes/".
                    if (!url.Contains("ratebypass")) url = url + "ratebypass/yes/";
                    ResourceLocation loc = new ResourceLocation();
                    loc.URL = url;
                    if (audioLocation != null) loc.RelatedResource = audioLocation;

                    // The frame rate must be a whole number for Int16 conversion; any other value
                    // throws.
                    loc.Fps = Convert.ToInt16(fps);
                    int width = 0;
                    int height2 = 0;
                    string sWidth = el.Attribute("width").Value;
                    string sHeight = el.Attribute("height").Value;
                    Int32.TryParse(sWidth, out width);
                    Int32.TryParse(sHeight, out height2);
                    if (width > 0 && height2 > 0)
                    {
                        loc.VideoWidth = width;
                        loc.Resolution = width.ToString() + "x" + height2.ToString();
                        loc.VideoHeight = height2;
                        // The rank rises in steps with the height. For example, 720 gives 1000,
                        // 1440 gives 2000, any height above 2160 gives 8000, and below 360 gives
                        // -100, so such entries sort last.
                        loc.VideoStreamQuality = -100;
                        if (height2 >= 360) loc.VideoStreamQuality = 1;
                        if (height2 >= 480) loc.VideoStreamQuality = 100;
                        if (height2 >= 720) loc.VideoStreamQuality = 1000;
                        if (height2 >= 1080) loc.VideoStreamQuality = 2000;
                        if (height2 >= 2160) loc.VideoStreamQuality = 4000;
                        if (height2 > 2160) loc.VideoStreamQuality = 8000;
                    }

                    loc.StreamType = VideoStreamTypes.MP4;
                    lst.Add(loc);
                }


            }

            if (lst.Count > 0) return lst.ToArray();

            return null;
        }
        #endregion


        /// <summary>
        /// A video has captions when the track-list response contains "track id"; anything after
        /// "&amp;" in the id is cut off first.
        /// </summary>
        public bool ClosedCaptionsExist(string url)
        {
            string Id = VideoId(url);
            if (Id.IndexOf("&", StringComparison.CurrentCulture) != -1) Id = StringHelper.JustBefore(Id, "&");
            return GetData(new ResourceLocation(string.Format(CC_LIST_URL, Id)), 35000).IndexOf("track id", StringComparison.CurrentCulture) != -1;
        }

        /// <summary>
        /// Same path as ResolveVideoURL, recording the URL as the base URL before resolving.
        /// </summary>
        public ResourceLocation FailSafeResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData videoMetaData)
        {
            baseUrl = url;
            return CommonResolveVideoURL(url, pageData, out videoTitle, out mirrors, true, out videoMetaData);
        }

        /// <summary>
        /// Returns null, never an empty list, when the track list cannot be read, lists no tracks
        /// or yields no usable language. Tracks whose code CultureInfo rejects are skipped.
        /// </summary>
        public List<SupportedLanguage> GetAvailableSubtitleLanguages(string url)
        {
            string id = VideoId(url);
            try
            {
                HttpHelper helper = new HttpHelper();
                string page = helper.GetData(new ResourceLocation(string.Format(CC_LIST_URL, id)), 35000, USERAGENTS.Default);
                if (page == null || page.Contains("track id") == false)
                    return null;
                List<SupportedLanguage> languageList = new List<SupportedLanguage>();
                Regex rgx = new Regex(_track_regexp, RegexOptions.Multiline);
                var mc = rgx.Matches(page);
                for (int i = 0; i < mc.Count; i++)
                {
                    string langCode = mc[i].Groups["lang_code"].Value;
                    string langOriginal = mc[i].Groups["lang_original"].Value;
                    try
                    {
                        System.Globalization.CultureInfo cf = new System.Globalization.CultureInfo(langCode);


                        SupportedLanguage sl = new SupportedLanguage(langOriginal, cf);
                        languageList.Add(sl);
                    }
                    catch { }

                }

                if (languageList.Count == 0) return null;
                return languageList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// URL prefixes that mark YouTube feed addresses.
        /// </summary>
        public override string[] GetFeedUrls()
        {
            return new string[] { "youtube.com/feeds/api/", "youtube.com/rss/user/" };
        }

        /// <summary>
        /// Link URLs of the playlist's videos, in the order GetPlaylistVideos returns them, with
        /// the same paging behaviour.
        /// </summary>
        public IList<string> GetPlaylistItems(string playId, bool paged = false)
        {
            List<string> res = new List<string>();
            IList<MovieInfo> videos = this.GetPlaylistVideos(playId, paged);
            foreach (MovieInfo movie in videos)
            {
                res.Add(movie.LinkUrl);
            }

            return res;
        }

        /// <summary>
        /// The playlist's videos, and its title as the playlist page's title gives it, without
        /// the site's " - YouTube" (empty when only an id was given or the page can't be read).
        /// </summary>
        public IList<MovieInfo> GetPlaylistVideosWithTitle(string url, out string title)
        {
            // The title is fetched only for http addresses; it is HTML-decoded before trimming,
            // and a failed read gives an empty title.
            title = url.StartsWith("http") ? WebUtility.HtmlDecode(GetRssFeedTitle(url) ?? string.Empty).Trim() : string.Empty;
            if (title.EndsWith(" - YouTube"))
            {
                title = title.Substring(0, title.Length - " - YouTube".Length).Trim();
            }
            return GetPlaylistVideos(url);
        }

        /// <summary>
        /// Accepts a playlist id or URL. The HTML searcher gets everything after "list=", while the
        /// API gets the id cut at "&amp;". A non-empty searcher result is returned at once and
        /// leaves the paging state untouched. In paged mode each call fetches one page from the
        /// stored token; otherwise it keeps requesting until the token runs out. Duplicates are
        /// removed using MovieInfo's own equality.
        /// </summary>
        public IList<MovieInfo> GetPlaylistVideos(string playId, bool paged = false)
        {
            string pid = playId;
            if (playId.StartsWith("http"))
            {
                pid = StringHelper.JustAfter(playId, "list=");
            }
            List<MovieInfo> results1 = null;
            YouTubeHTMLSearcher sparser = new YouTubeHTMLSearcher();
            if (sparser.Search(SearchType.PlaylistContent, pid, string.Empty, out results1))
            {

                if (results1 != null && results1.Count > 0) return results1;

            }

            // End of a paged walk: after the first page, an empty token means nothing is left to
            // fetch.
            if (paged == true && this.PlaylistNextPageNumber > 1 && string.IsNullOrEmpty(this.PlaylistNextPageToken)) return new List<MovieInfo>();
            string id = this.GetPlaylistId(playId);
            TalviNiaAPI api = new TalviNiaAPI();
            List<MovieInfo> movies = new List<MovieInfo>();
            string returnString = string.Empty;
            string nextPageToken = string.Empty;
            APIException exception;
            api.Search("youtube", SearchType.PlaylistContent, id, 0, this.PlaylistPageSize, out returnString, out nextPageToken, out movies, out exception, paged ? this.PlaylistNextPageToken : string.Empty, string.Empty);
            // Only paged calls store the token and advance the page counter, so the next paged
            // call continues from here.
            if (paged)
            {
                this.PlaylistNextPageToken = nextPageToken;
                PlaylistNextPageNumber++;
            }


            List<MovieInfo> cmovies = new List<MovieInfo>();
            cmovies.AddRange(movies);
            if (paged == false && string.IsNullOrEmpty(nextPageToken) == false)
            {
                // Up to 50 follow-up requests of 50 items each. Each starts one past the items
                // held so far, so after 50 items the next request starts at 51. The loop stops
                // early on an empty token or an empty page.
                for (int i = 0; i < 50; i++)
                {
                    api.Search("youtube", SearchType.PlaylistContent, id, cmovies.Count + 1, 50, out returnString, out nextPageToken, out movies, out exception, nextPageToken, string.Empty);
                    cmovies.AddRange(movies);
                    if (string.IsNullOrEmpty(nextPageToken) || movies == null || movies.Count == 0) break;
                }
            }


            cmovies = new List<MovieInfo>(cmovies.ToList().Distinct());

            return cmovies;
        }

        /// <summary>
        /// Text of the first "&lt;title" element, from its closing "&gt;" up to the next "&lt;".
        /// Any failure, including a failed fetch, gives an empty string.
        /// </summary>
        public override string GetRssFeedTitle(string url)
        {
            try
            {
                return StringHelper.JustBefore(StringHelper.JustAfter(StringHelper.JustAfter(GetData(new ResourceLocation(url), 35000), "<title"), ">"), "<");
            }
            catch
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Returns the location unchanged.
        /// </summary>
        public ResourceLocation NormalizeURL(ResourceLocation location)
        {
            return location;
        }

        /// <summary>
        /// Parses get_video_info text with no player location and a decipher built from null.
        /// </summary>
        public VideoInfo ParseVideoInfo(string infoContent)
        {
            return ParseVideoInfo(infoContent, null, new YouTubeSignatureDecipher(null));
        }

        public string VideoId(ResourceLocation location)
        {
            if (location == null)
            {
                return null;
            }

            return this.VideoId(location.URL);
        }

        /// <summary>
        /// Same extraction as GetVideoId but without the page-fetch fallback. Embed links keep
        /// everything after "/embed/", so callers cut at "&amp;". A null string throws.
        /// </summary>
        public string VideoId(string location)
        {
            if (location.Contains("/embed/"))
            {
                return StringHelper.JustAfter(location, "/embed/");
            }

            if (location.Contains("youtu.be/"))
            {
                return StringHelper.JustAfter(location, "youtu.be/", "?");
            }

            return StringHelper.JustAfter(location, "v=", "&");
        }


        /// <summary>
        /// Tries the title meta tag, then the twitter:title tag, then the title element; line
        /// breaks are removed and HTML entities decoded.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            string videoTitle = StringHelper.JustAfter(pageData, "<meta name=\"title\" content=\"", "\">");
            if (string.IsNullOrEmpty(videoTitle))
                videoTitle = StringHelper.JustAfter(pageData, "<meta name=\"twitter:title\" content=\"", "\">");

            if (string.IsNullOrEmpty(videoTitle))
                videoTitle = StringHelper.JustAfter(pageData, "<title>", "</title>");

            if (!string.IsNullOrEmpty(videoTitle)) videoTitle = videoTitle.Replace("\n", string.Empty).Replace("\r", string.Empty);

            videoTitle = WebUtility.HtmlDecode(videoTitle);

            return videoTitle;
        }

        /// <summary>
        /// Null for an empty page or when the datePublished meta content does not parse as a date.
        /// </summary>
        protected override DateTime? GetUploadDate(string pageData)
        {
            DateTime result;
            return string.IsNullOrEmpty(pageData)
                ? null
                : DateTime.TryParse(StringHelper.JustAfter(pageData, "<meta itemprop=\"datePublished\" content=\"", "\""), out result)
                    ? (DateTime?)result
                    : null;
        }

        /// <summary>
        /// An empty page gives an empty string. Otherwise the duration attribute is passed to
        /// GetTimeFormat when found, so the "00:00:00" starting value is never what this returns
        /// for a page.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            string result = "00:00:00";
            if (!string.IsNullOrEmpty(pageData))
            {
                result = StringHelper.JustAfter(pageData, "itemprop=\"duration\" content=\"", "\"");
                if (!string.IsNullOrEmpty(result))
                    result = StringHelper.GetTimeFormat(result);
            }
            else
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Resolves through CommonResolveVideoURL with the same flag the fail-safe path uses.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
        {
            return CommonResolveVideoURL(url, pageData, out videoTitle, out mirrors, true, out metaData);
        }

        /// <summary>
        /// Splits the record list on the delimiter and parses each record with ParsePageFmtURL.
        /// With the default "," it instead splits the unescaped text after removing +codecs="..."
        /// parts. Null records are dropped. The highest-bitrate mp4 audio stream is then linked to
        /// every video-only MP4 stream, and the highest-bitrate webm audio stream to every
        /// video-only WebM stream. For example, with mp4 audio at 128000 and 48000, the 128000
        /// stream is linked.
        /// </summary>
        private ResourceLocation[] ParseAdaptiveFormats(string fmtAdMapFromPageSource, string pageData, string delimiter = ",")
        {
            string fmtAdMap = Uri.UnescapeDataString(fmtAdMapFromPageSource);
            // The delimiter is used as a regex pattern; "__________" holds no special characters,
            // so it splits literally.
            List<string> strs = Regex.Split(fmtAdMapFromPageSource, delimiter).ToList();
            if (delimiter == ",")
            {
                strs = Regex.Replace(fmtAdMap, "\\+codecs=\".*?\"", "").Split(',').ToList();
            }

            List<ResourceLocation> results = new List<ResourceLocation>(strs.Count);
            // Each record gets a fresh decipher built from the page, but ParsePageFmtURL uses it
            // only while the instance has no decipher of its own.
            results.AddRange(strs.Select(fmtUrl => this.ParsePageFmtURL(fmtUrl, new YouTubeSignatureDecipher(pageData))));
            if (results != null && results.Count > 0)
            {
                results.RemoveAll(link => link == null);
            }

            List<ResourceLocation> mp4list =
                    results.Where(link => link.StreamType == VideoStreamTypes.AudioOnly && link.RawStreamType == "mp4").OrderByDescending(l => l.Bitrate).ToList();

            ResourceLocation bestQualityAudioLocationForMp4 = null;
            if (mp4list != null && mp4list.Count > 0)
            {
                bestQualityAudioLocationForMp4 = mp4list[0];
            }

            List<ResourceLocation> webmlist = results.Where(link => link.StreamType == VideoStreamTypes.AudioOnly && link.RawStreamType == "webm").OrderByDescending(l => l.Bitrate).ToList();
            ResourceLocation bestQualityAudioLocationForWebM = null;
            if (webmlist != null && webmlist.Count > 0)
            {
                bestQualityAudioLocationForWebM = webmlist[0];
            }

            if (bestQualityAudioLocationForMp4 != null)
            {
                foreach (var loc in results.Where(link => link.StreamType != VideoStreamTypes.AudioOnly && link.StreamType == VideoStreamTypes.MP4))
                {
                    if (loc.VideoOnly)
                    {
                        loc.RelatedResource = bestQualityAudioLocationForMp4;
                    }
                }
            }

            if (bestQualityAudioLocationForWebM != null)
            {
                foreach (var loc in results.Where(link => link.StreamType != VideoStreamTypes.AudioOnly && link.StreamType == VideoStreamTypes.WebM))
                {
                    if (loc.VideoOnly)
                    {
                        loc.RelatedResource = bestQualityAudioLocationForWebM;
                    }
                }
            }

            return results.ToArray();

        }

        /// <summary>
        /// Fallback player config: fetches the embed page to read its "sts" number, requests
        /// get_video_info with the embed address as referrer, and returns the unescaped
        /// player_response value, or an empty value when none is found.
        /// </summary>
        private string GetPlayerConfigAlt(string videoId)
        {
            HttpHelper helper = new HttpHelper();
            string embedUrl = "https://www.youtube.com/embed/" + videoId;
            string embedPageSource = helper.GetData(new ResourceLocation(embedUrl), 35000, USERAGENTS.Default);
            string sts = Regex.Match(embedPageSource, "\"sts\":(\\d+)", RegexOptions.Singleline).Groups[1].Value;
            string infoUrl = string.Format(GetVideoInfoUrlPattern, videoId,
                Uri.EscapeDataString("https://youtube.googleapis.com/v/" + videoId), sts);
            string infoData = helper.GetData(new ResourceLocation(infoUrl), 35000, USERAGENTS.Default);
            string playerConfig = StringHelper.JustAfter(infoData, "player_response=", "&");
            if (!string.IsNullOrEmpty(playerConfig))
            {
                playerConfig = Uri.UnescapeDataString(playerConfig);
            }

            return playerConfig;
        }

        /// <summary>
        /// Builds metadata from the watch page's meta tags and embedded author field; keyword
        /// separators ";" become ",". The rating is the like-bar width parsed as a double and
        /// truncated to a byte, so 87.5 gives 87.
        /// </summary>
        private VideoMetaData ParseMetaInfo(string url, string pageData)
        {
            string videoId = GetVideoId(url);
            string embedUrl = "https://www.youtube.com/embed/" + videoId;
            string embedPageSource = GetData(new ResourceLocation(embedUrl), 35000);
            string sts = Regex.Match(embedPageSource, "\"sts\":(\\d+)", RegexOptions.Singleline).Groups[1].Value;
            var videoInfoUrl = new ResourceLocation(string.Format(GetVideoInfoUrlPattern, videoId,
                Uri.EscapeDataString(string.Format("https://youtube.googleapis.com/v/{0}", videoId)), sts));

            VideoMetaData videoDescr = new VideoMetaData
            {
                Title = Utils.SafeHTMLDecode(StringHelper.JustAfter(pageData, "<meta name=\"title\" content=\"", "\"")),
                Comment = Utils.SafeHTMLDecode(StringHelper.JustAfter(pageData, "<meta name=\"description\" content=\"", "\"")),
                AuthorName = Utils.SafeHTMLDecode(StringHelper.JustAfter(pageData, "\"author\":\"", "\"")),
                VideoUrl = url,
                SubTitle = "Downloaded using TelmeLin (www.video-tool.example)"
            };

            string keywords = Utils.SafeHTMLDecode(StringHelper.JustAfter(pageData, "<meta name=\"keywords\" content=\"", "\""));
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Replace(";", ",");
            }

            videoDescr.Tags = keywords;
            string ratingString = StringHelper.JustAfter(pageData, "<div class=\"video-extras-sparkbar-likes\" style=\"width:", "\"");
            if (!string.IsNullOrEmpty(ratingString))
            {
                double rating;
                if (double.TryParse(ratingString, out rating))
                {
                    videoDescr.Rating = (byte)rating;
                }
            }

            return videoDescr;
        }

        /// <summary>
        /// Reads get_video_info text. When status is not "fail", the comma-separated
        /// url_encoded_fmt_stream_map entries are parsed with ParseFmtURL; without a map, an hlsvp
        /// value becomes one live M3U8 location. With neither, the result returns early without a
        /// title. The title is read only on the other paths.
        /// </summary>
        private VideoInfo ParseVideoInfo(string infoContent, string playerLocation, YouTubeSignatureDecipher signatureDecipher)
        {
            VideoInfo result = default(VideoInfo);
            if (!string.IsNullOrEmpty(infoContent))
            {
                if (StringHelper.JustAfter(infoContent, "status=", "&") != "fail")
                {
                    string map = StringHelper.JustAfter(infoContent, "&url_encoded_fmt_stream_map=", "&");
                    ResourceLocation[] links;
                    if (!string.IsNullOrEmpty(map))
                    {
                        string[] linksString = WebUtility.UrlDecode(map).Split(',');
                        // The array is typed for RTMP when the first entry starts with rtmp.
                        // Entries that ParseFmtURL rejects stay in it as nulls.
                        links = (!linksString[0].StartsWith("rtmp", StringComparison.CurrentCulture))
                            ? new ResourceLocation[linksString.Length]
                            : new RTMPResourceLocation[linksString.Length];
                        for (int i = 0; i < linksString.Length; i++)
                        {
                            links[i] = this.ParseFmtURL(linksString[i], playerLocation, signatureDecipher);
                        }
                    }
                    else
                    {
                        string hlsUrl = StringHelper.JustAfter(infoContent, "hlsvp=", "&");
                        if (!string.IsNullOrEmpty(hlsUrl))
                        {
                            hlsUrl = WebUtility.UrlDecode(hlsUrl);
                            // JSON-escaped slashes "\/" in the manifest address become plain "/".
                            hlsUrl = hlsUrl.Replace(@"\/", "/");
                            links = new ResourceLocation[]
                            {
                                new F4MResourceLocation(hlsUrl, new ResourceLocation(hlsUrl), F4MProtocol.M3U8)
                                {
                                    Duration = 0,
                                    VideoStreamQuality = 1,
                                    StreamType = VideoStreamTypes.MP4,
                                    IsLive = true
                                }
                            };
                        }
                        else
                        {
                            links = null;
                        }
                    }

                    if (links != null)
                    {
                        // With more than one link the second becomes the main URL, otherwise the
                        // first.
                        if (links.Length > 1)
                        {
                            result.MappedURL = links[1];
                        }
                        else
                        {
                            result.MappedURL = links[0];
                        }
                    }
                    else
                    {
                        return result;
                    }

                    result.Mirrors = links;
                }

                result.Titile = WebUtility.UrlDecode(StringHelper.JustAfter(infoContent, "title=", "&"));
            }

            return result;
        }

        private void UpdateDefaultFormat(ResourceLocation mappedUrl, ResourceLocation[] mirrors)
        {
            // The default extension is ".mp4" whatever stream was chosen.
            DefaultVideoExtension = ".mp4";
        }

        /// <summary>
        /// Parses the duration meta content as an xs:duration into whole seconds, so "PT4M13S"
        /// gives 253. A missing or unparsable value gives 0.
        /// </summary>
        private int GetDuration(string pageData)
        {
            string durationString = StringHelper.JustAfter(pageData, "itemprop=\"duration\" content=\"", "\"");
            int duration = 0;
            if (!string.IsNullOrEmpty(durationString))
            {
                try
                {
                    duration = (int)XmlConvert.ToTimeSpan(durationString).TotalSeconds;
                }
                catch { }
            }

            return duration;
        }

        private string CheckForTEDHost(string url, string pageData)
        {
            // For ted.com addresses, the YouTube id is read from the "code" field after "external"
            // in the TED page, and that watch page's data is returned in place of the given page
            // data.
            if (url.IndexOf("ted.com", StringComparison.CurrentCulture) != -1)
            {
                string videoId = StringHelper.JustAfter(StringHelper.JustAfter(GetData(new ResourceLocation(url), 35000), "\"external\":"), "\"code\":\"", "\"");
                url = "http://www.youtube.com/watch?v=" + videoId;
                return GetData(new ResourceLocation(url), 35000);
            }

            return pageData;
        }

        /// <summary>
        /// Returns true only when the page marks the video as both live and live content and holds
        /// an HLS manifest URL. The outputs are then one M3U8 location and the page metadata, which
        /// is null if parsing fails. Otherwise both outputs stay null.
        /// </summary>
        private bool GetLiveStream(string url, string pageData, string thumbnailUrl, out ResourceLocation[] outMirrors, out VideoMetaData videoMetaData)
        {
            videoMetaData = null;
            outMirrors = null;
            if (pageData.Contains("\"isLive\":true") && pageData.Contains("\"isLiveContent\":true"))
            {
                string videoUrl = StringHelper.JustAfter(pageData, "\"hlsManifestUrl\":\"", "\"");
                if (!string.IsNullOrEmpty(videoUrl))
                {
                    // Undoes JSON escaping of slashes and quotes in the manifest address.
                    videoUrl = videoUrl.Replace("\\/", "/").Replace("\\\"", "\"");
                    F4MResourceLocation m3u8ResourceLocation = new F4MResourceLocation(videoUrl, new ResourceLocation(videoUrl), F4MProtocol.M3U8)
                    {
                        ThumbnailUrl = thumbnailUrl,
                        Duration = 0,
                        VideoStreamQuality = 1,
                        StreamType = VideoStreamTypes.MP4,
                        IsLive = true
                    };

                    outMirrors = new F4MResourceLocation[] { m3u8ResourceLocation };

                    try
                    {
                        videoMetaData = ParseMetaInfo(url, pageData);
                    }
                    catch
                    {
                        videoMetaData = null;
                    }

                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Main resolve path, in this order: reset state, fetch the page and player script, read
        /// the title, thumbnail, duration and subtitles, and return early for live streams.
        /// Otherwise it gathers adaptive and muxed formats from the player config, adds DASH
        /// entries, picks the main URL, and stamps the shared subtitle, thumbnail and duration data
        /// onto every mirror. It throws when no mirror is found.
        /// </summary>
        private ResourceLocation CommonResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, bool safeWaysOnly, out VideoMetaData videoMetaData)
        {
            this.validSigs = string.Empty;
            this.badSigs = string.Empty;
            baseUrl = url;

            pageData = CheckForTEDHost(url, pageData);
            this.jsUrl = StringHelper.JustAfter(pageData, "/s/player/", "\"");
            // Up to ten attempts, each waiting one second and clearing the video cache so GetData
            // refetches the page, until the player-script path appears. The loop runs even when
            // the first page data already had the path, so every resolve waits at least a second.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(1000);
                VideoCache.Instance.ClearCache();
                pageData = GetData(new ResourceLocation(url), 35000);
                this.jsUrl = StringHelper.JustAfter(pageData, "/s/player/", "\"");
                if (!string.IsNullOrEmpty(this.jsUrl))
                {
                    break;
                }
            }

            // If no attempt finds the path, the URL is just the prefix.
            this.jsUrl = "https://www.youtube.com/s/player/" + this.jsUrl;
            this.jsScript = new HttpHelper().GetData(new ResourceLocation(this.jsUrl), 35000, USERAGENTS.Default);
            string videoId = this.VideoId(url);
            videoTitle = GetTitle(pageData);
            string thumbnailUrl = StringHelper.JustAfter(pageData, "itemprop=\"thumbnailUrl\" href=\"", "\">");
            // When an id is known, the standard mqdefault thumbnail replaces the one scraped from
            // the page.
            if (!string.IsNullOrEmpty(videoId))
            {
                thumbnailUrl = "http://img.youtube.com/vi/" + videoId + "/mqdefault.jpg";
            }

            int videoDuration = GetDuration(pageData);
            string srtData = string.Empty;
            // Subtitle failures are ignored; the mirrors then carry empty subtitle text.
            try
            {
                srtData = this.GetSRTData(url);
            }
            catch { }

            string autoSrtData = string.Empty;
            try
            {
                autoSrtData = GetAutoSRTData(pageData);
            }
            catch
            {

            }

            VideoInfo res = new VideoInfo
            {
                Titile = videoTitle,
            };

            ResourceLocation[] liveMirrors;
            // A live stream returns early; its single location is both the result and the only
            // mirror, and no subtitles are attached.
            if (GetLiveStream(url, pageData, thumbnailUrl, out liveMirrors, out videoMetaData) && liveMirrors != null && liveMirrors.Length > 0)
            {
                mirrors = liveMirrors;
                return liveMirrors[0];
            }

            #region Get all youtube sources

            // The config is cut at the first "};", so the closing brace that cut removed is added
            // back. For example, "var ytInitialPlayerResponse = {...};" yields the object with its
            // final "}" restored.
            string playerConfig = StringHelper.JustAfter(pageData, @"var ytInitialPlayerResponse = ", "};");
            if ((string.IsNullOrEmpty(playerConfig)))
            {
                playerConfig = GetPlayerConfigAlt(videoId);
            }
            else
            {
                playerConfig = playerConfig + "}";
            }




            if (!string.IsNullOrEmpty(playerConfig))
            {
                // Adaptive formats come first, with video-only streams linked to audio; muxed
                // formats are appended after them.
                string mirrorsCSV = GetFmtStringFromPlayerConfig(playerConfig, true);
                if (!string.IsNullOrEmpty(mirrorsCSV))
                {
                    res.Mirrors = ParseAdaptiveFormats(mirrorsCSV, pageData, "__________");
                }

                string nonAdaptiveCSV = GetFmtStringFromPlayerConfig(playerConfig);
                if (!string.IsNullOrEmpty(nonAdaptiveCSV))
                {
                    var normalMirror = ParseAdaptiveFormats(nonAdaptiveCSV, pageData, "__________");
                    if (normalMirror != null)
                    {
                        foreach (var queu in normalMirror)
                        {
                            // Muxed formats carry both audio and video, so both flags are cleared
                            // even if the itag table marked one as video-only.
                            queu.VideoOnly = false;
                            queu.AudioOnly = false;
                        }

                        // If the config had muxed formats but no adaptive ones, Mirrors is still
                        // null and the combined list starts empty.
                        var combined = new List<ResourceLocation>(res.Mirrors ?? new ResourceLocation[0]);
                        combined.AddRange(normalMirror.ToList());
                        res.Mirrors = combined.ToArray();
                    }
                }
            }

            #endregion


            string dashManifestUrl = GetDashManifestUrlFromPlayerConfig(playerConfig);
            if (!string.IsNullOrEmpty(dashManifestUrl))
            {
                // Unescapes "\/" before looking for an encrypted "/s/" segment to decode.
                dashManifestUrl = dashManifestUrl.Replace(@"\/", "/");
                var sigMatch = _dashManifestEncryptedSignatureRegex.Match(dashManifestUrl);
                if (sigMatch.Success)
                {
                    YouTubeSignatureDecipher signatureDecipher = new YouTubeSignatureDecipher(pageData);
                    string decodedSig = signatureDecipher.DecodeSignature(sigMatch.Groups[1].Value, this.jsScript, UseAPIForSignatureDecoding, baseUrl);
                    dashManifestUrl = dashManifestUrl.Replace(sigMatch.Value, "/signature/" + decodedSig);
                }

                string dashManifestData = this.GetData(new ResourceLocation(dashManifestUrl), 35000);
                if (!string.IsNullOrEmpty(dashManifestData))
                {
                    try
                    {
                        // DASH entries are filtered against existing heights only when the formats
                        // produced mirrors; otherwise every DASH video entry is kept.
                        bool for60pfs = !(res.Mirrors == null || res.Mirrors.Length == 0);
                        List<ResourceLocation> temp = (res.Mirrors != null && res.Mirrors.Length != 0) ? res.Mirrors.ToList() : new List<ResourceLocation>();
                        ResourceLocation[] dashLinks = this.ParseDASHLinks(dashManifestData, temp, for60pfs);
                        if (dashLinks != null && dashLinks.Length > 0)
                        {
                            foreach (ResourceLocation location in dashLinks)
                            {
                                location.ThumbnailUrl = thumbnailUrl;
                                location.Duration = videoDuration;
                            }

                            if (res.Mirrors == null)
                            {
                                res.Mirrors = dashLinks;
                            }
                            else
                            {
                                temp = res.Mirrors.ToList();
                                temp.AddRange(dashLinks.ToList());
                                res.Mirrors = temp.ToArray();
                            }

                            // Without a main URL yet, the last mirror, which is a DASH entry here,
                            // becomes it.
                            if (res.MappedURL == null && (res.Mirrors != null && res.Mirrors.Length > 0))
                            {
                                res.MappedURL = res.Mirrors[res.Mirrors.Length - 1];
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // With no mirrors, the error is chosen from the page. A "YouTube Red" keyword gives
            // the subscription message, an unavailable reason not about "player-age" gives the
            // region message, and anything else gives the generic message.
            if (res.Mirrors == null)
            {
                string reason = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "div id=\"unavailable-submessage\""), ">", "</div>").Trim();
                string keywords = StringHelper.JustAfter(pageData, "<meta name=\"keywords\" content=\"", "\"");
                if ((keywords != null) && keywords.Contains("YouTube Red"))
                {
                    throw new TelmeLinException("This is a YouTube Red video that requires subscription. This video can not be downloaded (" + url + ")");
                }
                if (!string.IsNullOrEmpty(reason) && reason.Contains("player-age") == false)
                {
                    throw new TelmeLinException(LocExtension.GetString("InvalidVideoRegion") + " (" + url + ")");
                }

                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo") + " (" + url + ")");
            }

            if (res.MappedURL == null)
            {
                // The highest-ranked mirror becomes the main URL; among equal ranks the earliest
                // mirror wins because the sort is stable.
                res.MappedURL = res.Mirrors.OrderByDescending(m => m.VideoStreamQuality).First();
            }

            this.UpdateDefaultFormat(res.MappedURL, res.Mirrors);


            string fexp = StringHelper.JustAfter(pageData, "\"fexp\":\"", "\"");
            foreach (ResourceLocation location in res.Mirrors)
            {
                // Every mirror except audio-only ones is marked rate-restricted.
                if (!location.AudioOnly)
                {
                    location.RateRestricted = true;
                }


                location.SRTData = srtData;
                location.AutoSRTData = autoSrtData;

                if (!string.IsNullOrEmpty(thumbnailUrl))
                {
                    location.ThumbnailUrl = thumbnailUrl;
                }

                if (videoDuration > 0)
                {
                    location.Duration = videoDuration;
                }
            }

            mirrors = res.Mirrors ?? new ResourceLocation[] { res.MappedURL };

            try
            {
                // Metadata failures leave the metadata null without failing the resolve.
                videoMetaData = this.ParseMetaInfo(url, pageData);
            }
            catch
            {
                videoMetaData = null;
            }

            return res.MappedURL;
        }

        /// <summary>
        /// Text after "list=", cut at the next "&amp;" and trimmed, so "...list=PLabc&amp;index=2"
        /// gives "PLabc".
        /// </summary>
        private string GetPlaylistId(string playlistUrl)
        {
            string plid = StringHelper.JustAfter(playlistUrl, "list=").Trim();
            if (plid.Contains("&"))
            {
                plid = StringHelper.JustBefore(plid, "&").Trim();
            }

            return plid;
        }

        public bool HasAutoSubtitles(string pageData)
        {
            return !string.IsNullOrEmpty(GetAutoSRTData(pageData, true));
        }

        /// <summary>Used to get auto generated subtitles</summary>
        /// <param name="pageData">The page source</param>
        /// <param name="forEvaluation">Used to just evaluate if there are subtitles</param>
        public string GetAutoSRTData(string pageData, bool forEvaluation = false)
        {
            // Outside evaluation, auto subtitles are fetched only when the setting allows them.
            if (!ApplicationSettings.Instance.DownloadAutoSubtitles && !forEvaluation) return string.Empty;
            try
            {
                string srtBasePath = string.Empty;

                // Takes the caption-track array from the first "[" to the first "]" after the
                // escaped key, then wraps it in an object and unescapes it so JObject can parse
                // it.
                string linksString = StringHelper.JustAfter(StringHelper.JustAfter(pageData, @"captionTracks\"":"), "[", "]");
                if (string.IsNullOrEmpty(linksString))
                {
                    return string.Empty;
                }

                linksString = "{\"" + "captionTracks" + "\":[" + linksString + "]" + "}";
                linksString = Regex.Unescape(linksString);
                var captions = JObject.Parse(linksString);

                foreach (var caption in captions["captionTracks"])
                {

                    if (caption["vssId"].ToString().Contains("a."))
                    {
                        srtBasePath = caption["baseUrl"].ToString();
                    }
                }

                if (string.IsNullOrEmpty(srtBasePath))
                {
                    return string.Empty;
                }

                if (forEvaluation)
                {
                    return srtBasePath;
                }

                // The track XML is unescaped and converted to SRT; any failure along the way gives
                // an empty string.
                string data = GetData(new ResourceLocation(srtBasePath), 35000);
                data = Regex.Unescape(data);
                string srtData = ConvertXMLToSRTSubtitles(data);
                return srtData;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetSRTData(string url)
        {
            // Closed captions are fetched only when the choice for this download is exactly Yes and
            // the settings page's choice is not Never; otherwise this yields an empty string.
            if (ApplicationSettings.Instance.DownloadClosedCaptions == ApplicationSettings.DownloadCCChoice.NEVER || ApplicationSettings.Instance.DownloadClosedCaptionsImmediately != ApplicationSettings.DownloadCCChoice.Yes) return string.Empty;
            // Anything after "&" in the id is cut before building the list URL.
            string videoId = VideoId(url);
            if (string.IsNullOrEmpty(videoId)) return string.Empty;
            if (videoId.Contains("&"))
            {
                videoId = StringHelper.JustBefore(videoId, "&");
            }

            string listPageData = GetData(new ResourceLocation(string.Format(CC_LIST_URL, videoId)), 35000);


            if (listPageData == null || listPageData.Contains("track id") == false) return string.Empty;

            string preferredLang = ApplicationSettings.Instance.CCPreferredLanguage;
            string altLang = ApplicationSettings.Instance.CCAlternativeLanguage;
            string useLang = string.Empty;
            string useAlternativeLang = string.Empty;
            Regex regexp = new Regex("<track id=(?<lang>.*?)/>", RegexOptions.Singleline);
            // With no language chosen for this download, the preferred and alternative settings
            // are matched exactly; with one chosen, it alone is matched, ignoring case. The scan
            // stops at the first track without a lang_code.
            foreach (var val in regexp.Matches(listPageData))
            {
                string currentLang = StringHelper.JustAfter(val.ToString(), "lang_code=\"", "\"");
                if (string.IsNullOrEmpty(currentLang)) break;
                if (string.IsNullOrEmpty(ApplicationSettings.Instance.CCLanguageSelected))
                {
                    if (currentLang == preferredLang) useLang = currentLang;
                    if (currentLang == altLang) useAlternativeLang = currentLang;
                }
                else
                {
                    if (currentLang.ToLower() == ApplicationSettings.Instance.CCLanguageSelected.ToLower())
                    {
                        useLang = currentLang;
                    }
                }
            }

            if (string.IsNullOrEmpty(useLang) && string.IsNullOrEmpty(useAlternativeLang)) return string.Empty;
            // The preferred or chosen language wins over the alternative one.
            string finallang = string.IsNullOrEmpty(useLang) ? useAlternativeLang : useLang;
            string data = GetData(new ResourceLocation(string.Format(CC_DATA_URL, videoId, finallang)), 35000);
            data = Regex.Unescape(data);
            return ConvertXMLToSRTSubtitles(data);
        }

        /// <summary>
        /// Converts timedtext XML cues to numbered SRT blocks with "hh:mm:ss,fff" times. A cue that
        /// fails to parse is skipped without using up a number, so the numbering stays continuous.
        /// </summary>
        private string ConvertXMLToSRTSubtitles(string xmlData)
        {
            int i = 1;
            int prevIndex = 0;
            string res = string.Empty;
            // The first cue is the text between the first two "<text" markers, so it holds the
            // attributes and body of one cue without its opening tag name. The last cue runs from
            // its "<text" marker to the end of the document.
            string currentKey = StringHelper.JustAfter(xmlData, "<text", "<text");
            while (!string.IsNullOrEmpty(currentKey))
            {
                // The next search starts just past the first occurrence of this cue's text.
                prevIndex = xmlData.IndexOf(currentKey, StringComparison.CurrentCultureIgnoreCase) + currentKey.Length;
                try
                {
                    string startString = StringHelper.JustAfter(currentKey, "start=\"", "\"");
                    string durationString = StringHelper.JustAfter(currentKey, "dur=\"", "\"").Replace(@"\n", "");
                    // The text is HTML-decoded twice so doubly escaped entities resolve, for
                    // example "&amp;#39;" becomes "&#39;" and then an apostrophe.
                    string textString = WebUtility.HtmlDecode(StringHelper.JustAfter(currentKey, ">", "<"));
                    textString = WebUtility.HtmlDecode(textString);
                    double startDbl = 0;
                    double endDbl = 0;
                    if (startString.Contains("."))
                    {
                        var split = startString.Split(Convert.ToChar("."));
                        // A start such as "12.5" splits into 12 and 5, giving 12 * 1000 + 0.5 *
                        // 1000 = 12500 ms. The fractional digits are scaled by their place value.
                        startDbl = (Convert.ToDouble(split[0]) * 1000) + Convert.ToDouble("0." + split[1], System.Globalization.CultureInfo.InvariantCulture) * 1000;
                    }
                    else
                    {
                        startDbl = Convert.ToDouble(startString) * 1000;
                    }

                    if (durationString.Contains("."))
                    {
                        var split = durationString.Split(Convert.ToChar("."));
                        // The end time is the start plus the duration, parsed the same way. With
                        // start 12500 ms and dur "3.2", the end is 12500 + 3000 + 200 = 15700 ms.
                        endDbl = (Convert.ToDouble(split[0]) * 1000) + Convert.ToDouble("0." + split[1], System.Globalization.CultureInfo.InvariantCulture) * 1000 + (startDbl);
                    }
                    else
                    {
                        endDbl = (Convert.ToDouble(durationString) * 1000) + startDbl;
                    }

                    TimeSpan startTime = TimeSpan.FromMilliseconds(startDbl);
                    TimeSpan endTime = TimeSpan.FromMilliseconds(endDbl);

                    string startTimeString = startTime.ToString(@"hh\:mm\:ss\,fff");
                    string endTimeString = endTime.ToString(@"hh\:mm\:ss\,fff");
                    res += i.ToString() + Environment.NewLine + startTimeString + " --> " + endTimeString + Environment.NewLine +
                     textString + Environment.NewLine + Environment.NewLine;
                    i++;

                }
                catch
                {
                }

                // Continues from prevIndex; an empty result ends the loop.
                currentKey = StringHelper.JustAfter(xmlData, prevIndex, "<text", "<text");
            }


            return res;
        }
    }
}
