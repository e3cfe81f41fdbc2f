using System;
using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class TheDailyShowSearcherTests
    {
        [Fact]
        public void KeywordSearchReadsEveryItemOfTheFeed()
        {
            using (var server = new WebServer())
            {
                server.Page("http://thedailyshow.cc.com/feeds/f1030/1.0?keywords=jon+stewart&startingIndex=1",
                    @"{""result"":{""items"":[{""airDate"":""2015-08-06"",""images"":[{""url"":""http:\/\/img.example\/1.jpg""}],"
                    + @"""shortTitle"":""Farewell"",""shortDescription"":""Jon says \""goodbye\"""","
                    + @"""canonicalURL"":""http:\/\/thedailyshow.cc.com\/videos\/abc"",""duration"":""312.45""},"
                    + @"{""airDate"":""2015-08-05"",""images"":[{""url"":""http:\/\/img.example\/2.jpg""}],""shortTitle"":""Moment"","
                    + @"""shortDescription"":""Zing"",""canonicalURL"":""http:\/\/thedailyshow.cc.com\/videos\/def"",""duration"":""60""}]}}",
                    "application/json");
                server.UseAsProxy();

                var result = new TheDailyShowSearcher().SearchVideos(SearchType.Keyword, "jon stewart", 0, 20);

                // The last item of the feed has no closing "airDate" and is read to the end.
                Assert.Equal(2, result.Results.Count);
                var item = result.Results[0];
                Assert.Equal("Farewell", item.VideoName);
                Assert.Equal("Jon says \"goodbye\"", item.Description);
                Assert.Equal("http://thedailyshow.cc.com/videos/abc", item.LinkUrl);
                Assert.Equal("http://img.example/1.jpg", item.ThumnailUrl);
                Assert.Equal(TimeSpan.FromSeconds(312), item.Duration);
                Assert.Equal("Moment", result.Results[1].VideoName);
                Assert.Equal("http://thedailyshow.cc.com/videos/def", result.Results[1].LinkUrl);
            }
        }

        [Fact]
        public void LaterBatchAsksForItsItemOffset()
        {
            using (var server = new WebServer())
            {
                server.Page("http://thedailyshow.cc.com/feeds/f1030/1.0?keywords=jon+stewart&startingIndex=21",
                    "{\"result\":{\"items\":[" + Item("Later") + "," + Item("Earlier") + "]}}",
                    "application/json");
                server.UseAsProxy();

                var result = new TheDailyShowSearcher().SearchVideos(SearchType.Keyword, "jon stewart", 20, 20);

                Assert.Equal("Later", result.Results[0].VideoName);
            }
        }

        private static string Item(string title)
        {
            return "{\"airDate\":\"2015-07-06\",\"images\":[{\"url\":\"http://img.example/t.jpg\"}],\"shortTitle\":\"" + title
                + "\",\"shortDescription\":\"d\",\"canonicalURL\":\"http://thedailyshow.cc.com/videos/" + title + "\"}";
        }
    }
}
