/*
 * An NSBox that accepts the click that activates its window and consumes mouse down, move and
 * enter events, because its empty overrides never call the base handlers.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace TelmeLin
{
	[Register("VDSearchSitesBox")]
    public class VDSearchSitesBox : NSBox
	{
		public VDSearchSitesBox(IntPtr handle) : base(handle) { }

		public VDSearchSitesBox() { }

		public override bool AcceptsFirstMouse(NSEvent theEvent)
		{
			return true;
		}

		public override void MouseDown(NSEvent theEvent)
		{
		}

		public override void MouseMoved(NSEvent theEvent)
		{
		}

		public override void MouseEntered(NSEvent theEvent)
		{
		}
	}
}
