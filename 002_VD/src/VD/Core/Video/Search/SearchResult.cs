using System.Collections.Generic;
using VD.Core.Feeds;
using VD.Core.Models;

namespace VD.Core.Video.Search
{
    /// <summary>
    /// The videos a search found, and the feeds (channels) it found with them.
    /// </summary>
    public class SearchResult
    {
        public IList<MovieInfo> Results { get; set; }

        public IList<FeedInfo> Feeds { get; set; }
    }
}
