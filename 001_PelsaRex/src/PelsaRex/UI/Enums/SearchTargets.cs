/*
 * Search scopes, from everything down to a playlist's contents; All is zero.
 */
namespace PelsaRex.UI.Enums
{
    public enum SearchTargets
    {
        All,
        Videos,
        Shorts,
        Playlists,
        Channels,
        PlaylistContent
    }
}
