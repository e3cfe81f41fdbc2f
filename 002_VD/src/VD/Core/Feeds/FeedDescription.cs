using System.Collections.Generic;
using VD.Core.Models;

namespace VD.Core.Feeds
{
    /// <summary>
    /// A feed the user follows, with the videos found in it.
    /// </summary>
    public class FeedDescription
    {
        public List<FeedItemInfo> FeedItems { get; set; } = new List<FeedItemInfo>();
    }
}
