/*
 * Sets up the About window as a fixed-size panel with no visible title. Both the user closing it
 * (WillClose) and a call to Close end the modal session it runs in with code 1001.
 */
using AppKit;
using Foundation;
using System;

namespace VD.Mac
{
	[Register ("AboutWindowController")]
	public class AboutWindowController : NSWindowController
	{
		public AboutWindowController (IntPtr handle) : base (handle)
		{
		}

		public override void WindowDidLoad ()
		{
			Window.StyleMask = Window.StyleMask & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable;
			Window.Title = string.Empty;
			Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			Window.TitlebarAppearsTransparent = true;
			Window.WillClose += (sender, e) => NSApplication.SharedApplication.StopModalWithCode(1001);

			base.WindowDidLoad ();
		}

		public override void Close ()
		{
			NSApplication.SharedApplication.StopModalWithCode (1001);
			base.Close ();
		}
	}
}
