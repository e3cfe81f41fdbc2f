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

            // Shows the name without its extension for editing. Each unhide strips one more
            // extension, so "a.b.mp4" loses another extension on every unhide.
            this.StringValue = Path.GetFileNameWithoutExtension(this.StringValue);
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
