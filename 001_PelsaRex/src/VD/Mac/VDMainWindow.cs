/*
 * Gives the main window a hidden, transparent title bar and lets its content extend under the
 * title bar.
 */
namespace VD.Mac
{
    using AppKit;
    using System;

    public partial class VDMainWindow : NSWindowController
    {
        public VDMainWindow(IntPtr handle) : base(handle)
        {
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            this.Window.IsOpaque = false;
            this.Window.Title = "TelmeLin";
            this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            this.Window.TitlebarAppearsTransparent = true;

            this.Window.StyleMask = this.Window.StyleMask | NSWindowStyle.FullSizeContentView;
        }
    }
}
