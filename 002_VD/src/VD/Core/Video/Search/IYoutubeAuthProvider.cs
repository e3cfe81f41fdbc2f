namespace VD.Core.Video.Search
{
    /// <summary>
    /// Gives the signed-in user's access token for the YouTube API.
    /// </summary>
    public interface IYoutubeAuthProvider
    {
        string AccessToken { get; }
    }
}
