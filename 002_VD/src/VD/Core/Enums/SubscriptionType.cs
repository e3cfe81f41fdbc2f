namespace VD.Core.Enums
{
    /// <summary>
    /// What a followed feed follows. The two apps name the same kinds differently, so several
    /// names share one value: a followed search or keyword, a channel (a user's uploads) or a
    /// playlist.
    /// </summary>
    public enum SubscriptionType
    {
        /// <summary>
        /// A followed search; also what a feed is when its kind was never set.
        /// </summary>
        Keyword = 0,
        Search = Keyword,
        SingleTime = Keyword,

        /// <summary>
        /// A channel or user, followed through its uploads.
        /// </summary>
        Channel = 1,
        Channels = Channel,
        User = Channel,
        UserFeed = Channel,
        YouTubeChannel = Channel,
        YouTubeUserChannel = Channel,
        YouTubePlaylistByUser = Channel,

        Playlist = 2,
        Playlists = Playlist,
        Feed = Playlist,
        YouTubePlaylist = Playlist
    }
}
