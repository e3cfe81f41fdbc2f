/*
 * Which panel fills the main work area; Browser is the zero default.
 */
namespace PelsaRex.UI.Enums
{
    public enum WorkAreaState
    {
        Browser,
        Search,
        Clipboard,
        Download,
        Rss,
        Disk,
        History,
        DVD,
        Play
    }
}
