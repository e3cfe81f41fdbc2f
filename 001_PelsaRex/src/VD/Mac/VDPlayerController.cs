/*
 * Resolves a video page URL into a playable stream and plays it in an AVPlayerView. Assigning
 * VideoPageUrl runs ResolveURL on a background task, which fills resolvedHandler, resourceInfo and
 * resolved. The continuation then runs LoadInfo on the main thread, which fills the top bar and
 * calls SetPlayerUrl. SetPlayerUrl picks a stream and checks its duration off the main thread,
 * then builds the AVPlayer back on the main thread. DisposePlayer, called by the window on close,
 * sets windowDisposed so that a late result creates no player.
 */
using AppKit;
using AVFoundation;
using AVKit;
using CoreGraphics;
using Foundation;
using System;
using System.Linq;
using System.Threading.Tasks;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using VD.Core.TalviNia;
using TelmeLin;
using TelmeLin.Common;

namespace VD.Mac
{
	[Register("VDPlayerController")]
	public class VDPlayerController : NSViewController
	{
		public VDPlayerController (IntPtr handle) : base (handle)
		{
		}

		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSTextField lblSource { get; set; }

		[Outlet]
		NSImageView imgSiteIcon { get; set; }

		[Outlet]
		NSBox boxTopBar { get; set; }		

		[Outlet]
		NSBox boxLoading { get; set; }

		[Outlet]
		NSBox boxPlayer { get; set; }

		[Outlet]
		NSTextField lblLoading { get; set; }

		[Outlet]
		AVPlayerView playerView { get; set; }

		[Outlet]
		NSProgressIndicator progressLoading { get; set; }

		string videoPageUrl;

		VideoDownloadHandler resolvedHandler;
		/// <summary>
		/// Written by ResolveURL on the worker thread and read by LoadInfo on the main thread after
		/// the task ends; false means no usable info.
		/// </summary>
		bool resolved = false;

		InitialResourceInfo resourceInfo;

		AVPlayer videoPlayer;

		/// <summary>
		/// Set once the window closes; checked before a player is created.
		/// </summary>
		bool windowDisposed = false;

		public string VideoPageUrl
		{
			get
			{
				return videoPageUrl;
			}

			// Each assignment starts a new resolve, even for the same URL.
			set
			{
				videoPageUrl = value;
				StartResolving();
			}
		}

		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
		}

		[Action("Cancel_Command:")]
		private void Cancel_Command(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			View.Window.Close();
		}		

		public override void ViewDidLoad ()
		{
			VDTextBox tbTitle = lblTitle as VDTextBox;
			if (tbTitle != null)
			{
				tbTitle.AllowDrag = true;
			}
			VDTextBox tbSource = lblSource as VDTextBox;
			if (tbSource != null)
			{
				tbSource.AllowDrag = true;
			}

			boxTopBar.AlphaValue = 0.75f;
			lblLoading.StringValue = LocExtension.GetString ("WaitFetchingInfo");
			btnCancel.Title = LocExtension.GetString ("Cancel");

			progressLoading.StartAnimation (this);
			base.ViewDidLoad ();
		}

		public override void KeyDown(NSEvent theEvent)
		{
			// Command-W closes the window, which also disposes the player through the window
			// controller's WillClose handler.
			if (theEvent.ModifierFlags.HasFlag (NSEventModifierMask.CommandKeyMask) &&
				theEvent.CharactersIgnoringModifiers == "w"
				&& View.Window != null)
			{
				View.Window.Close ();
				return;
			}
			base.KeyDown (theEvent);
		}

		private void StartResolving()
		{
			// ContinueWith without options runs however ResolveURL ends, including by exception,
			// so LoadInfo still runs and sees resolved as false if resolving threw.
			Task.Factory.StartNew (ResolveURL)
				.ContinueWith ((obj) => InvokeOnMainThread (LoadInfo));
		}

		private void LoadInfo()
		{
			// Every failed resolve step lands here, and the player is replaced by a message and a
			// Close caption.
			if (resourceInfo == null || !resolved)
			{
				boxPlayer.Hidden = true;
				boxTopBar.Hidden = true;
				progressLoading.Hidden = true;
				lblLoading.StringValue = LocExtension.GetString ("UnableToObtainInitialInfo");
				btnCancel.Title = LocExtension.GetString ("CloseButton");
				lblLoading.Hidden = false;
				return;
			}
			string title = resourceInfo.Title;
			// Titles over 70 characters are cut to 68 plus an ellipsis, e.g. a 100-character title
			// shows as 71 characters.
			if (title.Length > 70)
			{
				title = title.Substring (0, 68) + "...";
			}
			lblTitle.StringValue = title;
			// Shows the mapped URL's site name, falls back to the handler's Name, and stays empty
			// without a handler.
			lblSource.StringValue = resolvedHandler == null ? string.Empty : 
				(string.IsNullOrEmpty(resourceInfo.MappedUrl.SiteName)) ? resolvedHandler.Name : resourceInfo.MappedUrl.SiteName;
			imgSiteIcon.Image = Helper.GetImageFromUrl (
				new TalviNiaAPI().GetWebsiteIconUrl (videoPageUrl, LogoSize.small));
			imgSiteIcon.ImageScaling = NSImageScale.AxesIndependently;

			SetPlayerUrl ();
		}

		private void SetPlayerUrl()
		{

			Task.Run (() => {

				NSUrl url = null;
				// Prefers mirrors that carry both audio and video, highest VideoStreamQuality
				// first; if there are none, the mapped page URL itself is tried.
				ResourceLocation location = resourceInfo.Mirrors.Where (m => !m.AudioOnly && !m.VideoOnly)
					.OrderByDescending (m => m.VideoStreamQuality).FirstOrDefault ();
				if (location == null)
				{
					location = resourceInfo.MappedUrl;
				}
				url = Helper.NSUrlFromUrlString (location.URL);
				if (url == null)
				{
					InvokeOnMainThread (() => {
						boxPlayer.Hidden = true;
						boxTopBar.Hidden = true;
						boxLoading.Hidden = false;
						progressLoading.Hidden = true;
						lblLoading.StringValue = "This video can be played on YouTube only.";
						btnCancel.Title = LocExtension.GetString ("CloseButton");
						lblLoading.Hidden = false;
					});
					return;
				}

				var asset = AVAsset.FromUrl (url);
				// Duration in whole seconds, e.g. Value 900 at TimeScale 1000 is 0.9 s and
				// truncates to 0. Streams under one second, or with no known duration, therefore
				// get the message instead of playing.
				if ((int)((float)asset.Duration.Value / (float)asset.Duration.TimeScale) == 0)
				{
					InvokeOnMainThread (() => {
						boxPlayer.Hidden = true;
						boxTopBar.Hidden = true;
						boxLoading.Hidden = false;
						progressLoading.Hidden = true;
						lblLoading.StringValue = "This video can be played on YouTube only.";
						btnCancel.Title = LocExtension.GetString ("CloseButton");
						lblLoading.Hidden = false;
					});
					return;
				}

				InvokeOnMainThread (() => {
					// Skips creating the player if the window closed while the asset was being
					// checked.
					if (!windowDisposed)
					{
						boxLoading.Hidden = true;
						boxPlayer.Hidden = false;
						boxTopBar.Hidden = false;
						videoPlayer = new AVPlayer (url);
						playerView.VideoGravity = AVLayerVideoGravity.ResizeAspectFill.ToString ();
						playerView.Player = videoPlayer;
						videoPlayer.ExternalPlaybackVideoGravity = AVLayerVideoGravity.ResizeAspectFill;
						videoPlayer.Play();
					}
				});
			});

		}

		private void ResolveURL()
		{
			// Cleared first so that every early return below leaves the controller in the failed
			// state.
			resolved = false;
			if (string.IsNullOrEmpty (VideoPageUrl))
			{
				return;
			}
			resolvedHandler = VideoDownloadExtension.GetHandlerByURL (VideoPageUrl);
			if (resolvedHandler == null)
			{
				return;
			}
			BaseResolver br = (BaseResolver)Activator.CreateInstance (resolvedHandler.Type);
			if (br == null)
			{
				return;
			}
			InitialResourceInfo i = br.GetInitialResourceInfo (new ResourceLocation (VideoPageUrl), false, false);
			// Info without a MappedUrl counts as a failure, since LoadInfo and SetPlayerUrl both
			// read it.
			if (i == null || i.MappedUrl == null)
			{
				return;
			}
			resourceInfo = i;
			resolved = true;
		}

		public void DisposePlayer()
		{
			windowDisposed = true;
			if (videoPlayer != null)
			{
				// Pause errors are ignored so that the player is still disposed.
				try
				{
					videoPlayer.Pause();
				} catch (Exception)
				{
					// ignore
				}
				finally
				{
					videoPlayer.Dispose ();
				}
			}
		}
	}
}
