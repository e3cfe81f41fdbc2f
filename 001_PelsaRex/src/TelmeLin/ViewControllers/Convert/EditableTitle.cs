using System;

using AppKit;
using Foundation;
using System.IO;

namespace TelmeLin.ViewControllers.Convert
{
	[Register ("EditableTitle")]
	public class EditableTitle : NSTextField
	{
        public EditableTitle(IntPtr handle) : base(handle)
        {
        }

        public event EventHandler EscapePressed;

        private string strippedName;

        /// <summary>
        /// Ending an edit raises the same event as the Escape key, so listeners treat both as
        /// leaving edit mode.
        /// </summary>
        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);
            EscapePressed?.Invoke(this, new EventArgs());
        }

        public override void ViewDidUnhide()
        {
            base.ViewDidUnhide();

            // Shows the name without its extension for editing. A name that was already
            // stripped on an earlier unhide is left as it is.
            if (this.StringValue != strippedName)
            {
                strippedName = Path.GetFileNameWithoutExtension(this.StringValue);
                this.StringValue = strippedName;
            }
            BecomeFirstResponder();
        }

        public override void KeyUp(NSEvent theEvent)
        {
            // Key code 53 is the Escape key on macOS.
            if (theEvent.KeyCode == 53)
            {
                EscapePressed?.Invoke(this, new EventArgs());
            }
        }
    }
}
