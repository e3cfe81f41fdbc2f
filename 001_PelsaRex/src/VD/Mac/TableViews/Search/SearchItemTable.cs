/*
 * Reports hover state for a search-result row to its SearchItemTableController through
 * SwitchMouseOver, including whether the pointer is within 68 points of the row's left edge, which
 * is counted as over the thumbnail. The tracking area is rebuilt each time AppKit updates tracking
 * areas, and the hover state is then set from the current pointer position. ParentController must
 * be set before mouse events arrive or a windowed tracking update runs.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace VD.Mac.TableViews.Search
{
	[Register("SearchItemTable")]
	public class SearchItemTable : NSView
	{
		NSTrackingArea trackingArea;
		public SearchItemTableController ParentController
		{
			get;
			set;
		}
		
		public override void UpdateTrackingAreas()
		{
			// The old area is removed before a new one is added, so areas don't pile up on
			// repeated updates.
			if (trackingArea != null)
				RemoveTrackingArea(trackingArea);
			
			InitializeTrackingArea();
			base.UpdateTrackingAreas();
		}

		void InitializeTrackingArea()
		{
			// InVisibleRect makes the area follow the visible rect whatever Bounds says, and
			// ActiveAlways delivers events even when the app is inactive.
			trackingArea = new NSTrackingArea(Bounds, (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect), this, null);
			AddTrackingArea(trackingArea);
			// Bounds are converted to window coordinates to match
			// MouseLocationOutsideOfEventStream. The check is needed because no MouseEntered
			// arrives when the pointer is already inside a new area.
			CGRect thumbnailRect = this.ConvertRectToView(this.Bounds, null);
			if (Window == null)
				return;
			CGPoint mouseLocation = Window.MouseLocationOutsideOfEventStream;
			
			if (thumbnailRect.Contains(mouseLocation))
			{
				// With the row at window x 10 and the pointer at x 50, the offset 40 is below 68,
				// so it counts as over the thumbnail.
				bool overThumbnail = (mouseLocation.X - thumbnailRect.X) < 68;
				ParentController.SwitchMouseOver(true, overThumbnail);
			}
			else
			{
				ParentController.SwitchMouseOver(false, false);
			}
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			ParentController.SwitchMouseOver(true, IsMouseOverThumbnail(theEvent));
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			ParentController.SwitchMouseOver(false, false);
			base.MouseExited(theEvent);
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			ParentController.SwitchMouseOver(true, IsMouseOverThumbnail(theEvent));
			base.MouseMoved(theEvent);
		}

		bool IsMouseOverThumbnail(NSEvent theEvent)
		{
			CGRect thumbnailRect = this.ConvertRectToView(this.Bounds, null);
			// LocationInWindow and the converted rect are both in window coordinates, so the
			// offset is measured from the row's left edge.
			return (theEvent.LocationInWindow.X - thumbnailRect.X) < 68;
		}
		
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			WantsLayer = true;
		}
		// Called when created from unmanaged code
		public SearchItemTable (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SearchItemTable (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}
	}
}
