/*
 * Presents one FinderFolderModel as a row with a name label, an icon and an expand image.
 * Selection is shown entirely through the Selected setter, which paints the layer background, the
 * text color and the expand image. ViewWillLayout reassigns Selected to itself so those colors
 * follow changes between light and dark appearance. Resize is called by the data source with the
 * collection view's width.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace VD.Mac.CollectionViews.FinderFolders
{
    [Register ("FinderFolderItemController")]
    public partial class FinderFolderItemController : NSCollectionViewItem
	{
        FinderFolderModel folder;

        [Export("Folder")]
        public FinderFolderModel Folder 
        { 
            get { return folder; }
            set { 
                WillChangeValue("Folder");
                folder = value;
                DidChangeValue("Folder");
            }
        }

        /// <summary>
        /// Reads and writes the root view's layer, which exists because FinderFolderItem turns on
        /// WantsLayer.
        /// </summary>
        public CGColor BackgroundColor
        {
            get { return View.Layer.BackgroundColor; }
            set { View.Layer.BackgroundColor = value; }
        }

        public NSColor ForegroundColor
        {
            get { return lblName.TextColor; }
            set { lblName.TextColor = value; }
        }

        public override void ViewWillLayout()
        {
            // The self-assignment reruns the setter to repaint for the current appearance.
            Selected = Selected;
            base.ViewWillLayout();
        }

        public void ResetFontColor()
        {
            // Text is 72% alpha white on dark appearance and 72% alpha black on light; the
            // unselected branch of Selected applies the same rule.
            ForegroundColor = TelmeLin.Common.Helper.IsViewInDarkMode(View) ? NSColor.White.ColorWithAlphaComponent(0.72f) : NSColor.Black.ColorWithAlphaComponent(0.72f);
        }

        public override bool Selected {
            get {
                return base.Selected;
            }
            set {
                base.Selected = value;
                if (value)
                {
                    BackgroundColor = NSColor.FromRgb(31, 118, 250).CGColor;
                    ForegroundColor = NSColor.White;
                    imgExpand.Image = NSImage.ImageNamed("play_white");
                }
                else
                {
                    BackgroundColor = NSColor.Clear.CGColor;
                    ForegroundColor =  TelmeLin.Common.Helper.IsViewInDarkMode(View) ? NSColor.White.ColorWithAlphaComponent(0.72f) : NSColor.Black.ColorWithAlphaComponent(0.72f);
                    imgExpand.Image = NSImage.ImageNamed("play_grey");
                }
            }
        }

        /// <summary>
        /// Example: w = 300 puts the expand image at X 285 and, with the label at X 40, makes the
        /// label 245 wide so that it ends where the image begins.
        /// </summary>
        public void Resize(nfloat w)
        {
            View.SetFrameSize(new CGSize(w, View.Frame.Height));
            imgExpand.SetFrameOrigin(new CGPoint(w - 15, imgExpand.Frame.Y));
            lblName.SetFrameSize(new CGSize(imgExpand.Frame.X - lblName.Frame.X, lblName.Frame.Height));
        }

        public FinderFolderItemController (IntPtr handle) : base (handle)
		{
            Initialize ();
		}

		[Export ("initWithCoder:")]
		public FinderFolderItemController (Foundation.NSCoder coder) : base (coder)
		{
            Initialize ();
		}

		public FinderFolderItemController () : base ("FinderFolderItem", NSBundle.MainBundle)
		{
            Initialize ();
		}

		void Initialize ()
		{
        }
        
		public new FinderFolderItem View {
			get {
				return (FinderFolderItem)base.View;
			}
		}
	}
}
