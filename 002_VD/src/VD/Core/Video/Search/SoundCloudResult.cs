namespace VD.Core.Video.Search
{
    /// <summary>
    /// A track, playlist or user as the SoundCloud API writes it; the JSON names are kept.
    /// </summary>
    public class SoundCloudResult
    {
        public long id { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public string permalink_url { get; set; }

        public string artwork_url { get; set; }

        public string avatar_url { get; set; }

        public string username { get; set; }

        public string created_at { get; set; }

        public long duration { get; set; }

        public int track_count { get; set; }

        public SoundCloudUser user { get; set; }
    }

    public class SoundCloudUser
    {
        public string avatar_url { get; set; }
    }

    /// <summary>
    /// A track of a user's track list.
    /// </summary>
    public class SoundCloudUserContentRootObject
    {
        public string title { get; set; }

        public string permalink_url { get; set; }

        public string artwork_url { get; set; }

        public string created_at { get; set; }

        public long duration { get; set; }

        public SoundCloudUser user { get; set; }
    }

    public class ContentRootObject
    {
        public SoundCloudResult[] tracks { get; set; }
    }

    public class PlaylistsRootObject
    {
        public SoundCloudResult[] collection { get; set; }
    }

    public class SoundCloudUsersRootObject
    {
        public SoundCloudResult[] collection { get; set; }
    }
}
