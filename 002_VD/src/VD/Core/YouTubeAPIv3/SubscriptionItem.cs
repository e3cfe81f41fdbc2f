namespace VD.Core.YouTubeAPIv3
{
    /// <summary>
    /// One of the signed-in user's YouTube subscriptions, as the Data API v3 writes it
    /// (subscriptions resource, snippet part).
    /// </summary>
    public class SubscriptionItem
    {
        public SubscriptionSnippet snippet { get; set; }
    }

    public class SubscriptionSnippet
    {
        /// <summary>
        /// The subscribed channel's name.
        /// </summary>
        public string title { get; set; }

        public string description { get; set; }

        public SubscriptionResourceId resourceId { get; set; }

        public SubscriptionThumbnails thumbnails { get; set; }
    }

    public class SubscriptionResourceId
    {
        public string kind { get; set; }

        public string channelId { get; set; }
    }

    public class SubscriptionThumbnails
    {
        public SubscriptionThumbnail @default { get; set; }

        public SubscriptionThumbnail medium { get; set; }

        public SubscriptionThumbnail high { get; set; }
    }

    public class SubscriptionThumbnail
    {
        public string url { get; set; }
    }
}
