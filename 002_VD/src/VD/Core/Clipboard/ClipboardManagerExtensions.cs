namespace VD.Core.Clipboard
{
    /// <summary>
    /// The ref form of ClipboardManager.IsPlaylistUrl that the Windows clipboard tab calls; a
    /// class cannot have both forms itself.
    /// </summary>
    public static class ClipboardManagerExtensions
    {
        /// <summary>
        /// As IsPlaylistUrl with out; item is left as it was when the address is no playlist.
        /// </summary>
        public static bool IsPlaylistUrl(this ClipboardManager manager, string url, ref ClipboardItem item)
        {
            ClipboardItem found;
            if (!manager.IsPlaylistUrl(url, out found))
            {
                return false;
            }
            item = found;
            return true;
        }
    }
}
