using System.Linq;
using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class YoutubeSearcherTests
    {
        private sealed class Token : IYoutubeAuthProvider
        {
            public string AccessToken => "tok123";
        }

        [Fact]
        public void SearchReadsVideosAndChannelFeedFromTheApiAnswer()
        {
            const string url = "https://www.googleapis.com/youtube/v3/search?part=snippet&maxResults=10&q=cats&type=video&pageToken=";
            const string json = @"{""nextPageToken"":""P2"",""items"":[
                {""id"":{""videoId"":""vid12345678""},""snippet"":{""title"":""Cat video"",""description"":""d"",""thumbnails"":{""default"":{""url"":""http://img/t.jpg""}}}},
                {""id"":{""channelId"":""UCcats""},""snippet"":{""title"":""Cat channel""}}]}";
            using (var server = new WebServer())
            {
                server.Page(url, json, "application/json");
                server.UseAsProxy();

                var result = new YoutubeSearcher(new Token()).SearchVideos(SearchType.Keyword, "cats", 0, 10);

                Assert.Equal(new[] { "Cat video", "Cat channel" }, result.Results.Select(r => r.VideoName));
                Assert.Equal("https://www.youtube.com/watch?v=vid12345678", result.Results[0].LinkUrl);
                Assert.Equal("http://img/t.jpg", result.Results[0].ThumnailUrl);
                Assert.Equal("https://www.youtube.com/channel/UCcats", result.Results[1].LinkUrl);
                Assert.True(result.Results[1].IsUser);
                Assert.Equal("https://www.youtube.com/feeds/videos.xml?channel_id=UCcats", result.Feeds.Single().Url);
                Assert.Equal("P2", VD.Core.YouTubeAPIv3.YouTubeAPIv3.SearchPageToken);
                Assert.Equal("Bearer tok123", server.Requests.Single(r => r.Url == url).Headers["Authorization"]);
            }
        }

        [Fact]
        public void StartIndexOneWithoutAPageTokenStartsANewSearch()
        {
            const string url = "https://www.googleapis.com/youtube/v3/search?part=snippet&maxResults=10&q=dogs&type=video&pageToken=";
            const string json = @"{""items"":[{""id"":{""videoId"":""dog12345678""},""snippet"":{""title"":""Dog video""}}]}";
            using (var server = new WebServer())
            {
                server.Page(url, json, "application/json");
                server.UseAsProxy();
                VD.Core.YouTubeAPIv3.YouTubeAPIv3.SearchPageToken = string.Empty;

                var result = new YoutubeSearcher(new Token()).SearchVideos(SearchType.Keyword, "dogs", 1, 10);

                Assert.Equal("Dog video", Assert.Single(result.Results).VideoName);
            }
        }
    }
}
