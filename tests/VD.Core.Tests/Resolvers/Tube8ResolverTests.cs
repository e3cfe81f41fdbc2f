using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class Tube8ResolverTests
    {
        [Fact]
        public void ResolvesTheBestOfferedQualityFromFlashvars()
        {
            const string url = "http://www.tube8.com/amateur/my-clip/123/";
            using (var server = new WebServer())
            {
                server.Page(url, "<h1 class=\"main-title\">\n\t<span class=\"item\"> My Clip </span>\n</h1>\n"
                    + "<!--li><strong>Duration:</strong> 05:12 </li-->\n"
                    + "var flashvars = {\"video_title\":\"Other\",\"quality_720p\":false,"
                    + "\"quality_480p\":\"http:\\/\\/cdn.example\\/480.mp4\",\"quality_240p\":\"http:\\/\\/cdn.example\\/240.mp4\","
                    + "\"image_url\":\"http%3A%2F%2Fimg.example%2Fa.jpg\",\"video_duration\":312,\"autoplay\":true};\n");
                server.UseAsProxy();

                var info = new Tube8Resolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("My Clip", info.Title);
                Assert.Equal("http://cdn.example/480.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:05:12", info.Duration);
                Assert.Equal("http://img.example/a.jpg", info.Thumbnail);
                Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
            }
        }
    }
}
