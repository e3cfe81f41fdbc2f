using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VD.Core.Enums;
using VD.Core.Models;

namespace VD.Core.Feeds
{
    /// <summary>
    /// A feed the user follows: where it is read from, what is done with its videos, and the
    /// videos it has listed so far (FeedItems).
    /// </summary>
    public class FeedDescription
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string Name { get; set; }

        /// <summary>
        /// The feed's address, read on each refresh.
        /// </summary>
        public ResourceLocation Location { get; set; }

        [JsonIgnore]
        public string Url => Location?.URL;

        /// <summary>
        /// The channel or playlist page the feed was made from.
        /// </summary>
        public string OriginalUrl { get; set; }

        public SubscriptionType FeedType { get; set; }

        public bool AutoUpdate { get; set; }

        public bool AutoDownload { get; set; }

        public bool Disabled { get; set; }

        public string ConversionProfileIdentity { get; set; }

        /// <summary>
        /// The folder the feed's videos are downloaded to.
        /// </summary>
        public string DefaultLocation { get; set; }

        public string DownloadFileNameFormat { get; set; }

        /// <summary>
        /// Videos first found on or before this day are not downloaded automatically.
        /// </summary>
        public DateTime? DownloadSince { get; set; }

        public DateTime LastChecked { get; set; }

        /// <summary>
        /// The publish date of the newest video when new videos were last found.
        /// </summary>
        public DateTime LastUpdated { get; set; }

        public int ItemsNumber { get; set; }

        public int NewItemsNumber { get; set; }

        public string Thumbnail { get; set; }

        public string ChannelThumbnail { get; set; }

        public SerializableList<DownloadedFeedItems> FeedItems { get; set; } = new SerializableList<DownloadedFeedItems>();

        /// <summary>
        /// The feed was added from the user's own YouTube subscriptions.
        /// </summary>
        public bool IsYouTubeAutoFeed { get; set; }

        public bool IsYouTubeMyUploadsFeed { get; set; }

        public bool IsYouTubeMyFavoritesFeed { get; set; }

        public bool IsYouTubeMyLikesFeed { get; set; }

        /// <summary>
        /// The feed reads the signed-in user's YouTube Watch Later playlist (playlist id WL).
        /// </summary>
        [JsonIgnore]
        public bool IsYouTubeWatchLaterPlaylist
        {
            get
            {
                string url = Url ?? string.Empty;
                int at = url.IndexOf("playlistId=WL", StringComparison.Ordinal);
                int end = at + "playlistId=WL".Length;
                return at >= 0 && (end == url.Length || url[end] == '&');
            }
        }

        /// <summary>
        /// The feed is being refreshed.
        /// </summary>
        [JsonIgnore]
        public bool IsLoading { get; set; }

        /// <summary>
        /// Whether the settings shown for the feed have no unsaved edits.
        /// </summary>
        [JsonIgnore]
        public bool IsSaved { get; set; }

        /// <summary>
        /// The videos the feed listed when it was last read, or null before that.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<FeedItemInfo> Contents { get; internal set; }

        /// <summary>
        /// A copy with its own location and video list, and the same Id.
        /// </summary>
        public object Clone()
        {
            var copy = JsonConvert.DeserializeObject<FeedDescription>(JsonConvert.SerializeObject(this));
            copy.IsLoading = IsLoading;
            copy.IsSaved = IsSaved;
            copy.Contents = Contents;
            return copy;
        }
    }
}
