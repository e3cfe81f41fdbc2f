/*
 * Keeps the field from ever being left empty: each time its text changes and is found null or
 * empty, it is refilled with a fixed pattern before the base class handles the change.
 */
using System;
using Foundation;
using VD.Core.Localization;

namespace TelmeLin
{
    //-----------------------------------------------------------------

    /// <summary>
    /// Evented text field.
    /// </summary>
    public partial class EventedTextField : VDTextBox
    {
        public EventedTextField(IntPtr handle) : base(handle)
        {
        }

        public override void DidChange(Foundation.NSNotification notification)
        {
            if (string.IsNullOrEmpty(this.StringValue))
            {
                // The refill happens before base.DidChange, so the base handling sees the pattern
                // rather than an empty string.
                this.StringValue = "%brand%_%title%";
            }

            base.DidChange(notification);
        }
    }

    //-----------------------------------------------------------------
}
