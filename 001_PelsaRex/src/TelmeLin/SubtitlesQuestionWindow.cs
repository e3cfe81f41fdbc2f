/*
 * Removes resizing, minimizing and the close button from the window and hides its empty title
 * behind a transparent title bar before the base WindowDidLoad runs, so the dialog cannot be
 * closed from its title bar.
 */
using System;
using Foundation;
using AppKit;

namespace TelmeLin
{
	public partial class SubtitlesQuestionWindow : NSWindowController
	{
        public override void WindowDidLoad()
        {
            //change inherited style
            this.Window.StyleMask = this.Window.StyleMask & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable & ~NSWindowStyle.Closable;
            this.Window.Title = String.Empty;
            this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            this.Window.TitlebarAppearsTransparent = true;
            
			base.WindowDidLoad();
        }


		#region Constructors

		// Called when created from unmanaged code
		public SubtitlesQuestionWindow(IntPtr handle) : base(handle)
		{
		}

		#endregion
	}
}
