/*
 * Shows a video preview inside a web view. SetData first shows a centered loading image, then
 * resolves the page URL to playable stream locations on a background task. It then returns to the
 * main thread to build a query string for a remote player page and load it. InitVideoUrl writes
 * the shared fields sourceUrl, videoTitle, mirrors and the two site flags, and LoadVideo reads
 * them, so LoadVideo must run only after InitVideoUrl has finished. When nothing usable is
 * resolved, or the chosen link fails its check or cannot become a request, an error message page
 * replaces the player.
 */
using System;
using System.Linq;
using System.Net;
using Foundation;
using AppKit;
using WebKit;
using VD.Core;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using Drawing = System.Drawing;
using System.Threading.Tasks;
using VD.Core.Video.Cache;
using TelmeLin.Common;

namespace TelmeLin
{
	[Register ("PlayerController")]
	public class PlayerController : NSViewController
	{
		/// <summary>
		/// Written by InitVideoUrl on a worker thread and read by LoadVideo on the main thread; the
		/// continuation in SetData puts the two in that order.
		/// </summary>
		string sourceUrl;
		string videoTitle;
		/// <summary>
		/// Candidate streams; LoadVideo treats index 0 as the main choice and may replace the array
		/// with a filtered copy.
		/// </summary>
		ResourceLocation[] mirrors;
		/// <summary>
		/// Set for handlers whose ToString is ComedyCentral or MTV; LoadVideo then rewrites the
		/// last path segment of the media URL.
		/// </summary>
		bool isCC;
		/// <summary>
		/// Set when the handler reports DailyMotion; LoadVideo then prefers the mirror with stream
		/// quality 1 and adds a dailymotion site name to the player URL.
		/// </summary>
		bool isDailyMotion;

		[Outlet]
		WKWebView WebBrowser { get; set; }

		public PlayerController (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Converts the bundled preload image from TIFF to PNG bytes and returns them as Base64
		/// text, so the loading page can inline it as a data URI.
		/// </summary>
		string GetBase64LoadingImage ()
		{
			return Convert.ToBase64String ((NSBitmapImageRep.ImageRepFromData (NSImage.ImageNamed ("preload.png").AsTiff ()) as NSBitmapImageRep).RepresentationUsingTypeProperties (NSBitmapImageFileType.Png, new NSDictionary {})
.ToArray ());
		}

		/// <summary>
		/// Replaces the web view content with an empty page, which unloads the current player page;
		/// the player window calls this when it closes.
		/// </summary>
		public void CleanUrl ()
		{
			WebBrowser.LoadHtmlString ("<html></html>", null);
		}

		/// <summary>
		/// The loading page is loaded before the background work starts, so it is on screen while
		/// InitVideoUrl runs.
		/// </summary>
		public void SetData (string url)
		{
			sourceUrl = url;
			string loading64Base = GetBase64LoadingImage ();


			// The negative margins are half of the 178x100 image size (89 and 50), which centers
			// the image on the 50%/50% point.
			string html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'>" +
				"<head></head>" +
				"<body style='height:100%;width:100%;margin:0;padding:0;border:0'>" +
				"<img style='width:178px;height:100px;position:absolute;top:50%;left:50%;margin-left:-89px;margin-top:-50px;' " +
				"src = 'data:image/png;base64," + loading64Base + "' alt = '' /></body></html>";

			WebBrowser.LoadHtmlString (html, null);

			// The continuation runs whether the task finished or faulted, and InvokeOnMainThread
			// is needed because LoadVideo touches the window and the web view.
			Task loadDataTask = Task.Factory.StartNew (() => InitVideoUrl ());
			loadDataTask.ContinueWith ((obj) => {
				InvokeOnMainThread (LoadVideo);
			});

		}

		/// <summary>
		/// Returns at once for a null or empty URL. Any exception from handler lookup or resolution
		/// is swallowed, keeping whatever fields were set before the failure.
		/// </summary>
		void InitVideoUrl ()
		{
			if (string.IsNullOrEmpty (sourceUrl))
				return;

			try {
				VideoDownloadHandler videoHandler = VideoDownloadExtension.GetHandlerByURL (sourceUrl);

				if (videoHandler != null) {
					// Handlers are told apart by their ToString text.
					if (videoHandler.ToString () == "ComedyCentral" || videoHandler.ToString () == "MTV")
						isCC = true;
					else
						isDailyMotion |= videoHandler.ToString () == "DailyMotion";

					ResourceLocation loc = new ResourceLocation (sourceUrl);
					// The cache is looked up by the URL and the requested stream quality cast to
					// VideoQuality.
					var cacheItem = VideoCache.Instance.GetCacheItem (loc.URL, (VideoQuality)loc.VideoStreamQuality);
					// On a cache hit the title comes from the cache item, and the mirrors are still
					// resolved so the preview has streams to play.
					if (cacheItem != null)
						videoTitle = cacheItem.Caption;
					// The handler's Type must name a resolver class with a parameterless
					// constructor, since Activator.CreateInstance builds it here.
					BaseResolver resolver = (BaseResolver)Activator.CreateInstance (videoHandler.Type);
					var info = resolver.GetInitialResourceInfo (loc, false, false);
					// A result without a non-blank mapped URL is ignored, and mirrors keeps its
					// earlier value.
					if (info != null && info.MappedUrl != null && !string.IsNullOrWhiteSpace (info.MappedUrl.URL)) {
						videoTitle = info.Title;
						if (resolver is YouTubeResolver) {
							// For YouTube only MP4 mirrors not marked video-only are kept; if none
							// remain, the mapped URL alone is used.
							mirrors = info.Mirrors.Where (m => m.URL.Contains ("video/mp4") && !m.VideoOnly).ToArray ();
							if (mirrors == null || mirrors.Length == 0)
								mirrors = new ResourceLocation[] { info.MappedUrl };
						} else if (info.Mirrors == null || info.Mirrors.Count == 0)
							mirrors = new ResourceLocation[] { info.MappedUrl };
						else
							mirrors = info.Mirrors.ToArray ();
					}

				}
			} catch {
			}
		}

		/// <summary>
		/// Runs on the main thread. It sets the window title, then picks one branch by testing URL
		/// markers in this order: Twitch page, YouTube DASH manifest, Periscope, Showroom, any
		/// other googlevideo stream, and last a generic single-file player with a MIME type.
		/// </summary>
		void LoadVideo ()
		{
			if (!string.IsNullOrEmpty (videoTitle))
				View.Window.Title = videoTitle;

			string host = string.Empty;
			try {
				// An unparseable sourceUrl leaves host empty instead of stopping playback.
				host = WebUtility.UrlEncode (new Uri (sourceUrl).Host);
			} catch {
			}

			string playerUrl = "https://www.videoapp.example/tabs/search/player/single.php";
			string livestreamPlayerUrl = "https://www.videoapp.example/tabs/search/player/livestream.php";
			if (mirrors != null && mirrors.Length > 0) {
				// When there are both audio-only and video mirrors, the audio-only ones are
				// dropped so that index 0 is a video stream; a list made only of audio mirrors is
				// kept as it is.
				ResourceLocation audioOnlyMirror = mirrors.FirstOrDefault (m => m.AudioOnly == true);
				ResourceLocation videoMirror = mirrors.FirstOrDefault (m => m.AudioOnly == false);
				if (audioOnlyMirror != null && videoMirror != null) {
					mirrors = mirrors.Where (m => m.AudioOnly == false).ToArray ();
				}

				// The DASH, Periscope and googlevideo tests look at the first mirror, while the
				// Twitch, Showroom and Soundcloud tests look at the page URL.
				bool youtubeDash = mirrors [0].URL.Contains ("manifest.googlevideo.com");
				bool isPeriscope = mirrors [0].URL.Contains ("periscope.tv/");
				bool isTwitch = sourceUrl.Contains ("twitch.tv/");
				bool isShowroom = sourceUrl.Contains ("showroom-live.com/");
				bool isSoundcloud = sourceUrl.Contains ("cf-media.sndcdn.com/");
				bool isGooglevideo = mirrors [0].URL.Contains ("googlevideo.com/");


				// Order matters: a manifest.googlevideo.com URL also contains googlevideo.com, so
				// the DASH test must stay ahead of the plain googlevideo test.
				if (isTwitch) {
					var twitchMirror = ChooseTwitchMirror ();
					string livestreamUrl = livestreamPlayerUrl + "?url=" + WebUtility.UrlEncode (twitchMirror) +
						"&sitename=" + Helper.Base64Encode ("twitch") +
						"&mime= + " + Helper.Base64Encode ("application/x-mpegURL") +
						"&thumb=" + WebUtility.UrlEncode (mirrors [1].ThumbnailUrl) + "&host=" + host;
					try {
						GoUrl (livestreamUrl);
					} catch {
					}
				} else if (youtubeDash) {
					string singleUrl = livestreamPlayerUrl + "?url=" + WebUtility.UrlEncode (sourceUrl) +
						"&sitename=" + Helper.Base64Encode ("youtube") + "&host=" + host;

					try {
						GoUrl (singleUrl);
					} catch {
					}
				} else if (isPeriscope) {
					string livestreamUrl = livestreamPlayerUrl + "?url=" + WebUtility.UrlEncode (mirrors [0].URL) +
						"&sitename=" + Helper.Base64Encode ("periscope") +
						"&mime= + " + Helper.Base64Encode ("application/x-mpegURL") +
						"&thumb=" + WebUtility.UrlEncode (mirrors [0].ThumbnailUrl) + "&host=" + host;

					// Cookies stored on the first mirror are appended, Base64-encoded, only when
					// there are any.
					if (!string.IsNullOrEmpty (mirrors [0].RawCookies))
						livestreamUrl += "&cookies=" + Helper.Base64Encode (mirrors [0].RawCookies);

					try {
						GoUrl (livestreamUrl);
					} catch {
					}
				} else if (isShowroom) {
					string livestreamUrl = livestreamPlayerUrl + "?url=" + WebUtility.UrlEncode (mirrors [0].URL) +
						"&sitename=" + Helper.Base64Encode ("showroom") +
						"&mime= + " + Helper.Base64Encode ("application/x-mpegURL") +
						"&thumb=" + WebUtility.UrlEncode (mirrors [0].ThumbnailUrl) + "&host=" + host;
					try {
						GoUrl (livestreamUrl);
					} catch {
					}
				} else if (isGooglevideo) {
					// Non-DASH googlevideo streams go to the single-file player with the page URL,
					// not the stream URL.
					string singleUrl = playerUrl + "?url=" + WebUtility.UrlEncode (sourceUrl) +
						"&sitename=" + Helper.Base64Encode ("youtube") + "&host=" + host;
					try {
						GoUrl (singleUrl);
					} catch {
					}
				} else {
					var m = mirrors [0];
					if (isDailyMotion) {
						// For example, with qualities [3, 1, 2] the second mirror is used; with
						// [3, 2] there is no match and the last mirror is used.
						m = mirrors.FirstOrDefault (o => o.VideoStreamQuality == 1);
						if (m == null)
							m = mirrors [mirrors.Length - 1];
					}

					string thumb = string.Empty;
					if (!string.IsNullOrEmpty (m.ThumbnailUrl)) {
						thumb = Helper.Base64Encode (m.ThumbnailUrl);
					}

					// RTMP and F4M locations get a fixed MIME type by class. Other streams map
					// their StreamType, with unknown types treated as FLV and an audio-only M4v
					// given as audio/mpeg.
					string mime = "video/mp4";
					if (m is RTMPResourceLocation) {
						mime = "rtmp/mp4";
					} else if (m is F4MResourceLocation) {
						mime = "application/x-mpegURL";
					} else {
						switch (m.StreamType) {
						case VideoStreamTypes.FLV:
							mime = "video/x-flv";
							break;
						case VideoStreamTypes.F4v:
							mime = "video/f4v";
							break;
						case VideoStreamTypes.M4v:
							mime = m.AudioOnly ? "audio/mpeg" : "video/m4v";
							break;
						case VideoStreamTypes.MP4:
							mime = "video/mp4";
							break;
						case VideoStreamTypes.WebM:
							mime = "video/webm";
							break;
						case VideoStreamTypes.ThreeGP:
							mime = "video/3gpp";
							break;
						case VideoStreamTypes.MP3:
							mime = "audio/mpeg";
							break;
						case VideoStreamTypes.Avi:
							mime = "video/avi";
							break;
						default:
							mime = "video/x-flv";
							break;
						}
					}

					string mediaUrl = m.URL;

					if (isCC) {
						// This prefixes the last path segment with mp4:, so .../app/clip becomes
						// .../app/mp4:clip. urlRest joins every segment after the first, starting
						// with the // after the scheme, and the value JustBefore returns for "//"
						// goes in front.
						string protocol = mediaUrl.JustBefore ("//");
						string[] parts = mediaUrl.Split (Convert.ToChar ("/"), StringSplitOptions.None);
						int lastIndex = parts.Length;
						parts [lastIndex - 1] = "mp4:" + parts [lastIndex - 1];
						string urlRest = string.Empty;
						int i = 0;
						foreach (var ss in parts) {
							if (i > 0)
								urlRest += "/" + ss;
							i++;
						}
						mediaUrl = protocol + urlRest;
					}

					// RTMP and F4M locations skip this check; for other links a failed
					// IsDownloadLinkValid on m.URL shows the error page.
					if (!(m is RTMPResourceLocation) && !(m is F4MResourceLocation) && !BaseResolver.IsDownloadLinkValid (m.URL)) {
						DisplayError ();
						return;
					}

					// thumb stays empty when the mirror has no thumbnail; site name and host are
					// added only for DailyMotion or Soundcloud.
					string singleUrl = playerUrl + "?url=" + WebUtility.UrlEncode (mediaUrl) + "&mime=" + Helper.Base64Encode (mime) + "&thumb=" + thumb;

					if (isDailyMotion)
						singleUrl += "&sitename=" + Helper.Base64Encode ("dailymotion") + "&host=" + host;

					if (isSoundcloud)
						singleUrl += "&sitename=" + Helper.Base64Encode ("soundcloud") + "&host=" + host;

					try {
						GoUrl (singleUrl);
					} catch {
					}
				}
			} else
				DisplayError ();

		}


		/// <summary>
		/// Prefers a mirror 480 pixels high, then 360, then the last mirror; for example, heights
		/// [720, 360, 160] give the 360 mirror. Returns an empty string when mirrors is null.
		/// </summary>
		string ChooseTwitchMirror ()
		{
			if (mirrors == null)
				return string.Empty;

			ResourceLocation location = mirrors.FirstOrDefault (m => m.VideoHeight == 480);
			if (location == null)
				location = mirrors.FirstOrDefault (m => m.VideoHeight == 360);

			if (location == null)
				location = mirrors [mirrors.Length - 1];

			return location.URL;
		}

		/// <summary>
		/// Shown when there are no mirrors, when the link check fails, or when a player URL cannot
		/// become a request.
		/// </summary>
		void DisplayError ()
		{
			string html = "<html style='height:100%;width:100%;margin:0;padding:0;border:0'>" +
				"<head></head>" +
				"<body style='height:100%;width:100%;margin:0;padding:0;border:0'>" +
				"<div style='width:350px;height:100px;font-family:Arial;position:absolute;top:50%;left:50%;margin-left:-189px;margin-top:-50px;' >We are sorry but this video cannot be neither previewed nor downloaded. Please try another video!</div></body></html>";
			
			WebBrowser.LoadHtmlString (html, null);
		}

		void GoUrl (string url)
		{
			var request = GetRequestFromString (url);

			if (request == null) {
				DisplayError ();
				return;
			}

			WebBrowser.LoadRequest (request);
		}

		/// <summary>
		/// NSUrl.FromString returns null for text it cannot parse; that case and any exception both
		/// give null, and GoUrl then shows the error page.
		/// </summary>
		NSUrlRequest GetRequestFromString (string url)
		{
			try {
				var nurl = NSUrl.FromString (url);
				if (nurl == null)
					return null;

				return new NSUrlRequest (nurl);
			} catch {
				return null;
			}
		}

		public void Navigated ()
		{
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		void ReleaseDesignerOutlets ()
		{
			if (WebBrowser != null) {
				WebBrowser.Dispose ();
				WebBrowser = null;
			}
		}
	}
}
