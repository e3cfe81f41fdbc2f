namespace VD.Core.Feeds
{
    /// <summary>
    /// A feed that a search found, e.g. a channel's RSS address.
    /// </summary>
    public class FeedInfo
    {
        public string Url { get; set; }

        public string Caption { get; set; }

        public string ChannelThumbnail { get; set; }

        /// <summary>
        /// The page the feed was found from (the channel or playlist page), as opposed to the
        /// feed's own address in Url.
        /// </summary>
        public string OriginalUrl { get; set; }
    }
}
