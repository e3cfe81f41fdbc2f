// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace VD.Mac
{
	[Register ("ProfileChooserController")]
	partial class ProfileChooserController
	{
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSLayoutConstraint btnCancelWidthConstraint { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton btnCustomFormat { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton btnSelect { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSLayoutConstraint btnSelectWidthConstraint { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField HeaderTitle { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSCollectionView ListLeft { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSCollectionView ListMiddle { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSCollectionView ListRight { get; set; }

		[Action ("CancelCommand:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		partial void CancelCommand (Foundation.NSObject sender);

		[Action ("CreateCustomFormat:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		partial void CreateCustomFormat (Foundation.NSObject sender);

		[Action ("SelectCommand:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		partial void SelectCommand (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (btnCustomFormat != null) {
				btnCustomFormat.Dispose ();
				btnCustomFormat = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnCancelWidthConstraint != null) {
				btnCancelWidthConstraint.Dispose ();
				btnCancelWidthConstraint = null;
			}

			if (btnSelectWidthConstraint != null) {
				btnSelectWidthConstraint.Dispose ();
				btnSelectWidthConstraint = null;
			}

			if (btnSelect != null) {
				btnSelect.Dispose ();
				btnSelect = null;
			}

			if (HeaderTitle != null) {
				HeaderTitle.Dispose ();
				HeaderTitle = null;
			}

			if (ListLeft != null) {
				ListLeft.Dispose ();
				ListLeft = null;
			}

			if (ListMiddle != null) {
				ListMiddle.Dispose ();
				ListMiddle = null;
			}

			if (ListRight != null) {
				ListRight.Dispose ();
				ListRight = null;
			}
		}
	}
}
