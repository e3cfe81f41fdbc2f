using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class XVideosResolverTests
    {
        [Fact]
        public void ResolvesTheHighQualityLink()
        {
            const string url = "http://www.xvideos.com/video123/my_clip";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>My Clip - XVIDEOS.COM</title>"
                    + "<meta property=\"og:duration\" content=\"312\" />"
                    + "<meta property=\"og:image\" content=\"http://img.example/t.jpg\" />"
                    + "<script>html5player.setVideoUrlLow('http://cdn.example/low.mp4');"
                    + "html5player.setVideoUrlHigh('http://cdn.example/high.mp4');</script>");
                server.UseAsProxy();

                var info = new XVideosResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("My Clip - XVIDEOS.COM", info.Title);
                Assert.Equal("http://cdn.example/high.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:05:12", info.Duration);
                Assert.Equal("http://img.example/t.jpg", info.Thumbnail);
                Assert.Equal("xvideos", info.MappedUrl.SiteName);
                Assert.Null(info.Mirrors);
                Assert.Equal(url, info.MetaDataInfo.VideoUrl);
            }
        }

        [Fact]
        public void PageWithoutVideoLinksGivesNothing()
        {
            const string url = "http://www.xvideos.com/video1/x";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>x</title>");
                server.UseAsProxy();

                Assert.Null(new XVideosResolver().GetInitialResourceInfo(new ResourceLocation(url)));
            }
        }
    }
}
