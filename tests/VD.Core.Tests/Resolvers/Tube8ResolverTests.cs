using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class Tube8ResolverTests
    {
        private class TestTube8Resolver : Tube8Resolver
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
        public void ResolvesTheBestOfferedQualityFromFlashvars()
        {
            var resolver = new TestTube8Resolver();
            const string page = "<h1 class=\"main-title\">\n\t<span class=\"item\"> My Clip </span>\n</h1>\n"
                + "<!--li><strong>Duration:</strong> 05:12 </li-->\n"
                + "var flashvars = {\"video_title\":\"Other\",\"quality_720p\":false,"
                + "\"quality_480p\":\"http:\\/\\/cdn.example\\/480.mp4\",\"quality_240p\":\"http:\\/\\/cdn.example\\/240.mp4\","
                + "\"image_url\":\"http%3A%2F%2Fimg.example%2Fa.jpg\",\"video_duration\":312,\"autoplay\":true};\n";

            var stream = resolver.Resolve("http://www.tube8.com/amateur/my-clip/123/", page, out var title, out var mirrors, out _);

            Assert.Equal("My Clip", title);
            Assert.Equal("http://cdn.example/480.mp4", stream.URL);
            Assert.Equal(0, stream.VideoStreamQuality);
            Assert.Equal(312, stream.Duration);
            Assert.Equal("http://img.example/a.jpg", stream.ThumbnailUrl);
            Assert.Same(stream, Assert.Single(mirrors));
            Assert.Equal("05:12", resolver.Length(page));
        }
    }
}
