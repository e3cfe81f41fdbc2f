using System;
using AppKit;
using Foundation;

namespace VD.Mac.CollectionViews.Download
{
    public partial class SimpleDownloadItem : NSView
    {
        /// <summary>
        /// Native-side constructor, used when AppKit hands back an existing instance of this view.
        /// </summary>
        public SimpleDownloadItem (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        /// <summary>
        /// Called when the view is unarchived from the nib.
        /// </summary>
        [Export ("initWithCoder:")]
        public SimpleDownloadItem (Foundation.NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
    }
}
