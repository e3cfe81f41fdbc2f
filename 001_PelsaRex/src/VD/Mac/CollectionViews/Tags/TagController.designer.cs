// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace VD.Mac.CollectionViews.Tags
{
	partial class TagController
	{
		[Outlet]
		AppKit.NSBox boxColor { get; set; }

		[Outlet]
		AppKit.NSTextField lblTagName { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (boxColor != null) {
				boxColor.Dispose ();
				boxColor = null;
			}

			if (lblTagName != null) {
				lblTagName.Dispose ();
				lblTagName = null;
			}
		}
	}
}
