using VD.Core.Interfaces;

namespace VD.Core.Common
{
    /// <summary>
    /// What the app hands the core at start: its own implementations of what the core can't do on
    /// every platform.
    /// </summary>
    public class NativeImplementation
    {
        public static IFileAccess FileAccess { get; set; }

        public static IVideoConverterProvider VideoConverterProvider { get; set; }

        public static ICompletedOperationsManager CompletedOperationsManager { get; set; }

        public static IIntegrationManager IntegrationManager { get; set; }

        public static ITalviNiaTokenCryptor TalviNiaTokenCryptor { get; set; }

        public static IOSFunctionProvider OSFunctionProvider { get; set; }

        public static IIPAddressManager IPAddressManager { get; set; }
    }
}
