using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace VD.Mac.SubclassedControls
{
	/// <summary>
	/// Secure text field with a rounded light border that raises its own focus, change and
	/// end-of-editing events.
	/// </summary>
	[Register("VDTextBoxSecure")]
	public class VDTextBoxSecure : NSSecureTextField
	{
		public event EventHandler Focused;
		public event EventHandler LostFocus;
		public event EventHandler TextChanged;

		/// <summary>
		/// Initializes the <see cref="VDTextBoxSecure"/> class.
		/// </summary>
		public VDTextBoxSecure (IntPtr handle) : base (handle)
		{
			// The layer must be turned on before Layer is touched, otherwise Layer may be null
			// when the corner radius is set.
			this.WantsLayer = true;
			this.Layer.CornerRadius = 4;
			this.Layer.BorderColor = new CGColor(229,229,229);
			// The default focus ring is turned off so the rounded layer border is the only outline
			// drawn.
			this.FocusRingType = NSFocusRingType.None;
		}

		/// <summary>
		/// Releases the designer outlets.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
		}

		#region VDTextBoxSecure Methods

		/// <summary>
		/// This method gets called when textbox gets focus
		/// </summary>
		/// <returns>Base interface</returns>
		public override bool BecomeFirstResponder()
		{
            // Focused is raised before the base call, so it fires even when the field then refuses
            // first responder status.
            if (Focused != null)
                Focused(this, new EventArgs());

			return base.BecomeFirstResponder();
		}

        /// <summary>
        /// This method gets called when changes were made in the textbox
        /// </summary>
        public override void DidChange(NSNotification notification)
        {
            // Base handling runs first so TextChanged handlers see the updated string value.
            base.DidChange(notification);

            if (TextChanged != null)
                TextChanged(this, new EventArgs());
        }

        /// <summary>
        /// This method gets called when editing ended.
        /// </summary>
        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);

            if (LostFocus != null)
                LostFocus(this, new EventArgs());
        }
		#endregion
	}
}
