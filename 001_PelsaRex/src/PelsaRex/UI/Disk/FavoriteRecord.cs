/*
 * Declares a DirectoryRecord subtype with no members of its own, so it behaves exactly like its
 * base.
 */
namespace PelsaRex.UI.Disk
{
    internal class FavoriteRecord : DirectoryRecord
    {
    }
}
