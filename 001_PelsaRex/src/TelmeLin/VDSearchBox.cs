/*
 * Search field without a focus ring that turns its AppKit callbacks into .NET events for its
 * owner. Mouse presses report whether they landed on the cancel button. Key releases and focus
 * changes raise EscPressed, EnterPressed or Focused, and editing notifications raise TextChanged
 * and LostFocus. Command shortcuts for cut, copy, paste, undo, redo and select all are sent as
 * standard edit actions.
 */
using System;
using AppKit;
using VD.Mac.Common;
using Foundation;

namespace TelmeLin
{
    [Register("VDSearchBox")]
    public class VDSearchBox : NSSearchField
    {
        public VDSearchBox(IntPtr handle) : base(handle) {
            this.WantsLayer = true;
            this.FocusRingType = NSFocusRingType.None;
        }

        public override void MouseDown(NSEvent theEvent) {
            base.MouseDown(theEvent);
            // The cancel button's rect is converted to window coordinates (null target view) so it
            // can be compared with LocationInWindow.
            var clearBtn = GetRectForCancelButton(false);
            var t = this.ConvertRectToView(clearBtn, null);

            var locationInWindow = theEvent.LocationInWindow;
            // Edges are inclusive: for a button rect at X 100 with width 16, clicks from X 100 to
            // X 116 count.
            var located = locationInWindow.X >= t.X && locationInWindow.X <= t.X + t.Width && locationInWindow.Y >= t.Y && locationInWindow.Y <= t.Y + t.Height;

            var arg = new SearchBoxClickedEventArgs {
                ClearButtonClicked = located,
            };
            OnMouseDown?.Invoke(this, arg);
        }

        public override void MouseUp(NSEvent theEvent) {
            base.MouseUp(theEvent);
            var arg = new SearchBoxClickedEventArgs {
                ClearButtonClicked = false,
            };
            // A release raises the same OnMouseDown event with ClearButtonClicked false, so
            // subscribers see two raises per click and must check the flag.
            OnMouseDown?.Invoke(this, arg);
        }

        public override bool PerformKeyEquivalent(NSEvent theEvent) {
            if (theEvent.Type == NSEventType.KeyDown && theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) {
                // Lower-casing lets Shift+Command+Z, which can report "Z", reach the z case, which
                // then picks redo: from the Shift flag.
                switch (theEvent.CharactersIgnoringModifiers.ToLower()) {
                    case "x":
                        // SendAction with a null target goes to the first responder; when no
                        // responder handles it, the key falls through to
                        // base.PerformKeyEquivalent.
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
                        // Any other Command shortcut returns false without consulting base.
                        return false;
                }
            }

            return base.PerformKeyEquivalent(theEvent);
        }

        public override void KeyUp(NSEvent theEvent) {
            // Key code 53 raises EscPressed and 36 raises EnterPressed; every other key release
            // raises Focused. These events fire before base.KeyUp.
            if (theEvent.KeyCode == 53) {
                EscPressed?.Invoke(this, new EventArgs());
            } else if (theEvent.KeyCode == 36) {
                EnterPressed?.Invoke(this, new EventArgs());
            } else {
                Focused?.Invoke(this, new EventArgs());
            }

            base.KeyUp(theEvent);
        }

        public override bool BecomeFirstResponder() {
            // Focused fires before the base call, so it is raised even when the field declines
            // first-responder status.
            Focused?.Invoke(this, new EventArgs());
            return base.BecomeFirstResponder();
        }

        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
            TextChanged?.Invoke(this, new EventArgs());
        }

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);
            LostFocus?.Invoke(this, new EventArgs());
            // Ending editing also raises EscPressed, after LostFocus, so Esc handlers run whenever
            // editing ends.
            EscPressed?.Invoke(this, new EventArgs());
        }

        void ReleaseDesignerOutlets()
        {
        }

        public event EventHandler Focused;
        public event EventHandler LostFocus;
        public event EventHandler TextChanged;
        public event EventHandler EscPressed;
        public event EventHandler EnterPressed;
        /// <summary>
        /// Raised on both press and release; see MouseUp.
        /// </summary>
        public event EventHandler<SearchBoxClickedEventArgs> OnMouseDown;
    }
}
