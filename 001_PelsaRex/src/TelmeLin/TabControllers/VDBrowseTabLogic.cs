/*
 * Drives the embedded browser tab: it loads a generated home page, tracks the current URL, decides
 * whether the page can be downloaded and records visited video pages as history. The constructor
 * installs a navigation delegate, starts a one-second poll of the web view's URL and loads home.
 * Navigating, Navigated and NavigationFailed update status and buttons, and Navigated ends by
 * reading the page HTML. lastKnowUrl is the shared state: the poll, Navigated and every download
 * and play action read it. HTML read asynchronously is copied into static BaseResolver fields for
 * Facebook story and Dailymotion pages.
 */
using System;
using AppKit;
using Foundation;
using CoreAnimation;
using WebKit;
using System.Collections.Generic;
using System.Threading.Tasks;
using VD.Core.Localization;
using System.Resources;
using System.Net;
using VD.Core.Video;
using System.Linq;
using VD.Core.Settings;
using VD.Core.Common;
using VD.Core.Clipboard;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using VD.Core.Helpers;

using TelmeLin.Common;
using CoreGraphics;

namespace TelmeLin.TabControllers
{
    public class VDBrowseTabLogic
    {
        #region Private Variables

        /// <summary>
        /// Owner of the web view, status text and download actions; every UI change in this class
        /// goes through it.
        /// </summary>
        private readonly VDMainController mainController;
		#endregion

		/// <summary>
		/// Placeholders in order: edition (Plus or Free), full version, two-letter UI language,
		/// light or dark theme, and OS; GoHome fills them and then appends a cb value.
		/// </summary>
		private const string DEFAULT_BROWSER_PAGE_TEMPLATE = "https://homepage.example/tabs/browse/v5/index.php?source=desktop&vname={0}&vnumber={1}&lang={2}&theme={3}&os={4}";
		/// <summary>
		/// Search used when an address cannot become a request or a load fails; {0} receives the
		/// address text with its scheme removed.
		/// </summary>
		private const string GOOGLE_SEARCH_TEMPLATE = "https://www.google.com/search?q={0}";
		/// <summary>
		/// Last URL seen by the poll or by Navigated; it drives handler lookups, history and the
		/// home-page checks, and is empty until the first URL is seen.
		/// </summary>
		private string lastKnowUrl = string.Empty;
        /// <summary>
        /// Outer HTML of the page, filled later by GetHtml's callback, so just after a navigation
        /// it can still hold the previous page.
        /// </summary>
        public string CurrentHtml {get; private set;}

        public VDBrowseTabLogic(VDMainController controller)
        {
            mainController = controller;
			// Installed before GoHome, so the first load already runs through this delegate.
			mainController.WebBrowser.NavigationDelegate = new Common.VDBrowserDelegate(this);

            // Create a timer to check url Changes
            PclTimer checkUrlChange = new PclTimer(TimeSpan.FromSeconds(1),() => 
            {
                // The poll is skipped only when a text view has focus while tab index 2 is
                // selected; in every other case a changed, non-null web view URL is picked up.
                if (!(mainController.View.Window.FirstResponder is NSTextView)
                    || mainController.SelectedTabIndex != 2)
                {
                    if (mainController.WebBrowser.Url != null && mainController.WebBrowser.Url.ToString() != lastKnowUrl)
                    {
                        // Stored first so SaveHistoryItem and OnUrlChange see the new value;
                        // unlike Navigated, the address field gets the raw URL even for the home
                        // page.
                        lastKnowUrl = mainController.WebBrowser.Url.ToString();
                        mainController.CurrentBrowserUrl = lastKnowUrl;
                        if (ApplicationSettings.Instance.EnableHistoryCatcher)
                        {
                            SaveHistoryItem(lastKnowUrl);
                        }
                        OnUrlChange(lastKnowUrl);
                    }
                }
            });

            // Start timer
            checkUrlChange.Start();

            GoHome();
        }

        /// <summary>
        /// canDownload carries Navigated's handler result; the script result arrives later in the
        /// callback, so nothing is set when this method returns.
        /// </summary>
        private void GetHtml(bool canDownload)
        {
            string js = $"document.documentElement.outerHTML.toString()";

            mainController.WebBrowser.EvaluateJavaScript(js, (NSObject r, NSError e) =>
            {
                // A null result leaves CurrentHtml and every preloaded field as they were.
                if (r != null)
                {
                    CurrentHtml = r.ToString();
                    // A Facebook story page with a handler publishes its URL and HTML to
                    // BaseResolver; any other page with a result clears both Facebook fields.
                    if (canDownload && lastKnowUrl.Contains("m.facebook.com/story.php"))
                    {
                        BaseResolver.PreloadedUrlFacebook = this.lastKnowUrl;
                        BaseResolver.PreloadedHTMLFacebook = this.CurrentHtml;
                    }
                    else
                    {
                        BaseResolver.PreloadedUrlFacebook = string.Empty;
                        BaseResolver.PreloadedHTMLFacebook = string.Empty;
                    }
                    // On Dailymotion, download stays enabled only if the HTML holds a
                    // twitter:player meta tag, overriding Navigated's flag; pages that are not
                    // Dailymotion leave the Dailymotion fields untouched.
                    if (canDownload && lastKnowUrl.Contains("dailymotion.com/"))
                    {
                        bool daiylmotionWithEmbed = CurrentHtml.IndexOf("<meta name=\"twitter:player\" value=\"",
                                                                        StringComparison.Ordinal) != -1;
                        mainController.ToggleCanBrowserDownload(daiylmotionWithEmbed);

                        if (daiylmotionWithEmbed)
                        {
                            BaseResolver.PreloadedUrlDailymotion = this.lastKnowUrl;
                            BaseResolver.PreloadedHTMLDailymotion = this.CurrentHtml;
                        }
                        else
                        {
                            BaseResolver.PreloadedUrlDailymotion = string.Empty;
                            BaseResolver.PreloadedHTMLDailymotion = string.Empty;
                        }
                    }
                }
            });
		}

        /// <summary>
        /// Handles a finished load: status index 2 stops its activity and shows Ready, then the
        /// address text, download availability, history and HTML all follow from the final URL.
        /// </summary>
        public void Navigated()
        {
            mainController.SetStatusActivity(2,false);
            mainController.StatusBrowse = "Ready";

            lastKnowUrl = mainController.WebBrowser.Url.ToString();
            // Home page URLs carry changing query values, so the field shows a fixed label;
            // StartNavigation, GoUrl and NavigationFailed test for that same label.
            if (lastKnowUrl.StartsWith("https://homepage.example/tabs/", StringComparison.InvariantCultureIgnoreCase))
            {
                mainController.CurrentBrowserUrl = "TelmeLin Homepage";
            }
            else
            {
                mainController.CurrentBrowserUrl = lastKnowUrl;
            }
            mainController.ToggleNavigationButtons(false, false);


            // Download is offered when either a single-video or a playlist handler matches;
            // DownloadUrl repeats both lookups to choose the action.
            VideoDownloadHandler handler = lastKnowUrl.GetHandlerByURL();
            PlaylistDownloadHandler handlerPlaylist = lastKnowUrl.GetPlaylistDownloader();
            bool hasHandler = handler != null || handlerPlaylist != null;

            mainController.ToggleCanBrowserDownload(hasHandler);

            if (ApplicationSettings.Instance.EnableHistoryCatcher)
            {
                SaveHistoryItem(lastKnowUrl);
            }

            // Runs last so the HTML request pairs with the lastKnowUrl just stored.
            GetHtml(hasHandler);
        }

        /// <summary>
        /// Runs on a thread-pool task, so the caller returns at once; URLs that ClipboardManager
        /// does not recognise are dropped.
        /// </summary>
        private void SaveHistoryItem(string url)
        {
			Task.Run(() => { 
                ClipboardItem item;
				if (ClipboardManager.Instance.IsClipboardUrl(url,out item))
				{
                    // These two item types already carry title, URL and image from the clipboard
                    // match, so they are cached without resolving the page.
                    if (item.ItemType == ClipboardItemType.TalviNia || item.ItemType == ClipboardItemType.TalviNiaYoutube)
                    {

						if (!Helper.CanSaveHistory(mainController))
						{
							return;
						}

						mainController.CacheManager.AddCacheItem(item.ItemTitle, item.ItemURL, string.Empty, item.ItemImageURL, DateTime.Now, DateTime.Now, item.ItemType, item.TalviNiaAPIGroupId, item.TalviNiaAPISiteName);

                    }
                    else
					{
                        VideoDownloadHandler handler = url.GetHandlerByURL();
                        if (handler != null)
                        {
							if (!Helper.CanSaveHistory(mainController))
							{
								return;
							}

							// Other URLs are resolved by instantiating the handler's type; a
							// result with no mapped URL or thumbnail, or a live stream, is not
							// saved.
							BaseResolver resolver = (BaseResolver)Activator.CreateInstance(handler.Type);
                            ResourceLocation location = new ResourceLocation(url);
							InitialResourceInfo info = resolver.GetInitialResourceInfo(location,false,false);
							if (info == null || info.MappedUrl == null || string.IsNullOrEmpty(info.MappedUrl.URL) || string.IsNullOrEmpty(info.Thumbnail))
							{
								return;
							}

                            if (info.MappedUrl.IsLive)
                            {
                                return;
                            }

                            string title = info.Title;
                            // Cached under the browsed url rather than info.MappedUrl, with item
                            // type None.
                            mainController.CacheManager.AddCacheItem(title, url, info.Duration, info.Thumbnail, DateTime.Now, DateTime.Now, ClipboardItemType.None);
                        }
                    }
				}
            });
        }

        /// <summary>
        /// Marks status index 2 busy; the message reads CurrentBrowserUrl, so it shows whatever the
        /// address field held when loading began.
        /// </summary>
        public void Navigating()
        {
            mainController.SetStatusActivity(2, true);
            mainController.StatusBrowse = $"Navigating to {mainController.CurrentBrowserUrl}";
            mainController.ToggleNavigationButtons(true, false);
        }

        public void NavigationFailed(NSError error)
        {
            mainController.SetStatusActivity(2, false);

            // Ignore this failure if url is telmelin home page (or this openning before home page download)
            if (mainController.CurrentBrowserUrl== "TelmeLin Homepage" ||
                lastKnowUrl.StartsWith("https://homepage.example/tabs/", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            string textToSearch = mainController.CurrentBrowserUrl
                                            .Replace("https://", "")
                                            .Replace("http://", "");
            string urlToGo = String.Format(GOOGLE_SEARCH_TEMPLATE, textToSearch);

            GoUrl(urlToGo);
        }

        /// <summary>
        /// forceRefreshHome lets GoUrl load the home page even while it is already showing.
        /// </summary>
        public void GoHome(bool forceRefreshHome = false)
        {
            string version = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"].ToString();
            // Short version plus build number, e.g. "2.1" and "45" give "2.1.45".
            string full_version = $"{NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]}.{version}";

            string iplus = (FunctionalityManagementCore.Instance.Version == FunctionalityVersion.Plus) ? "Plus" : "Free";
            Int64 viniv = (Int64)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            string theme = ((bool)Helper.IsViewInDarkMode(mainController.View)) ? "dark" : "light";
            string urlToGo = string.Format(DEFAULT_BROWSER_PAGE_TEMPLATE, iplus, full_version, LocalizationManager.UICulture.TwoLetterISOLanguageName, theme, "mac");
            // Seconds since the Unix epoch, so each call builds a different URL.
            urlToGo += $"&cb={viniv}";
            GoUrl(urlToGo,forceRefreshHome);
        }

        public void StartNavigation()
        {
            if (string.IsNullOrEmpty(mainController.CurrentBrowserUrl))
            {
                return;
            }

            string actualUrl = mainController.CurrentBrowserUrl;
            if (actualUrl == "TelmeLin Homepage")
            {
                GoHome();
                return;
            }
            else if (!actualUrl.ToLower().StartsWith("http"))
            {
                actualUrl = $"http://{actualUrl}";
            }

			GoUrl(actualUrl);
        }

		/// <summary>
		/// Skips GoUrl's home-page guard, so a load is issued even while home is showing; an
		/// unparsable url leads to a search of the address text, not of url itself.
		/// </summary>
		public void GoUrlForAuth(string url)
		{
            NSUrlRequest request = GetRequestFromString(url);

            if (request == null)
            {
                string textToSearch = mainController.CurrentBrowserUrl
                                                .Replace("https://", "")
                                                .Replace("http://", "");
                string urlToGo = String.Format(GOOGLE_SEARCH_TEMPLATE, System.Net.WebUtility.UrlEncode(textToSearch));
                GoUrl(urlToGo);
                return;
            }

			mainController.WebBrowser.LoadRequest(request);
		}

		private void GoUrl(string url, bool forceRefreshHome=false)
        {
            // Skips loading while the home label is shown and the last URL is on the home site,
            // unless forceRefreshHome is set; GoHome passes that flag through.
            if (!forceRefreshHome && (mainController.CurrentBrowserUrl == "TelmeLin Homepage" && lastKnowUrl.StartsWith("https://homepage.example/tabs/")))
            {
                return;
            }

			NSUrlRequest request = GetRequestFromString(url);

			// An address NSUrl rejects becomes a Google search of the URL-encoded address text,
			// loaded by calling GoUrl again.
			if (request == null)
			{
				string textToSearch = mainController.CurrentBrowserUrl
												.Replace("https://", "")
												.Replace("http://", "");
				string urlToGo = String.Format(GOOGLE_SEARCH_TEMPLATE, System.Net.WebUtility.UrlEncode(textToSearch));
				GoUrl(urlToGo);
				return;
			}

         mainController.WebBrowser.LoadRequest(request);
        }

        /// <summary>
        /// Returns null both when NSUrl.FromString gives null and when anything throws; callers
        /// respond to null with a search.
        /// </summary>
        private NSUrlRequest GetRequestFromString(string url)
        {
            try
            {
                NSUrl nsUrl = NSUrl.FromString(url); 

                if (nsUrl == null)
                {
                    return null;
                }

                NSUrlRequest request = new NSUrlRequest(nsUrl);

                return request;
            }
            catch
            {
                return null;
            }
        }

        #region Download Methods

        /// <summary>
        /// Lets the user choose for a URL that matches both a video and a playlist handler; flash
        /// selects FlashDownloadSingleItem and a flash playlist download instead of the save
        /// dialog.
        /// </summary>
        private void DownloadAmbiguousUrl(string url, string playlistTitle, bool flash)
        {
			System.Collections.Generic.List<string> alertButtons = new System.Collections.Generic.List<string>();
			alertButtons.Add(LocExtension.GetString("DownloadVideo"));
			alertButtons.Add(LocExtension.GetString("DownloadPlaylist"));
			alertButtons.Add(LocExtension.GetString("ViewPlaylist"));


			string urlPlaylist = url;

			// A YouTube URL with list= becomes a playlist page built from what
			// StringHelper.JustAfter returns after "list="; other URLs feed both playlist actions
			// unchanged.
			if (url.Contains("youtube.com/") && url.Contains("list="))
			{
				urlPlaylist = "https://www.youtube.com/playlist?list=" + StringHelper.JustAfter(url, "list=").Trim();
			}

			nint userAction= Helper.ShowConfirmationAlert(LocExtension.GetString("PlaylistVideoUrl"), NSAlertStyle.Informational, false, alertButtons);

            // Results follow alertButtons order, 1000 for the first button as with NSAlert return
            // codes; any other value does nothing.
            switch ((int)userAction)
            {
                case 1000: //Download Video
                    {
                        if (!flash)
						{
							Helper.LaunchSaveAsDialog(mainController.Storyboard, url, mainController, false);
						}
                        else
						{
							Helper.FlashDownloadSingleItem(url);
						}                           
                        break;
                    }

                case 1001: //Download Playlist
                    {
                        mainController.DownloadPlaylist(urlPlaylist, playlistTitle, flash);
                        break;
                    }

                case 1002: //View Playlist
                    {
                        mainController.ViewPlaylist(urlPlaylist);
                        break;
                    }          
            }
        }

        /// <summary>
        /// Chooses from lastKnowUrl's handlers: both ask the user, video only opens the save
        /// dialog, playlist only starts a playlist download, and neither does nothing.
        /// </summary>
        public void DownloadUrl()
        {
            PlaylistDownloadHandler handlerPlaylist = lastKnowUrl.GetPlaylistDownloader();
            VideoDownloadHandler handler = lastKnowUrl.GetHandlerByURL();

            if (handlerPlaylist != null && handler != null) //Ambiguous URL
            {
                DownloadAmbiguousUrl(lastKnowUrl, string.Empty, false);
            }
            else if (handler != null) //Only Video Resource
            {
                Helper.LaunchSaveAsDialog(mainController.Storyboard, lastKnowUrl, mainController);
            }
            else if (handlerPlaylist != null) //Only Playlist
            {
                string url = lastKnowUrl;

				// Same YouTube playlist rewrite as DownloadAmbiguousUrl, here applied to any
				// youtube.com URL.
				if (lastKnowUrl.Contains("youtube.com/"))
				{
					url = "https://www.youtube.com/playlist?list=" + StringHelper.JustAfter(lastKnowUrl, "list=").Trim();
				}

				mainController.DownloadPlaylist(url, string.Empty,false);
            }
        }

        /// <summary>
        /// Mirrors DownloadUrl with flash set: video only goes to FlashDownloadSingleItem and
        /// playlists are downloaded with flash true.
        /// </summary>
        public void FlashDownloadUrl()
        {
            PlaylistDownloadHandler handlerPlaylist = lastKnowUrl.GetPlaylistDownloader();
            VideoDownloadHandler handler = lastKnowUrl.GetHandlerByURL();

            if (handlerPlaylist != null && handler != null) //Ambiguous URL
            {
                DownloadAmbiguousUrl(lastKnowUrl, string.Empty, true);
            }
            else if (handler != null) //Only Video Resource
            {
				Helper.FlashDownloadSingleItem(lastKnowUrl);
			}
            else if (handlerPlaylist != null) //Only Playlist
            {
                string url = lastKnowUrl;

				if (lastKnowUrl.Contains("youtube.com/"))
				{
					url = "https://www.youtube.com/playlist?list=" + StringHelper.JustAfter(lastKnowUrl, "list=").Trim();
				}

				mainController.DownloadPlaylist(url, string.Empty, true);
            }
        }

		#endregion

		/// <summary>
		/// Uses lastKnowUrl, which can lag a navigation that just started until the poll or
		/// Navigated updates it.
		/// </summary>
		public void PlayUrl()
		{
            Helper.LaunchPlayerWindow(mainController.Storyboard, lastKnowUrl);
		}

		/// <summary>
		/// Called by the poll after lastKnowUrl is set to url, so both lookups test the same
		/// address; only buttons and download availability change, not HTML or preloads.
		/// </summary>
		private void OnUrlChange(string url)
        {
            mainController.ToggleNavigationButtons(false, false);

            VideoDownloadHandler handler = url.GetHandlerByURL();
            PlaylistDownloadHandler handlerPlaylist = lastKnowUrl.GetPlaylistDownloader();

            bool hasHandler = handler != null || handlerPlaylist != null;

            mainController.ToggleCanBrowserDownload(hasHandler);
        }
    }
}
