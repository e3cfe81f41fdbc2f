using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class SpikeVideoSearcherTests
    {
        [Fact]
        public void KeywordSearchReadsTheThumbAreasOfTheResultPage()
        {
            using (var server = new WebServer())
            {
                server.Page("http://www.spike.com/search?term=ink+master&page=1",
                    "<div class=\"thumb_area\"><a href=\"http://www.spike.com/episodes/abc\"><img src=\"http://img.example/1.jpg\"></a>"
                    + "<h3><a href=\"http://www.spike.com/episodes/abc\">Ink &amp; Master</a></h3></div>"
                    + "<div class=\"thumb_area\"><a href=\"http://www.spike.com/video-clips/def\"><img src=\"http://img.example/2.jpg\"></a>"
                    + "<h3><a href=\"http://www.spike.com/video-clips/def\">Finale</a></h3></div>"
                    + "<div class=\"thumb_area\"></div>");
                server.UseAsProxy();

                var result = new SpikeVideoSearcher().SearchVideos(SearchType.Keyword, "ink master", 0, 20);

                Assert.Equal(2, result.Results.Count);
                Assert.Equal("Ink & Master", result.Results[0].VideoName);
                Assert.Equal("Ink & Master", result.Results[0].Description);
                Assert.Equal("http://www.spike.com/video-clips/abc", result.Results[0].LinkUrl);
                Assert.Equal("http://img.example/1.jpg", result.Results[0].ThumnailUrl);
                Assert.Equal("Finale", result.Results[1].VideoName);
                Assert.Equal("http://www.spike.com/video-clips/def", result.Results[1].LinkUrl);
            }
        }

        [Fact]
        public void KeywordSearchForFewerThanTwentyReadsThePage()
        {
            using (var server = new WebServer())
            {
                server.Page("http://www.spike.com/search?term=bar+rescue&page=1",
                    "<div class=\"thumb_area\"><a href=\"http://www.spike.com/video-clips/ghi\"><img src=\"http://img.example/3.jpg\"></a>"
                    + "<h3><a href=\"http://www.spike.com/video-clips/ghi\">Rescue</a></h3></div>"
                    + "<div class=\"thumb_area\"></div>");
                server.UseAsProxy();

                var result = new SpikeVideoSearcher().SearchVideos(SearchType.Keyword, "bar rescue", 0, 5);

                Assert.Equal("Rescue", Assert.Single(result.Results).VideoName);
            }
        }
    }
}
