using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class StarTVSearcherTests
    {
        [Fact]
        public void KeywordSearchReadsTwoResultPages()
        {
            using (var server = new WebServer())
            {
                server.Page("http://www.startv.com.tr/arama/videolar/yasak+elma/1", Item("/dizi/yasak-elma/bolum-1", "Bölüm 1", "Tom &amp; Jerry"));
                server.Page("http://www.startv.com.tr/arama/videolar/yasak+elma/2", Item("/dizi/yasak-elma/bolum-2", "Bölüm 2", "İkinci"));
                server.UseAsProxy();

                var result = new StarTVSearcher().SearchVideos(SearchType.Keyword, "yasak elma", 0, 20);

                Assert.Equal(2, result.Results.Count);
                Assert.Equal("Bölüm 1", result.Results[0].VideoName);
                Assert.Equal("Tom & Jerry", result.Results[0].Description);
                Assert.Equal("http://www.startv.com.tr/dizi/yasak-elma/bolum-1", result.Results[0].LinkUrl);
                Assert.Equal("http://img.example/bolum-1.jpg", result.Results[0].ThumnailUrl);
                Assert.Equal("Bölüm 2", result.Results[1].VideoName);
                Assert.Equal("http://www.startv.com.tr/dizi/yasak-elma/bolum-2", result.Results[1].LinkUrl);
            }
        }

        private static string Item(string path, string title, string description)
        {
            return "<div class=\"visual BR4px\"><a href=\"" + path + "\"><img alt=\"\" src=\"http://img.example/" + path.Substring(path.LastIndexOf('/') + 1)
                + ".jpg\"></a><h3>" + title + "</h3><p>" + description + "</p></div><div class=\"visual BR4px\"></div>";
        }

        [Fact]
        public void PageWithABackslashBeforeALetterStillGivesItsResults()
        {
            using (var server = new WebServer())
            {
                server.Page("http://www.startv.com.tr/arama/videolar/kara+para/1",
                    "<script>var re = /\\q/;</script>" + Item("/dizi/kara-para/bolum-1", "Bölüm 1", "Para"));
                server.UseAsProxy();

                var result = new StarTVSearcher().SearchVideos(SearchType.Keyword, "kara para", 0, 20);

                Assert.Equal("Bölüm 1", Assert.Single(result.Results).VideoName);
            }
        }
    }
}
