/*
 * Hosts the PlayerController in a fixed-size player window and passes the video URL on to it.
 * WindowDidLoad must run before SetData because it captures the content controller; until then
 * SetData does nothing. Closing the window blanks the web view and ends the modal session.
 */
using System;

using Foundation;
using AppKit;
using VD.Core;
using CoreGraphics;

namespace TelmeLin
{
    [Register ("PlayerWindowController")]
    public class PlayerWindowController : NSWindowController
    {
        PlayerController playerController;

        public override void WindowDidLoad ()
		{
			playerController = Window.ContentViewController as PlayerController;
			Window.WillClose += delegate {
				playerController.CleanUrl ();
				NSApplication.SharedApplication.StopModal ();
			};
			// Clears only the resizable and miniaturizable bits and keeps the other style flags.
			Window.StyleMask = Window.StyleMask & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable;
			Window.Title = "Loading video...";
			CGPoint p = new CGPoint (Window.Frame.Left, Window.Frame.Top);
			CGSize s = new CGSize (Window.Frame.Width, Window.Frame.Height);
			s.Width = 800;
			// A width of 800 gives a height of 800 × 0.64 − 35 = 477.
			s.Height = s.Width * 0.64f - 35;
			CGRect r = new CGRect (p, s);
			Window.SetFrame (r, true, true);
			base.WindowDidLoad ();
		}

		public void SetData(string url){
			if(playerController != null)
				playerController.SetData(url);
		}

        #region Constructors

        // Called when created from unmanaged code
        public PlayerWindowController (IntPtr handle) : base (handle)
        {
        }

        #endregion

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
