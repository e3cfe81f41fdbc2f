/*
 * Root view of a folder item; it turns on layer backing when loaded from the nib, which
 * FinderFolderItemController relies on when it writes View.Layer.BackgroundColor for selection.
 */
using System;
using AppKit;
using Foundation;

namespace VD.Mac.CollectionViews.FinderFolders
{
    [Register ("FinderFolderItem")]
    public class FinderFolderItem : NSView
    {
        public override void AwakeFromNib()
        {
            WantsLayer = true;
            base.AwakeFromNib();
        }

        public FinderFolderItem (IntPtr handle) : base (handle)
		{
            Initialize ();
		}

		[Export ("initWithCoder:")]
		public FinderFolderItem (Foundation.NSCoder coder) : base (coder)
		{
            Initialize ();
		}

		void Initialize ()
		{
        }
    }
}
