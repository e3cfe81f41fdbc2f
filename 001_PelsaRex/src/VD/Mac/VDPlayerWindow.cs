/*
 * Window for the single-video player. It restores its last saved frame from ApplicationSettings,
 * saves size and position back on every resize and move, and disposes the controller's player when
 * it closes. SetData hands the page URL to the content controller, which starts resolving at once.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using TelmeLin;
using VD.Core.Settings;

namespace VD.Mac
{
	[Register("VDPlayerWindow")]
	public class VDPlayerWindow : NSWindowController
	{
		ApplicationSettings settings = ApplicationSettings.Instance;

		public VDPlayerWindow (IntPtr handle) : base (handle)
		{
		}

		VDPlayerController Controller
		{
			get
			{
				return this.ContentViewController as VDPlayerController;
			}
		}

		public override void WindowDidLoad ()
		{
			this.Window.IsOpaque = false;
			this.Window.Title = "Video player";
			this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			this.Window.TitlebarAppearsTransparent = true;
			this.Window.StyleMask |= NSWindowStyle.FullSizeContentView;
		
			var w = settings.LastPlayerWidth;
			var h = settings.LastPlayerHeight;
			// A saved left or top below 1 counts as unset and centres the window on that axis from
			// its current frame, e.g. a 1440-wide screen and an 800-wide window give left 320.
			var l = settings.LastPlayerPosLeft < 1 ? (NSScreen.MainScreen.Frame.Width / 2 - this.Window.Frame.Width / 2) : settings.LastPlayerPosLeft;
			var t = settings.LastPlayerPosTop < 1 ? (NSScreen.MainScreen.Frame.Height / 2 - this.Window.Frame.Height / 2) : settings.LastPlayerPosTop;
		
			var r = new CGRect (l, t, w, h);
			this.Window.SetFrame (r, true);
			this.Window.DidResize += (sender, e) => {
				settings.LastPlayerHeight = Window.Frame.Height;
				settings.LastPlayerWidth = Window.Frame.Width;
				settings.Save();
			};
			this.Window.DidMove += (sender, e) => {
				settings.LastPlayerPosLeft = Window.Frame.X;
				settings.LastPlayerPosTop = Window.Frame.Y;
				settings.Save();
			};
			this.Window.WillClose += (sender, e) => {
				Controller.DisposePlayer();
			};
			base.WindowDidLoad ();
		}

		public void SetData(string videoPageUrl)
		{
			// Needs the content view controller to be a VDPlayerController.
			Controller.VideoPageUrl = videoPageUrl;
		}
	}
}
