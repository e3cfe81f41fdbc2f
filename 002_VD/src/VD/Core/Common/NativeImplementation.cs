using VD.Core.Interfaces;

namespace VD.Core.Common
{
    /// <summary>
    /// What the app hands the core at start: its own implementations of what the core can't do on
    /// every platform.
    /// </summary>
    public class NativeImplementation
    {
        public static IIntegrationManager IntegrationManager { get; set; }
    }
}
