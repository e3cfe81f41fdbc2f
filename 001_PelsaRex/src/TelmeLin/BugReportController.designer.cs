using Foundation;

namespace TelmeLin
{
    [Register ("BugReportController")]
    partial class BugReportController
    {
        [Outlet]
        AppKit.NSButton ButtonBrowse { get; set; }

        [Outlet]
        AppKit.NSButton ButtonCancel { get; set; }

        [Outlet]
        AppKit.NSButton ButtonSend { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator CircularProgress { get; set; }

        [Outlet]
        AppKit.NSComboBox ComboProblemTypes { get; set; }

        [Outlet]
        AppKit.NSTextField LabelAttachment { get; set; }

        [Outlet]
        AppKit.NSTextField LabelDescription { get; set; }

        [Outlet]
        AppKit.NSTextField LabelEmail { get; set; }

        [Outlet]
        AppKit.NSTextField LabelProblemType { get; set; }

        [Outlet]
        AppKit.NSTextField LabelProgress { get; set; }

        [Outlet]
        AppKit.NSTextField LabelSubject { get; set; }

        [Outlet]
        AppKit.NSTextField TextAttachments { get; set; }

        [Outlet]
        AppKit.NSTextField TextDescription { get; set; }

        [Outlet]
        AppKit.NSTextField TextEmail { get; set; }

        [Outlet]
        AppKit.NSTextField TextSubject { get; set; }

        [Action ("BrowseClicked:")]
        partial void BrowseClicked (Foundation.NSObject sender);

        [Action ("CancelClicked:")]
        partial void CancelClicked (Foundation.NSObject sender);

        [Action ("SendClicked:")]
        partial void SendClicked (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (ButtonBrowse != null) {
                ButtonBrowse.Dispose ();
                ButtonBrowse = null;
            }

            if (ButtonCancel != null) {
                ButtonCancel.Dispose ();
                ButtonCancel = null;
            }

            if (ButtonSend != null) {
                ButtonSend.Dispose ();
                ButtonSend = null;
            }

            if (CircularProgress != null) {
                CircularProgress.Dispose ();
                CircularProgress = null;
            }

            if (ComboProblemTypes != null) {
                ComboProblemTypes.Dispose ();
                ComboProblemTypes = null;
            }

            if (LabelAttachment != null) {
                LabelAttachment.Dispose ();
                LabelAttachment = null;
            }

            if (LabelDescription != null) {
                LabelDescription.Dispose ();
                LabelDescription = null;
            }

            if (LabelEmail != null) {
                LabelEmail.Dispose ();
                LabelEmail = null;
            }

            if (LabelProblemType != null) {
                LabelProblemType.Dispose ();
                LabelProblemType = null;
            }

            if (LabelProgress != null) {
                LabelProgress.Dispose ();
                LabelProgress = null;
            }

            if (LabelSubject != null) {
                LabelSubject.Dispose ();
                LabelSubject = null;
            }

            if (TextAttachments != null) {
                TextAttachments.Dispose ();
                TextAttachments = null;
            }

            if (TextDescription != null) {
                TextDescription.Dispose ();
                TextDescription = null;
            }

            if (TextEmail != null) {
                TextEmail.Dispose ();
                TextEmail = null;
            }

            if (TextSubject != null) {
                TextSubject.Dispose ();
                TextSubject = null;
            }
        }
    }
}
