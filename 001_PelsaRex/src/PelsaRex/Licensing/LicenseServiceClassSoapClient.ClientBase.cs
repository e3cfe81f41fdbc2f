using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace PelsaRex.Licensing
{
    /// <summary>
    /// The implementation of the <see cref="LicenseServiceClassSoap" /> interface
    /// implementation using <see cref="ClientBase{TChannel}" /> class.
    /// </summary>
    [DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    internal class LicenseServiceClassSoapClient : ClientBase<LicenseServiceClassSoap>,
        LicenseServiceClassSoap
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseServiceClassSoapClient" /> class.
        /// </summary>
        public LicenseServiceClassSoapClient()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseServiceClassSoapClient" /> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The Endpoint Configuration name.</param>
        public LicenseServiceClassSoapClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseServiceClassSoapClient" /> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The Endpoint Configuration name.</param>
        /// <param name="remoteAddress">The Remote Address.</param>
        public LicenseServiceClassSoapClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseServiceClassSoapClient" /> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The Endpoint Configuration name.</param>
        /// <param name="remoteAddress">The Remote Address.</param>
        public LicenseServiceClassSoapClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseServiceClassSoapClient" /> class.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="remoteAddress">The Remote Address.</param>
        public LicenseServiceClassSoapClient(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetLicenseFromSerial" />
        public string GetLicenseFromSerial(string serialCode)
        {
            return Channel.GetLicenseFromSerial(serialCode);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetLicenseFromSerialAsync" />
        public Task<string> GetLicenseFromSerialAsync(string serialCode)
        {
            return Channel.GetLicenseFromSerialAsync(serialCode);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.IsLicenseDisabled" />
        public string IsLicenseDisabled(string licenseCode, string settingsFilePath)
        {
            return Channel.IsLicenseDisabled(licenseCode, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.IsLicenseDisabledAsync" />
        public Task<string> IsLicenseDisabledAsync(string licenseCode, string settingsFilePath)
        {
            return Channel.IsLicenseDisabledAsync(licenseCode, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ValidateSerial" />
        public string ValidateSerial(string serial, string machineCodeString, string userData, string settingsFilePath)
        {
            return Channel.ValidateSerial(serial, machineCodeString, userData, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ValidateSerialAsync" />
        public Task<string> ValidateSerialAsync(string serial, string machineCodeString, string userData, string settingsFilePath)
        {
            return Channel.ValidateSerialAsync(serial, machineCodeString, userData, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.Activate" />
        public string Activate(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.Activate(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ActivateAsync" />
        public Task<string> ActivateAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.ActivateAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.Deactivate" />
        public string Deactivate(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.Deactivate(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.DeactivateAsync" />
        public Task<string> DeactivateAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.DeactivateAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ActivateRegisterFloatingLicense" />
        public string ActivateRegisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.ActivateRegisterFloatingLicense(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ActivateRegisterFloatingLicenseAsync" />
        public Task<string> ActivateRegisterFloatingLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.ActivateRegisterFloatingLicenseAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ActivateDeregisterFloatingLicense" />
        public void ActivateDeregisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            Channel.ActivateDeregisterFloatingLicense(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.ActivateDeregisterFloatingLicenseAsync" />
        public Task ActivateDeregisterFloatingLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.ActivateDeregisterFloatingLicenseAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetLicenseFromProfile" />
        public string GetLicenseFromProfile(string profileName, string userData, string machineCodeString, string settingsFilePath)
        {
            return Channel.GetLicenseFromProfile(profileName, userData, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetLicenseFromProfileAsync" />
        public Task<string> GetLicenseFromProfileAsync(string profileName, string userData, string machineCodeString, string settingsFilePath)
        {
            return Channel.GetLicenseFromProfileAsync(profileName, userData, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.NotifyValidated" />
        public string NotifyValidated(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.NotifyValidated(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.NotifyValidatedAsync" />
        public Task<string> NotifyValidatedAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.NotifyValidatedAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.PingLicenseService" />
        public string PingLicenseService(string settingsFilePath)
        {
            return Channel.PingLicenseService(settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.PingLicenseServiceAsync" />
        public Task<string> PingLicenseServiceAsync(string settingsFilePath)
        {
            return Channel.PingLicenseServiceAsync(settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.EnableLicense" />
        public string EnableLicense(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.EnableLicense(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.EnableLicenseAsync" />
        public Task<string> EnableLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.EnableLicenseAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.DisableLicense" />
        public string DisableLicense(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.DisableLicense(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.DisableLicenseAsync" />
        public Task<string> DisableLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.DisableLicenseAsync(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetServerTime" />
        public string GetServerTime(string settingsFilePath)
        {
            return Channel.GetServerTime(settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetServerTimeAsync" />
        public Task<string> GetServerTimeAsync(string settingsFilePath)
        {
            return Channel.GetServerTimeAsync(settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetCurrentActivationCount" />
        public string GetCurrentActivationCount(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.GetCurrentActivationCount(licenseCode, machineCodeString, settingsFilePath);
        }

        /// <inheritdoc cref="LicenseServiceClassSoap.GetCurrentActivationCountAsync" />
        public Task<string> GetCurrentActivationCountAsync(string licenseCode, string machineCodeString, string settingsFilePath)
        {
            return Channel.GetCurrentActivationCountAsync(licenseCode, machineCodeString, settingsFilePath);
        }
    }
}
