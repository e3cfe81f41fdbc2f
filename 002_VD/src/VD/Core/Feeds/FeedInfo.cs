namespace VD.Core.Feeds
{
    /// <summary>
    /// A feed that a search found, e.g. a channel's RSS address.
    /// </summary>
    public class FeedInfo
    {
        public string Url { get; set; }

        public string Caption { get; set; }
    }
}
