/*
 * Resolves clip and full-episode pages into RTMP stream locations. ResolveVideoURL reads the
 * title, thumbnail and an mgid from the page, then uses URL_PATTERN's capture groups to pick a
 * path. For clips, it reads one mediagen feed whose rendition tags ParseVideoInfo turns into
 * mirrors ranked by height. For full episodes, it reads an MRSS feed: each media:content entry
 * points at a mediagen feed, which is parsed in turn, and the parts are gathered into chunk URLs
 * and episodeParts. Metadata such as tags, genre and year comes from the page's meta tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.TalviNia;

namespace VD.Core.Video.Resolvers
{
	public class SouthParkStudiosResolver : BaseResolver
	{
		private const string TitleDelimiterFullEpisode = " - Full Episode";

		private const string TitleDelimiterVideoClip = " - Video Clips";

		public const string SiteName = "SouthparkStudios";
		/// <summary>
		/// Group 1 matches clips on the .cc.com host, and group 2 matches clips on any subdomain of
		/// the .com host. Group 4 matches full-episode links. Groups 3 and 5 are the optional
		/// subdomain prefixes, and the character classes make matching case-insensitive.
		/// </summary>
		public const string URL_PATTERN = @"([http://]?[sS][oO][uU][tT][hH][pP][aA][rR][kK].[cC][cC].[cC][oO][mM]/[cC][lL][iI][pP][sS]/\w*/.*)|([http://]?(\w*.)?[sS][oO][uU][tT][hH][pP][aA][rR][kK].[cC][oO][mM]/[cC][lL][iI][pP][sS]/\w*/.*)|([http://]?(\w*.)?[sS][oO][uU][tT][hH][pP][aA][rR][kK].[cC][cC].[cC][oO][mM]/[fF][uU][lL][lL]-[eE][pP][iI][sS][oO][dD][eE][sS]/[a-z0-9-]*)";
		private const string EPISODE_INFO_URL_PATTERN = "http://www.southparkstudios.com/feeds/video-player/mrss/{0}";
		/// <summary>
		/// Singleline lets a rendition's content span several lines.
		/// </summary>
		private const string RENDITION_PATTERN = @"<rendition(?<params>[^>]*)>(?<content>.*?)</rendition>";
		private const string MEDIACONTENT_PATTERN = @"<media:content(?<params>[^>]*)/>";
		private const string SWF_URL_PATTERN = "http://media.mtvnservices.com/player/prime/mediaplayerprime.1.12.1.swf?uri={0}";
		private const string VIDEO_INFO_URL_PATTERN = "http://www.southparkstudios.com/feeds/video-player/mediagen?uri={0}";

		public static string[] VIDEO_STREAM_DOMAINS = new string[] { "southparkstudios.com" };

		public static ResourceLocation MainPageOfServer {
			get {
				return new ResourceLocation("http://www.southparkstudios.com/");
			}
		}

		/// <summary>
		/// Ranks renditions by width rather than height: under 640 gives quality 1, under 1280
		/// gives 100, and the rest give 1000. A 960-wide stream, for example, gets 100.
		/// </summary>
		public VideoInfo ParseBetaVideoInfo(string infoContent, string swfPlayerUrl)
		{
			VideoInfo oVideoInfo = new VideoInfo();

			MatchCollection sourceTags = Regex.Matches(infoContent, RENDITION_PATTERN, RegexOptions.Singleline);

			IList<RTMPResourceLocation> StreamURLs = new List<RTMPResourceLocation>();
			foreach (Match sourceTag in sourceTags)
			{
				string sourceTag_STR = sourceTag.Value;
				string tURL = StringHelper.JustAfter(sourceTag_STR, @"<src>", @"</src>");
				// int.Parse throws when the width attribute is missing or not numeric.
				int iWidth = int.Parse(StringHelper.JustAfter(sourceTag_STR, @"width=""", @""""));
				int iDuration = Convert.ToInt32(StringHelper.JustAfter(sourceTag_STR, @"duration=""", @""""));
				string typeStr = StringHelper.JustAfter(sourceTag_STR, "type=\"", "\"");
				VideoStreamTypes type;
				switch (typeStr)
				{
					case "video/mp4":
						type = VideoStreamTypes.MP4;
						break;
					case "video/x-flv":
						type = VideoStreamTypes.FLV;
						break;
					default:
						type = VideoStreamTypes.FLV;
						break;
				}

				if (iWidth < 640)
					StreamURLs.Add(new RTMPResourceLocation(tURL, new ResourceLocation(swfPlayerUrl), 1) { StreamType = type, Duration = iDuration });
				else if (iWidth < 1280)
					StreamURLs.Add(new RTMPResourceLocation(tURL, new ResourceLocation(swfPlayerUrl), 100) { StreamType = type, Duration = iDuration });
				else
					StreamURLs.Add(new RTMPResourceLocation(tURL, new ResourceLocation(swfPlayerUrl), 1000) { StreamType = type, Duration = iDuration });
			}
			// The default is the last rendition in the highest bucket that has any.
			RTMPResourceLocation defaultURL = StreamURLs.LastOrDefault(m => m.VideoStreamQuality == 1000);
			if (defaultURL == null)
			{
				defaultURL = StreamURLs.LastOrDefault(m => m.VideoStreamQuality == 100);
				if (defaultURL == null)
				{
					defaultURL = StreamURLs.LastOrDefault(m => m.VideoStreamQuality == 1);
				}
			}
			oVideoInfo.MappedURL = defaultURL;
			oVideoInfo.Mirrors = StreamURLs.ToArray();
			return oVideoInfo;
		}

		/// <summary>
		/// Parses single video info.
		/// </summary>
		public VideoInfo ParseVideoInfo(string infoContent, string swfPlayerUrl)
		{
			VideoInfo oVideoInfo = new VideoInfo();

			MatchCollection sourceTags = Regex.Matches(infoContent, RENDITION_PATTERN, RegexOptions.Singleline);

			IList<RTMPResourceLocation> StreamURLs = new List<RTMPResourceLocation>();
			foreach (Match sourceTag in sourceTags)
			{
				string sourceTag_STR = sourceTag.Value;
				string tURL = StringHelper.JustAfter(sourceTag_STR, @"<src>", @"</src>");
				int iWidth = int.Parse(StringHelper.JustAfter(sourceTag_STR, @"width=""", @""""));
				int iHeight = int.Parse(StringHelper.JustAfter(sourceTag_STR, @"height=""", @""""));
				int iDuration = Convert.ToInt32(StringHelper.JustAfter(sourceTag_STR, @"duration=""", @""""));

				string typeStr = StringHelper.JustAfter(sourceTag_STR, "type=\"", "\"");
				VideoStreamTypes type;
				switch (typeStr)
				{
					case "video/mp4":
						type = VideoStreamTypes.MP4;
						break;
					case "video/x-flv":
						type = VideoStreamTypes.FLV;
						break;
					default:
						type = VideoStreamTypes.FLV;
						break;
				}

				int streamQuality;
				// Thresholds are strict, so 720 high maps to 1000 and 1080 high maps to 2000.
				if (iHeight > 1080)
					streamQuality = 4000;
				else if (iHeight > 720)
					streamQuality = 2000;
				else if (iHeight > 480)
					streamQuality = 1000;
				else if (iHeight > 360)
					streamQuality = 100;
				else
					streamQuality = 1;

				// Resolution is written as width x height, such as "1280x720".
				StreamURLs.Add(new RTMPResourceLocation(tURL, new ResourceLocation(swfPlayerUrl), streamQuality) { StreamType = type, Duration = iDuration, VideoHeight = iHeight, VideoWidth = iWidth, Resolution = iWidth.ToString() + "x" + iHeight.ToString() });
			}

			// OrderByDescending is stable, so among equal qualities the first in feed order
			// becomes the default.
			RTMPResourceLocation defaultURL = StreamURLs.OrderByDescending(m => m.VideoStreamQuality).FirstOrDefault();
			oVideoInfo.MappedURL = defaultURL;
			oVideoInfo.Mirrors = StreamURLs.ToArray();
			return oVideoInfo;
		}

		/// <summary>
		/// Parses single video info.
		/// </summary>
		public VideoInfo ParseVideoInfo(ResourceLocation infoURL, string swfPlayerUrl)
		{
			string infoData = GetData(infoURL);
			return ParseVideoInfo(infoData, swfPlayerUrl);
		}

		/// <summary>
		/// Parses full episode video info.
		/// </summary>
		public VideoInfo ParseEpisodeInfo(string infoContent, string swfPlayerUrl)
		{
			VideoInfo oVideoInfo = new VideoInfo();
			MatchCollection sourceTags = Regex.Matches(infoContent, MEDIACONTENT_PATTERN, RegexOptions.Singleline);
			// An episode feed with no media:content entries throws an exception without a message.
			if (sourceTags.Count == 0) throw new Exception();
			List<string> chunkUrl = new List<string>();
			foreach (Match sourceTag in sourceTags)
			{
				string tURL = StringHelper.JustAfter(sourceTag.Value, "url=\"", "\"");
				// Each part's mediagen feed is fetched and parsed separately. oVideoInfo ends up
				// holding the last part, plus the chunk list.
				oVideoInfo = ParseVideoInfo(new ResourceLocation(tURL), swfPlayerUrl);
				if (episodeParts == null)
					episodeParts = new SerializableDictionary<ResourceLocation, ResourceLocation[]>(new Dictionary<ResourceLocation, ResourceLocation[]>(sourceTags.Count));
				// Each part's default stream URL is kept once, in feed order.
				if (!chunkUrl.Contains(oVideoInfo.MappedURL.URL))
					chunkUrl.Add(oVideoInfo.MappedURL.URL);
				episodeParts.Add(oVideoInfo.MappedURL, oVideoInfo.Mirrors);
			}
			oVideoInfo.ChunksURL = chunkUrl;
			return oVideoInfo;
		}

		/// <summary>
		/// Parses full episode video info.
		/// </summary>
		public VideoInfo ParseEpisodeInfo(ResourceLocation infoURL, string swfPlayerUrl)
		{
			string infoData = GetData(infoURL);
			return ParseEpisodeInfo(infoData, swfPlayerUrl);
		}

		protected override string GetTitle(string pageData)
		{
			// Prefers og:title and falls back to the title tag. It then cuts at the first " -
			// Video Clips" and the first " - Full Episode", so "Name - Full Episode" becomes
			// "Name".
			string pageTitle = StringHelper.JustAfter(pageData, @"""og:title"" content=""", @"""");
			if (string.IsNullOrEmpty(pageTitle))
				pageTitle = StringHelper.JustAfter(pageData, "<title>", "</title>");

			if (!string.IsNullOrEmpty(pageTitle))
			{
				var lastIndexOf = pageTitle.IndexOf(TitleDelimiterVideoClip, StringComparison.CurrentCulture);
				if (lastIndexOf != -1)
					pageTitle = pageTitle.Substring(0, lastIndexOf);
			}

			if (!string.IsNullOrEmpty(pageTitle))
			{
				var lastIndexOf = pageTitle.IndexOf(TitleDelimiterFullEpisode, StringComparison.CurrentCulture);
				if (lastIndexOf != -1)
					pageTitle = pageTitle.Substring(0, lastIndexOf);
			}
			return pageTitle;
		}

		protected override string ReadVideoLength(string pageData)
		{
			string videoLengthStr = string.Empty;
			// The mgid is the first data-mgid attribute after the first "canonical" in the page.
			string uid = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "canonical"), @"data-mgid=""", @"""");
			if (uid != null)
			{
				// The full mgid is used here, while ResolveVideoURL keeps only the part after the
				// last '/'.
				string episodeContent = GetData(new ResourceLocation(string.Format(EPISODE_INFO_URL_PATTERN, uid)));
				if (episodeContent != null)
				{
					videoLengthStr = StringHelper.JustAfter(episodeContent, "duration=\"", "\"").Trim();
				}
			}
			return videoLengthStr;
		}

		protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
		{
			VideoInfo oVideoInfo = new VideoInfo();

			videoTitle = GetTitle(pageData);

			string img = StringHelper.JustAfter(pageData, @"og:image"" content=""", @"""");

			string uid = StringHelper.JustAfter(StringHelper.JustAfter(pageData, "canonical"), @"data-mgid=""", @"""");
			// A page without an mgid throws an exception without a message.
			if (uid == null) throw new Exception();

			// With no '/', LastIndexOf gives -1, so the whole string is kept.
			uid = uid.Substring(uid.LastIndexOf('/') + 1);

			// The player SWF address carries the uid and is passed as swfPlayerUrl to every
			// stream.
			string renditionURL = string.Format(SWF_URL_PATTERN, uid);
			string currentVideo = StringHelper.JustAfter(pageData, "setVideoID(\"", "\"");

			Match m = Regex.Match(url, URL_PATTERN);

			// If neither branch matches, oVideoInfo stays a fresh VideoInfo.
			if (m.Groups[1].Success || m.Groups[2].Success)
			{

				oVideoInfo = ParseVideoInfo(new ResourceLocation(string.Format(VIDEO_INFO_URL_PATTERN, uid)), renditionURL);
			}
			else if (m.Groups[4].Success)
			{
				oVideoInfo = ParseEpisodeInfo(new ResourceLocation(string.Format(EPISODE_INFO_URL_PATTERN, uid)), renditionURL);
			}

			mirrors = oVideoInfo.Mirrors;
			// The page's og:image becomes the thumbnail of every mirror and of the default stream.
			foreach (var mirror in mirrors)
			{
				mirror.ThumbnailUrl = img;
			}
			oVideoInfo.MappedURL.ThumbnailUrl = img; ;
			// For episodes this carries the part URLs built by ParseEpisodeInfo.
			oVideoInfo.MappedURL.ChunksUrl = oVideoInfo.ChunksURL;
			#region Build Meta information
			metaData = GetVideoMetaData(pageData, videoTitle);
			// This replaces the empty VideoUrl that GetVideoMetaData sets.
			metaData.VideoUrl = url;
			#endregion
			return oVideoInfo.MappedURL;
		}

		private VideoMetaData GetVideoMetaData(string pageData, string videoTitle)
		{
			// The description runs up to the next '>', so any closing quote or slash stays in it.
			string subTitle = StringHelper.JustAfter(pageData, @"<meta name=""description"" content=""", @">");
			string genre = string.Empty;
			string tags = GetVideoTags(pageData, out genre);
			string comment = "Downloaded using TelmeLin (www.downloads.example)";
			string producer = "";
			string url = "";
			string contentProvider = "http://www.southparkstudios.com/";
			int year = GetYear(pageData);
			return new VideoMetaData
					{
						Title = videoTitle,
						SubTitle = subTitle,
						Rating = 0,
						Tags = tags,
						Producer = producer,
						Comment = comment,
						ContentProvider = contentProvider,
						VideoUrl = url,
						Genre = genre,
						Year = year
					};
		}

		private string GetVideoTags(string pageData, out string gen)
		{
			StringBuilder tagBuilder = new StringBuilder();
			// Tags always begin with SiteName, followed by ", tag" for each linked tag.
			tagBuilder.Append(SiteName);
			string tags;
			// The tag list is read only when the page contains "Tags:".
			if (pageData.Contains("Tags:"))
			{
				string tagsContent = StringHelper.JustAfter(pageData, @"<span class=""clips_tags_label"">Tags:</span>", "</ul>");
				string pattern = @"<a(.*?)</a>";
				MatchCollection hNames = Regex.Matches(tagsContent, pattern);
				foreach (Match hName in hNames)
				{
					string tag = StringHelper.JustAfter(hName.Groups[1].ToString(), @"data-tagName=""", @"""");
					tagBuilder.Append(", " + tag);
				}
			}
			tags = tagBuilder.ToString();
			// Genre is the text between the first two commas. With "SouthparkStudios, Cartman,
			// Kenny" this gives " Cartman", leading space included.
			gen = StringHelper.JustAfter(tags, ",", ",");
			return tags;
		}

		private int GetYear(string pageData)
		{
			int year = 0;
			// yearMatch holds the raw attribute value with its quotes. The year is the text
			// between the opening quote and the first hyphen.
			string yearMatch = StringHelper.JustAfter(pageData, @"<meta itemprop=""uploadDate"" content=", @"/>");
			if (!string.IsNullOrEmpty(yearMatch))
			{
				try
				{
					//<meta itemprop="uploadDate" content="2011-01-15" />
					string yearElement = StringHelper.JustAfter(yearMatch, @"""", @"-");
					if (!string.IsNullOrEmpty(yearElement))
						Int32.TryParse(yearElement, out year);
				}
				catch
				{
					// Any failure while reading the year falls back to the current year.
					year = DateTime.Now.Year;
				}
			}
			// A missing, zero or negative year becomes the current year.
			return (year == 0 || year < 0) ? DateTime.Now.Year : year;
		}
	}
}
