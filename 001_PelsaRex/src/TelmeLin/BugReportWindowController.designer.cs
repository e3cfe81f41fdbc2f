using Foundation;

namespace TelmeLin
{
    [Register ("BugReportWindowController")]
    partial class BugReportWindowController
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
