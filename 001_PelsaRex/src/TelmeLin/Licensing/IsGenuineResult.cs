/*
 * Outcomes of a license genuineness check, including VM, network and expiry cases.
 */
namespace TelmeLin.Licensing {
    public enum IsGenuineResult {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError,
        KeyExpied
    }
}
