using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class TEDSearcherTests
    {
        [Fact]
        public void KeywordSearchReadsTheArticlesOfTheResultPage()
        {
            using (var server = new WebServer())
            {
                server.Page("http://www.ted.com/search?cat=talks&page=1&per_page=20&q=climate+change",
                    "<article class=\"search__result\"><img alt=\"\" src=\"http://img.example/1.jpg\">"
                    + "<h3><a href=\"/talks/first_talk\">Climate &amp; Us</a></h3>"
                    + "<div class=\"search__result__description\">A talk about climate.</div></article>"
                    + "<article class=\"search__result\"><img alt=\"\" src=\"http://img.example/2.jpg\">"
                    + "<h3><a href=\"/talks/second_talk\">Change Now</a></h3>"
                    + "<div class=\"search__result__description\">Another talk.</div></article>"
                    + "<article class=\"search__end\"></article></body>");
                server.UseAsProxy();

                var result = new TEDSearcher().SearchVideos(SearchType.Keyword, "climate change", 0, 20);

                Assert.Equal(2, result.Results.Count);
                Assert.Equal("Climate & Us", result.Results[0].VideoName);
                Assert.Equal("A talk about climate.", result.Results[0].Description);
                Assert.Equal("http://www.ted.com/talks/first_talk", result.Results[0].LinkUrl);
                Assert.Equal("http://img.example/1.jpg", result.Results[0].ThumnailUrl);
                Assert.Equal("Change Now", result.Results[1].VideoName);
                Assert.Equal("http://www.ted.com/talks/second_talk", result.Results[1].LinkUrl);
            }
        }
    }
}
