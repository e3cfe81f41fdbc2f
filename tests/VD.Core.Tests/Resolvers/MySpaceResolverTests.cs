using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class MySpaceResolverTests
    {
        private sealed class TestResolver : MySpaceResolver
        {
            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors)
            {
                VideoMetaData metaData;
                return ResolveVideoURL(url, pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void HlsStreamOnThePageIsTheVideo()
        {
            const string page =
                "<h1 id=\"tv_tbar_title\">Live Session</h1>" +
                "<meta property=\"video:duration\" content=\"125\" />" +
                "{\"mediaId\":123,\"hlsStreamUrl\":\"http://cdn.example/v/123.m3u8\",\"imageUrl\":\"http://cdn.example/123.jpg\"}";
            var resolver = new TestResolver();

            string title;
            ResourceLocation[] mirrors;
            var stream = resolver.Resolve("https://myspace.com/band/video/live-session/123", page, out title, out mirrors);

            Assert.Equal("Live Session", title);
            var hls = Assert.IsType<F4MResourceLocation>(stream);
            Assert.Equal("http://cdn.example/v/123.m3u8", hls.URL);
            Assert.Equal(F4MProtocol.M3U8, hls.F4mProtocol);
            Assert.Equal(5, hls.VideoStreamQuality);
            Assert.Equal(125, hls.Duration);
            Assert.Equal("http://cdn.example/123.jpg", hls.ThumbnailUrl);
            Assert.Same(stream, Assert.Single(mirrors));
            Assert.Equal("02:05", resolver.Length(page));
        }
    }
}
