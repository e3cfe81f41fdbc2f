/*
 * Drives the license window: it holds the product key and the trial name, email and code, checks
 * them locally, then passes them to LicenseHelper to activate a key, generate a trial or confirm a
 * trial code. Two enum fields, licenseAction and trialStep, record the selected tab and the trial
 * step. Each setter of the matching Is* flags rewrites its enum and raises notices for the sibling
 * flags, so radio-style bindings stay in step. Results reach the user through message boxes or
 * metro dialogs hosted on the main window, and several outcomes end by closing the host window.
 * Settings flags about trial use and license-revoked notices are written and saved around each key
 * activation.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VD.Core.Common;
using System.Windows.Input;
using PelsaRex.Instrumentation;
using VD.Core.Settings;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Helpers;
using VD.Core.Models;
using System.Text.RegularExpressions;
using System.Windows;
using System.Diagnostics;
using static PelsaRex.Licensing.LicenseFactory;
using PelsaRex.ViewModel;
using MahApps.Metro.Controls.Dialogs;
using PelsaRex.Ads;
using VD.Core.Exceptions;
using wyDay.TurboActivate;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Every setter raises NotifyPropertyChanged with the property name as a literal string, so
    /// renaming a property means updating those strings by hand.
    /// </summary>
    public class LicenseModel : Notifier
    {
        public event EventHandler LicenseChanged;
        /// <summary>
        /// Host window closed by ExecuteCloseWindowCommand, which null-checks it, so the model
        /// tolerates a null host.
        /// </summary>
        WindowLicense wnd = null;
        /// <summary>
        /// Owns the metro dialogs raised on activation errors, and its dispatcher runs the ad
        /// refresh after activation.
        /// </summary>
        MainWindow MainWindow;
        private bool _isAppInTrialMode = false;
        /// <summary>
        /// Set to true before a trial request; only the failure paths of that request set it back
        /// to false.
        /// </summary>
        private bool isBusy = false;
        /// <summary>
        /// Receives a query string built from the Base64-encoded name and email in
        /// ExecuteRequestTrialCodeCommand.
        /// </summary>
        private const string requestTrialUrl = "https://trial.example/freetrial/request.php";
        private const string validateTrialUrl = "https://trial.example/freetrial/validate.php";
        /// <summary>
        /// This and the two constants below are opened with Process.Start from dialog buttons,
        /// chosen by the activation error code.
        /// </summary>
        private const string licensePortalURL = "https://licensing.example/";
        private const string customerSupportURL = "https://licensing.example/support";
        private const string newLicenseURL = "https://www.vendor.example/pricing";

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }


        /// <summary>
        /// Requires exactly seven groups of four letters or digits joined by hyphens, ignoring
        /// case. A 34-character key (7×4 characters plus 6 hyphens) can pass, while six groups or a
        /// trailing space fail because of the ^ and $ anchors.
        /// </summary>
        private readonly Regex productKeyRegex = new Regex(@"^([A-Z0-9]{4})-([A-Z0-9]{4})-([A-Z0-9]{4})-([A-Z0-9]{4})-([A-Z0-9]{4})-([A-Z0-9]{4})-([A-Z0-9]{4})$", RegexOptions.IgnoreCase);
        private readonly Regex validEmailRegex = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
        /// <summary>
        /// Selected tab. IsEnterKey, IsRequestTrial, IsBuy and IsRecover all read and write it.
        /// </summary>
        private LicenseActions licenseAction = LicenseActions.EnterKey;
        /// <summary>
        /// Trial sub-step, read by IsTrialEnterData and IsTrialConfirm.
        /// </summary>
        private TrialSteps trialStep = TrialSteps.EnterYourData;
        private readonly int TrialDays = 7;
        private string trialName;
        private string trialEmail;
        private string trialCode;
        private string licenseKey;

        
        
        #region binding properties
        
        public string TrialName
        {
            get
            {
                return trialName;
            }
            set
            {
                trialName = value;
                NotifyPropertyChanged("TrialName");
            }
        }

        public string TrialEmail
        {
            get
            {
                return trialEmail;
            }
            set
            {
                trialEmail = value;
                NotifyPropertyChanged("TrialEmail");
            }
        }

        public string TrialCode
        {
            get
            {
                return trialCode;
            }
            set
            {
                trialCode = value;
                NotifyPropertyChanged("TrialCode");
            }
        }

        public string LicenseKey
        {
            get
            {
                return licenseKey;
            }
            set
            {
                licenseKey = value;
                NotifyPropertyChanged("LicenseKey");
            }
        }

        public bool IsAppInTrialMode
        {
            get
            {
                return _isAppInTrialMode;
            }
            // Also raises IsRequestTrial, so anything bound to it re-reads when the trial state
            // changes.
            set
            {
                _isAppInTrialMode = value;
                NotifyPropertyChanged("IsAppInTrialMode");
                NotifyPropertyChanged("IsRequestTrial");
            }
        }

        /// <summary>
        /// Every read queries LicenseHelper afresh and assigns IsAppInTrialMode as a side effect,
        /// which raises that property's notices. ActivateTrial raises this property's notice to
        /// force that re-read.
        /// </summary>
        public string TrialModeInfo
        {
            get
            {
                try
                {
                    bool isExp = LicenseHelper.IsTrialExpired;
                    int leftDays = LicenseHelper.TrialDaysLeft;
                    IsAppInTrialMode = LicenseHelper.IsTrialActivated;

                    // Not in trial gives fixed text, and zero or fewer days left gives the expired
                    // text. Otherwise the localized format is filled with the day count, so 5 days
                    // left puts 5 into {0}.
                    if (!IsAppInTrialMode)
                        return "The application is not in trial mode.";

                    else if (string.IsNullOrEmpty(leftDays.ToString()) || Convert.ToInt32(leftDays) <= 0)
                        return string.Format("Trial period has expired on this machine.");

                   else if (Convert.ToInt32(leftDays) > 0)
                        return string.Format(VD.Core.Localization.LocExtension.GetString("LicenseTrialActivated"), leftDays);

                    
                    else
                        return string.Format(VD.Core.Localization.LocExtension.GetString("LicenseTrialActivated"), "7");
                }
                catch (System.Exception ex)
                {
                    // Any failure while querying LicenseHelper yields an empty string, so the
                    // bound text goes blank instead of the exception reaching the binding.
                    string msg = ex.Message;
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// All eight commands are created in InitCommands with a can-execute that returns true, so
        /// the commands themselves never disable their buttons.
        /// </summary>
        public ICommand ActivateCommand { get; private set; }
        public ICommand RequestTrialCommand { get; private set; }
        public ICommand EnterTrialCodeCommand { get; private set; }
        public ICommand GoBackOnTrialCommand { get; private set; }
        public ICommand ConfirmTrialCodeCommand { get; private set; }
        public ICommand BuyCommand { get; private set; }
        public ICommand RecoverCommand { get; private set; }
        public ICommand CloseWindowCommand { get; private set; }

        /// <summary>
        /// The getter is false whenever the app reads as in trial mode, so neither trial step shows
        /// then. The setter ignores the assigned value and selects EnterYourData even when given
        /// false.
        /// </summary>
        public bool IsTrialEnterData
        {
            get
            {
                return trialStep == TrialSteps.EnterYourData && !IsAppInTrialMode;
            }
            set
            {
                trialStep = TrialSteps.EnterYourData;
                NotifyPropertyChanged("IsTrialEnterData");
                NotifyPropertyChanged("IsTrialConfirm");
            }
        }

        /// <summary>
        /// Same rule as IsTrialEnterData: the setter selects ConfirmCode whatever value is
        /// assigned.
        /// </summary>
        public bool IsTrialConfirm
        {
            get
            {
                return trialStep == TrialSteps.ConfirmCode && !IsAppInTrialMode;
            }
            set
            {
                trialStep = TrialSteps.ConfirmCode;
                NotifyPropertyChanged("IsTrialConfirm");
                NotifyPropertyChanged("IsTrialEnterData");
            }
        }

        /// <summary>
        /// One of four mutually exclusive tab flags over licenseAction. Each setter ignores the
        /// value, selects its own action, and notifies all four flags plus IsTrialEnterData.
        /// </summary>
        public bool IsEnterKey
        {
            get
            {
                return licenseAction == LicenseActions.EnterKey;
            }
            set
            {
                licenseAction = LicenseActions.EnterKey;
                NotifyPropertyChanged("IsEnterKey");
                NotifyPropertyChanged("IsRequestTrial");
                NotifyPropertyChanged("IsBuy");
                NotifyPropertyChanged("IsRecover");
                NotifyPropertyChanged("IsTrialEnterData");
            }
        }

        /// <summary>
        /// Setting this selects the trial tab; see IsEnterKey for the shared notification rule.
        /// </summary>
        public bool IsRequestTrial
        {
            get
            {
                return licenseAction == LicenseActions.RequestTrial;
            }
            set
            {
                licenseAction = LicenseActions.RequestTrial;
                NotifyPropertyChanged("IsEnterKey");
                NotifyPropertyChanged("IsRequestTrial");
                NotifyPropertyChanged("IsBuy");
                NotifyPropertyChanged("IsRecover");
                NotifyPropertyChanged("IsTrialEnterData");
            }
        }

        /// <summary>
        /// Setting this selects the buy tab, notifying the same five properties as the other tab
        /// flags.
        /// </summary>
        public bool IsBuy
        {
            get
            {
                return licenseAction == LicenseActions.Buy;
            }
            set
            {
                licenseAction = LicenseActions.Buy;
                NotifyPropertyChanged("IsEnterKey");
                NotifyPropertyChanged("IsRequestTrial");
                NotifyPropertyChanged("IsBuy");
                NotifyPropertyChanged("IsRecover");
                NotifyPropertyChanged("IsTrialEnterData");
            }
        }

        /// <summary>
        /// Setting this selects the recover tab, notifying the same five properties as the other
        /// tab flags.
        /// </summary>
        public bool IsRecover
        {
            get
            {
                return licenseAction == LicenseActions.Recover;
            }
            set
            {
                licenseAction = LicenseActions.Recover;
                NotifyPropertyChanged("IsEnterKey");
                NotifyPropertyChanged("IsRequestTrial");
                NotifyPropertyChanged("IsBuy");
                NotifyPropertyChanged("IsRecover");
                NotifyPropertyChanged("IsTrialEnterData");
            }
        }

      

        #endregion

        /// <summary>
        /// The commands must exist before the view binds to them, so InitCommands runs here.
        /// hostWindow may be null, but mainWindow is used without a check for dialogs and the
        /// dispatcher.
        /// </summary>
        public LicenseModel(WindowLicense hostWindow, MainWindow mainWindow)
        {
            this.wnd = hostWindow;
            this.MainWindow = mainWindow;
            this.InitCommands();
        }

        /// <summary>
        /// Each command maps one-to-one onto a private Execute* handler below.
        /// </summary>
        private void InitCommands()
        {
            this.ActivateCommand = new RelayCommand(this.ExecuteActivateCommand, param => true);
            this.RequestTrialCommand = new RelayCommand(this.ExecuteRequestTrialCodeCommand, param => true);
            this.EnterTrialCodeCommand = new RelayCommand(this.ExecuteEnterTrialCodeCommand, param => true);
            this.GoBackOnTrialCommand = new RelayCommand(this.ExecuteGoBackOnTrialCommand, param => true);
            this.ConfirmTrialCodeCommand = new RelayCommand(this.ExecuteConfirmTrialCodeCommand, param => true);
            this.BuyCommand = new RelayCommand(this.ExecuteBuyCommand, param => true);
            this.RecoverCommand = new RelayCommand(this.ExecuteRecoverCommand, param => true);
            this.CloseWindowCommand = new RelayCommand(this.ExecuteCloseWindowCommand, param => true);
        }

        /// <summary>
        /// exceptionCode collects an error code from some catch blocks, so that the finally block
        /// can decide how to update LicenseRevokedNotified.
        /// </summary>
        private async void ExecuteActivateCommand(object obj)
        {
            string exceptionCode = string.Empty;
            
            // An empty or malformed key is rejected here, before any settings change or
            // LicenseHelper call, and the finally block below does not run for these returns.
            if (string.IsNullOrEmpty(this.LicenseKey))
            {
                MessageBox.Show(VD.Core.Localization.LocExtension.GetString("EnterLicenseKey"), "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else if (!productKeyRegex.IsMatch(this.LicenseKey))
            {
                MessageBox.Show("Invalid product key", "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                // The trial-used flag is cleared and saved before Activate, so it stays cleared
                // even if activation throws.
                ApplicationSettings.Instance.TrialLicenseUsed = false;
                ApplicationSettings.Instance.Save();

                // Activate and then CheckGenuineness; either may throw one of the exception types
                // caught below.
                LicenseHelper.Activate(this.LicenseKey, false);

                LicenseHelper.CheckGenuineness(false);

                // A key that activates but is already past its expiry date is deactivated at once,
                // and the return leaves the window open.
                if (LicenseHelper.IsExpired)
                {
                    string outMsg;
                    LicenseHelper.Deactivate(out outMsg);
                    MessageBox.Show("Product key expired on " + LicenseHelper.KeyExpirationDate, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Activation can leave the app in trial state. The window then stays open and
                // refreshes its trial bindings instead of closing.
                if (LicenseHelper.IsTrialActivated)
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Info,
                        Description = string.Format("Trial license is activated on this device for next {0} days.", LicenseHelper.TrialDaysLeft),
                        Occured = DateTime.Now
                    });

                    MessageBox.Show(string.Format("Trial license is activated on this device for next {0} days.", LicenseHelper.TrialDaysLeft), "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Assigning false still sets trialStep to ConfirmCode, because the setter
                    // ignores the value. The trial flags then read false while the app is in trial
                    // mode.
                    this.IsTrialConfirm = false;
                    this.ActivateTrial();
                }
                else
                {
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Info,
                        Description = VD.Core.Localization.LocExtension.GetString("RegistrationComplete"),
                        Occured = DateTime.Now
                    });

                    MessageBox.Show(VD.Core.Localization.LocExtension.GetString("RegistrationComplete"), "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // The ad refresh goes through the main window's dispatcher; the window is taken
                // from App.Current rather than from the MainWindow field.
                MainWindow.Dispatcher.Invoke(() =>
                {
                    MainWindow mainWindow = (MainWindow)((App)App.Current).MainWindow;
                    mainWindow.ShowAds(AdsHelper.BottomAdUrl, false);
                });

                // Only a full, non-trial activation closes the window on success.
                if(!LicenseHelper.IsTrialActivated)
                    this.ExecuteCloseWindowCommand(null);
            }
            catch (KeyForgeActivateException ex)
            {
                // These four codes get a metro dialog with link buttons. Any other code gets a
                // plain message box and is kept in exceptionCode for the finally block, and both
                // paths close the window afterwards.
                if (ex.Code == "LICENSE_EXPIRED" || ex.Code == "DEVICE_LIMIT_REACHED" || ex.Code == "LICENSE_NOT_ACTIVE_REVOKED" || ex.Code == "VERSION_MISMATCH")
                {
                    // Awaited, so the window close below runs only after the dispatcher call that
                    // builds and shows the dialog has returned.
                    await Task.Run(() =>
                    {
                        this.wnd.Dispatcher.Invoke(() =>
                        {
                            MessageWindow msgDialog = new MessageWindow();
                            MessageWindowViewModel msgDialogVM = (MessageWindowViewModel)msgDialog.ViewModel;

                            msgDialogVM.Message = ex.Message;
                            msgDialogVM.ShowAbilityToDisableNotifications = false;

                            // Expired and device-limit cases: OK opens the license portal and
                            // Cancel only closes. Every handler hides the dialog through the
                            // sender's Host on MainWindow.
                            if (ex.Code == "DEVICE_LIMIT_REACHED" || ex.Code == "LICENSE_EXPIRED")
                            {
                                msgDialogVM.OkCaption = VD.Core.Localization.Resources.LicensePortal;
                                msgDialogVM.OkPressed += (async (sender, args) =>
                                {
                                    Process.Start(licensePortalURL);
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });
                                msgDialogVM.CancelCaption = VD.Core.Localization.LocExtension.GetString("Close");

                                msgDialogVM.CancelPressed += async (sender, e) =>
                                {
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                };
                            }
                            else if (ex.Code == "LICENSE_NOT_ACTIVE_REVOKED")
                            {                               
                                msgDialogVM.OkCaption = VD.Core.Localization.Resources.NewLicense;
                                msgDialogVM.OkPressed += (async (sender, args) =>
                                {
                                    Process.Start(newLicenseURL);
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });
                                msgDialogVM.CancelCaption = VD.Core.Localization.Resources.ContactSupport;

                                msgDialogVM.CancelPressed += (async (sender, e) =>
                                {
                                    Process.Start(customerSupportURL);
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });

                                msgDialogVM.OptionCaption = VD.Core.Localization.LocExtension.GetString("Close");
                                msgDialogVM.OptionPressed += (async (sender, args) =>
                                {
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });
                            }
                            else if (ex.Code == "VERSION_MISMATCH")
                            {
                                msgDialogVM.OkCaption = VD.Core.Localization.Resources.LicensePortal;
                                msgDialogVM.OkPressed += (async (sender, args) =>
                                {
                                    Process.Start(licensePortalURL);
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });
                                msgDialogVM.CancelCaption = VD.Core.Localization.Resources.ContactSupport;

                                msgDialogVM.CancelPressed += (async (sender, e) =>
                                {
                                    Process.Start(customerSupportURL);
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });

                                msgDialogVM.OptionCaption = VD.Core.Localization.LocExtension.GetString("Close");
                                msgDialogVM.OptionPressed += (async (sender, args) =>
                                {
                                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                                });
                            }

                            // The dialog is hosted by MainWindow rather than the license window,
                            // so closing wnd afterwards does not take the dialog with it.
                            DialogManager.ShowMetroDialogAsync(MainWindow, msgDialog);
                            msgDialog.WaitUntilUnloadedAsync();
                        });
                    });
                }
                else
                {
                    // The code is only recorded for codes outside the four dialog cases, so the
                    // dialog cases leave the revoked-notice flag untouched.
                    exceptionCode = ex.Code;
                    MessageBox.Show(ex.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

              this.ExecuteCloseWindowCommand(null);

            }            
            catch (TurboActivateException ex)
            {
                // Mapped to LICENSE_NOT_FOUND, which the finally block skips; the window stays
                // open.
                exceptionCode = "LICENSE_NOT_FOUND";
                MessageBox.Show(ex.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (VD.Core.Exceptions.ServiceUnavailableException ex)
            {
                // The service code is converted to text for the finally block; the window stays
                // open.
                exceptionCode = ex.Code.ToString();
                MessageBox.Show(ex.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch(System.Exception ex)
            {
                // Unexpected failures are logged, shown as a support dialog on MainWindow, and
                // then the license window closes. exceptionCode stays empty here.
                LogManager.Instance.Add(new LogItem
                {
                    Type = LogItemType.Error,
                    Description = ex.Message,
                    Occured = DateTime.Now
                });

                MessageWindow msgDialog = new MessageWindow();
                MessageWindowViewModel msgDialogVM = (MessageWindowViewModel)msgDialog.ViewModel;

                msgDialogVM.Message = "License invalid or unrecognized constraint identifier. Please Contact Support for more information.";
                msgDialogVM.ShowAbilityToDisableNotifications = false;

                msgDialogVM.OkCaption = VD.Core.Localization.Resources.ContactSupport;
                msgDialogVM.OkPressed += (async (sender, args) =>
                {
                    Process.Start(customerSupportURL);
                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                });

                msgDialogVM.CancelCaption = VD.Core.Localization.LocExtension.GetString("Close");

                msgDialogVM.CancelPressed += async (sender, e) =>
                {
                    MessageWindowViewModel vm = (MessageWindowViewModel)sender;
                    await DialogManager.HideMetroDialogAsync(MainWindow, vm.Host);
                };

                DialogManager.ShowMetroDialogAsync(MainWindow, msgDialog);
                msgDialog.WaitUntilUnloadedAsync();
                this.ExecuteCloseWindowCommand(null);
            }
            finally
            {
                    // ALREADY_ACTIVATED sets the notice flag to true. Any other non-empty code
                    // except LICENSE_NOT_FOUND and LICENSE_NOT_ACTIVE sets it to false, and an
                    // empty code leaves it as it was. For example, the TurboActivateException path
                    // gives LICENSE_NOT_FOUND and changes nothing, though settings are saved in
                    // every case.
                    if (!string.IsNullOrEmpty(exceptionCode) && exceptionCode.Equals("ALREADY_ACTIVATED"))
                        ApplicationSettings.Instance.LicenseRevokedNotified = true;

                    else if (!string.IsNullOrEmpty(exceptionCode) && !exceptionCode.Equals("LICENSE_NOT_FOUND") && !exceptionCode.Equals("LICENSE_NOT_ACTIVE"))
                        ApplicationSettings.Instance.LicenseRevokedNotified = false;

                    ApplicationSettings.Instance.Save();                
            }
        }

        /// <summary>
        /// Name and email are validated first, with the name checked before the email, so only the
        /// first failing field is reported. Trial generation then runs on a thread-pool task after
        /// IsBusy is raised.
        /// </summary>
        private void ExecuteRequestTrialCodeCommand(object obj)
        {
            if (!this.ValidateName())
            {
                MessageBox.Show(VD.Core.Localization.LocExtension.GetString("LicenseInvalidName"), "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else if (!this.ValidateEmail())
            {
                MessageBox.Show(VD.Core.Localization.LocExtension.GetString("LicenseInvalidEmail"), "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                // The name and email are Base64-encoded into a query string appended to
                // requestTrialUrl.
                string n = Common.Base64Encode(TrialName);
                string m = Common.Base64Encode(TrialEmail);
                string parameters = string.Concat("name=", n, "&email=", m);
                string url = string.Concat(requestTrialUrl, "?", parameters);
                ResourceLocation res = new ResourceLocation(url);
                HttpHelper h = new HttpHelper();

                this.IsBusy = true;

                Task.Run(() =>
                {
                    try
                    {
                        // GenerateTrial receives the raw name and email. On success, the step
                        // moves to ConfirmCode and ActivateTrial refreshes the trial bindings.
                        LicenseHelper.GenerateTrial(TrialName, TrialEmail);
                        this.IsTrialConfirm = false;
                        this.ActivateTrial();
                }
                    catch (KeyForgeTrialLicenseException error)
                    {
                        // Each failure path clears IsBusy and shows the error text. The
                        // trial-license exception supplies its text through ErrorMessage, not
                        // Message.
                        this.IsBusy = false;
                        MessageBox.Show(error.ErrorMessage, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    catch (VD.Core.Exceptions.ServiceUnavailableException error)
                    {
                        this.IsBusy = false;
                        MessageBox.Show(error.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    catch (System.Exception ex)
                    {
                        this.IsBusy = false;
                        MessageBox.Show(ex.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);

                    }

                    return;
                });
            }
        }
           

        private void ExecuteEnterTrialCodeCommand(object obj)
        {
            // Moves to the code-entry step; the setter ignores the assigned value.
            this.IsTrialConfirm = true;
        }

        private void ExecuteGoBackOnTrialCommand(object obj)
        {
            // Returns to the name and email step.
            this.IsTrialEnterData = true;
        }

        /// <summary>
        /// The code goes to the licence helper's trial activation; a refusal is shown as its
        /// message.
        /// </summary>
        private void ExecuteConfirmTrialCodeCommand(object obj)
        {
            try
            {
                // The local refresh runs only if LicenseHelper.ActivateTrial does not throw, so a
                // rejected code leaves the bindings as they were.
                LicenseHelper.ActivateTrial(this.TrialCode);
                this.ActivateTrial();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Only raises change notices. Re-reading TrialModeInfo is what pulls fresh state from
        /// LicenseHelper and updates IsAppInTrialMode.
        /// </summary>
        private void ActivateTrial()
        {
            this.NotifyPropertyChanged("TrialModeInfo");
            this.NotifyPropertyChanged("IsAppInTrialMode");
            this.NotifyPropertyChanged("IsTrialEnterData");
            this.NotifyPropertyChanged("IsTrialConfirm");
        }

        /// <summary>
        /// Opens the purchase page in the default handler, then selects the key-entry tab.
        /// </summary>
        private void ExecuteBuyCommand(object obj)
        {
            Process.Start("https://www.vendor.example/purchase");
            this.IsEnterKey = true;
        }

        /// <summary>
        /// The recovery page address comes from LicenseHelper.LostKeyUrl rather than a local
        /// constant; the key-entry tab is then selected.
        /// </summary>
        private void ExecuteRecoverCommand(object obj)
        {
            Process.Start(LicenseHelper.LostKeyUrl);
            this.IsEnterKey = true;
        }

        /// <summary>
        /// Used both by the close command and by the activation paths that end the dialog.
        /// </summary>
        private void ExecuteCloseWindowCommand(object obj)
        {
            if(this.wnd != null)
                this.wnd.Close();
        }
     
        /// <summary>
        /// Non-empty and at most 60 characters, so 61 characters fails. A name of only spaces
        /// passes, because IsNullOrEmpty does not trim.
        /// </summary>
        private bool ValidateName()
        {
            return !string.IsNullOrEmpty(this.TrialName) && TrialName.Length <= 60;
        }

        /// <summary>
        /// Empty input fails before the regex runs; see validEmailRegex for the accepted shapes.
        /// </summary>
        private bool ValidateEmail()
        {
            return !string.IsNullOrEmpty(this.TrialEmail) && this.validEmailRegex.IsMatch(this.TrialEmail);
        }

    }
}
