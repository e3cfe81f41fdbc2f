/*
 * Turns the bug report window into a fixed, title-less panel whose only way out is the form's own
 * buttons, and ends the application's modal session if the window closes anyway.
 */
using System;
using System.Linq;

using AppKit;
using Foundation;

namespace TelmeLin
{
    public partial class BugReportWindowController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public BugReportWindowController (IntPtr handle) : base (handle)
        {
        }

        #endregion

        #region Overrides

        public override void WindowDidLoad()
        {
            // Clearing these flags removes the minimize, resize and close controls.
            Window.StyleMask = Window.StyleMask & ~NSWindowStyle.Miniaturizable & ~NSWindowStyle.Resizable & ~NSWindowStyle.Closable;
            Window.Title = string.Empty;
            Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            Window.TitlebarAppearsTransparent = true;

            // Ensures the modal loop never outlives its window.
            Window.WillClose += (sender, e) =>
            {
                NSApplication.SharedApplication.StopModal();
            };

            base.WindowDidLoad();
        }

        #endregion
    }
}
