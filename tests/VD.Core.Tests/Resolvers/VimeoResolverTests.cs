using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class VimeoResolverTests
    {
        [Fact]
        public void ResolvesTheFirstProgressiveFileOfThePlayerConfig()
        {
            const string url = "https://vimeo.com/76979871";
            using (var server = new WebServer())
            {
                server.Page(url, "<meta property=\"og:title\" content=\"Mountain &amp; Sea\">"
                    + "<div data-config-url=\"https://player.vimeo.com/video/76979871/config?a=1&amp;b=2\"></div>");
                server.Page("https://player.vimeo.com/video/76979871/config?a=1&b=2",
                    "{\"request\":{\"files\":{\"progressive\":["
                    + "{\"width\":1920,\"height\":1080,\"url\":\"https://vod.example/1080.mp4\"},"
                    + "{\"width\":640,\"height\":360,\"url\":\"https://vod.example/360.mp4\"}]}},"
                    + "\"video\":{\"thumbs\":{\"640\":\"https://i.example/t.jpg\"},\"duration\":95}}");
                server.UseAsProxy();

                var info = new VimeoResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Mountain & Sea", info.Title);
                Assert.Equal("https://vod.example/1080.mp4", info.MappedUrl.URL);
                Assert.Equal(2000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:01:35", info.Duration);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Equal(1, info.Mirrors[1].VideoStreamQuality);
            }
        }
    }
}
