/*
 * Two kinds of OS location: favorites or recents.
 */
namespace TelmeLin.Common {
    public enum OSLocationTypes {
        Favorites,
        Recents
    }
}
