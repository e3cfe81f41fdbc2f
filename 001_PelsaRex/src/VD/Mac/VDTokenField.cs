using System;

using Foundation;
using AppKit;

namespace VD.Mac
{
    [Register("VDTokenField")]
	public class VDTokenField : NSTokenField
    {
        #region Events

        /// <summary>
        /// Occurs when the field gets focus
        /// </summary>
        public event EventHandler Focused;

        /// <summary>
        /// Occurs when the field looses focus
        /// </summary>
        public event EventHandler LostFocus;

        /// <summary>
        /// Occurs when the field text changes
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// The escape key pressed
        /// </summary>
        public event EventHandler EscPressed;

        #endregion

        /// <summary>
        /// Awakes from nib.
        /// </summary>
        public override void AwakeFromNib()
        {
            // The delegate is set here rather than in the constructor, so that the nib's own
            // delegate connection, if any, is replaced.
            base.AwakeFromNib();

            //give the tokenfield auto completion for tag text
            Delegate = new TagTokenFieldDelegate();

            //remove ring
            FocusRingType = NSFocusRingType.None;
        }

        #region Constructors

        // Called when created from unmanaged code
        public VDTokenField(IntPtr handle) : base(handle) { }

        #endregion

        /// <summary>
        /// Detect keydown
        /// </summary>
        /// <param name="theEvent">The <see cref="T:AppKit.NSEvent"/></param>
        public override void KeyDown(NSEvent theEvent)
        {
            // Key code 53 is the Escape key; it is consumed and never passed to the base field.
            if (theEvent.KeyCode == 53)
            {
                //esc key pressed
                EscPressed?.Invoke(this, new EventArgs());
            }
            else
            {
                base.KeyDown(theEvent);
            }
        }

        /// <summary>
        /// Permit use of keyboard shortcuts e.g. cmd+c in the token field
        /// </summary>
        /// <param name="theEvent">The <see cref="T:AppKit.NSEvent"/></param>
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            // Without this, Command shortcuts sent to the field are not routed to the edit
            // actions. Each action is sent to the first responder; if nothing handles it, control
            // falls through to the base implementation. Any other Command key returns false, so
            // the base never sees it.
            if (theEvent.Type == NSEventType.KeyDown && theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
            {
                switch (theEvent.CharactersIgnoringModifiers.ToLower())
                {
                    case "x":
                        if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("cut:"), null, this))
                            return true;
                        break;
                    case "c":
                        if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("copy:"), null, this))
                            return true;
                        break;
                    case "v":
                        if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("paste:"), null, this))
                            return true;
                        break;
                    case "z":
                        if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector(theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask) ? "redo:" : "undo:"), null, this))
                            return true;
                        break;
                    case "a":
                        if (NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("selectAll:"), null, this))
                            return true;
                        break;
                    default:
                        return false;
                }
            }

            return base.PerformKeyEquivalent(theEvent);
        }

        /// <summary>
        /// Becomes First Responder
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            var res = base.BecomeFirstResponder();

            if (Focused != null)
                Focused(this, new EventArgs());

            return res;
        }

        /// <summary>
        /// Notifies the receiver that its text changed.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);

            if (TextChanged != null)
                TextChanged(this, new EventArgs());
        }

        /// <summary>
        /// Notifies the receiver that editing in the current cell has ended.
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);

            if (LostFocus != null)
                LostFocus(this, new EventArgs());
        }

        void ReleaseDesignerOutlets()
        {
        }

    }
}
