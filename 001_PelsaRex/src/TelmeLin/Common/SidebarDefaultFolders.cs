/*
 * Sidebar folder kinds, with None and Custom beside the standard places.
 */
namespace TelmeLin.Common {
    public enum SidebarDefaultFolders {
        None,
        Videos,
        Disk,
        Desktop,
        Home,
        Downloads,
        System,
        AirDrop,
        Custom
    }
}
