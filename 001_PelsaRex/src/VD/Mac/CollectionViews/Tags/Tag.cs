/*
 * Root view of a tag item; it turns on layer backing after loading from the nib, which
 * TagController needs when it writes View.Layer for the selection background.
 */
using System;
using AppKit;
using Foundation;

namespace VD.Mac.CollectionViews.Tags
{
    [Register ("Tag")]
    public class Tag : NSView
    {
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            WantsLayer = true;
        }

        public Tag (IntPtr handle) : base (handle)
		{
            Initialize ();
		}

		[Export ("initWithCoder:")]
		public Tag (Foundation.NSCoder coder) : base (coder)
		{
            Initialize ();
		}

		void Initialize ()
		{

        }
	}
}
