/*
 * Pop-up button that raises OnMouseDown from two places: its MouseDown override, after the base
 * handling, and a will-pop-up notification subscribed in the handle constructor. Layer backing is
 * switched on once the nib has loaded.
 */
using System;

using Foundation;
using AppKit;

namespace VD.Mac
{
    [Register("VDPopupButton")]
    public class VDPopupButton : NSPopUpButton
    {
        /// <summary>
        /// Track clicking on popup
        /// </summary>
        public event EventHandler OnMouseDown;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            WantsLayer = true;
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (OnMouseDown != null)
                OnMouseDown(this, new EventArgs());
        }

        #region Constructors

        // Called when created from unmanaged code
        public VDPopupButton(IntPtr handle) : base(handle)
        {
            // Only instances built through this handle constructor subscribe, so only they forward
            // the pop-up notification.
            Notifications.ObserveWillPopUp(this, WillShow);
        }

        /// <summary>
        /// Raises the same OnMouseDown event, with this button as sender and empty arguments.
        /// </summary>
        void WillShow(object sender, NSNotificationEventArgs e)
        {
            OnMouseDown?.Invoke(this, new EventArgs());
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }

    }
}
