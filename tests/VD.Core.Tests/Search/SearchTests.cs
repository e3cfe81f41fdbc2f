using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.TalviNia;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Search
{
    [Collection("network")]
    public class SearchTests
    {
        [Fact]
        public void SearchesThroughTheServiceAndKeepsTheResult()
        {
            var serverUrl = TalviNiaAPI.ServerUrl;
            using (var server = new WebServer())
            {
                try
                {
                    TalviNiaAPI.ServerUrl = server.Url("");
                    server.Page(server.Url("/api/search?site=vimeo&type=playlist&q=jazz+live&start=1&max=10&pageToken=&token="),
                        "{\"feedUrl\":\"https://vimeo.com/jazz/rss\",\"nextPageToken\":\"P2\",\"items\":["
                        + "{\"VideoName\":\"Jazz Night\",\"LinkUrl\":\"https://vimeo.com/showcase/42\",\"GroupID\":\"42\",\"GroupSize\":12},"
                        + "{\"VideoName\":\"Solo\",\"LinkUrl\":\"https://vimeo.com/7\",\"Duration\":\"00:03:25\"}]}",
                        "application/json");

                    string feedUrl = string.Empty, nextPageToken = string.Empty;
                    var results = new List<MovieInfo>();
                    APIException error = null;
                    bool found = new TalviNiaAPI().Search("vimeo", SearchType.playlist, "jazz live", 1, 10,
                        ref feedUrl, ref nextPageToken, ref results, ref error);

                    Assert.True(found);
                    Assert.Null(error);
                    Assert.Equal("https://vimeo.com/jazz/rss", feedUrl);
                    Assert.Equal("P2", nextPageToken);
                    Assert.Equal(2, results.Count);
                    Assert.True(results[0].IsPlaylist);
                    Assert.Equal("12", (string)results[0].GroupSize);
                    Assert.False(results[1].IsGroup);
                    Assert.Equal("03:25", results[1].DurationFormatted);

                    var cache = VideoSearchResultCache.Instance;
                    cache.Add(SearchType.playlist, "jazz live", 1, 10, new SearchResult { Results = results }, "vimeo");
                    var kept = cache.Get(SearchType.playlist, "jazz live", 1, 10, "vimeo");
                    Assert.Equal(new[] { "Jazz Night", "Solo" }, new[] { kept.Results[0].VideoName, kept.Results[1].VideoName });
                    Assert.Null(cache.Get(SearchType.playlist, "jazz live", 11, 10, "vimeo"));
                    Assert.Null(cache.Get(SearchType.playlist, "jazz live", 1, 10, "Vimeo"));
                }
                finally
                {
                    TalviNiaAPI.ServerUrl = serverUrl;
                }
            }
        }
    }
}
