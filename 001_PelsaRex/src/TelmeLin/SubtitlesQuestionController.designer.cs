using Foundation;

namespace TelmeLin
{
	[Register ("SubtitlesQuestionController")]
	partial class SubtitlesQuestionController
	{
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnDownload { get; set; }

		[Outlet]
		AppKit.NSButton btnNotNow { get; set; }

		[Outlet]
		AppKit.NSButton CheckboxRemember { get; set; }

		[Outlet]
		AppKit.NSTextField LabelQuestion { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnNotNow != null) {
				btnNotNow.Dispose ();
				btnNotNow = null;
			}

			if (btnDownload != null) {
				btnDownload.Dispose ();
				btnDownload = null;
			}

			if (CheckboxRemember != null) {
				CheckboxRemember.Dispose ();
				CheckboxRemember = null;
			}

			if (LabelQuestion != null) {
				LabelQuestion.Dispose ();
				LabelQuestion = null;
			}
		}
	}
}
