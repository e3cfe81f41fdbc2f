namespace VD.Core.Enums
{
    /// <summary>
    /// The orders of the clipboard list: as added, newest first, by length, name or site.
    /// </summary>
    public enum ClipboardSort
    {
        Default,
        Newest,
        Duration,
        Name,
        Site
    }
}
