/*
 * Feed list filter values, with All as the zero default.
 */
namespace PelsaRex.UI.Enums
{
    public enum FeedsFilter
    {
        All,
        Videos,
        Playlists,
        Channels,
        Keywords
    }
}
