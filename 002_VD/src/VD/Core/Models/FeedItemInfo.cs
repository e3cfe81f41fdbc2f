using System;
using System.Linq;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.Feeds;

namespace VD.Core.Models
{
    /// <summary>
    /// A tile of the Feeds tab: a followed feed (its group tile) or one video the feed listed.
    /// </summary>
    public class FeedItemInfo : MovieInfo
    {
        private int _newItemsNumber;
        private DateTime _lastChecked;
        private bool _isNew;
        private bool _isSelected;


        public FeedDescription Feed { get; set; }

        public SubscriptionType FeedType { get; set; }

        /// <summary>
        /// How many of the feed's videos the user has not seen yet.
        /// </summary>
        public int NewItemsNumber
        {
            get
            {
                return _newItemsNumber;
            }
            set
            {
                _newItemsNumber = value;
                NotifyPropertyChanged(nameof(NewItemsNumber));
            }
        }

        public DateTime LastChecked
        {
            get
            {
                return _lastChecked;
            }
            set
            {
                _lastChecked = value;
                NotifyPropertyChanged(nameof(LastChecked));
            }
        }

        /// <summary>
        /// When the user last asked for the feed to be refreshed.
        /// </summary>
        public DateTime LastManualUpdate { get; set; }

        /// <summary>
        /// The video was not yet among the feed's stored videos when the feed was read.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
                NotifyPropertyChanged(nameof(IsNew));
                NotifyPropertyChanged(nameof(IsItemNew));
            }
        }

        /// <summary>
        /// The video is new, or the feed still has it flagged as not seen.
        /// </summary>
        public bool IsItemNew => IsNew || (Feed?.FeedItems?.Any(f => f.Url == LinkUrl && f.IsNew) ?? false);

        public bool IsChannel => FeedType == SubscriptionType.Channel;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        public string DefaultDownloadLocation { get; set; }

        public string PreferedConversionProfileIdentity { get; set; }

        /// <summary>
        /// "Channel", "Playlist" or "Search", after FeedType.
        /// </summary>
        public string FeedTypeLabel
        {
            get
            {
                switch (FeedType)
                {
                    case SubscriptionType.Channel:
                        return "Channel";
                    case SubscriptionType.Playlist:
                        return "Playlist";
                    default:
                        return "Search";
                }
            }
        }

        /// <summary>
        /// How long ago the video was published (e.g. "3 days ago"), or empty when unknown.
        /// </summary>
        public string PublishedFormatted => Published == default(DateTime) ? string.Empty : Converters.DateToStringAge(Published);

        /// <summary>
        /// Reads the new-video state again from the feed's stored videos, after they were marked
        /// seen, and tells the bound views.
        /// </summary>
        public void UpdateNewItemsUI()
        {
            if (Feed?.FeedItems != null)
            {
                Feed.NewItemsNumber = Feed.FeedItems.Count(f => f.IsNew);
                NewItemsNumber = Feed.NewItemsNumber;
                IsNew = Feed.FeedItems.Any(f => f.Url == LinkUrl && f.IsNew);
            }
            NotifyPropertyChanged(nameof(IsItemNew));
        }
    }
}
