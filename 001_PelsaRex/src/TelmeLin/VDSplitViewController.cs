/*
 * A split view controller that, after the base handling of each subview resize, tells its
 * MainController through OnManualSplitViewResize; resizes before MainController is set reach only
 * the base class.
 */
using System;
using Foundation;
using AppKit;

namespace TelmeLin
{
    [Register("VDSplitViewController")]
    public class VDSplitViewController : NSSplitViewController
    {
        #region Public Properties
        /// <summary>
        /// Assigned from outside; while null, resizes are not forwarded.
        /// </summary>
        public VDMainController MainController { get; set; }
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public VDSplitViewController(IntPtr handle) : base(handle) { }

		// Call to load from the XIB/NIB file
		public VDSplitViewController() : base() { }
		#endregion

        public override void DidResizeSubviews(NSNotification notification)
        {
            base.DidResizeSubviews(notification);

            if (MainController == null)
            {
                return;
            }

            MainController.OnManualSplitViewResize();
        }
	}
}
