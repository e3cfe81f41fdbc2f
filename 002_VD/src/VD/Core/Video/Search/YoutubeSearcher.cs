/*
 * Adapts the static YouTubeAPIv3 search to IVideoSearcher. Each call copies the current access
 * token from the auth provider into YouTubeAPIv3. Paging state lives in
 * YouTubeAPIv3.SearchPageToken, and the results plus any feed URL are wrapped in a SearchResult.
 */
namespace VD.Core.Video.Search
{
    using System;
    using System.Collections.Generic;
    using Enums;
    using Feeds;
    using Models;
    using YouTubeAPIv3;

    public class YoutubeSearcher : IVideoSearcher
    {
        private const string FeedCaptionTemplate = "YouTube ({0}): {1}";
        private IYoutubeAuthProvider _youtubeAuthProvider;

        public YoutubeSearcher(IYoutubeAuthProvider youtubeAuthProvider)
        {
            _youtubeAuthProvider = youtubeAuthProvider ?? throw new ArgumentNullException("youtubeAuthProvider");
        }

        public string Name
        {
            get { return "youtube.com"; }
        }

        public SearchResult SearchVideos(SearchType type, string criterion, int startIndex, int count)
        {
            IList<MovieInfo> results = new List<MovieInfo>();

            YouTubeAPIv3.AccessToken = _youtubeAuthProvider.AccessToken;
            
            // A startIndex of 2 or more asks for a later page. With no stored token there is no
            // next page, so an empty result is returned without a request.
            if (startIndex >= 2 && String.IsNullOrEmpty(YouTubeAPIv3.SearchPageToken))
            {
                var result = new SearchResult
                {
                    Results = results,
                    Feeds = new List<FeedInfo>()
                };

                return result;
            }

            // Below 2 the stored token is cleared so the search starts from the first page.
            if (startIndex < 2)
                YouTubeAPIv3.SearchPageToken = string.Empty;

            var feedUrl = YouTubeAPIv3.Search(type, criterion, results, count);

            IList<FeedInfo> feeds = new List<FeedInfo>();
            // A feed is offered only when the search returned a feed URL, and its caption is
            // fixed.
            if (!String.IsNullOrEmpty(feedUrl))
            {
                feeds.Add(new FeedInfo
                {
                    Url = feedUrl,
                    Caption = "YouTube channel"
                });
            }

            var searchResult = new SearchResult
            {
                Results = results,
                Feeds = feeds
            };

            return searchResult;
        }
    }
}
