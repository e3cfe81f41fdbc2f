using VD.Core.Models;
using VD.Core.TalviNia;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class SoundCloudResolverTests
    {
        private const string Api = "https://api.soundcloud.com/";
        private const string ClientId = "client_id=YOUR_SOUNDCLOUD_CLIENT_ID";

        [Fact]
        public void ResolvesTheTrackThroughTheApi()
        {
            const string url = "https://soundcloud.com/artist/track-one";
            using (var server = new WebServer())
            {
                server.Page(url, string.Empty);
                server.Page(Api + "resolve.json?url=" + url + "&" + ClientId,
                    "{\"kind\":\"track\",\"id\":123456,\"stream_url\":\"" + Api + "tracks/123456/stream\"}");
                server.Page(Api + "tracks/123456.json?" + ClientId,
                    "{\"title\":\"Track One\",\"permalink_url\":\"" + url + "\",\"genre\":\"Ambient\","
                    + "\"artwork_url\":\"https://i1.example/a.jpg\",\"duration\":205000,\"user\":{\"avatar_url\":\"\"}}");
                server.Page(Api + "tracks/123456/streams?" + ClientId, "{\"http_mp3_128_url\":\"https://cf.example/a.mp3\"}");
                server.UseAsProxy();

                var info = new SoundCloudResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Track One", info.Title);
                Assert.Equal("Ambient", info.MetaDataInfo.Genre);
                Assert.Equal(Api + "tracks/123456/stream?" + ClientId, info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:03:25", info.Duration);
                Assert.Equal("https://i1.example/a.jpg", info.Thumbnail);
            }
        }

        [Fact]
        public void SecondPageOfAPagedPlaylistStartsAfterTheFirstTwenty()
        {
            var serverUrl = TalviNiaAPI.ServerUrl;
            using (var server = new WebServer())
            {
                try
                {
                    TalviNiaAPI.ServerUrl = server.Url("");
                    server.Page(server.Url("/api/search?site=soundcloud&type=PlaylistContent&q=playlist_1&start=21&max=20&pageToken=&token="),
                        "{\"items\":[{\"VideoName\":\"Track 21\"}]}", "application/json");
                    server.UseAsProxy();

                    var videos = new SoundCloudResolver { PlaylistNextPageNumber = 2 }.GetPlaylistVideos("playlist_1", true);

                    Assert.Equal("Track 21", Assert.Single(videos).VideoName);
                }
                finally
                {
                    TalviNiaAPI.ServerUrl = serverUrl;
                }
            }
        }
    }
}
