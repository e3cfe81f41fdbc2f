/*
 * Removes close, minimize and resize from the license window and hides its empty title over a
 * transparent titlebar, so the dialog can only be left through its own buttons.
 */
using System;

using Foundation;
using AppKit;

namespace TelmeLin
{
    public partial class LicenseWindowController : NSWindowController
    {

        public override void WindowDidLoad()
        {
            Window.StyleMask &= ~(NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable);
            Window.Title = string.Empty;
            Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            Window.TitlebarAppearsTransparent = true;
            base.WindowDidLoad();
        }

        public LicenseWindowController(IntPtr handle) : base(handle)
        {
        }


    }
}
