namespace VD.Core.Enums
{
    public enum SearchType
    {
        Keyword,
        Playlist,
        PlaylistContent,
        Username
    }
}
