// Stand-in for the KeyForge licence client (its calls go to the KeyForge licence server): no server
// is asked and the stand-in always refuses. No licence is stored on this machine, so it is never
// genuine, plus, a lifetime or a V6 licence; activation, deactivation and a trial are refused with
// the errors the client throws, and the processor lookup answers with an error, so the app falls
// back to its default engine. The client's types are in the global namespace, where the app finds them.
using System;
using System.Net;

public class KeyForge
{
    private const string LostKeyPage = "https://licensing.example/recover";

    private string _licenseKey;
    private string _activationToken;

    public bool IsGenuine => false;
    public bool IsPlus => IsGenuine || IsTrialActivated;
    public bool IsExpired => false;
    public bool IsTrialExpired => false;
    public bool IsTrialActivated => false;
    public bool IsV6Key => false;
    public bool IsLifetimeLicense => false;
    public string LostKeyUrl => LostKeyPage;
    public string LicensedTo => string.Empty;
    public int TrialDaysLeft => 0;
    public string LicenseType => "Free";
    public DateTime? LicenseExpiresAt => null;
    public bool HasActivationToken => !string.IsNullOrEmpty(_activationToken);

    public string GetKey()
    {
        return _licenseKey ?? string.Empty;
    }

    /// <summary>
    /// Asks the server whether the stored licence is valid; with none stored it is not.
    /// </summary>
    public bool ValidateLicense()
    {
        return false;
    }

    /// <summary>
    /// Forgets the stored licence (and, with deleteActivationToken, its activation token).
    /// </summary>
    public void DeleteLicenseProperties(bool deleteActivationToken = false)
    {
        _licenseKey = null;
        if (deleteActivationToken)
            _activationToken = null;
    }

    public void DeleteActivationToken()
    {
        _activationToken = null;
    }

    /// <summary>
    /// The licence server cannot be reached from the stand-in.
    /// </summary>
    public bool CheckServerHealth()
    {
        return false;
    }

    /// <summary>
    /// The server's answer naming the licence processor in use; the stand-in answers with an error.
    /// </summary>
    public string GetLicenseProcessorEngine()
    {
        return "{\"status\":\"error\",\"error\":{\"code\":\"SERVICE_UNAVAILABLE\",\"message\":\"The licence server is not available.\"}}";
    }

    /// <summary>
    /// Whether a KeyForge licence was stored on this machine; the stand-in stores none.
    /// </summary>
    public bool IsLicenseInfoExistinRegistry()
    {
        return !string.IsNullOrEmpty(_licenseKey);
    }

    /// <summary>
    /// Activates a licence key on this device; the server accepts no key.
    /// </summary>
    public void ActivateLicense(string key, bool reActivateToken = false)
    {
        throw new KeyForgeActivateException("LICENSE_NOT_FOUND", "The licence key was not found.");
    }

    /// <summary>
    /// Deactivates the licence of this device; none is activated.
    /// </summary>
    public void DeactivateLicense()
    {
        throw new KeyForgeActivateException("LICENSE_NOT_ACTIVE", "No licence is active on this device.");
    }

    /// <summary>
    /// Asks the server for a trial licence; it grants none.
    /// </summary>
    public void GenerateTrialLicense(string name, string email)
    {
        throw new KeyForgeTrialLicenseException("TRIAL_NOT_AVAILABLE", "No trial licence is available for this device.");
    }
}

/// <summary>
/// An HTTP error answer of the licence server.
/// </summary>
public class KeyForgeException : Exception
{
    public HttpStatusCode StatusCode { get; private set; }
    public string ErrorBody { get; private set; }

    public KeyForgeException(HttpStatusCode statusCode, string errorBody)
        : base(string.Format("The licence server answered {0}.", (int)statusCode))
    {
        StatusCode = statusCode;
        ErrorBody = errorBody;
    }
}

/// <summary>
/// A refused activation or deactivation, with the server's error code.
/// </summary>
public class KeyForgeActivateException : Exception
{
    public string Code { get; private set; }
    public string ErrorMessage { get; private set; }

    public KeyForgeActivateException(string code, string errorMessage) : base(errorMessage)
    {
        Code = code;
        ErrorMessage = errorMessage;
    }
}

/// <summary>
/// A refused trial request, with the server's error code.
/// </summary>
public class KeyForgeTrialLicenseException : Exception
{
    public string Code { get; private set; }
    public string ErrorMessage { get; private set; }

    public KeyForgeTrialLicenseException(string code, string errorMessage) : base(errorMessage)
    {
        Code = code;
        ErrorMessage = errorMessage;
    }
}
