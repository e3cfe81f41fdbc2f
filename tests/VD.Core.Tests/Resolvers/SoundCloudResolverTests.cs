using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class SoundCloudResolverTests
    {
        private const string Api = "https://api.soundcloud.com/";
        private const string ClientId = "client_id=YOUR_SOUNDCLOUD_CLIENT_ID";

        private class TestResolver : SoundCloudResolver
        {
            public Dictionary<string, string> Pages = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, out string title, out VideoMetaData metaData)
            {
                return ResolveVideoURL(url, string.Empty, out title, out _, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void ResolvesTheTrackThroughTheApi()
        {
            const string url = "https://soundcloud.com/artist/track-one";
            var resolver = new TestResolver();
            resolver.Pages[Api + "resolve.json?url=" + url + "&" + ClientId] =
                "{\"kind\":\"track\",\"id\":123456,\"stream_url\":\"" + Api + "tracks/123456/stream\"}";
            resolver.Pages[Api + "tracks/123456.json?" + ClientId] =
                "{\"title\":\"Track One\",\"permalink_url\":\"" + url + "\",\"genre\":\"Ambient\","
                + "\"artwork_url\":\"https://i1.example/a.jpg\",\"duration\":205000,\"user\":{\"avatar_url\":\"\"}}";
            resolver.Pages[Api + "tracks/123456/streams?" + ClientId] = "{\"http_mp3_128_url\":\"https://cf.example/a.mp3\"}";

            var stream = resolver.Resolve(url, out var title, out var metaData);

            Assert.Equal("Track One", title);
            Assert.Equal("Ambient", metaData.Genre);
            Assert.Equal(Api + "tracks/123456/stream?" + ClientId, stream.URL);
            Assert.Equal(0, stream.VideoStreamQuality);
            Assert.Equal(205, stream.Duration);
            Assert.Equal("https://i1.example/a.jpg", stream.ThumbnailUrl);
            Assert.Equal("00:03:25", resolver.Length("<meta itemprop=\"duration\" content=\"PT3M25S\" />"));
        }
    }
}
