using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class XVideosResolverTests
    {
        private class TestXVideosResolver : XVideosResolver
        {
            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors, out VideoMetaData metaData)
            {
                return ResolveVideoURL(url, pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void ResolvesTheHighQualityLink()
        {
            var resolver = new TestXVideosResolver();
            const string page = "<title>My Clip - XVIDEOS.COM</title>"
                + "<meta property=\"og:duration\" content=\"312\" />"
                + "<meta property=\"og:image\" content=\"http://img.example/t.jpg\" />"
                + "<script>html5player.setVideoUrlLow('http://cdn.example/low.mp4');"
                + "html5player.setVideoUrlHigh('http://cdn.example/high.mp4');</script>";

            var stream = resolver.Resolve("http://www.xvideos.com/video123/my_clip", page, out var title, out var mirrors, out var metaData);

            Assert.Equal("My Clip - XVIDEOS.COM", title);
            Assert.Equal("http://cdn.example/high.mp4", stream.URL);
            Assert.Equal(0, stream.VideoStreamQuality);
            Assert.Equal(312, stream.Duration);
            Assert.Equal("http://img.example/t.jpg", stream.ThumbnailUrl);
            Assert.Equal("xvideos", stream.SiteName);
            Assert.Null(mirrors);
            Assert.Equal("http://www.xvideos.com/video123/my_clip", metaData.VideoUrl);
            Assert.Equal("00:05:12", resolver.Length(page));
        }

        [Fact]
        public void PageWithoutVideoLinksThrows()
        {
            var resolver = new TestXVideosResolver();

            Assert.Throws<TelmeLinException>(() => resolver.Resolve("http://www.xvideos.com/video1/x", "<title>x</title>", out _, out _, out _));
        }
    }
}
