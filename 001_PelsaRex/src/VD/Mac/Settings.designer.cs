namespace VD.Mac{
	using Foundation;

	partial class VDSettingsWindow
	{
		[Outlet]
		AppKit.NSView accessoryView { get; set; }

		[Outlet]
		AppKit.NSButton btnBack { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (accessoryView != null) {
				accessoryView.Dispose ();
				accessoryView = null;
			}

			if (btnBack != null) {
				btnBack.Dispose ();
				btnBack = null;
			}
		}
	}

	partial class VDSettingsWnd
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
