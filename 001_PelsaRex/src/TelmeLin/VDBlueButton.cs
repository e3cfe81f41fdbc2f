/*
 * Provides a flat, layer-backed button with two looks: a rounded blue button with white text, or,
 * when ActAsMenu is set, a square menu-style entry that turns blue under the pointer. In menu mode
 * its background and text colour otherwise follow dark or light mode. AwakeFromNib fixes the
 * height at 22 points, applies the look, and installs the tracking area that delivers the enter,
 * exit and cursor events. SetVisual and SetForeground are the shared steps: the first sets layer
 * colour and corners, the second rebuilds the centred 13-point attributed title. VDBlueButtonCell
 * changes a view's layer colour while highlighted.
 */
using System;

using Foundation;
using AppKit;
using VD.Mac.Common;
using TelmeLin.Common;

namespace TelmeLin
{
	public class VDBlueButtonCell : NSButtonCell {
		public override void Highlight(bool highlight, CoreGraphics.CGRect withFrame, NSView inView)
		{
			// The highlighted colour has a larger green component than the resting blue; Layer is
			// written directly, so the view must be layer-backed.
			inView.Layer.BackgroundColor = highlight ? new CoreGraphics.CGColor(31f / 255f, 160f / 255f, 250f / 255f) : new CoreGraphics.CGColor(31f / 255f, 118f / 255f, 250f / 255f);
		}
	}

	[Register("VDBlueButton")]
	public class VDBlueButton : NSButton
	{
		NSTrackingArea trackingArea;
		bool actAsMenu;
		CoreGraphics.CGColor blueBg = new CoreGraphics.CGColor(31f / 255f, 118f / 255f, 250f / 255f);
		CoreGraphics.CGColor whiteBg = NSColor.White.CGColor;

		public bool ActAsMenu {
			get {
				return actAsMenu;
			}
			set {
				// Setting the mode reapplies the look at once.
				actAsMenu = value;
				SetVisual();
			}
		}

		/// <summary>
		/// Not an override of any NSButton method; it runs only when another object calls it.
		/// </summary>
		public void ViewWillLayout()
		{
			SetVisual();
		}

		void SetVisual()
		{
			WantsLayer = true;
			// The theme is read from Superview, so the menu colours depend on the parent view's
			// appearance.
			var darkTheme = Helper.IsViewInDarkMode(Superview);
			if (!ActAsMenu) {
				Layer.BackgroundColor = blueBg;
				Layer.CornerRadius = 4;
				SetForeground(NSColor.White);
			} else {
				Layer.BackgroundColor = darkTheme ? NSColor.FromRgb(40, 36, 35).CGColor : NSColor.White.CGColor;
				Layer.CornerRadius = 0;
				// Border width is cleared only in menu mode; blue mode leaves whatever border the
				// layer already had.
				Layer.BorderWidth = 0;
				SetForeground(darkTheme ? NSColor.White : NSColor.Black);
			}
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			// Hover colours apply only in menu mode; the blue button keeps its look under the
			// pointer.
			if (!ActAsMenu)
				return;

			Layer.BackgroundColor = blueBg;
			SetForeground(NSColor.White);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			if (!ActAsMenu)
				return;

			var darkTheme = Helper.IsViewInDarkMode(Superview);
			Layer.BackgroundColor = darkTheme ? NSColor.FromRgb(40, 36, 35).CGColor : NSColor.White.CGColor;
			SetForeground(darkTheme ? NSColor.White : NSColor.Black);
		}

		public VDBlueButton(IntPtr handle) : base(handle) { }

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			WantsLayer = true;
			BezelStyle = NSBezelStyle.TexturedSquare;
			Bordered = false;
			SetVisual();
			var size = Frame.Size;
			// Only the height is forced to 22; the width from the nib is kept.
			size.Height = 22;
			SetFrameSize(size);

			// InVisibleRect makes AppKit track the visible rectangle instead of the Bounds passed
			// here, so the area stays correct after the resize above and after later ones.
			trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.CursorUpdate | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(trackingArea);
		}

		public override void CursorUpdate(NSEvent theEvent)
		{
			base.CursorUpdate(theEvent);
			// Keeps the arrow cursor over the button.
			NSCursor.ArrowCursor.Set();
		}

		public override bool Enabled {
			get {
				return base.Enabled;
			}
			set {
				// Enabling sets blueBg in either mode and disabling shows translucent black; the
				// look from SetVisual is not reapplied.
				this.Layer.BackgroundColor = value ? blueBg : NSColor.Black.ColorWithAlphaComponent(0.4f).CGColor;
				base.Enabled = value;
			}
		}

		public override string Title {
			get {
				return base.Title;
			}
			set {
				base.Title = value;
				// Setting Title resets AttributedTitle, so colour and centring are reapplied; the
				// text colour follows the current mode and theme.
				SetForeground(ActAsMenu && !Helper.IsViewInDarkMode(Superview) ? NSColor.Black : NSColor.White);
			}
		}

		/// <summary>
		/// Reads Title, so it must run after the title is set; the font keeps its family from Font,
		/// resized to 13 points.
		/// </summary>
		void SetForeground(NSColor color)
		{
			var paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Center;
			var style = new NSStringAttributes() { ForegroundColor = color, ParagraphStyle = paragraphStyle, Font = NSFontManager.SharedFontManager.ConvertFont(Font, 13) };
			AttributedTitle = new NSAttributedString(Title, style);
		}

		void ReleaseDesignerOutlets()
		{
		}

	}
}
