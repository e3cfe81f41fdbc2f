using System;
using System.Linq;
using VD.Core.Enums;
using VD.Core.Feeds;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.YouTubeAPIv3;

namespace PelsaRex.Instrumentation.Integration
{
    /// <summary>
    /// The YouTube (Google) sign-in: with a token the search and the feeds use the account, and the
    /// account's uploads, favorites and likes become feeds.
    /// </summary>
    public class YouTubeIntegrationOption : CommonIntegrationOption
    {
        /// <summary>
        /// Raised when signing in added the account's playlists to the feeds.
        /// </summary>
        public event EventHandler FeedsAdded;

        public override string IntegrationName
        {
            get { return "YouTube"; }
        }

        public override string AccessToken
        {
            get { return ApplicationSettings.Instance.GoogleAccessToken; }
            protected set { ApplicationSettings.Instance.GoogleAccessToken = value; }
        }

        public override void SyncState()
        {
            YouTubeAPIv3.AccessToken = AccessToken;
            base.SyncState();
        }

        public override void LogOut()
        {
            ApplicationSettings.Instance.GoogleRefreshToken = null;
            base.LogOut();
            YouTubeAPIv3.AccessToken = null;
        }

        protected override void OnTokenReceived()
        {
            YouTubeAPIv3.AccessToken = AccessToken;
            base.OnTokenReceived();
            if (AddPersonalFeeds())
                FeedsAdded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the feeds that are the account's uploads, favorites or likes playlists.
        /// </summary>
        public void MarkPersonalSubscriptionsFeeds()
        {
            string uploadsId, favoritesId, likesId;
            if (!IsLoggedIn || !YouTubeAPIv3.GetMyPlaylists(AccessToken, out uploadsId, out favoritesId, out likesId))
                return;
            foreach (var feed in FeedsManager.Instance.FeedDescriptions.ToList())
            {
                string url = feed.Url ?? feed.OriginalUrl ?? string.Empty;
                feed.IsYouTubeMyUploadsFeed = HasPlaylist(url, uploadsId);
                feed.IsYouTubeMyFavoritesFeed = HasPlaylist(url, favoritesId);
                feed.IsYouTubeMyLikesFeed = HasPlaylist(url, likesId);
            }
            FeedsManager.Instance.Save();
        }

        private static bool HasPlaylist(string url, string playlistId)
        {
            return !string.IsNullOrEmpty(playlistId) && url.IndexOf(playlistId, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Adds the account's uploads, favorites and likes playlists as feeds where they are not
        /// feeds yet. Returns whether any was added.
        /// </summary>
        private bool AddPersonalFeeds()
        {
            string uploadsId, favoritesId, likesId;
            try
            {
                if (!YouTubeAPIv3.GetMyPlaylists(AccessToken, out uploadsId, out favoritesId, out likesId))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            bool added = false;
            added |= AddPersonalFeed(uploadsId, "MyUploads", f => f.IsYouTubeMyUploadsFeed = true);
            added |= AddPersonalFeed(favoritesId, "MyFavorites", f => f.IsYouTubeMyFavoritesFeed = true);
            added |= AddPersonalFeed(likesId, "MyLikes", f => f.IsYouTubeMyLikesFeed = true);
            if (added)
                FeedsManager.Instance.Save();
            return added;
        }

        private static bool AddPersonalFeed(string playlistId, string nameKey, Action<FeedDescription> mark)
        {
            if (string.IsNullOrEmpty(playlistId))
                return false;
            string url = YouTubeAPIv3.GetPlayListUrl(playlistId, 50, true);
            if (FeedsManager.FeedExists(url))
                return false;
            var feed = new FeedDescription
            {
                Name = VD.Core.Localization.LocExtension.GetString(nameKey),
                Location = new ResourceLocation(url),
                OriginalUrl = url,
                FeedType = SubscriptionType.Playlist,
                AutoUpdate = true,
                IsYouTubeAutoFeed = true
            };
            mark(feed);
            FeedsManager.Instance.FeedDescriptions.Add(feed);
            return true;
        }
    }
}
