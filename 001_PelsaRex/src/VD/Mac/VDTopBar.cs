/*
 * Box used as a top bar that paints a gradient, with its colours chosen by dark mode, and lets the
 * window be dragged from it. MouseDown runs its own tracking loop. A release posts the event back
 * and lets the base handle the click, while a drag past a small threshold hands the event to
 * PerformWindowDrag.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using TelmeLin;
using TelmeLin.Common;

namespace VD.Mac
{
	[Register("VDTopBar")]
	public class VDTopBar : NSBox
	{
		public VDTopBar ()
		{
		}

		public VDTopBar (IntPtr handle) : base (handle)
		{
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			base.DrawRect (dirtyRect);

			string startColor = Helper.IsInDarkMode ? "#3d3d3d" : "#d2d1d2";
			string endColor = Helper.IsInDarkMode ? "#4b4b4b" : "#edeced";

			var sc = Helper.GetNSColorFromHexstring (startColor);
			var ec = Helper.GetNSColorFromHexstring (endColor);
			var gradient = new NSGradient (sc, ec);
			// Painted over whatever the base drew, at a 90-degree angle, within the dirty rect
			// only.
			gradient.DrawInRect (dirtyRect, 90);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			CGPoint startingPoint = theEvent.LocationInWindow;
			bool shouldCallSuper = false;
			Window.TrackEventsMatching (NSEventMask.LeftMouseDragged | NSEventMask.LeftMouseUp, 86400, NSRunLoop.NSRunLoopEventTracking, (NSEvent evt, ref bool stop) => {
				switch (evt.Type)
				{
				case NSEventType.LeftMouseUp:
					shouldCallSuper = true;
					// Posting the event back returns the consumed mouse-up to the event queue.
					NSApplication.SharedApplication.PostEvent (evt, false);
					stop = true;
					break;
				case NSEventType.LeftMouseDragged:
					CGPoint newPoint = evt.LocationInWindow;
					// Moves under 5 points on both axes are ignored, e.g. an offset of (3, 4)
					// keeps tracking while (6, 0) starts a window drag.
					if (Math.Abs (newPoint.X - startingPoint.X) < 5.0 && Math.Abs (newPoint.Y - startingPoint.Y) < 5)
					{
						break;
					}
					stop = true;
					Superview.Window.PerformWindowDrag (evt);
					break;
				default:
					shouldCallSuper = true;
					NSApplication.SharedApplication.PostEvent (evt, false);
					stop = true;
					break;
				}
			});
			if (shouldCallSuper)
			{
				base.MouseDown (theEvent);
			}
		}
	}
}
