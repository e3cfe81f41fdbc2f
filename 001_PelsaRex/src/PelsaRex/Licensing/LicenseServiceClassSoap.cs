using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace PelsaRex.Licensing
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.ssware.com/", ConfigurationName = "Licensing.LicenseServiceClassSoap")]
    internal interface LicenseServiceClassSoap
    {
        [OperationContract(Action = "http://www.ssware.com/GetLicenseFromSerial", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string GetLicenseFromSerial(string serialCode);

        [OperationContract(Action = "http://www.ssware.com/GetLicenseFromSerial", ReplyAction = "*")]
        Task<string> GetLicenseFromSerialAsync(string serialCode);

        [OperationContract(Action = "http://www.ssware.com/IsLicenseDisabled", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string IsLicenseDisabled(string licenseCode, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/IsLicenseDisabled", ReplyAction = "*")]
        Task<string> IsLicenseDisabledAsync(string licenseCode, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/ValidateSerial", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string ValidateSerial(string serial, string machineCodeString, string userData, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/ValidateSerial", ReplyAction = "*")]
        Task<string> ValidateSerialAsync(string serial, string machineCodeString, string userData, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/Activate", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string Activate(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/Activate", ReplyAction = "*")]
        Task<string> ActivateAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/Deactivate", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string Deactivate(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/Deactivate", ReplyAction = "*")]
        Task<string> DeactivateAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/ActivateRegisterFloatingLicense", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string ActivateRegisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/ActivateRegisterFloatingLicense", ReplyAction = "*")]
        Task<string> ActivateRegisterFloatingLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/ActivateDeregisterFloatingLicense", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void ActivateDeregisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/ActivateDeregisterFloatingLicense", ReplyAction = "*")]
        Task ActivateDeregisterFloatingLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/GetLicenseFromProfile", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string GetLicenseFromProfile(string profileName, string userData, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/GetLicenseFromProfile", ReplyAction = "*")]
        Task<string> GetLicenseFromProfileAsync(string profileName, string userData, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/NotifyValidated", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string NotifyValidated(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/NotifyValidated", ReplyAction = "*")]
        Task<string> NotifyValidatedAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/PingLicenseService", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string PingLicenseService(string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/PingLicenseService", ReplyAction = "*")]
        Task<string> PingLicenseServiceAsync(string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/EnableLicense", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string EnableLicense(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/EnableLicense", ReplyAction = "*")]
        Task<string> EnableLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/DisableLicense", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string DisableLicense(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/DisableLicense", ReplyAction = "*")]
        Task<string> DisableLicenseAsync(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/GetServerTime", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string GetServerTime(string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/GetServerTime", ReplyAction = "*")]
        Task<string> GetServerTimeAsync(string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/GetCurrentActivationCount", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string GetCurrentActivationCount(string licenseCode, string machineCodeString, string settingsFilePath);

        [OperationContract(Action = "http://www.ssware.com/GetCurrentActivationCount", ReplyAction = "*")]
        Task<string> GetCurrentActivationCountAsync(string licenseCode, string machineCodeString, string settingsFilePath);
    }
}
