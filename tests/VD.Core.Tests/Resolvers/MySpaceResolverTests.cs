using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class MySpaceResolverTests
    {
        [Fact]
        public void HlsStreamOnThePageIsTheVideo()
        {
            const string url = "https://myspace.com/band/video/live-session/123";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<h1 id=\"tv_tbar_title\">Live Session</h1>" +
                    "<meta property=\"video:duration\" content=\"125\" />" +
                    "{\"mediaId\":123,\"hlsStreamUrl\":\"http://cdn.example/v/123.m3u8\",\"imageUrl\":\"http://cdn.example/123.jpg\"}");
                server.UseAsProxy();

                var info = new MySpaceResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Live Session", info.Title);
                var hls = Assert.IsType<F4MResourceLocation>(info.MappedUrl);
                Assert.Equal("http://cdn.example/v/123.m3u8", hls.URL);
                Assert.Equal(F4MProtocol.M3U8, hls.F4mProtocol);
                Assert.Equal(5, hls.VideoStreamQuality);
                Assert.Equal("00:02:05", info.Duration);
                Assert.Equal("http://cdn.example/123.jpg", info.Thumbnail);
                Assert.Same(hls, Assert.Single(info.Mirrors));
            }
        }
    }
}
