/*
 * Button that shows the pointing-hand cursor while the pointer is over it and it is enabled, using
 * a tracking area added in AwakeFromNib that sends cursor-update events.
 */
using System;

using Foundation;
using AppKit;

namespace TelmeLin
{
	[Register("VDButtonCursor")]
	public class VDButtonCursor : NSButton
	{
		NSTrackingArea trackingArea;

		public VDButtonCursor (IntPtr handle) : base (handle) {}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			WantsLayer = true;

			trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.CursorUpdate | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(trackingArea);
		}

		public override void CursorUpdate(NSEvent theEvent)
		{
			base.CursorUpdate(theEvent);
			// When disabled, the cursor chosen by base.CursorUpdate stays.
			if (this.Enabled) {
                NSCursor.PointingHandCursor.Set();
			}
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
