/*
 * Implements ILicenseHelper on TurboActivate, with a trial kept in application settings. The
 * static TurboActivate instance is created by Init. The last IsGenuine result is refreshed by
 * CheckGenuineness, which Activate and Deactivate also call. IsGenuine combines these two and
 * raises StatusChanged whenever its answer flips. Trial state is stored as an encrypted code and
 * expiry date plus the TrialLicenseUsed flag. ActivateTrial creates or re-reads that state, and
 * UseTrialCustom recomputes the days left from it. Static helpers query the LimeLM web API for a
 * key's ID and revoked flag, stripping the callback wrapper from each response.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using wyDay.TurboActivate;
using GameAnalyticsSDK.Net;
using System.Text;

namespace PelsaRex.Licensing
{
    public class LimeLMLicenseHelper : ILicenseHelper
    {
        const string GetPKeyIdUrlFomat = "https://wyday.com/limelm/api/rest/?method=limelm.pkey.getID&api_key=YOUR_LIMELM_API_KEY&format=json&pkey={0}";
        const string GetPKeyDetailsUrlFormat = "https://wyday.com/limelm/api/rest/?method=limelm.pkey.getDetails&api_key=YOUR_LIMELM_API_KEY&format=json&pkey_id={0}";
        const string GetPKeyDetails = "https://licensing-wrapper.example/paddle/limelmwrapper.php?pkey={0}";

        private static readonly Regex NameEncodingRegex = new Regex(@"(?:\d{1,5})");
        /// <summary>
        /// Shared by all instances and assigned in Init. Most members dereference it directly, so
        /// they need Init to have run.
        /// </summary>
        internal static TurboActivate TurboActivate;
        /// <summary>
        /// The last TurboActivate IsGenuine result, written only in CheckGenuineness and read by
        /// IsGenuine.
        /// </summary>
        internal static IsGenuineResult GenuineResult;
        /// <summary>
        /// Holds the last answer for change detection. It starts false, so the first genuine read
        /// raises StatusChanged.
        /// </summary>
        private static bool _prevGenuine;
        /// <summary>
        /// Written by the trial-change handler, ActivateTrial, UseTrialCustom, UseTrial,
        /// CheckForTrialExpired and the key path of CheckGenuineness, which resets it to 0.
        /// </summary>
        public int TrialDaysLeft { get; set; }
        public bool IsTrialActivated { get; set; }
        public bool IsTrialExpired { get; set; }
        /// <summary>
        /// Set only by IsKeyExpired, as a long date formatted in the application language.
        /// </summary>
        internal static string ExpirationDate { get; private set; }
        /// <summary>
        /// Gets a value indicating whether this license is plus.
        /// </summary>
        /// <value>
        /// <c>true</c> if this license is plus; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlus => IsGenuine || IsTrialActivated;

        /// <summary>
        /// Gets the license type.
        /// </summary>
        /// <value>
        /// The license type.
        /// </value>
        public string LicenseType
        {
            get
            {
                // A genuine key outranks an active trial, so an activated key with a running trial
                // reports "Permanent".
                if (IsGenuine)
                    return "Permanent";
                else if (IsTrialActivated)
                    return "Trial";
                else
                    return "Free";
            }
        }

        /// <summary>
        /// Gets the licensed to.
        /// </summary>
        /// <value>
        /// The licensed to.
        /// </value>
        public string LicensedTo => IsGenuine ? TurboActivate.GetFeatureValue("name") : string.Empty;

        /// <summary>
        /// Filled by the key path of CheckGenuineness from the "expires" feature value.
        /// </summary>
        public DateTime? KeyExpirationDate { get; set; }

        public bool IsExpired
        {
            get
            {
                // With no expiry date the key never counts as expired. The comparison uses local
                // time.
                if (KeyExpirationDate.HasValue)
                {
                    return DateTime.Now > KeyExpirationDate;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <returns></returns>
        public string GetKey() => IsGenuine ? TurboActivate.GetPKey() : string.Empty;
        public LicenseEngineType LicenseEngine => LicenseEngineType.LimeLM;
        /// <summary>
        /// IsV6Key and IsLifetimeLicense are set only in the key path of CheckGenuineness.
        /// </summary>
        public bool IsV6Key { get; private set; }
        public bool IsLifetimeLicense { get; private set; }
        public string LostKeyUrl => string.Empty;
        public bool HasActivationToken { get { return false; } }

        public static event EventHandler StatusChanged;

        public bool IsGenuine
        {
            get
            {
                // InternetError also counts as genuine, so an activated key stays genuine when the
                // online check fails. Every case still requires IsActivated to be true.
                bool isGen = TurboActivate != null
                    && (GenuineResult == IsGenuineResult.Genuine
                        || GenuineResult == IsGenuineResult.GenuineFeaturesChanged
                        || GenuineResult == IsGenuineResult.InternetError)
                    && TurboActivate.IsActivated();

                // Every read can raise the event, with a null sender because it is static.
                // Handlers run synchronously inside the getter.
                if (_prevGenuine != isGen)
                {
                    _prevGenuine = isGen;
                    StatusChanged?.Invoke(null, new EventArgs());
                }
                return isGen;
            }
        }

        public void Init()
        {
            try
            {
                TurboActivate = new TurboActivate("YOUR_TURBOACTIVATE_PRODUCT_ID", null);
                // The handler is attached before CheckGenuineness, so trial changes reported
                // during that first check already update TrialDaysLeft.
                TurboActivate.TrialChange += TurboActivate_TrialChange;
                CheckGenuineness();
            }
            catch (TurboActivateException ex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "Failed to Init LimeLM: " + ex.Message, Occured = DateTime.Now });
            }
        }

        private void TurboActivate_TrialChange(object sender, StatusArgs e)
        {
            // Refreshes the days left from TurboActivate each time it reports a trial change.
            int daysLeft = Convert.ToInt32(TurboActivate.TrialDaysRemaining());
            TrialDaysLeft = daysLeft;
        }

        public void ActivateTrial(string code = null)
        {

            var trialCode = ApplicationSettings.Instance.TrialCode;
            var trialExpireDate = ApplicationSettings.Instance.TrialCodeExpireDate;

            // For a trial that was already used, days left are taken from the stored date,
            // truncated by TimeSpan.Days and then clamped to 0..7. Example: 2.6 days remaining
            // gives 2. The code and date may be overwritten by the branches below.
            if (ApplicationSettings.Instance.TrialLicenseUsed)
            {
                //Trial Remaing logic start here
                var decryptTrialCode = LicenseEncryptionHelper.Decrypt(trialCode, LicenseEncryptionHelper.key);
                var decryptTrialDate = LicenseEncryptionHelper.Decrypt(trialExpireDate, LicenseEncryptionHelper.key);
                var timespan = Convert.ToDateTime(decryptTrialDate) - DateTime.Now;
                var remaingDays = timespan.Days;

                TrialDaysLeft = remaingDays <= 0 ? Convert.ToUInt16(0) : Convert.ToUInt16(remaingDays);
                if (TrialDaysLeft > 7) { TrialDaysLeft = 7; }

            }
            // With no stored code and no date, a new seven-day trial starts. Next excludes its
            // upper bound, so the code falls in 100000..999998. Both values are encrypted, saved
            // and flagged as used.
            if (string.IsNullOrEmpty(trialCode) && string.IsNullOrEmpty(trialExpireDate))
            {
                ApplicationSettings.Instance.TrialLicenseUsed = false;

                IsTrialActivated = false;
                IsTrialExpired = false;
                TrialDaysLeft = 0;

                Random r = new Random();
                int ituniquecode = r.Next(100000, 999999);

                var trialcodeEncrypt = LicenseEncryptionHelper.EncryptTrial(ituniquecode.ToString(), LicenseEncryptionHelper.key);
                // The expiry is stored as DateTime.ToString text and read back by
                // Convert.ToDateTime, both using the current culture.
                var trialcodeEncryptDate = LicenseEncryptionHelper.EncryptTrial(DateTime.Now.AddDays(7).ToString(), LicenseEncryptionHelper.key);

                TrialDaysLeft = 7;
                IsTrialExpired = false;
                IsTrialActivated = true;

                ApplicationSettings.Instance.TrialCode = trialcodeEncrypt;
                ApplicationSettings.Instance.TrialCodeExpireDate = trialcodeEncryptDate;

                ApplicationSettings.Instance.TrialLicenseUsed = true;
                ApplicationSettings.Instance.Save();
            }
            else if (!string.IsNullOrEmpty(trialCode) && !string.IsNullOrEmpty(trialExpireDate))
            {
                var decryptTrialCode = LicenseEncryptionHelper.Decrypt(trialCode, LicenseEncryptionHelper.key);
                var decryptTrialDate = LicenseEncryptionHelper.Decrypt(trialExpireDate, LicenseEncryptionHelper.key);
                var timespan = Convert.ToDateTime(decryptTrialDate) - DateTime.Now;
                // Rounding up counts a partial day as a whole one. Example: 0.2 days remaining
                // gives 1, and -0.5 gives 0, which counts as expired.
                var isTrialExpireDate = (int)Math.Ceiling(timespan.TotalDays);


                if (isTrialExpireDate <= 0)
                {

                    TrialDaysLeft = isTrialExpireDate <= 0 ? Convert.ToUInt16(0) : Convert.ToUInt16(isTrialExpireDate);

                    ApplicationSettings.Instance.TrialLicenseUsed = false;
                    IsTrialExpired = true;
                    ApplicationSettings.Instance.Save();
                    // The exception is thrown after Save, so the expired state and the cleared
                    // flag persist.
                    throw new Exception("Trial already consumed by this systerm.");
                }
                else if (isTrialExpireDate > 0)
                {
                    TrialDaysLeft = isTrialExpireDate <= 0 ? Convert.ToUInt16(0) : Convert.ToUInt16(isTrialExpireDate);

                    IsTrialExpired = false;
                    ApplicationSettings.Instance.TrialLicenseUsed = true;
                    IsTrialActivated = true;
                    ApplicationSettings.Instance.Save();
                }
            }

        }

        public void UseTrialCustom()
        {
            try
            {
                // Runs only when the flag is set; otherwise nothing changes. Any failure, such as
                // an undecryptable value, is swallowed by the empty catch.
                if (ApplicationSettings.Instance.TrialLicenseUsed == true)
                {
                    var trialcode = ApplicationSettings.Instance.TrialCode;
                    var trialcodeexpiredate = ApplicationSettings.Instance.TrialCodeExpireDate;


                    var decryptTrialCode = LicenseEncryptionHelper.Decrypt(trialcode, LicenseEncryptionHelper.key);
                    var decryptTrialDate = LicenseEncryptionHelper.Decrypt(trialcodeexpiredate, LicenseEncryptionHelper.key);
                    var timespan = Convert.ToDateTime(decryptTrialDate) - DateTime.Now;
                    // Rounds up the same way as ActivateTrial: 1.1 days gives 2, and -0.3 gives 0,
                    // which expires the trial.
                    var remaingdays = (int)Math.Ceiling(timespan.TotalDays);

                    TrialDaysLeft = remaingdays <= 0 ? Convert.ToUInt16(0) : Convert.ToUInt16(remaingdays);

                    if (remaingdays <= 0)
                    {

                        TrialDaysLeft = remaingdays <= 0 ? Convert.ToUInt16(0) : Convert.ToUInt16(remaingdays);

                        // Clearing the flag sends later CheckGenuineness calls down the key path
                        // instead of this trial path.
                        ApplicationSettings.Instance.TrialLicenseUsed = false;
                        IsTrialExpired = true;
                        IsTrialActivated = false;
                    }
                    else if (remaingdays > 0)
                    {
                        TrialDaysLeft = remaingdays <= 0 ? Convert.ToUInt16(0) : Convert.ToUInt16(remaingdays);

                        IsTrialExpired = false;
                        ApplicationSettings.Instance.TrialLicenseUsed = true;
                        IsTrialActivated = true;
                    }
                    ApplicationSettings.Instance.Save();
                }
            }
            catch
            {
            }
        }

        public void UseTrial()
        {
            try
            {
                // Starts the TurboActivate trial. On first use the days left are capped at 7 and
                // the flag is set but not saved here. Any exception is swallowed.
                TurboActivate.UseTrial();

                if (ApplicationSettings.Instance.TrialLicenseUsed == false)
                {
                    TrialDaysLeft = Convert.ToInt32(TurboActivate.TrialDaysRemaining());
                    if (TrialDaysLeft > 7)
                    { TrialDaysLeft = 7; }
                    ApplicationSettings.Instance.TrialLicenseUsed = true;
                }
                else
                {
                    TrialDaysLeft = Convert.ToInt32(TurboActivate.TrialDaysRemaining());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The name and email are ignored; this only runs ActivateTrial.
        /// </summary>
        public void GenerateTrial(string name, string email) { ActivateTrial(null); }
        public void DeleteActivationToken() { }
        public bool CheckServerHealth()
        {
            // This engine has no server health check, so it always reports false.
            return false;
        }

        /// <summary>
        /// Determines whether the trial has expired.
        /// </summary>
        public bool CheckForTrialExpired()
        {

            try
            {
                // Refreshes the days left, then returns IsTrialExpired as last set elsewhere. It
                // returns false when TurboActivate throws.
                TrialDaysLeft = Convert.ToInt32(TurboActivate.TrialDaysRemaining());
                return IsTrialExpired;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the product key.
        /// </summary>
        /// <returns>The product key if it's activated, otherwise the empty string.</returns>
        internal static string GetLicenceKey()
        {
            try
            {
                // Any exception, including one from an uninitialized TurboActivate, gives an empty
                // string.
                return TurboActivate.GetPKey();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Activates the specified product key.
        /// </summary>
        /// <param name="key">The product key</param>
        /// <exception cref="wyDay.TurboActivate.TurboActivateException">The product key is not legitimate or has expired</exception>
        public void Activate(string key, bool reActivateToken = false)
        {
            try
            {
                // TA_SYSTEM stores the key for the whole system rather than per user.
                var flags = TA_Flags.TA_SYSTEM;
                bool isValidKey = TurboActivate.CheckAndSavePKey(key, flags);
                if (isValidKey)
                {
                    TurboActivate.Activate();
                    CheckGenuineness();
                }
                else
                {
                    // An invalid key is rejected with a localized message, then logged and
                    // rethrown by the catch below.
                    throw new TurboActivateException(Resources.LicenseIncorrectProductKey);
                }
            }
            catch (TurboActivateException taex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "Failed to activate: " + taex.Message, Occured = DateTime.Now });
                // The exception is rethrown as a new TurboActivateException carrying only the
                // message.
                throw new TurboActivateException(taex.Message);
            }
            // After a successful activation, a genuine result is reported to analytics. An expired
            // key is deactivated, ignoring errors, and rejected. If neither is true, the method
            // returns quietly.
            if (IsGenuine)
            {
                GameAnalytics.AddDesignEvent("license:activated");
            }
            else if (IsExpired)
            {
                try
                {
                    TurboActivate.Deactivate(true);
                }
                catch (TurboActivateException)
                {
                }
                throw new TurboActivateException(Resources.LicenseIncorrectProductKeyExpired);
            }
        }
        /// <summary>
        /// Deactivates the product key.
        /// </summary>
        /// <param name="error">The error message on failure.</param>
        /// <returns>True if successful</returns>
        public bool Deactivate(out string error)
        {
            error = string.Empty;
            try
            {
                TurboActivate.Deactivate(true);
                // Refreshes the stored result so IsGenuine reflects the deactivation. Failures
                // come back through error instead of an exception.
                CheckGenuineness();
                return true;
            }
            catch (TurboActivateException taex)
            {
                error = taex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks the genuineness.
        /// </summary>
        public void CheckGenuineness(bool showErrorMessage = false)
        {
            // This call sits outside the try, so a TurboActivateException from it reaches the
            // caller; Init catches it there.
            GenuineResult = TurboActivate.IsGenuine();

            var trialStatus = ApplicationSettings.Instance.TrialLicenseUsed;
            try
            {
                if (trialStatus == true)
                {
                    // While a custom trial is recorded, the key's feature values are not read at
                    // all.
                    UseTrialCustom();
                }
                else
                {
                    var expires = TurboActivate.GetFeatureValue("expires");
                    // Only TurboActivateException is caught below, so a FormatException from an
                    // unparseable date escapes the method.
                    KeyExpirationDate = DateTime.Parse(expires, CultureInfo.InvariantCulture);
                    //https://github.com/wyDay/TurboActivate/blob/master/DOCS.md#isgenuine specifies that the problem with IsDateValid is that the custom feature isn't a valid date format. So check to see if the date is about 100 years from now...
                    IsLifetimeLicense = KeyExpirationDate.Value.Subtract(DateTime.UtcNow) > TimeSpan.FromDays(365 * 100);
                    IsTrialActivated = false;
                    var version = TurboActivate.GetFeatureValue("version");
                    // Only the exact feature value "6" marks a version 6 key.
                    IsV6Key = !string.IsNullOrEmpty(version) && version.Equals("6");
                    TrialDaysLeft = 0;
                }
            }
            catch (TurboActivateException taex)
            {
                var system = taex.Message;
            }
        }
        public bool IsKeyExpired()
        {
            try
            {

                // The wrapper turns lookup failures into null. A missing or unparseable value
                // reports not expired.
                var expires = GetTurboActivateFeatureValue("expires");

                if (!string.IsNullOrEmpty(expires))
                {
                    DateTime chkDate;
                    if (DateTime.TryParse(expires, out chkDate))
                    {
                        // An unknown language name makes CultureInfo throw
                        // CultureNotFoundException, which this catch does not handle.
                        ExpirationDate = chkDate.ToString("MMMM dd, yyyy", new CultureInfo(ApplicationSettings.Instance.Language));
                        // The expiry decision comes from TurboActivate's own date check, negated;
                        // the local parse above only gates it and fills ExpirationDate.
                        return !TurboActivate.IsDateValid(GetTurboActivateFeatureValue("expires"), TA_DateCheckFlags.TA_HAS_NOT_EXPIRED);
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (TurboActivateException taex)
            {
                var system = taex.Message;
                return false;
            }
        }

        public static string GetTurboActivateFeatureValue(string featureName)
        {
            string featureValue = null;
            try
            {
                // Any exception, including one from a null TurboActivate, yields null instead of
                // propagating.
                featureValue = TurboActivate.GetFeatureValue(featureName);
            }
            catch
            {
                featureValue = null;
            }

            return featureValue;
        }
        public string GetAppTitle(bool includeLicenseHolder = false)
        {
            if (IsGenuine)
            {
                string spro = "TelmeLin Premium";
                return !includeLicenseHolder ? spro : spro + " - " + LocExtension.GetString("RegisteredTo") + " " + LicensedTo;
            }
            else
                return "TelmeLin Trial";
        }


        /// <summary>
        /// Decode Name in String
        /// </summary>
        /// <param name="encodedName"></param>
        /// <returns></returns>
        private static string DecodeName(string encodedName)
        {
            // Same decoding as the KeyForge helper. Three or more digit runs become character
            // references, which are then HTML-decoded; otherwise the input is returned unchanged.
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
        /// Get (PKey) key id from WebSite
        /// </summary>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public static string GetProductKeyId(string pKey)
        {
            HttpHelper httpHelper = new HttpHelper();
            var url = string.Format(GetPKeyIdUrlFomat, pKey);
            var callbackString = httpHelper.GetData(new ResourceLocation(url));
            if (string.IsNullOrEmpty(callbackString))
            {
                // An empty response is reported as WebException. A malformed one fails later in
                // JObject.Parse.
                throw new WebException("No data received");
            }

            // TrimStart removes any leading characters found in the prefix's character set, not
            // the exact prefix. This works because the JSON body begins with "{", which is not in
            // that set.
            callbackString = callbackString.TrimEnd(')').TrimStart("jsonLimeLMApi(".ToCharArray());

            var wsresponse = Newtonsoft.Json.Linq.JObject.Parse(callbackString);
            // Expects the shape {"pkey":{"id":...}}. A missing node throws NullReferenceException.
            return wsresponse["pkey"]["id"].Value<string>();

        }

        static string GetProductKeyDetails(string pKeyId)
        {
            HttpHelper httpHelperGetKey = new HttpHelper();
            var urlGetKey = string.Format(GetPKeyDetailsUrlFormat, pKeyId);
            var callbackStringGetKey = httpHelperGetKey.GetData(new ResourceLocation(urlGetKey));
            if (string.IsNullOrEmpty(callbackStringGetKey))
            {
                throw new WebException("No data received");
            }

            // Returns the unwrapped JSON text without parsing it; the caller parses it.
            return callbackStringGetKey.TrimEnd(')').TrimStart("jsonLimeLMApi(".ToCharArray());
        }


        public static bool IsProductKeyRevoked(string pKey)
        {
            // Makes two HTTP calls in sequence, one for the key ID and one for its details. Either
            // can throw WebException on an empty response.
            var pKeyId = GetProductKeyId(pKey);
            var callbackString = GetProductKeyDetails(pKeyId);
            var wsresponse = Newtonsoft.Json.Linq.JObject.Parse(callbackString);
            return wsresponse["pkey"]["revoked"].Value<bool>();
        }
    }
}
