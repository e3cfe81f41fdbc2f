/*
 * Text field without a focus ring that can double as a window drag handle and exposes focus, text,
 * Enter and Esc events. With AllowDrag set, a press runs its own tracking loop: moving 5 points or
 * more drags the window, while a release before that hands the click to the normal field
 * behaviour. Command shortcuts for edit actions are sent to the first responder, and Enter and Esc
 * are reported while the field is being edited.
 */
using System;

using Foundation;
using AppKit;
using VD.Mac.Common;

namespace TelmeLin
{
	[Register("VDTextBox")]
	public class VDTextBox : NSTextField
	{
		public VDTextBox (IntPtr handle) : base (handle) {}
        

		public override void AwakeFromNib()
        {
			base.AwakeFromNib();
			this.FocusRingType = NSFocusRingType.None;
        }

        public bool AllowDrag { get; set; }
		
		public override void MouseDown(NSEvent theEvent)
		{
			if (!AllowDrag) {
				base.MouseDown(theEvent);
				return;
			}

			var	startingPoint = theEvent.LocationInWindow;
			var shouldCallSuper = false;

			// Tracks only left-button release and drag, in the event-tracking run-loop mode with a
			// timeout of 86400 seconds; the loop ends once stop is set.
			Superview.Window.TrackEventsMatching((NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged), 86400.0, NSRunLoop.NSRunLoopEventTracking, (NSEvent evt, ref bool stop) => {
				switch (evt.Type) {
				case NSEventType.LeftMouseDragged:
					var currentPoint = evt.LocationInWindow;

					// The threshold is 5 points on either axis: from (10, 10), a drag to (14, 16)
					// moves 6 vertically and starts a window drag, while (14, 14) keeps tracking.
					if (Math.Abs(currentPoint.X - startingPoint.X) >= 5 || Math.Abs(currentPoint.Y - startingPoint.Y) >= 5) {
						stop = true;
						Superview.Window.PerformWindowDrag(evt);
						break;
					}
					break;

				case NSEventType.LeftMouseUp:
					shouldCallSuper = true;
					// The release is put back on the event queue, behind pending events, and
					// shouldCallSuper is set, so base.MouseDown below runs with the release still
					// pending.
					NSApplication.SharedApplication.PostEvent(evt, false);
					stop = true;
					break;

				default:
					stop = false;
					break;
				};
			});

			// After a window drag, shouldCallSuper stays false, so the field gets no click.
			if (shouldCallSuper)
				base.MouseDown(theEvent);
        }

		public override bool PerformKeyEquivalent(NSEvent theEvent) {
			if (theEvent.Type == NSEventType.KeyDown) {
				if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) {
					switch (theEvent.CharactersIgnoringModifiers.ToLower()) {
						case "x":
							if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("cut:"), null, this)) return true;
							break;
						case "c":
							if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("copy:"), null, this)) return true;
							break;
						case "v":
							if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("paste:"), null, this)) return true;
							break;
						case "z":
							if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector(theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask) ? "redo:" : "undo:"), null, this)) return true;
							break;
						case "a":
							if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("selectAll:"), null, this)) return true;
							break;
						default:
							// Other Command shortcuts return false without consulting base.
							return false;
					}
				}
				else if (CurrentEditor != null)
				{
					// Reached only without Command and while a field editor is attached; Enter and
					// Esc are reported but not consumed, since control still falls through to
					// base.
					if (theEvent.KeyCode == 36)
						EnterPressed?.Invoke(this, new EventArgs());
					else if (theEvent.KeyCode == 53)
						EscPressed?.Invoke(this, new EventArgs());

				}
			}

			return base.PerformKeyEquivalent(theEvent);
		}

		public override bool BecomeFirstResponder()
		{
			// Base runs first, and Focused is raised whatever it returns.
			var ret = base.BecomeFirstResponder();
			Focused?.Invoke(this, new EventArgs());
			return ret;
		}

		public override void DidChange(NSNotification notification)
		{
			base.DidChange(notification);
			TextChanged?.Invoke(this, new EventArgs());
		}

		public override void DidEndEditing(NSNotification notification)
		{
			base.DidEndEditing(notification);
			// Unlike VDSearchBox, ending editing raises only LostFocus.
			LostFocus?.Invoke(this, new EventArgs());
		}

		public event EventHandler Focused;
        public event EventHandler LostFocus;
        public event EventHandler TextChanged;
        public event EventHandler EscPressed;
        public event EventHandler EnterPressed;
	}
}
