/*
 * Playlist counterpart of VDPlayerWindow with the same frame restore and save logic, kept in
 * separate LastPlaylistPlayer settings so each window remembers its own frame. Unlike
 * VDPlayerWindow, base.WindowDidLoad runs first, and the close handler passes true to
 * DisposePlayer. SetData forwards every argument, including the optional url list, to
 * VDPlaylistPlayerController.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Collections.Generic;
using TelmeLin;
using VD.Core.Settings;

namespace VD.Mac
{
	[Register("VDPlaylistPlayerWindow")]
	public class VDPlaylistPlayerWindow : NSWindowController
	{
		ApplicationSettings settings = ApplicationSettings.Instance;

		public VDPlaylistPlayerWindow (IntPtr handle) : base (handle)
		{
		}

		VDPlaylistPlayerController Controller
		{
			get
			{
				return this.ContentViewController as VDPlaylistPlayerController;
			}
		}

		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();
			this.Window.IsOpaque = false;
			this.Window.Title = "Video player";
			this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			this.Window.TitlebarAppearsTransparent = true;
			this.Window.StyleMask |= NSWindowStyle.FullSizeContentView;

			var w = settings.LastPlaylistPlayerWidth;
			var h = settings.LastPlaylistPlayerHeight;
			// A value below 1 means no saved position, and the window is centred on the main
			// screen using its current size rather than the saved one.
			var l = settings.LastPlaylistPlayerPosLeft < 1 ? (NSScreen.MainScreen.Frame.Width / 2 - this.Window.Frame.Width / 2) : settings.LastPlaylistPlayerPosLeft;
			var t = settings.LastPlaylistPlayerPosTop < 1 ? (NSScreen.MainScreen.Frame.Height / 2 - this.Window.Frame.Height / 2) : settings.LastPlaylistPlayerPosTop;

			var r = new CGRect (l, t, w, h);
			this.Window.SetFrame (r, true);
			// Every resize and move is saved at once, not only on close.
			this.Window.DidResize += (sender, e) => {
				settings.LastPlaylistPlayerHeight = Window.Frame.Height;
				settings.LastPlaylistPlayerWidth = Window.Frame.Width;
				settings.Save();
			};
			this.Window.DidMove += (sender, e) => {
				settings.LastPlaylistPlayerPosLeft = Window.Frame.X;
				settings.LastPlaylistPlayerPosTop = Window.Frame.Y;
				settings.Save();
			};
			this.Window.WillClose += (sender, e) => {
				Controller.DisposePlayer(true);
			};
		}

		public void SetData(string playlistUrl, string title, string source, NSImage icon, VDMainController mainController, List<string> urls = null)
		{
			// Needs the content view controller to be a VDPlaylistPlayerController; urls stays
			// null when the caller omits it.
			Controller.SetData (playlistUrl, title, source,  icon, mainController, urls);
		}
	}
}
