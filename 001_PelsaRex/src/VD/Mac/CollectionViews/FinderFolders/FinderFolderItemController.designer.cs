// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace VD.Mac.CollectionViews.FinderFolders
{
	partial class FinderFolderItemController
	{
		[Outlet]
		AppKit.NSImageView imgExpand { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblName { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblName != null) {
				lblName.Dispose ();
				lblName = null;
			}

			if (imgExpand != null) {
				imgExpand.Dispose ();
				imgExpand = null;
			}
		}
	}
}
