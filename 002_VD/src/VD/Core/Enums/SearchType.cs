namespace VD.Core.Enums
{
    /// <summary>
    /// What a search lists. The TalviNia service is sent the member's name, so each name is a
    /// value of its own: the core's Keyword, Playlist, PlaylistContent and Username, the WPF
    /// app's service names (@default, channel, playlist, playlist_content, shorts) and the Mac
    /// app's (Video, Channel, Live, GroupItems, ByGroup, Direct). MyVideos stands for the
    /// signed-in user's own videos.
    /// </summary>
    public enum SearchType
    {
        Keyword,
        Playlist,
        PlaylistContent,
        Username,
        @default,
        channel,
        playlist,
        playlist_content,
        shorts,
        MyVideos,
        Channel,
        Video,
        Live,
        GroupItems,
        ByGroup,
        Direct
    }
}
