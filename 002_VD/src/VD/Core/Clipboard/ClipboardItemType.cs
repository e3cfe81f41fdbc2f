namespace VD.Core.Clipboard
{
    /// <summary>
    /// What a clip or a history entry is. The two apps name some kinds differently (Unknown and
    /// RssFeed on Windows, AllTypes, None and Other on the Mac); each keeps its own values.
    /// </summary>
    public enum ClipboardItemType
    {
        Unknown,
        Video,
        Playlist,
        Channel,
        TalviNia,
        RssFeed,
        ExternalLink,
        AllTypes,
        None,
        Other,
        File,
        TalviNiaYoutube
    }
}
