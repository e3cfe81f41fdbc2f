using AppKit;
using Foundation;

namespace VD.Mac.SubclassedControls
{
    /// <summary>
    /// Split view delegate that tells the save-as controller whenever its subviews are resized.
    /// </summary>
    public class VDSplitViewDelegate : NSSplitViewDelegate
	{
		// Parent view controller
		public VDSaveAsController ParentController { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VD.Mac.SubclassedControls.VDSplitViewDelegate"/> class
		/// </summary>
		public VDSplitViewDelegate(VDSaveAsController parent)
		{
			ParentController = parent;
		}

		/// <summary>
		/// This method gets called when subviews are resized
		/// </summary>
		public override void DidResizeSubviews(NSNotification notification)
		{
			ParentController.FileSlitviewResized();
		}
	}
}
