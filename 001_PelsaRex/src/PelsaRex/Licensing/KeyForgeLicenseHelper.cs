/*
 * Exposes license state through ILicenseHelper by forwarding nearly every member to the static
 * KeyForge field, which Init creates. Init then runs CheckGenuineness and logs the resulting tier
 * and trial state. The forwarding members therefore depend on Init having run first.
 * CheckGenuineness validates through KeyForge, and when that fails it tries once per process to
 * carry over a key that TurboActivate still reports as genuine, by passing it to Activate and then
 * deactivating it in TurboActivate. Failures reported by the server arrive as KeyForgeException,
 * and its JSON body decides whether local license data is re-validated, deleted or only logged.
 */
using GameAnalyticsSDK.Net;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using VD.Core.ErrorManagement;
using VD.Core.Exceptions;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using wyDay.TurboActivate;

namespace PelsaRex.Licensing
{
    public partial class KeyForgeLicenseHelper : ILicenseHelper
    {
        /// <summary>
        /// Backing field for the TurboActivate property, created on its first read. The only reads
        /// here are on the carry-over path in CheckGenuineness.
        /// </summary>
        private static TurboActivate _turboInstance;
        /// <summary>
        /// Shared by every instance and assigned by Init. The members below dereference it with no
        /// null check, so they rely on it having been set.
        /// </summary>
        internal static KeyForge KeyForge;
        private static TurboActivate TurboActivate
        {
            get
            {
                // Building the object on first access means no TurboActivate instance exists
                // unless the carry-over path runs.
                if (_turboInstance == null)
                    _turboInstance = new TurboActivate("YOUR_TURBOACTIVATE_PRODUCT_ID", null);

                return _turboInstance;
            }
        }
        public void Init()
        {
            Debug.WriteLine("LicenseHelper.Init");
            try
            {
                // Each Init call replaces any earlier KeyForge. CheckGenuineness must come after
                // this line because it reads the field.
                KeyForge = new KeyForge();
                CheckGenuineness();
                // Logged after CheckGenuineness, so PLUS or FREE reflects the state that
                // validation left behind.
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Information, Description = "License: " + (KeyForge.IsGenuine ? "PLUS" : "FREE"), Occured = DateTime.Now });
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Information, Description = string.Format("Trial activated: {0}", KeyForge.IsTrialActivated), Occured = DateTime.Now });
            }
            catch (TurboActivateException ex)
            {
                // Only TurboActivateException is caught here, so other failures from the KeyForge
                // constructor reach the caller. CheckGenuineness catches its own exceptions.
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "Failed to check if activated: " + ex.Message, Occured = DateTime.Now });
            }
        }

        public string GetAppTitle(bool includeLicenseHolder = false)
        {
            // Example: a genuine license with includeLicenseHolder true gives the premium name, "
            // - ", the localized RegisteredTo text, a space and LicensedTo.
            if (KeyForge.IsGenuine)
            {
                string spro = "TelmeLin Premium";
                return !includeLicenseHolder ? spro : spro + " - " + LocExtension.GetString("RegisteredTo") + " " + KeyForge.LicensedTo;
            }
            else
                return "TelmeLin Trial";
        }

        /// <summary>
        /// Matches runs of one to five digits. A longer run splits into several matches, so six
        /// digits yield a five-digit match and a one-digit match.
        /// </summary>
        private static readonly Regex NameEncodingRegex = new Regex(@"(?:\d{1,5})");

        /// <summary>
        /// Treats a string with at least three digit runs as a list of character codes. Example:
        /// "72 105 33" becomes "&amp;#72;&amp;#105;&amp;#33;", which HTML-decodes to "Hi!". Text
        /// between the runs is dropped. With fewer than three runs the input is returned unchanged.
        /// A null input makes Regex.Matches throw ArgumentNullException.
        /// </summary>
        private static string DecodeName(string encodedName)
        {
            var matches = NameEncodingRegex.Matches(encodedName);
            if (matches.Count >= 3)
            {
                //Codepage entities must be converted..
                var conversionBuilder = new StringBuilder(encodedName.Length + (matches.Count * 3));
                foreach (var t in matches)
                {
                    conversionBuilder.AppendFormat("&#{0};", t);
                }
                return WebUtility.HtmlDecode(conversionBuilder.ToString());
            }
            else
            {
                return encodedName;
            }
        }

        /// <summary>
        /// Once true, later CheckGenuineness calls skip the TurboActivate carry-over for the rest
        /// of the process. It is set after the attempt completes or after a TurboActivateException.
        /// Any other exception leaves it false, so the next call tries again.
        /// </summary>
        static bool checkUserForLimeLM = false;
        static readonly object _lockLimeLmFunc = new object();

        public bool IsGenuine => KeyForge.IsGenuine;
        public bool IsPlus => KeyForge.IsPlus;
        public bool IsExpired => KeyForge.IsExpired;
        public bool IsTrialExpired => KeyForge.IsTrialExpired;
        public bool IsV6Key => KeyForge.IsV6Key;
        public bool IsLifetimeLicense => KeyForge.IsLifetimeLicense;
        public bool IsTrialActivated => KeyForge.IsTrialActivated;
        public string LostKeyUrl => KeyForge.LostKeyUrl;
        public string LicensedTo => KeyForge.LicensedTo;
        public int TrialDaysLeft => KeyForge.TrialDaysLeft;
        public string LicenseType => KeyForge.LicenseType;
        public DateTime? KeyExpirationDate => KeyForge.LicenseExpiresAt;
        public string GetKey() => KeyForge.GetKey();
        public LicenseEngineType LicenseEngine => LicenseEngineType.Keyforge;
        public bool HasActivationToken => KeyForge.HasActivationToken;

        public void CheckGenuineness(bool showErrorMessage = false)
        {
            Debug.WriteLine("LicenseHelper.CheckGenuineness");
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Debugging, Description = "Running KeyForgeLicenseHelper.CheckGenuineness...", Occured = DateTime.Now });
            try
            {
                // ValidateLicense runs first on every call because of the && short-circuit order;
                // the flag is consulted only when validation returns false.
                if (!KeyForge.ValidateLicense() && checkUserForLimeLM == false)
                {
                    lock (_lockLimeLmFunc)
                    {
                        try
                        {
                            // Only a Genuine result triggers the carry-over. Any other result
                            // still sets the flag below, so the check is not repeated.
                            var isgenuinex = TurboActivate.IsGenuine();
                            if (isgenuinex == IsGenuineResult.Genuine)
                            {
                                var key = TurboActivate.GetPKey();
                                // Activate runs before Deactivate. If Activate throws, the
                                // TurboActivate activation is left in place and the catch blocks
                                // below decide whether the flag is set.
                                Activate(key, true);
                                TurboActivate.Deactivate(true);
                            }
                            checkUserForLimeLM = true;
                        }
                        catch (TurboActivateException tae)
                        {
                            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = string.Format("{0}: {1}", tae, tae.Message), Occured = DateTime.Now });
                            checkUserForLimeLM = true;
                        }
                        catch (Exception ex)
                        {
                            // The general catch also takes KeyForge errors raised by Activate. It
                            // leaves the flag false, so the next call retries the carry-over.
                            LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "LicenseHelper.CheckGenuineness Switching from LimeLM to Keyforge: " + ex.Message, Occured = DateTime.Now });
                            GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "LicenseHelper.CheckGenuineness: " + ex.Message);
                        }
                    }
                }
            }
            catch (KeyForgeException ex)
            {
                // ErrorBody is parsed as JSON. If it is not valid JSON, JObject.Parse throws
                // inside this catch block, and the sibling catch below does not handle it, so the
                // exception leaves the method.
                var errorMessage = ex.ErrorBody;
                var loginStatusCode = (int)ex.StatusCode;
                Debug.WriteLine(string.Format("CheckGenuineness HTTP Error: {0}", loginStatusCode));
                Debug.WriteLine(errorMessage);
                JObject wsresponse = JObject.Parse(errorMessage);
                switch (ex.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        {
                            // A body without "error" or "code" throws NullReferenceException here,
                            // which also escapes the method.
                            var errorCode = wsresponse["error"]["code"].Value<string>();
                            if (errorCode == "INVALID_TOKEN")
                            {
                                try
                                {
                                    // The null-conditional reads turn a missing details object or
                                    // flag into null, which is handled the same as false.
                                    bool? isDeactivatedFromWeb = wsresponse["error"]["details"]?["is_deactivated_from_web"]?.Value<bool>();
                                    if (!isDeactivatedFromWeb.HasValue || isDeactivatedFromWeb == false)
                                    {
                                        // If the token was not deactivated from the web,
                                        // validation is retried. Otherwise the local license
                                        // properties are deleted.
                                        KeyForge.ValidateLicense();
                                    }
                                    else
                                    {
                                        KeyForge.DeleteLicenseProperties(true);
                                    }
                                }
                                catch (KeyForgeActivateException ex1)
                                {
                                    // The activation error is shown only when the caller asked for
                                    // it; otherwise it is dropped without logging.
                                    if (showErrorMessage)
                                    {
                                        MessageBox.Show(ex1.ErrorMessage, "TelmeLin", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any other failure of the retry is logged with the message of
                                    // the outer KeyForgeException.
                                    LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = ex.Message, Occured = DateTime.Now });
                                }
                            }
                            break;
                        }
                    case HttpStatusCode.NotFound:
                        {
                            var errorCode = wsresponse["error"]["code"].Value<string>();
                            // Any other 404 error code is ignored without logging.
                            if (errorCode == "LICENSE_NOT_FOUND")
                            {
                                var errorMessage1 = wsresponse["error"]["message"]?.Value<string>();
                                // The local license data is deleted, the full body is logged, and
                                // only the server's message text goes to analytics.
                                KeyForge.DeleteLicenseProperties();
                                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "LicenseHelper.CheckGenuineness.KeyForgeException: " + errorMessage, Occured = DateTime.Now });
                                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "LicenseHelper.CheckGenuineness: " + errorMessage1);
                            }
                            break;
                        }
                    default:
                        // Every other status code is logged and reported, and local license state
                        // is left untouched.
                        LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "LicenseHelper.CheckGenuineness.KeyForgeException: " + errorMessage, Occured = DateTime.Now });
                        GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "LicenseHelper.CheckGenuineness.KeyForgeException: " + ex.Message);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "LicenseHelper.CheckGenuineness Exception: " + ex.Message, Occured = DateTime.Now });
                // After a non-KeyForge failure the server health check runs, but its result is
                // discarded.
                CheckServerHealth();
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "LicenseHelper.CheckGenuineness Exception: " + ex.Message);
            }
        }

        public bool CheckServerHealth() { return KeyForge.CheckServerHealth(); }
        public void DeleteActivationToken() { KeyForge.DeleteActivationToken(); }
        /// <summary>
        /// Trials are not supported through this engine, so every call throws
        /// NotSupportedException.
        /// </summary>
        public void ActivateTrial(string code) => throw new NotSupportedException("Function Not Supported");
    }
}
