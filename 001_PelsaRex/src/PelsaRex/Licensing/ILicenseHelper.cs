/*
 * Puts licence state and licence operations behind one interface, so callers need not know which
 * engine in LicenseEngineType backs it. The boolean and date properties report the current key's
 * status. Init is a separate call from construction. Deactivate reports failure through both its
 * return value and an error string.
 */
using System;

namespace PelsaRex.Licensing
{
    public interface ILicenseHelper
    {
        bool IsGenuine { get; }
        bool IsPlus { get; }
        bool IsExpired { get; }
        bool IsTrialExpired { get; }
        bool IsV6Key { get; }
        bool IsLifetimeLicense { get; }
        bool IsTrialActivated { get; }
        string LostKeyUrl { get; }
        string LicensedTo { get; }
        int TrialDaysLeft { get; }
        string LicenseType { get; }
        LicenseEngineType LicenseEngine { get; }
        DateTime? KeyExpirationDate { get; }
        bool HasActivationToken { get; }
        void Init();
        string GetKey();
        void Activate(string key, bool reActivateToken = false);
        bool Deactivate(out string error);
        void CheckGenuineness(bool showErrorMessage = false);
        void GenerateTrial(string name, string email);
        string GetAppTitle(bool includeLicenseHolder = false);
        bool CheckServerHealth();
        void ActivateTrial(string code);
        void DeleteActivationToken();
    }

    /// <summary>
    /// Keyforge is zero, so it is the value of any unset field of this type.
    /// </summary>
    public enum LicenseEngineType
    {
        Keyforge = 0,
        LimeLM = 1
    }
}
