/*
 * Save-as dialog layout modes, with or without thumbnails, plus a working state.
 */
namespace PelsaRex.UI.Enums
{
    public enum SaveAsLayout
    {
        NoThumbnails,
        Working,
        Thumbnails
    }
}
