/*
 * Hosts the post composer. On load it keeps its content view controller, stops the application's
 * modal session whenever the window closes and removes resizing, minimizing, closing and the
 * visible title. SetData passes the video URL and playlist flag through to that controller.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using VD.Core.Localization;

namespace TelmeLin
{
	public partial class TwitterPostWindowController : NSWindowController
	{
        TwitterPostController parent = null;

        public void SetData(string videoUrl, bool isPlaylist)
        {
            // This must be called after WindowDidLoad has set parent and the content is a
            // TwitterPostController.
            this.parent.SetData(videoUrl, isPlaylist);
        }

        public override void WindowDidLoad()
        {
            this.parent = this.ContentViewController as TwitterPostController;

            //stop the modal session when the window closes
            this.Window.WillClose += (sender, e) => {
                // Closing the window this way makes the modal run return the plain stop response
                // instead of one of the DialogResult codes.
                NSApplication.SharedApplication.StopModal();
            };

            //change inherited style
            this.Window.StyleMask = this.Window.StyleMask & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable & ~NSWindowStyle.Closable;
            this.Window.Title = String.Empty;
            this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            this.Window.TitlebarAppearsTransparent = true;
            
            base.WindowDidLoad();
        }

        #region Constructors

        // Called when created from unmanaged code
        public TwitterPostWindowController(IntPtr handle) : base(handle)
        {
        }

        #endregion
    }
}
