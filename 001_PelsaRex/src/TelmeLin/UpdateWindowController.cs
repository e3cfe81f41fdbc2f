/*
 * Hosts the update download view. On load it removes resizing, minimizing, closing and the visible
 * title from the window. SetData passes a URL to the content controller, which starts the download
 * at once.
 */
using System;
using Foundation;
using AppKit;

namespace TelmeLin
{
	public partial class UpdateWindowController : NSWindowController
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


        public void SetData(string downloadUrl)
        {
            var content = this.ContentViewController as UpdateController;

            // The content must be an UpdateController, because the `as` cast yields null for
            // anything else. Calling this starts the URL lookup and download immediately.
            content.SetData(downloadUrl);            
        }

        #region Constructors

        // Called when created from unmanaged code
        public UpdateWindowController(IntPtr handle) : base(handle)
		{
		}
		#endregion
	}
}
