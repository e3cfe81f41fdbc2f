using Foundation;

namespace TelmeLin
{
    [Register("LicenseWindowController")]
    partial class LicenseWindowController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
