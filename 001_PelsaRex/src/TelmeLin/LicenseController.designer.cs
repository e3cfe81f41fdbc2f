using Foundation;

namespace TelmeLin
{
    [Register("LicenseController")]
    partial class LicenseController
    {
        [Outlet]
        AppKit.NSBox boxTrialCode { get; set; }

        [Outlet]
        AppKit.NSBox boxTrialName { get; set; }

        [Outlet]
        AppKit.NSBox boxTrialSuccess { get; set; }

        [Outlet]
        AppKit.NSButton btnBuyNext { get; set; }

        [Outlet]
        AppKit.NSButton btnConfirmCode { get; set; }

        [Outlet]
        AppKit.NSButton btnGoBackFromCode { get; set; }

        [Outlet]
        AppKit.NSButton btnHaveTrialCode { get; set; }

        [Outlet]
        AppKit.NSButton btnNext { get; set; }

        [Outlet]
        AppKit.NSButton ButtonActivate { get; set; }

        [Outlet]
        AppKit.NSButton ButtonBye { get; set; }

        [Outlet]
        AppKit.NSButton ButtonCancel { get; set; }

        [Outlet]
        AppKit.NSTextField LabelDescription { get; set; }

        [Outlet]
        AppKit.NSTextField LabelLicense { get; set; }

        [Outlet]
        AppKit.NSTextField lblCodeSent { get; set; }

        [Outlet]
        AppKit.NSTextField lblEmail { get; set; }

        [Outlet]
        AppKit.NSTextField lblHaveTrialCode { get; set; }

        [Outlet]
        AppKit.NSTextField lblName { get; set; }

        [Outlet]
        AppKit.NSTextField lblTrialMessage { get; set; }

        [Outlet]
        AppKit.NSButton optionBuy { get; set; }

        [Outlet]
        AppKit.NSButton optionKey { get; set; }

        [Outlet]
        AppKit.NSButton optionTrial { get; set; }

        [Outlet]
        AppKit.NSTextField TextKey { get; set; }

        [Outlet]
        VDTextBox txtEmail { get; set; }

        [Outlet]
        VDTextBox txtName { get; set; }

        [Outlet]
        VDTextBox txtTrialCode { get; set; }

        [Action("ActivateClicked:")]
        partial void ActivateClicked(Foundation.NSObject sender);

        [Action("BuyClicked:")]
        partial void BuyClicked(Foundation.NSObject sender);

        [Action("CancelClicked:")]
        partial void CancelClicked(Foundation.NSObject sender);

        [Action("ChooseBuyCommand:")]
        partial void ChooseBuyCommand(Foundation.NSObject sender);

        [Action("ChooseEnterKeyCommand:")]
        partial void ChooseEnterKeyCommand(Foundation.NSObject sender);

        [Action("ChooseTrialCommand:")]
        partial void ChooseTrialCommand(Foundation.NSObject sender);

        [Action("ConfirmTrialCodeCommand:")]
        partial void ConfirmTrialCodeCommand(Foundation.NSObject sender);

        [Action("ContinueWithTrialCodeCommand:")]
        partial void ContinueWithTrialCodeCommand(Foundation.NSObject sender);

        [Action("RequestTrialCodeCommand:")]
        partial void RequestTrialCodeCommand(Foundation.NSObject sender);

        [Action("TrialGoBackCommand:")]
        partial void TrialGoBackCommand(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (optionKey != null)
            {
                optionKey.Dispose();
                optionKey = null;
            }

            if (optionTrial != null)
            {
                optionTrial.Dispose();
                optionTrial = null;
            }

            if (optionBuy != null)
            {
                optionBuy.Dispose();
                optionBuy = null;
            }

            if (lblName != null)
            {
                lblName.Dispose();
                lblName = null;
            }

            if (lblEmail != null)
            {
                lblEmail.Dispose();
                lblEmail = null;
            }

            if (txtName != null)
            {
                txtName.Dispose();
                txtName = null;
            }

            if (txtEmail != null)
            {
                txtEmail.Dispose();
                txtEmail = null;
            }

            if (btnHaveTrialCode != null)
            {
                btnHaveTrialCode.Dispose();
                btnHaveTrialCode = null;
            }

            if (lblHaveTrialCode != null)
            {
                lblHaveTrialCode.Dispose();
                lblHaveTrialCode = null;
            }

            if (btnNext != null)
            {
                btnNext.Dispose();
                btnNext = null;
            }

            if (boxTrialName != null)
            {
                boxTrialName.Dispose();
                boxTrialName = null;
            }

            if (boxTrialCode != null)
            {
                boxTrialCode.Dispose();
                boxTrialCode = null;
            }

            if (boxTrialSuccess != null)
            {
                boxTrialSuccess.Dispose();
                boxTrialSuccess = null;
            }

            if (lblCodeSent != null)
            {
                lblCodeSent.Dispose();
                lblCodeSent = null;
            }

            if (txtTrialCode != null)
            {
                txtTrialCode.Dispose();
                txtTrialCode = null;
            }

            if (btnConfirmCode != null)
            {
                btnConfirmCode.Dispose();
                btnConfirmCode = null;
            }

            if (btnGoBackFromCode != null)
            {
                btnGoBackFromCode.Dispose();
                btnGoBackFromCode = null;
            }

            if (btnBuyNext != null)
            {
                btnBuyNext.Dispose();
                btnBuyNext = null;
            }

            if (lblTrialMessage != null)
            {
                lblTrialMessage.Dispose();
                lblTrialMessage = null;
            }

            if (ButtonActivate != null)
            {
                ButtonActivate.Dispose();
                ButtonActivate = null;
            }

            if (ButtonBye != null)
            {
                ButtonBye.Dispose();
                ButtonBye = null;
            }

            if (ButtonCancel != null)
            {
                ButtonCancel.Dispose();
                ButtonCancel = null;
            }

            if (LabelDescription != null)
            {
                LabelDescription.Dispose();
                LabelDescription = null;
            }

            if (LabelLicense != null)
            {
                LabelLicense.Dispose();
                LabelLicense = null;
            }

            if (TextKey != null)
            {
                TextKey.Dispose();
                TextKey = null;
            }
        }
    }
}
