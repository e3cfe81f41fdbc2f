/*
 * Hosts the browser-auth question in a window that cannot be resized, minimized or closed from its
 * title bar, and relays WebSiteTitle to the content controller. A title set before WindowDidLoad
 * is kept in the field and applied there. One set afterwards goes straight to the controller.
 */
using System;
using AppKit;
using Foundation;
using TelmeLin.Common;

namespace VD.Mac
{
	[Register("BrowserAuthQuestionWindow")]
	public class BrowserAuthQuestionWindow : NSWindowController
	{
		BrowserAuthQuestionController controller;

		public BrowserAuthQuestionWindow (IntPtr handle) : base (handle)
		{
		}

		public override void WindowDidLoad ()
		{
			controller = this.ContentViewController as BrowserAuthQuestionController;
			Window.StyleMask = (Window.StyleMask & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable & ~NSWindowStyle.Closable);
			Window.Title = string.Empty;
			Window.TitlebarAppearsTransparent = true;
			Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			Window.StyleMask |= NSWindowStyle.FullSizeContentView;

			// An empty title is not forwarded, leaving the question label as the view loaded it.
			if (!string.IsNullOrEmpty (websiteTitle)) {
				controller.WebSiteTitle = websiteTitle;
			}
			base.WindowDidLoad ();
		}

		private string websiteTitle = string.Empty;
		public string WebSiteTitle
		{
			get
			{
				return websiteTitle;
			}

			set
			{
				websiteTitle = value;
				if (controller != null) {
					controller.WebSiteTitle = websiteTitle;
				}
			}
		}
	}
}
