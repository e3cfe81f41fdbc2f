namespace VD.Core.Tasks
{
    /// <summary>
    /// What a download fetches: the page's video.
    /// </summary>
    public enum DownloadTaskType
    {
        Video
    }
}
