/*
 * Values for the OS appearance: not set, light or dark.
 */
namespace TelmeLin.Common {
    public enum CurrentOsTheme {
        NotSet,
        Light,
        Dark
    }
}
