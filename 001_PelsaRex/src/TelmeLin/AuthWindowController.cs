/*
 * Hosts AuthController in a window with no resizing, no minimizing and a hidden, transparent title
 * bar, and passes provider or share setup on to it. Closing the window calls StopModal, so a modal
 * session run on this window ends even when the user closes it before sign-in finishes.
 */
using Foundation;
using AppKit;
using VD.Core.Enums;

namespace TelmeLin
{
	[Register ("AuthWindowController")]
	public class AuthWindowController : NSWindowController
	{
		private AuthController controller;

		#region Constructors
		
		// Called when created from unmanaged code
		public AuthWindowController (System.IntPtr handle) : base (handle)
		{
		}
		
		#endregion

        public override void WindowDidLoad()
        {
			controller = ContentViewController as AuthController;
            // Clears only the Resizable and Miniaturizable bits and keeps every other style flag.
            Window.StyleMask = Window.StyleMask & ~(NSWindowStyle.Resizable) & ~(NSWindowStyle.Miniaturizable);
            Window.Title = string.Empty;
            Window.TitlebarAppearsTransparent = true;
            Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            Window.WillClose +=  (object sender, System.EventArgs e) =>
            {
                NSApplication.SharedApplication.StopModal();
            };
            base.WindowDidLoad();
        }

		public void SetFacebookPost (string url)
		{
			(ContentViewController as AuthController).SetFacebookPost (url);
		}

		public void SetProviderType (WebAuthenticationType providerType)
		{
			(ContentViewController as AuthController).SetProviderType (providerType);
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
