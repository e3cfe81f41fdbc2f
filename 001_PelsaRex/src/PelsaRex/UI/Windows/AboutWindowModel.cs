/*
 * Backs the About window's bindings: version text, licence status lines and three commands. The
 * licence properties re-read the edition and LicenseHelper state on every get. They share one
 * test, a PRO edition with no trial active, which separates a registered licence from trial and
 * free use. The licence command uses the same test: it deactivates a registered licence in place,
 * or else opens the licence window modally and then closes the About window. RegisteredTo,
 * ExpiresOn and ActionTitle are re-announced after a deactivation that does not throw, or when the
 * licence window closes.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using VD.Core.FunctionalityManagement;
using VD.Core.Localization;
using PelsaRex.Instrumentation;
using static PelsaRex.Licensing.LicenseFactory;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Windows
{
    public class AboutWindowModel : VD.Core.Common.Notifier
    {
        /// <summary>
        /// Host window; it owns the licence dialog and is closed once that dialog returns.
        /// </summary>
        private readonly WindowAbout wnd;
        /// <summary>
        /// Passed on unchanged to each licence window this model opens.
        /// </summary>
        private readonly MainWindow MainWindow;

        public ICommand EnterLicenseKeyCommand { get; private set; }

        public ICommand GoWebsiteCommand { get; private set; }

        public ICommand OpenHyperlinkCommand { get; private set; }

        public string AppVersionShort
        {
            get
            {
                string appVersion = Assembly.GetEntryAssembly()?.GetName().Version.ToString(3);
                return appVersion;
            }
        }

        public string AppVersion
        {
            get
            {
                string version = AppVersionShort;
                return LocExtension.GetString("Version") + " " + version;
            }
        }

        public string RegisteredTo
        {
            get
            {
                ApplicationVersion version = FunctionalityManagementCore.Instance.Version;

                if (version == ApplicationVersion.PRO && LicenseHelper.IsTrialActivated == false)
                    return LocExtension.GetString("RegisteredTo") + " " + LicenseHelper.LicensedTo;

                if (LicenseHelper.IsTrialActivated == true)
                {
                    // The trial day count is converted to an unsigned 16-bit value and becomes the
                    // first format argument of the localized text.
                    string days = Convert.ToUInt16(LicenseHelper.TrialDaysLeft).ToString();
                    return string.Format(LocExtension.GetString("AboutTrialActivated"), days);
                }

                return LocExtension.GetString("VDLicenseFreeVersion");
            }
        }

        public string ActionTitle
        {
            get
            {
                ApplicationVersion version = FunctionalityManagementCore.Instance.Version;

                if (version == ApplicationVersion.PRO && LicenseHelper.IsTrialActivated == false)
                    return LocExtension.GetString("DeactivateLicense");

                return LocExtension.GetString("VDLicenseEnterLicenseKey");
            }
        }

        public string ExpiresOn
        {
            get
            {
                ApplicationVersion version = FunctionalityManagementCore.Instance.Version;

                // Registered licences show the expiry only when the date's text form is non-empty;
                // trial users get the same check on the next line, and free users always get an
                // empty string.
                if (version == ApplicationVersion.PRO && LicenseHelper.IsTrialActivated == false)
                    return string.IsNullOrEmpty(LicenseHelper.KeyExpirationDate.ToString()) ? string.Empty : LocExtension.GetString("LicenseExpiresDate") + " " + LicenseHelper.KeyExpirationDate;

                return ((string.IsNullOrEmpty(LicenseHelper.KeyExpirationDate.ToString()) == false) && (LicenseHelper.IsTrialActivated == true)) ? LocExtension.GetString("LicenseExpiresDate") + " " + LicenseHelper.KeyExpirationDate : string.Empty;
            }
        }

        public AboutWindowModel(WindowAbout host, MainWindow mainWindow)
        {
            wnd = host;
            this.MainWindow = mainWindow;

            // Every command can always execute; each wraps one private handler below.
            EnterLicenseKeyCommand = new RelayCommand(new Action<object>(this.ExecuteEnterLicenseKeyCommand), (param) => true);
            GoWebsiteCommand = new RelayCommand(new Action<object>(this.ExecuteGoWebsiteCommand), (param) => true);
            OpenHyperlinkCommand = new RelayCommand(new Action<object>(this.ExecuteHyperlinkCommand), (param) => true);
        }

        private void ExecuteEnterLicenseKeyCommand(object obj)
        {
            ApplicationVersion version = FunctionalityManagementCore.Instance.Version;

            // Without braces, the try and catch form the whole if body, so the else pairs with
            // this if.
            if (version == ApplicationVersion.PRO && LicenseHelper.IsTrialActivated == false)
                try
                {
                    string msg = string.Empty;
                    // The text returned through msg is not used; only ServiceUnavailableException
                    // is caught, and any other exception leaves the handler.
                    LicenseHelper.Deactivate(out msg);

                    NotifyPropertyChanged(nameof(RegisteredTo));
                    NotifyPropertyChanged(nameof(ExpiresOn));
                    NotifyPropertyChanged(nameof(ActionTitle));
                }
                catch (VD.Core.Exceptions.ServiceUnavailableException ex)
                {
                    MessageBox.Show(ex.Message, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            else
            {
                WindowLicense wnd = new WindowLicense(this.MainWindow) { Owner = this.wnd };

                // Refreshing on Closed picks up a licence entered in the dialog; ShowDialog blocks
                // until then, and afterwards the About window is closed.
                wnd.Closed += (e, args) =>
                {
                    NotifyPropertyChanged(nameof(RegisteredTo));
                    NotifyPropertyChanged(nameof(ExpiresOn));
                    NotifyPropertyChanged(nameof(ActionTitle));
                };

                wnd.ShowDialog();
                this.wnd.Close();
            }
        }

        private void ExecuteGoWebsiteCommand(object obj)
        {
            Process.Start("https://www.website.example");
        }

        private void ExecuteHyperlinkCommand(object link)
        {
            Process.Start(link.ToString());
        }
    }
}
