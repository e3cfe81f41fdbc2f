using System.Linq;
using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class SouthParkStudiosSearcherTests
    {
        [Fact]
        public void KeywordSearchReadsTheFeedOfTheScrapedSession()
        {
            using (var server = new WebServer())
            {
                server.Page("http://southpark.cc.com/search/cartman",
                    "<div class=\"grid videos thumbnails module filterable\" data-url=\"/feeds/carousel/search/WRONG/20/1/json/\"></div>"
                    + "<div class=\"grid videos thumbnails module filterable\" data-url=\"/feeds/carousel/search/S42/20/1/json/\"></div>");
                server.Page("http://southpark.cc.com/feeds/carousel/search/S42/20/1/json/cartman",
                    "{\"results\": [{\"itemId\": \"1\", \"images\": \"http://img.example/1.jpg\", \"title\": \"Cartman &amp; Kyle\","
                    + " \"description\": \"First\", \"_url\": {\"default\": \"http://southpark.cc.com/clips/1\"}},"
                    + " {\"itemId\": \"2\", \"images\": \"http://img.example/2.jpg\", \"title\": \"Cartman Sings\","
                    + " \"description\": \"Second\", \"_url\": {\"default\": \"http://southpark.cc.com/clips/2\"}},"
                    + " {\"itemId\": \"3\"}]}",
                    "application/json");
                server.UseAsProxy();

                var result = new SouthParkStudiosSearcher().SearchVideos(SearchType.Keyword, "cartman", 0, 20);

                Assert.Equal(2, result.Results.Count);
                Assert.Equal("Cartman & Kyle", result.Results[0].VideoName);
                Assert.Equal("First", result.Results[0].Description);
                Assert.Equal("http://southpark.cc.com/clips/1", result.Results[0].LinkUrl);
                Assert.Equal("http://img.example/1.jpg", result.Results[0].ThumnailUrl);
                Assert.Equal("Cartman Sings", result.Results[1].VideoName);
                Assert.Equal("http://southpark.cc.com/clips/2", result.Results[1].LinkUrl);
            }
        }

        [Fact]
        public void KeywordSearchReadsTheLastItemOfTheFeed()
        {
            using (var server = new WebServer())
            {
                server.Page("http://southpark.cc.com/search/kenny",
                    "<div class=\"grid videos thumbnails module filterable\"></div>"
                    + "<div class=\"grid videos thumbnails module filterable\" data-url=\"/feeds/carousel/search/S43/20/1/json/\"></div>");
                server.Page("http://southpark.cc.com/feeds/carousel/search/S43/20/1/json/kenny",
                    "{\"results\": [{\"itemId\": \"1\", \"title\": \"Kenny Dies\", \"_url\": {\"default\": \"http://southpark.cc.com/clips/1\"}},"
                    + " {\"itemId\": \"2\", \"title\": \"Kenny Lives\", \"_url\": {\"default\": \"http://southpark.cc.com/clips/2\"}}]}",
                    "application/json");
                server.UseAsProxy();

                var result = new SouthParkStudiosSearcher().SearchVideos(SearchType.Keyword, "kenny", 0, 20);

                Assert.Equal(new[] { "Kenny Dies", "Kenny Lives" }, result.Results.Select(r => r.VideoName));
            }
        }
    }
}
