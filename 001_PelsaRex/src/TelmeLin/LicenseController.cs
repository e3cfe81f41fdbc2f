/*
 * Drives the license dialog, where radio-style options choose between entering a product key,
 * requesting a trial or buying. ViewDidLoad localizes the text, stacks the trial panels and
 * selects key entry, and each Choose handler then enables only its own mode's controls. Key
 * activation runs through LicenseHelper and TurboActivate and ends the modal session with code
 * 100, while Cancel ends it with 1001. The trial path takes two server round trips, one that
 * requests a code with name and email and one that confirms the six-digit code, each run on a
 * background task whose result is applied on the main thread.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

using Foundation;
using AppKit;
using CoreGraphics;
using System.Threading.Tasks;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using TelmeLin.Common;
using TelmeLin.Licensing;
using wyDay.TurboActivate;

namespace TelmeLin
{
    public partial class LicenseController : NSViewController
    {

        /// <summary>
        /// Accepts seven dash-separated groups of four characters from A–Z and 1–9, in any case,
        /// with zero excluded; AB12-CD34-EF56-GH78-JK9A-LM1B-NP2C matches, while a group containing
        /// 0 or a group of three characters does not.
        /// </summary>
        private readonly Regex productKeyRegex = new Regex(@"^([A-Z1-9]{4})-([A-Z1-9]{4})-([A-Z1-9]{4})-([A-Z1-9]{4})-([A-Z1-9]{4})-([A-Z1-9]{4})-([A-Z1-9]{4})$", RegexOptions.IgnoreCase);
        private readonly Regex validEmailRegex = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");


        public string RegistrationKey { get; private set; }

        public LicenseController(IntPtr handle) : base(handle) { }

        private const string UPGRADE_URL_TEMPLATE = "https://store.example/purchase";
        private const string requestTrialUrl = "https://trial.example/freetrial/request.php";
        private const string validateTrialUrl = "https://trial.example/freetrial/validate.php";

        public override void ViewDidLoad()
        {
            Localize();
            LoadInitialData();
           
            // Handlers return early on a null sender, so a real control is passed here to select
            // key entry as the starting mode.
            ChooseEnterKeyCommand(optionKey);

            base.ViewDidLoad();

        }

        void Localize()
        {            
            LabelLicense.StringValue = "LicenseRegistration".GetString();
            LabelDescription.StringValue = "EnterLicenseKey".GetString();
            ButtonActivate.Title = "Activate".GetString();
            ButtonCancel.Title = "CloseButton".GetString();

            optionKey.Title = "EnterLicenseKeyOption".GetString();
            optionTrial.Title = "UseTrialOption".GetString();
            optionBuy.Title = "BuyLicenseOption".GetString();
            
            lblName.StringValue = "LicenseName".GetString();
            lblEmail.StringValue = "LicenseEmail".GetString();
            lblCodeSent.StringValue = "LicenseCodeSent".GetString();
            lblHaveTrialCode.StringValue = "LicenseHaveTrialCode".GetString();

            btnNext.Title = "LicenseNext".GetString();
            btnBuyNext.Title = btnNext.Title;
            btnConfirmCode.Title = "LicenseConfirm".GetString();

            // Convert.ToUInt16 throws for values below 0 or above 65535; LoadInitialData may
            // overwrite this message right after.
            if (LicenseHelper.TrialDaysLeft != null) { 
                var trialDaysLeft = System.Convert.ToUInt16(LicenseHelper.TrialDaysLeft).ToString();
                lblTrialMessage.StringValue = String.Format("LicenseTrialActivated".GetString(), trialDaysLeft);
            }
            else{
                lblTrialMessage.StringValue = String.Format("LicenseTrialActivated".GetString(), "7");
            }
        }

        /// <summary>
        /// All three trial panels are moved to origin (0,0), so showing one and hiding the others
        /// swaps the content in place; the code and success panels start hidden, leaving the name
        /// panel in view.
        /// </summary>
        void LoadInitialData()
        {
            var newPoint = new CGPoint(0, 0);


            boxTrialCode.Hidden = true;
            boxTrialSuccess.Hidden = true;

            boxTrialName.SetFrameOrigin(newPoint);
            boxTrialCode.SetFrameOrigin(newPoint);
            boxTrialSuccess.SetFrameOrigin(newPoint);

            // Trial and buy controls start disabled; ViewDidLoad then enables key entry.
            ToggleTrial(false);
            ToggleBuy(false);

            // A non-null day count means a trial is already recorded, so the trial option is
            // locked and the success panel shows the remaining days, or the expired text once the
            // count reaches 0.
            if (LicenseHelper.TrialDaysLeft != null)
            {

                var trialDaysLeft = System.Convert.ToUInt16(LicenseHelper.TrialDaysLeft);

                lblTrialMessage.StringValue = trialDaysLeft > 0 ?
                    String.Format("LicenseTrialActivated".GetString(), trialDaysLeft.ToString()) : "LicenseTrialExpired".GetString();

                optionTrial.Enabled = false;
                boxTrialName.Hidden = true;
                boxTrialSuccess.Hidden = false;
            }
        }

        bool ValidateName()
        {
            var strName = txtName.StringValue;

            // A name is valid with 1 to 60 characters; a whitespace-only name passes.
            if (string.IsNullOrEmpty(strName) || strName.Length > 60)
                return false;

            return true;
        }

        bool ValidateEmail()
        {
            return validEmailRegex.IsMatch(txtEmail.StringValue);
        }

        void ToggleTrial(bool enable)
        {
            // All trial inputs and buttons switch together. When enabling, focus goes to the name
            // field or the code field, whichever panel is showing, and nothing is focused if only
            // the success panel is visible.
            txtName.Enabled = txtEmail.Enabled = txtTrialCode.Enabled = btnNext.Enabled = btnConfirmCode.Enabled = btnGoBackFromCode.Enabled = btnHaveTrialCode.Enabled = enable;

            if (enable)
            {
                if (!boxTrialName.Hidden)
                {
                    txtName.BecomeFirstResponder();
                }
                else if(!boxTrialCode.Hidden)
                {
                    txtTrialCode.BecomeFirstResponder();
                }
            }
        }

        void ToggleKey(bool enable)
        {
            TextKey.Enabled = ButtonActivate.Enabled = enable;

            if (enable)
                TextKey.BecomeFirstResponder();
        }

        void ToggleBuy(bool enable)
        {
            btnBuyNext.Enabled = enable;
        }

        public override void ViewDidAppear()
        {
            // Cancel becomes the window's default button, so pressing Return closes the dialog
            // instead of activating.
            ButtonCancel.BezelStyle = NSBezelStyle.Rounded;
            View.Window.DefaultButtonCell = ButtonCancel.Cell;
            base.ViewDidAppear();
        }

        partial void ActivateClicked(NSObject sender)
        {
            if (sender == null)
                return;

            if (string.IsNullOrEmpty(TextKey.StringValue))
            {
                Helper.ShowAlert("EnterLicenseKey".GetString(), NSAlertStyle.Warning, false);
                return;
            }
                

            // Reached only with a non-empty key; the empty case returns before the try, so its
            // finally block does not run.
            var productKey = TextKey.StringValue;

            try
            {
                // Keys that fail the format check are rejected locally without calling
                // TurboActivate.
                if (productKeyRegex.IsMatch(productKey))
                {
                    // The key is checked and stored for the current user, then activated, and the
                    // genuineness check runs before the expiry flag is read.
                    if (LicenseHelper.TurboActivate.CheckAndSavePKey(productKey, wyDay.TurboActivate.TA_Flags.TA_USER))
                    {
                        LicenseHelper.TurboActivate.Activate();

                        LicenseHelper.CheckGenuineness();

                        // An expired key is deactivated again, and the error text from Deactivate
                        // is discarded.
                        if (LicenseHelper.IsKeyExpired)
                        {
                            string error;
                            LicenseHelper.Deactivate(out error);
                            Helper.ShowAlert("Product key expired on " + LicenseHelper.ExpirationDate, NSAlertStyle.Critical, false);
                            return;
                        }

                        LogManager.Instance.Add(new LogItem()
                        {
                            Type = LogItemType.Info,
                            Description = "RegistrationComplete".GetString(),
                            Occured = DateTime.Now
                        });

                        Helper.ShowAlert("RegistrationComplete".GetString(), NSAlertStyle.Informational, true);

                        // Code 100 tells whoever runs this modal session that registration
                        // succeeded; CancelClicked ends it with 1001 instead.
                        NSApplication.SharedApplication.StopModalWithCode(100);
                    }
                    else
                    {
                        throw new InvalidProductKeyException();
                    }
                }
                else
                {
                    Helper.ShowAlert("Invalid product key", NSAlertStyle.Critical, false);
                }
            }
            catch (TurboActivateException error)
            {
                Helper.ShowAlert(error.Message, NSAlertStyle.Critical, false);
            }
            finally
            {
                // Runs on every path through the try, including the expired-key return and
                // TurboActivate failures, so the revoked-license notice flag is cleared and saved
                // after any attempt.
                ApplicationSettings.Instance.LicenseRevokedNotified = false;
                ApplicationSettings.Instance.Save();

            }
        }

        partial void BuyClicked(NSObject sender)
        {
            if (sender == null)
                return;

            Helper.OpenWithDefaultApplication(UPGRADE_URL_TEMPLATE);
        }

        partial void CancelClicked(NSObject sender)
        {
            if (sender == null)
                return;

            NSApplication.SharedApplication.StopModalWithCode(1001);
        }

        partial void ChooseBuyCommand(NSObject sender)
        {
            if (sender == null)
                return;

            // Each Choose handler leaves exactly one option On and enables only that mode's
            // controls.
            optionTrial.State = NSCellStateValue.Off;
            optionBuy.State = NSCellStateValue.On;
            optionKey.State = NSCellStateValue.Off;

            ToggleTrial(false);
            ToggleBuy(true);
            ToggleKey(false);
        }

        partial void ChooseEnterKeyCommand(NSObject sender)
        {
            if (sender == null)
                return;

            optionTrial.State = NSCellStateValue.Off;
            optionBuy.State = NSCellStateValue.Off;
            optionKey.State = NSCellStateValue.On;

            ToggleTrial(false);
            ToggleBuy(false);
            ToggleKey(true);
        }

        partial void ChooseTrialCommand(NSObject sender)
        {
            if (sender == null)
                return;

            optionTrial.State = NSCellStateValue.On;
            optionBuy.State = NSCellStateValue.Off;
            optionKey.State = NSCellStateValue.Off;

            ToggleTrial(true);
            ToggleBuy(false);
            ToggleKey(false);
        }

        partial void ConfirmTrialCodeCommand(NSObject sender)
        {
            if (sender == null)
                return;

            // The code must be exactly six characters and pass the integer check, so 012345 is
            // sent, while 12345 or 12a456 are refused before any request.
            if (txtTrialCode.StringValue.Length != 6 || !StringHelper.IsInteger(txtTrialCode.StringValue))
            {
                Helper.ShowAlert("LicenseInvalidCodeEntered".GetString(), NSAlertStyle.Critical, false);
                return;
            }

            // The button stays disabled while the request is in flight, so the code cannot be
            // submitted twice.
            btnConfirmCode.Enabled = false;

            string b64Code = Helper.Base64Encode(txtTrialCode.StringValue);

            // The HTTP call blocks, so it runs off the main thread; results go through
            // InvokeOnMainThread because AppKit controls must only be touched on the main thread.
            Task.Run(() =>
            {
                HttpHelper http = new HttpHelper();
                string postData = "code=" + b64Code;
                ResourceLocation rl = new ResourceLocation(validateTrialUrl)
                {
                    PostData = postData
                };
                var result = http.GetData(rl, 35000, USERAGENTS.NONE);

                InvokeOnMainThread(() =>
                {
                    // A reply of "0" means the code was accepted and "301" means it was refused;
                    // any other reply only re-enables the button.
                    if (result == "0")
                    {
                        try
                        {
                            TelmeLin.Licensing.LicenseHelper.UseTrial();

                            // If the day count is still null or 0 after UseTrial, it is reported
                            // as a trial already used.
                            if (TelmeLin.Licensing.LicenseHelper.TrialDaysLeft != null && TelmeLin.Licensing.LicenseHelper.TrialDaysLeft > 0)
                            {
                                lblTrialMessage.StringValue = String.Format(VD.Core.Localization.LocExtension.GetString("LicenseTrialActivated"), "7");
                                boxTrialName.Hidden = true;
                                boxTrialCode.Hidden = true;
                                boxTrialSuccess.Hidden = false;
                            }
                            else
                            {
                                Helper.ShowAlert("You already used trial on this device", NSAlertStyle.Critical, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            Helper.ShowAlert(ex.Message, NSAlertStyle.Critical, false);
                        }

                    }
                    else if (result == "301")
                    {
                        Helper.ShowAlert("LicenseInvalidCodeReceived".GetString(), NSAlertStyle.Critical, false);
                        return;
                    }
                    btnConfirmCode.Enabled = true;
                });
            });
        }

        /// <summary>
        /// Lets a user who already holds a code skip the name and email step and go straight to the
        /// code panel.
        /// </summary>
        partial void ContinueWithTrialCodeCommand(NSObject sender)
        {
            if (sender == null)
                return;

            boxTrialName.Hidden = true;
            boxTrialSuccess.Hidden = true;
            boxTrialCode.Hidden = false;
            txtTrialCode.BecomeFirstResponder();
        }

        partial void RequestTrialCodeCommand(NSObject sender)
        {
            if (sender == null)
                return;

            if (!ValidateName())
            {
                Helper.ShowAlert("LicenseInvalidName".GetString(), NSAlertStyle.Critical, false);
                return;
            }

            if (!ValidateEmail())
            {
                Helper.ShowAlert("LicenseInvalidEmail".GetString(), NSAlertStyle.Critical, false);
                return;
            }

            // The button stays disabled during the request; the callback below re-enables it only
            // on the success path.
            btnNext.Enabled = false;

            ResourceLocation rl = new ResourceLocation(requestTrialUrl);
            var encName = Helper.Base64Encode(txtName.StringValue);
            var encEmail = Helper.Base64Encode(txtEmail.StringValue);

            string postData = "name=" + encName + "&email=" + encEmail;


            rl.PostData = postData;

            var http = new HttpHelper();
            string requestResult = string.Empty;

            // The task writes requestResult, and the main-thread callback then reads it.
            Task.Run(() =>
            {
                requestResult = http.GetData(rl, 35000, USERAGENTS.NONE);

                InvokeOnMainThread(() =>
                {
                    // A non-integer reply counts as success, meaning the code was sent, and moves
                    // to the code panel. An integer reply is an error code: 103 means the email
                    // was already used, 104 means too many requests, and anything else gets a
                    // generic message.
                    if (!StringHelper.IsInteger(requestResult))
                    {
                        boxTrialName.Hidden = true;
                        boxTrialSuccess.Hidden = true;
                        boxTrialCode.Hidden = false;
                        txtTrialCode.BecomeFirstResponder();
                    }
                    else
                    {
                        string err = string.Empty;
                        switch (requestResult)
                        {
                            case "103":
                                err = "LicenseEmailUsed".GetString();
                                break;
                            case "104":
                                err = "LicenseTrialRequestsExceeded".GetString();
                                break;
                            default:
                                err = "LicenseTrialError".GetString();
                                break;
                        }
                        Helper.ShowAlert(err, NSAlertStyle.Critical, false);
                        return;
                    }
                    btnNext.Enabled = true;
                });
            });

        }

        partial void TrialGoBackCommand(NSObject sender)
        {
            if (sender == null)
                return;

            // Returns from the code or success panel to the name and email panel, leaving the
            // controls' enabled state untouched.
            boxTrialSuccess.Hidden = true;
            boxTrialCode.Hidden = true;
            boxTrialName.Hidden = false;
        }
    }
}
