using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class SoundCloudSearcherTests
    {
        [Fact]
        public void KeywordSearchListsTheTracks()
        {
            using (var server = new WebServer())
            {
                server.UseAsProxy();
                server.Page("http://api.soundcloud.com/tracks.json?client_id=YOUR_SOUNDCLOUD_CLIENT_ID&q=lofi+beats&limit=2&offset=0",
                    "[{\"title\":\"Rain &amp; Tea\",\"permalink_url\":\"https://soundcloud.com/a/rain\",\"artwork_url\":\"https://i.example/1.jpg\",\"duration\":125000},"
                    + "{\"title\":\"Night\",\"permalink_url\":\"https://soundcloud.com/b/night\",\"duration\":60000,\"user\":{\"avatar_url\":\"https://i.example/b.jpg\"}}]",
                    "application/json");

                var result = new SoundCloudSearcher().SearchVideos(SearchType.Keyword, "lofi beats", 0, 2);

                Assert.Equal(2, result.Results.Count);
                Assert.Equal("Rain & Tea", result.Results[0].VideoName);
                Assert.Equal("https://soundcloud.com/a/rain", result.Results[0].LinkUrl);
                Assert.Equal(125, result.Results[0].Duration.TotalSeconds);
                Assert.Equal("Night", result.Results[1].VideoName);
                Assert.Equal("https://i.example/b.jpg", result.Results[1].ThumnailUrl);
            }
        }

        [Fact]
        public void UsernameSearchListsTheUsersOfANameThatResolvesToNothing()
        {
            using (var server = new WebServer())
            {
                server.UseAsProxy();
                server.Page("http://api.soundcloud.com/resolve?url=https://soundcloud.com/dj%20rain&client_id=YOUR_SOUNDCLOUD_CLIENT_ID", "", "application/json");
                server.Page("https://api-v2.soundcloud.com/search/users?q=dj+rain&limit=2&offset=0&client_id=YOUR_SOUNDCLOUD_CLIENT_ID",
                    "{\"collection\":[{\"id\":7,\"username\":\"DJ Rain\",\"permalink_url\":\"https://soundcloud.com/djrain\",\"track_count\":3}]}",
                    "application/json");

                var result = new SoundCloudSearcher().SearchVideos(SearchType.Username, "dj rain", 0, 2);

                Assert.Equal("DJ Rain", Assert.Single(result.Results).VideoName);
                Assert.Equal("user_7", result.Results[0].GroupID);
            }
        }
    }
}
