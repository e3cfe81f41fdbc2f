namespace VD.Core.Enums
{
    /// <summary>
    /// What is offered for an address that is both a video and a playlist (a video played in a
    /// playlist): both, the playlist or the video.
    /// </summary>
    public enum PlaylistVideoChoice
    {
        DOWNLOAD_BOTH,
        DOWNLOAD_PLAYLIST,
        DOWNLOAD_VIDEO
    }
}
