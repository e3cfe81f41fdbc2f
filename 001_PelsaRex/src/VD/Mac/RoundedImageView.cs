using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace VD.Mac
{
	[Register ("RoundedImageView")]
	public class RoundedImageView : NSImageView
	{
		#region Computed properties

		/// <summary>
		/// Gets or sets the radius of the corners.
		/// </summary>
		/// <value>The radius.</value>
		public nfloat Radius { get; set; }

		/// <summary>
		/// Gets or sets the size of the border.
		/// </summary>
		/// <value>The size of the border.</value>
		public nfloat BorderSize { get; set; }

		/// <summary>
		/// Sets/gets the scale factor for the image
		/// </summary>
		/// <value>The scale.</value>
		public NSImageScale Scale {
			get {
				return scale;
			}
			set {
				scale = value;
			}
		}
		#endregion

		#region Private variables
		/// <summary>
		/// The scale.
		/// </summary>
		NSImageScale scale = NSImageScale.AxesIndependently;
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public RoundedImageView (IntPtr handle) : base (handle)
		{
		}
		#endregion

		public override void AwakeFromNib()
		{
            // The layer is requested before base.AwakeFromNib, so the view is layer-backed when
            // its setup from the nib finishes.
            WantsLayer = true;
			base.AwakeFromNib ();
		}

        public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			// The layer properties are set again on every draw, so changes to Radius, BorderSize
			// or Scale only take effect at the next redraw.
			WantsLayer = true;
			Layer.BorderWidth = BorderSize;
			Layer.CornerRadius = Radius;
			Layer.MasksToBounds = true;
			ImageScaling = Scale;
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
