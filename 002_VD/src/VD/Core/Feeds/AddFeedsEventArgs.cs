using System;
using System.Collections.Generic;
using VD.Core.Enums;

namespace VD.Core.Feeds
{
    /// <summary>
    /// Asks for the given feeds to be followed, all with the same kind and automation choice.
    /// SearchName names a followed search.
    /// </summary>
    public class AddFeedsEventArgs : EventArgs
    {
        public IList<FeedInfo> FeedInfos { get; set; }

        public SubscriptionType FeedType { get; set; }

        public string SearchName { get; set; }

        public bool AutoDownload { get; set; }

        public bool Disabled { get; set; }
    }
}
