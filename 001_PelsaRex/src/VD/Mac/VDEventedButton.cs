using System;

using Foundation;
using AppKit;

namespace VD.Mac
{
    [Register("VDEventedButton")]
    public class VDEventedButton : NSButton
    {
        /// <summary>
        /// Track clicking on button
        /// </summary>
        public event EventHandler OnMouseDown;

        /// <summary>
        /// Mouse has been up on the button
        /// </summary>
        public event EventHandler OnMouseUp;

        // Called when created from unmanaged code
        public VDEventedButton(IntPtr handle) : base(handle) { }

        public override void MouseDown(NSEvent theEvent)
        {
            // NSButton tracks the mouse until release inside base.MouseDown, so the event after
            // the base call fires on mouse up; both events fire whether or not the click landed on
            // the button.
            if (OnMouseDown != null)
                OnMouseDown(this, new EventArgs());

            base.MouseDown(theEvent);

            if (OnMouseUp != null)
                OnMouseUp(this, new EventArgs());
        }

        void ReleaseDesignerOutlets()
        {
        }

    }
}
