using Foundation;

namespace TelmeLin
{
	[Register ("TwitterPostController")]
	partial class TwitterPostController
	{
		[Outlet]
		AppKit.NSBox BoxHeader { get; set; }

		[Outlet]
		AppKit.NSButton ButtonCancel { get; set; }

		[Outlet]
		AppKit.NSButton ButtonSend { get; set; }

		[Outlet]
		AppKit.NSTextField LabelCaracters { get; set; }

		[Outlet]
		AppKit.NSTextField TextMessage { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (BoxHeader != null) {
				BoxHeader.Dispose ();
				BoxHeader = null;
			}

			if (ButtonCancel != null) {
				ButtonCancel.Dispose ();
				ButtonCancel = null;
			}

			if (ButtonSend != null) {
				ButtonSend.Dispose ();
				ButtonSend = null;
			}

			if (LabelCaracters != null) {
				LabelCaracters.Dispose ();
				LabelCaracters = null;
			}

			if (TextMessage != null) {
				TextMessage.Dispose ();
				TextMessage = null;
			}
		}
	}
}
