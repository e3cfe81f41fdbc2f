/*
 * Hosts a history row and reports mouse hover to its HistoryItemTableController through
 * SwitchMouseOver. The pointer counts as over the thumbnail when it is less than 68 points from
 * the row's left edge. Each time the tracking areas are updated, the tracking area is rebuilt for
 * the current bounds and the pointer position is checked at once, so hover state is right without
 * waiting for a mouse event. ParentController must be set before any mouse event or tracking
 * update arrives.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace VD.Mac.TableViews.History
{
	[Register("HistoryItemTable")]
	public class HistoryItemTable : NSView
	{

		#region Private Variables

		private NSTrackingArea trackingArea;

		#endregion

		#region Constructors

		public HistoryItemTable(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public HistoryItemTable(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		#endregion
		
		#region Computed Properties

		public HistoryItemTableController ParentController { get; set; }

		#endregion

		#region Override Methods

		/// <summary>
		/// The old area is removed before a new one is added, so areas do not build up each time
		/// the bounds change.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			if (trackingArea != null)
			{
				RemoveTrackingArea(trackingArea);
			}

			InitializeTrackingArea();

			base.UpdateTrackingAreas();

		}

		private void InitializeTrackingArea()
		{
			trackingArea = new NSTrackingArea(this.Bounds,
										  NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways,
										  this,
										  null);
			AddTrackingArea(trackingArea);

			// The bounds are converted to window coordinates to match the pointer location; for
			// example, a row starting at window X 20 with the pointer at X 80 gives 60, which is
			// over the thumbnail.
			var selfBounds = this.ConvertRectToView(Bounds, null);

			// Without a window the area is added, but the hover state is left unchanged.
			if (this.Window == null)
				return;
			var mouseLocation = this.Window.MouseLocationOutsideOfEventStream;
			if (selfBounds.Contains(mouseLocation))
			{
				var moX = mouseLocation.X - selfBounds.X;
				var isMouseOverThumbnail = moX < 68;
				ParentController.SwitchMouseOver(true, isMouseOverThumbnail);
			}
			else
			{
				ParentController.SwitchMouseOver(false, false);
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			this.WantsLayer = true;
		}

        public override void MouseEntered(NSEvent theEvent)
        {
            var isMouseOverThumbnail = IsMouseOverThumbnail(theEvent);
            ParentController.SwitchMouseOver(true, isMouseOverThumbnail);
			base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            ParentController.SwitchMouseOver(false, false);
			base.MouseExited(theEvent);
        }

        public override void MouseMoved(NSEvent theEvent)
        {
			var isMouseOverThumbnail = IsMouseOverThumbnail(theEvent);
			ParentController.SwitchMouseOver(true, isMouseOverThumbnail);
			base.MouseMoved(theEvent);
        }

		/// <summary>
		/// Applies the same 68-point rule to the event's location in the window.
		/// </summary>
		private bool IsMouseOverThumbnail(NSEvent theEvent)
		{
			var selfBounds = this.ConvertRectToView(Bounds, null);
			CGPoint mouseLocation = theEvent.LocationInWindow;
			var moX = mouseLocation.X - selfBounds.X;
			return moX<68;
		}

		#endregion
	}
}
