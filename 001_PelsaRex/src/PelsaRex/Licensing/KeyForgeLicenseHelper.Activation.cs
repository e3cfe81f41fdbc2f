using GameAnalyticsSDK.Net;
using System;
using System.Diagnostics;
using VD.Core.ErrorManagement;

namespace PelsaRex.Licensing
{
    /// <summary>
    /// Activation, deactivation and trial requests, each through the KeyForge licence client.
    /// </summary>
    public partial class KeyForgeLicenseHelper
    {
        /// <summary>
        /// Activates the key on this device; the client's KeyForgeActivateException (with the
        /// server's error code) goes to the caller. reActivateToken reuses the stored activation
        /// token, as when a LimeLM key moves over to KeyForge.
        /// </summary>
        public void Activate(string key, bool reActivateToken = false)
        {
            Debug.WriteLine("LicenseHelper.Activate");
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Debugging, Description = "Running KeyForgeLicenseHelper.Activate...", Occured = DateTime.Now });
            try
            {
                KeyForge.ActivateLicense(key, reActivateToken);
            }
            catch (KeyForgeActivateException ex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = string.Format("Failed to activate: {0} {1}", ex.Code, ex.ErrorMessage), Occured = DateTime.Now });
                throw;
            }

            CheckGenuineness();
            if (KeyForge.IsGenuine)
            {
                GameAnalytics.AddDesignEvent("license:activated");
            }
        }

        /// <summary>
        /// Returns false on failure, with the client's reason in error.
        /// </summary>
        public bool Deactivate(out string error)
        {
            error = string.Empty;
            try
            {
                KeyForge.DeactivateLicense();
                CheckGenuineness();
                return true;
            }
            catch (KeyForgeActivateException ex)
            {
                error = ex.ErrorMessage;
            }
            catch (KeyForgeException ex)
            {
                error = ex.Message;
            }
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "Failed to deactivate: " + error, Occured = DateTime.Now });
            return false;
        }

        /// <summary>
        /// Requests a trial licence for the name and e-mail; the client's
        /// KeyForgeTrialLicenseException goes to the caller.
        /// </summary>
        public void GenerateTrial(string name, string email)
        {
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Debugging, Description = "Running KeyForgeLicenseHelper.GenerateTrial...", Occured = DateTime.Now });
            try
            {
                KeyForge.GenerateTrialLicense(name, email);
            }
            catch (KeyForgeTrialLicenseException ex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "Trial request refused: " + ex.ErrorMessage, Occured = DateTime.Now });
                throw;
            }

            CheckGenuineness();
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Information, Description = string.Format("Trial activated: {0}", KeyForge.IsTrialActivated), Occured = DateTime.Now });
        }
    }
}
