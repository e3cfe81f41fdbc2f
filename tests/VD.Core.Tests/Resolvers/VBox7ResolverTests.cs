using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class VBox7ResolverTests
    {
        [Fact]
        public void ResolvesMp4FromDashContentUrl()
        {
            const string url = "https://www.vbox7.com/play:abc";
            using (var server = new WebServer())
            {
                server.Page(url, "<script>var videoTitle = 'Песен';v.setAttribute('durationHint','125');</script>"
                    + "<meta itemprop=\"contentURL\" content=\"https://media.vbox7.com/s/ab/abc.mpd\">"
                    + "<meta itemprop=\"thumbnailUrl\" content=\"//i49.vbox7.com/o/abc.jpg\">"
                    + "<meta itemprop=\"duration\" content=\"T2M5S\">");
                server.UseAsProxy();

                var info = new VBox7Resolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Песен", info.Title);
                Assert.Equal("https://media.vbox7.com/s/ab/abc.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:02:05", info.Duration);
                Assert.Equal("https://i49.vbox7.com/o/abc.jpg", info.Thumbnail);
                Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
            }
        }
    }
}
