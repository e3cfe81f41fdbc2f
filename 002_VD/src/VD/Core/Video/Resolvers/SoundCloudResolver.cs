/*
 * Resolves track page links by calling a resolve endpoint for the track id and stream URL, then
 * reading the track JSON for title, genre, artwork and duration, and choosing a direct HTTP stream
 * or an RTMP address from the stream description. Playlists are listed through TalviNiaAPI
 * searches of 20 items each. GetPlaylistItems and the public GetPlaylistVideos overloads all lead
 * into the private GetPlaylistVideos, which first scrapes the title and playlist id when it is
 * given a page URL. In paged mode the PlaylistNextPageNumber property carries state between calls
 * and advances once per call.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.TalviNia;

namespace VD.Core.Video.Resolvers
{
	/// <summary>
	/// Resolves track page links through the public API into a stream address, and lists playlist
	/// tracks through TalviNiaAPI in pages of 20.
	/// </summary>
	public class SoundCloudResolver : BaseResolver, IPlaylistDownloader
	{
		public const string SiteName = "SoundCloud";
		/// <summary>
		/// The second path segment may not begin with "sets", so set links fail here and are caught
		/// by PLAYLIST_PATTERN in ResolveVideoURL.
		/// </summary>
		public const string URL_PATTERN = @"^https?://(www.)?soundcloud.com/((?!search)([a-zA-Z0-9-._]+)/){1}((?!sets)([a-zA-Z0-9-._]+)){1}\??";
		public const string PLAYLIST_PATTERN = @"http(?:s)?://(?:www\.)?soundcloud\.com/(?<channel>[^?]+)/sets/(?<id>[^(?/)|^(\?)|^(&)|^(=)]+)";
		private const string TRACK_PATTERN = @"^https?://(www.)?soundcloud.com/((?!search)([a-zA-Z0-9-._]+)/){1}((?!sets)([a-zA-Z0-9-._]+)){1}\??";
		private const string CLIENT_ID = @"YOUR_SOUNDCLOUD_CLIENT_ID";
		public static string[] VIDEO_STREAM_DOMAINS = new string[] { "soundcloud.com" };
		public string PlaylistNextPageToken { get; set; }
		public int PlaylistPageSize { get; set; } = 50;

		/// <summary>
		/// Starts at 1, so the first paged request begins at index 1.
		/// </summary>
		private int playlistNextPageNumber = 1;
		public int PlaylistNextPageNumber {
			get {return playlistNextPageNumber;}
			set {playlistNextPageNumber = value;}
		}

		public SoundCloudResolver()
		{
		}

		public static ResourceLocation MainPageOfServer {
			get {
				return new ResourceLocation("http://www.soundcloud.com");
			}
		}

		/// <summary>
		/// Keeps only each track's link, in the order the search returned them.
		/// </summary>
		public IList<string> GetPlaylistItems(string playId, bool paged = false)
		{
			var playlist = new List<string>();

			IList<MovieInfo> videos = GetPlaylistVideos(playId, paged);
			foreach(var video in videos)
				playlist.Add(video.LinkUrl);

			return playlist;
		}

		public IList<MovieInfo> GetPlaylistVideos(string playId, bool paged = false)
		{
			string title;
			return GetPlaylistVideos(playId, paged, out title);
		}

		/// <summary>
		/// The playlist's tracks, and its title as the playlist page's og:title gives it (empty
		/// when only an id was given).
		/// </summary>
		public IList<MovieInfo> GetPlaylistVideosWithTitle(string url, out string title)
		{
			return GetPlaylistVideos(url, false, out title);
		}

		private IList<MovieInfo> GetPlaylistVideos(string playId, bool paged, out string title)
		{
			string id = playId;
			title = string.Empty;
			// A URL is turned into an id by scraping the page. Any other argument is used as the
			// id itself.
			if (playId.StartsWith("http", StringComparison.CurrentCulture))
			{
				string pageData = GetData(new ResourceLocation(playId));
				title = WebUtility.HtmlDecode(StringHelper.JustAfter(pageData, @"property=""og:title"" content=""", @""""));
				id = StringHelper.JustAfter(pageData, @"""https://api.soundcloud.com/playlists/", @"""");
				// When no API playlist link is found, the result is an empty list, but the title
				// may already be set.
				if (string.IsNullOrEmpty(id))
				{
					return new List<MovieInfo>();
				}
				id = "playlist_" + id;
			}
			var api = new TalviNiaAPI();
			string nextPageToken = string.Empty;
			string prevPageToken = string.Empty;
			var videos = new List<MovieInfo>();
			APIException ex;
			// In paged mode the start index comes from the page number: page 1 gives 1, page 3
			// gives (3-1)*20+1 = 41. In unpaged mode the start is 0.
			api.Search("soundcloud", Enums.SearchType.PlaylistContent, id, paged ? (PlaylistNextPageNumber - 1) * 20 + 1 : 0, 20, out prevPageToken, out nextPageToken, out videos, out ex);
			// Advances on every paged call, even when the page came back short.
			if (paged)
				++PlaylistNextPageNumber;
			// A short first page means the whole playlist fit, so it is returned without the
			// duplicate pass.
			if (videos.Count < 20)
				return videos;
			if (!paged)
				for (var t = 1; t < 101; ++t) {
					var vids = new List<MovieInfo>();
					var s = t * 20 + 1;
					api.Search("soundcloud", Enums.SearchType.PlaylistContent, id, s, 20, out prevPageToken, out nextPageToken, out vids, out ex);
					videos.AddRange(vids);
					if (vids.Count < 20)
						break;
				}
			// Duplicates are removed as MovieInfo's equality defines them.
			videos = (new List<MovieInfo>(videos)).Distinct().ToList();
			return videos;
		}

		protected override string GetTitle(string pageData)
		{
			// SoundCloud titles come from the track JSON in ResolveVideoURL instead.
			return string.Empty;
		}

		protected override string ReadVideoLength(string pageData)
		{
			string videoLengthStr = null;
			if (!string.IsNullOrWhiteSpace(pageData))
			{
				videoLengthStr = StringHelper.JustAfter(pageData, @"itemprop=""duration"" content=""", @"""");
				if (!string.IsNullOrWhiteSpace(videoLengthStr))
					videoLengthStr = XmlConvert.ToTimeSpan(videoLengthStr).ToString();
			}
			return videoLengthStr ?? string.Empty;
		}

		protected override ResourceLocation ResolveVideoURL(string url, string pageData, out string videoTitle, out ResourceLocation[] mirrors, out VideoMetaData metaData)
		{
			ResourceLocation downloadURL = null;
			videoTitle = string.Empty;
			mirrors = new List<ResourceLocation>().ToArray();
			metaData = new VideoMetaData();

			if (IsValidUrl(url, URL_PATTERN))
			{
				string resolveURL = string.Format(@"https://api.soundcloud.com/resolve.json?url={0}&client_id={1}", url, CLIENT_ID);
				string pageSrc = GetData(new ResourceLocation(resolveURL));
				// Both values are the first matching text in the resolve response; the id runs up
				// to the next comma.
				string soundId = StringHelper.JustAfter(pageSrc, @"""id"":", @",");
				string streamURL = StringHelper.JustAfter(pageSrc, @"""stream_url"":""", @"""");

				JObject jSoundObject = GetJsonByUrl(string.Format(@"https://api.soundcloud.com/tracks/{0}.json?client_id={1}", soundId, CLIENT_ID));
				if (jSoundObject != null)
				{
					metaData.Title = videoTitle = jSoundObject["title"].ToString();
					metaData.VideoUrl = jSoundObject["permalink_url"].ToString();
					metaData.Genre = jSoundObject["genre"].ToString();
					string artworkURL = jSoundObject["artwork_url"].ToString();
					// When the track has no artwork, the uploader's avatar is used as the
					// thumbnail.
					if (string.IsNullOrEmpty(artworkURL))
						artworkURL = jSoundObject["user"]["avatar_url"].ToString();
					string durationStr = jSoundObject["duration"].ToString();
					int duration = 0;
					if (int.TryParse(durationStr, out duration))
						duration = (int)TimeSpan.FromMilliseconds(duration).TotalSeconds;
					// The streams description is fetched from the stream URL with an "s" appended.
					// If it lists an MP3 128 URL, the plain stream URL with the client id is used.
					// Otherwise an RTMP address is taken up to the character before the next `",`.
					string resourceText = GetData(new ResourceLocation(string.Format(@"{0}s?client_id={1}", streamURL, CLIENT_ID)));
					if (resourceText.IndexOf("http_mp3_128_url", StringComparison.CurrentCulture) != -1)
						downloadURL = new ResourceLocation(string.Format(@"{0}?client_id={1}", streamURL, CLIENT_ID));
					else
					{
						Match match = Regex.Match(resourceText, "rtmp://ec-rtmp-media.soundcloud.com/mp3(.+)(?=\",)");
						if (match.Success)
							downloadURL = new RTMPResourceLocation(match.Value, string.Empty);
					}
					// If neither form was found, null is returned and mirrors stay empty.
					if (downloadURL != null)
					{
						downloadURL.Duration = duration;
						downloadURL.ThumbnailUrl = artworkURL;
						mirrors = new List<ResourceLocation>() { downloadURL }.ToArray();
					}
				}
			}
			else if (IsValidUrl(url, PLAYLIST_PATTERN))
			{
				throw new Exception(string.Format("The resource '{0}' was identified as the playlist of tracks. Please select the track to download.", url));
			}
			else if (IsValidUrl(url, URL_PATTERN))
			{
				throw new Exception("Please select the track to download.");
			}
			else
				throw new Exception(string.Format("The resource '{0}' has not been identified.", url));

			return downloadURL;
		}

		private JObject GetJsonByUrl(string url)
		{
			JObject jResultsObject = null;
			if (!string.IsNullOrWhiteSpace(url))
				jResultsObject = JObject.Parse(GetData(new ResourceLocation(url)));
			return jResultsObject;
		}

		private bool IsValidUrl(string url, string pattern)
		{
			bool result = false;
			if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(pattern))
			{
				// Regex.Match searches the whole string unless the pattern is anchored, as
				// URL_PATTERN is.
				Match match = Regex.Match(url, pattern);
				if (match.Success)
					result = true;
			}
			return result;
		}
	}
}
