/*
 * Runs the integration settings page, which connects and disconnects YouTube, Facebook and Twitter
 * accounts and imports the user's YouTube lists as feeds. Connect commands open an auth window and
 * hand the returned URL to a helper; Twitter instead gets its token and secret here. Every connect
 * and disconnect ends in LoadSettings, which redraws the page from the tokens in the shared
 * settings. Import runs on a background task: DoYouTubeImport calls ImportMyPlaylist for each
 * checked list and ImportSubscriptions if that box is checked, and these add feeds to FeedsManager
 * on the main thread, save them and count them in importedFeedsCounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Feeds;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.YouTubeAPIv3;
using TelmeLin.Common;
using Helper = VD.Core.Helpers.YouTubeIntegrationHelper;

namespace VD.Mac
{
	public partial class SettingsIntegrationController : NSViewController
	{
		/// <summary>
		/// Shared settings instance; every command reads tokens from it and writes them back
		/// through Save.
		/// </summary>
		private ApplicationSettings settings = ApplicationSettings.Instance;
		/// <summary>
		/// Set only in ViewDidAppear, so CloseWindowCommand and GoBackCommand need the view to have
		/// appeared first.
		/// </summary>
		VDSettingsWindow myWindow;

		public SettingsIntegrationController (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidAppear()
		{
			myWindow = (View.Window.WindowController as VDSettingsWindow);

			base.ViewDidAppear();
		}

		public override void ViewDidLoad()
		{
			// Localize writes "Disconnected" into every status label, and LoadSettings then
			// overwrites it with the real state, so Localize must run first.
			SetupLayout();
			Localize();
			LoadAccountTypes();
			LoadSettings();
			base.ViewDidLoad();
		}

		partial void CloseWindowCommand(NSObject sender)
		{
			// Returns at once when there is no sender; every command handler in this class starts
			// with the same check.
			if(sender == null) return;
			myWindow.Window.Close();
		}

		partial void FacebookConnectCommand(NSObject sender)
		{
			if(sender == null) return;
			// An empty result leaves the settings unchanged and skips the refresh.
			var url = TelmeLin.Common.Helper.LaunchAuthWindow (Storyboard, WebAuthenticationType.Facebook, View.Window);
			if (!String.IsNullOrEmpty (url)) {
				FacebookIntegrationHelper.ProcessToken(url);
				LoadSettings();
			}
			// The settings window is brought to the front and entered modally again after the auth
			// window.
			View.Window.MakeKeyAndOrderFront(this);
			NSApplication.SharedApplication.RunModalForWindow (View.Window);
		}

		partial void FacebookDisconnectCommand(NSObject sender)
		{
			if(sender == null) return;
			// An empty token makes LoadSettings show Disconnected and disable the publish
			// checkbox.
			settings.FacebookAccessToken = string.Empty;
			settings.Save();
			LoadSettings();
		}

		partial void GoBackCommand(NSObject sender)
		{
			if(sender == null) return;
			myWindow.MainController.ForwardController = myWindow.IntegrationController;
			// The stored Y is the window's top edge minus 234; for example, Y 300 with height 400
			// gives 466.
			myWindow.WindowPosition = new CGPoint(myWindow.Window.Frame.X,myWindow.Window.Frame.Y+myWindow.Window.Frame.Height-234);
			myWindow.Window.ContentViewController = myWindow.MainController;
		}

		partial void ImportYouTubeCommand(NSObject sender)
		{
			if (sender == null) return;
			// With none of the four lists checked, an alert is shown and nothing runs.
			if (chkYouTubeUploads.State == NSCellStateValue.Off &&
				chkYouTubeFavorites.State == NSCellStateValue.Off &&
				chkYouTubeLikes.State == NSCellStateValue.Off &&
				chkYouTubeSubscriptions.State == NSCellStateValue.Off)
			{
				TelmeLin.Common.Helper.ShowAlert ("Please, select at least one of your YouTube's lists to import", NSAlertStyle.Critical, false);
				return;
			}
			// The button stays disabled while the task runs. The checkbox states are read here on
			// the main thread, because the background task must not touch AppKit controls.
			btnYouTubeImport.Enabled = false;
			var uploads = chkYouTubeUploads.State == NSCellStateValue.On;
			var favorites = chkYouTubeFavorites.State == NSCellStateValue.On;
			var likes = chkYouTubeLikes.State == NSCellStateValue.On;
			var subscriptions = chkYouTubeSubscriptions.State == NSCellStateValue.On;

			// The continuation runs whether or not the task threw, so the button is always enabled
			// again, on the main thread.
			Task.Factory.StartNew (() => {
				DoYouTubeImport (uploads, favorites, likes, subscriptions);
			}).ContinueWith (obj => InvokeOnMainThread (() => btnYouTubeImport.Enabled=true));
		}

		/// <summary>
		/// Runs on the background task, so every UI change is sent through InvokeOnMainThread.
		/// </summary>
		private void DoYouTubeImport (bool uploads, bool favorites, bool likes, bool subscriptions)
		{
			InvokeOnMainThread (() => 
				{
					progressImport.Hidden=false;
					progressImport.StartAnimation(this);
					lblImporting.StringValue = LocExtension.GetString("ImportingInProgress");
					lblImporting.Hidden=false;
				});

			// Reset for each run; the import methods below add to it.
			importedFeedsCounter=0;
			// An exception stops the remaining lists and shows ImportingFailed, while feeds
			// already added stay.
			try {
				if (uploads) {
					ImportMyPlaylist ("uploads");
				}
				if (favorites) {
					ImportMyPlaylist ("favorites");
				}
				if (likes) {
					ImportMyPlaylist ("likes");
				}
				if (subscriptions) {
					ImportSubscriptions ();
				}
			}
			catch {
				InvokeOnMainThread (() => {
					var message = LocExtension.GetString("ImportingFailed");
					progressImport.StopAnimation(this);
					progressImport.Hidden=true;
					lblImporting.StringValue = message;
					lblImporting.Hidden=false;
				});
				return;
			}

			InvokeOnMainThread (() => {
				// A count of 0 replaces the FeedsImported text with NoFeedChange.
				var txt = string.Format(LocExtension.GetString("FeedsImported"),importedFeedsCounter.ToString());
				if (importedFeedsCounter == 0) {
					txt = LocExtension.GetString("NoFeedChange");
				}
				progressImport.StopAnimation(this);
				progressImport.Hidden=true;
				lblImporting.StringValue = txt;
				lblImporting.Hidden=false;
			});			
		}

		/// <summary>
		/// Adds one feed per subscription whose URL is not already a feed URL.
		/// </summary>
		private void CreateFeedsFromSubscriptions (List<SubscriptionItem> subscriptions)
		{
			// default profile
			var defaultProfile = new ProfileGroup () {
				CaptionId = ConversionProfileManager.DEFAULT_PROFILE_ID,
				IsSelectable=true,
				Identity=ConversionProfileManager.DEFAULT_PROFILE_ID
			};
			// The default profile group is registered before any new feed refers to
			// DEFAULT_PROFILE_ID.
			ConversionProfileManager.Instance.FromProfileGroup (defaultProfile);
			var targetFolder = settings.DefaultDirectory;

			foreach (var subscription in subscriptions) { 		// create feeds for each subscription here
				string feedUrl = YouTubeAPIv3.GetPlayListUrl (subscription.snippet.resourceId.channelId);
				// An empty URL returns from the whole method, so later subscriptions are skipped
				// and the save below is not reached.
				if (string.IsNullOrEmpty (feedUrl)) {
					return;
				}
				// Only the part before "&pageToken=" is kept, so the same channel always gives the
				// same URL to compare.
				if (feedUrl.Contains ("&pageToken=")) {
					feedUrl = StringHelper.JustBefore (feedUrl, "&pageToken=");
				}
				// The duplicate check is an exact string match against stored feed URLs.
				var feed = FeedsManager.Instance.FeedDescriptions.FirstOrDefault (f => f.Url == feedUrl);
				if (feed == null) {
					// The count is taken now, and the feed is added on the main thread before the
					// save below runs.
					importedFeedsCounter++;
					InvokeOnMainThread(() => FeedsManager.Instance.FeedDescriptions.Add ( 
						new FeedDescription {
							Name = subscription.snippet.title,
							Location = new ResourceLocation(feedUrl),
							ConversionProfileIdentity = ConversionProfileManager.DEFAULT_PROFILE_ID,
							AutoDownload = false,
							AutoUpdate = true,
							DownloadSince = DateTime.Now, 
							DefaultLocation = targetFolder,
							FeedType = SubscriptionType.YouTubePlaylistByUser,
							ChannelThumbnail=subscription.snippet.thumbnails.medium.url,
							IsYouTubeAutoFeed=true
						}));				
				}
			} // end of subscriptions loop
			// A failed save is swallowed; feeds already added stay in memory.
			try {
				FeedsManager.Instance.Save ();
			}
			catch (Exception) {
				return;
			}
		}

		/// <summary>
		/// Shared by the playlist and subscription paths and read by DoYouTubeImport when the
		/// import finishes.
		/// </summary>
		int importedFeedsCounter=0;
		private void CreateFeedFromMyPlaylist (string playlistId, string title, string alias)
		{
			// default profile
			var defaultProfile = new ProfileGroup () {
				CaptionId = ConversionProfileManager.DEFAULT_PROFILE_ID,
				IsSelectable=true,
				Identity=ConversionProfileManager.DEFAULT_PROFILE_ID
			};
			ConversionProfileManager.Instance.FromProfileGroup (defaultProfile);
			var targetFolder = settings.DefaultDirectory;
			// The access token is part of the URL. The duplicate check leaves it out, so the same
			// playlist still matches its feed once the token is refreshed.
			var feedUrl = String.Format("https://www.googleapis.com/youtube/v3/playlistItems?part=snippet&playlistId={0}&maxResults=50&access_token={1}",playlistId,settings.GoogleAccessToken);
			if (!FeedsManager.FeedExists (feedUrl)) { // no such feed
				// Create feed here
				var newFeed = new FeedDescription () {
					Name = title,
					Location = new ResourceLocation(feedUrl),
					ConversionProfileIdentity = ConversionProfileManager.DEFAULT_PROFILE_ID,
					AutoDownload = false,
					AutoUpdate = true,
					DownloadSince = DateTime.Now, 
					DefaultLocation = targetFolder,
					FeedType = SubscriptionType.YouTubePlaylist
				};
				// The alias selects which "my feed" flag is set; an unknown alias gets the uploads
				// flag.
				switch (alias) {
				case "uploads":
					newFeed.IsYouTubeMyUploadsFeed=true;
					break;
				case "favorites":
					newFeed.IsYouTubeMyFavoritesFeed=true;
					break;
				case "likes":
					newFeed.IsYouTubeMyLikesFeed=true;
					break;
				default:
					newFeed.IsYouTubeMyUploadsFeed=true;
					break;
				}
				// The list is changed on the main thread, while Save below runs on the background
				// task.
				InvokeOnMainThread(() => {
					FeedsManager.Instance.FeedDescriptions.Add (newFeed);
				});
			}
			try {
				FeedsManager.Instance.Save ();
			}
			catch (Exception) {
				return;
			}
		}

		private void ImportMyPlaylist (string playlistAlias)
		{
			// Without a Google token, the method returns without counting anything.
			if (string.IsNullOrEmpty (settings.GoogleAccessToken)) {
				return;
			}
			// The token is read from settings only after RequestNewToken is called.
			Helper.RequestNewToken ();
			YouTubeAPIv3.AccessToken = settings.GoogleAccessToken;
			string uploadsId, favoritesId, likesId;
			uploadsId=favoritesId=likesId=string.Empty;
			// If fetching the playlist ids fails, nothing is created and the counter is unchanged.
			if (YouTubeAPIv3.GetMyPlaylists (settings.GoogleAccessToken, out uploadsId, out favoritesId, out likesId)) {
				// Any alias other than "favorites" or "likes" gets the uploads title and id.
				var title = "My Uploads";
				if (playlistAlias == "favorites") {
					title = "My Favorites";
				}
				else if (playlistAlias == "likes"){
					title = "My Likes";
				}
				var playlistId = uploadsId;
				if (playlistAlias == "favorites") {
					playlistId = favoritesId;
				}
				else if (playlistAlias == "likes") {
					playlistId = likesId;
				}
				CreateFeedFromMyPlaylist (playlistId, title, playlistAlias);
				// The count is raised after every call, whether or not a new feed was added.
				importedFeedsCounter++;
			}
		}

		private void ImportSubscriptions ()
		{
			if (string.IsNullOrEmpty (settings.GoogleAccessToken)) {
				return;
			}
			Helper.RequestNewToken ();
			YouTubeAPIv3.AccessToken = settings.GoogleAccessToken;
			var subscriptions = YouTubeAPIv3.GetMySubscriptions (settings.GoogleAccessToken);
			// A null subscription list creates no feeds.
			if (subscriptions != null) {
				CreateFeedsFromSubscriptions (subscriptions);
			} 
		}

		partial void TwitterConnectCommand(NSObject sender)
		{
			if(sender == null) return;
			var url = TelmeLin.Common.Helper.LaunchAuthWindow (Storyboard, WebAuthenticationType.Twitter , View.Window);
			if (!String.IsNullOrEmpty (url)) {
				// The token and secret are taken from the URL and saved directly.
				var helper = new TwitterIntegrationHelper(new HMACryptor());
				var secret = String.Empty;
				var token = helper.GetAccessToken(url, out secret );
				settings.TwitterAccessToken = token;
				settings.TwitterTokenSecret= secret ;
				settings.Save();
				LoadSettings();
			}
			View.Window.MakeKeyAndOrderFront(this);	
			NSApplication.SharedApplication.RunModalForWindow (View.Window);
		}

		partial void TwitterDisconnectCommand(NSObject sender)
		{
			if(sender == null) return;
			// Both values are cleared, so the page shows Twitter as disconnected.
			settings.TwitterAccessToken = string.Empty;
			settings.TwitterTokenSecret= string.Empty ;
			settings.Save();
			LoadSettings();
		}

		partial void YouTubeConnectCommand(NSObject sender)
		{
			if(sender == null) return;
			var url = TelmeLin.Common.Helper.LaunchAuthWindow (Storyboard, WebAuthenticationType.YouTube, View.Window);
			if (!String.IsNullOrEmpty (url)) {
				Helper.ProcessToken(url);
				LoadSettings();
			}
			View.Window.MakeKeyAndOrderFront(this);
			NSApplication.SharedApplication.RunModalForWindow (View.Window);
		}

		partial void YouTubeDisconnectCommand(NSObject sender)
		{
			if(sender == null) return;
			// Both the access and refresh tokens are cleared; LoadSettings then disables the
			// import controls.
			settings.GoogleAccessToken = string.Empty;
			settings.GoogleRefreshToken = string.Empty;
			settings.Save();
			LoadSettings();
		}
	}
}
