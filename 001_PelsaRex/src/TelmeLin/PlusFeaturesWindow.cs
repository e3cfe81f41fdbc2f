/*
 * Sets up the premium-feature window with no title text and without close, resize or minimize
 * controls. It passes the feature data through to its content controller, which SetData casts to
 * PlusFeaturesController.
 */
using System;
using Foundation;
using AppKit;
using VD.Core.Enums;

namespace TelmeLin
{
    [Register ("PlusFeaturesWindow")]
    public class PlusFeaturesWindow : NSWindowController
    {
        public void SetData(PlusFeatureWarnings feature, int? numberOfItems = null, VDMainController mainController = null)
        {
            (ContentViewController as PlusFeaturesController).SetData (feature, numberOfItems, mainController);
        }

        public override void WindowDidLoad ()
        {
            // Clears the closable, resizable and miniaturizable bits and keeps the other style
            // flags.
            Window.StyleMask = Window.StyleMask & ~NSWindowStyle.Closable & ~NSWindowStyle.Resizable & ~NSWindowStyle.Miniaturizable;
			Window.Title = string.Empty;
			Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			Window.TitlebarAppearsTransparent = true;
			base.WindowDidLoad ();
		}

        #region Constructors

        // Called when created from unmanaged code
        public PlusFeaturesWindow (IntPtr handle) : base (handle)
        {
        }

        #endregion

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
