using Foundation;

namespace TelmeLin
{
	[Register ("UpdateController")]
	partial class UpdateController
	{
		[Outlet]
		AppKit.NSButton ButtonCancel { get; set; }

		[Outlet]
		AppKit.NSTextField LabelProgress { get; set; }

		[Outlet]
		AppKit.NSTextField LabelStatus { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator Progress { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (LabelStatus != null) {
				LabelStatus.Dispose ();
				LabelStatus = null;
			}

			if (Progress != null) {
				Progress.Dispose ();
				Progress = null;
			}

			if (LabelProgress != null) {
				LabelProgress.Dispose ();
				LabelProgress = null;
			}

			if (ButtonCancel != null) {
				ButtonCancel.Dispose ();
				ButtonCancel = null;
			}
		}
	}
}
