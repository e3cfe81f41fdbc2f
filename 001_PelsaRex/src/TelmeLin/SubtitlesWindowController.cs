/*
 * Hosts the languages view. On load it keeps a reference to its content view controller as a
 * SubtitlesController and removes resizing, minimizing, closing and the visible title from the
 * window. SetData forwards a language list to that controller.
 */
using System;
using Foundation;
using AppKit;
using System.Collections.Generic;
using VD.Core.Localization;

namespace TelmeLin
{
	public partial class SubtitlesWindowController : NSWindowController
	{
        SubtitlesController parent = null;

        public void SetData(List<SupportedLanguage> languages)
        {
            // When the window has not loaded yet, or its content is not a SubtitlesController,
            // parent is null and the list is dropped without any error.
            if (parent != null)
            {
                parent.SetData(languages);
            }
        }

        public override void WindowDidLoad()
        {
            this.parent = this.ContentViewController as SubtitlesController;
            
            //change inherited style
            this.Window.StyleMask = this.Window.StyleMask & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable & ~NSWindowStyle.Closable;
            this.Window.Title = String.Empty;
            this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            this.Window.TitlebarAppearsTransparent = true;
            // The background is set to the standard control color so it blends with the
            // transparent title bar.
            this.Window.BackgroundColor = NSColor.Control;

            base.WindowDidLoad();
        }

        #region Constructors

        // Called when created from unmanaged code
        public SubtitlesWindowController(IntPtr handle) : base(handle)
		{
		}

		#endregion
	}
}
