using Foundation;

namespace VD.Mac
{
    [Register("SettingsConnectionsController")]
    partial class SettingsConnectionsController
    {
        [Outlet]
        AppKit.NSBox boxContent { get; set; }

        [Outlet]
        AppKit.NSBox boxTop { get; set; }

        [Outlet]
        AppKit.NSButton btnSave { get; set; }

        [Outlet]
        AppKit.NSButton btnShowPassword { get; set; }

        [Outlet]
        AppKit.NSButton btnTest { get; set; }

        [Outlet]
        AppKit.NSButton chkUseProxy { get; set; }

        [Outlet]
        AppKit.NSImageView imgStatus { get; set; }

        [Outlet]
        AppKit.NSTextField lblHeader { get; set; }

        [Outlet]
        AppKit.NSTextField lblPassword { get; set; }

        [Outlet]
        AppKit.NSTextField lblPort { get; set; }

        [Outlet]
        AppKit.NSTextField lblProxy { get; set; }

        [Outlet]
        AppKit.NSTextField lblStatus { get; set; }

        [Outlet]
        AppKit.NSTextField lblUser { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator progressProxy { get; set; }

        [Outlet]
        TelmeLin.VDTextBox txtPassword { get; set; }

        [Outlet]
        VD.Mac.SubclassedControls.VDTextBoxSecure txtPasswordPlain { get; set; }

        [Outlet]
        TelmeLin.VDTextBox txtPort { get; set; }

        [Outlet]
        TelmeLin.VDTextBox txtProxy { get; set; }

        [Outlet]
        TelmeLin.VDTextBox txtUser { get; set; }

        [Action("CloseWindowCommand:")]
        partial void CloseWindowCommand(NSObject sender);

        [Action("GoBackCommand:")]
        partial void GoBackCommand(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (boxTop != null)
            {
                boxTop.Dispose();
                boxTop = null;
            }

            if (boxContent != null)
            {
                boxContent.Dispose();
                boxContent = null;
            }

            if (btnSave != null)
            {
                btnSave.Dispose();
                btnSave = null;
            }

            if (btnShowPassword != null)
            {
                btnShowPassword.Dispose();
                btnShowPassword = null;
            }

            if (btnTest != null)
            {
                btnTest.Dispose();
                btnTest = null;
            }

            if (chkUseProxy != null)
            {
                chkUseProxy.Dispose();
                chkUseProxy = null;
            }

            if (imgStatus != null)
            {
                imgStatus.Dispose();
                imgStatus = null;
            }

            if (lblHeader != null)
            {
                lblHeader.Dispose();
                lblHeader = null;
            }

            if (lblPassword != null)
            {
                lblPassword.Dispose();
                lblPassword = null;
            }

            if (lblPort != null)
            {
                lblPort.Dispose();
                lblPort = null;
            }

            if (lblProxy != null)
            {
                lblProxy.Dispose();
                lblProxy = null;
            }

            if (lblStatus != null)
            {
                lblStatus.Dispose();
                lblStatus = null;
            }

            if (lblUser != null)
            {
                lblUser.Dispose();
                lblUser = null;
            }

            if (progressProxy != null)
            {
                progressProxy.Dispose();
                progressProxy = null;
            }

            if (txtPassword != null)
            {
                txtPassword.Dispose();
                txtPassword = null;
            }

            if (txtPasswordPlain != null)
            {
                txtPasswordPlain.Dispose();
                txtPasswordPlain = null;
            }

            if (txtPort != null)
            {
                txtPort.Dispose();
                txtPort = null;
            }

            if (txtProxy != null)
            {
                txtProxy.Dispose();
                txtProxy = null;
            }

            if (txtUser != null)
            {
                txtUser.Dispose();
                txtUser = null;
            }
        }
    }
}
