namespace VD.Core.Models
{
    /// <summary>
    /// One video of a followed feed.
    /// </summary>
    public class FeedItemInfo
    {
        public string Url { get; set; }

        /// <summary>
        /// Whether the video is new to the user: not yet downloaded or seen.
        /// </summary>
        public bool IsNew { get; set; }
    }
}
