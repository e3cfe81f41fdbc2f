using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class AOLResolverTests
    {
        [Fact]
        public void ResolvesFirstMp4FromVidiblePlayerScript()
        {
            const string url = "http://www.aol.com/video/view/clip/123/";
            using (var server = new WebServer())
            {
                server.Page(url, "<script src=\"https://delivery.vidible.tv/jsonp/pid=1/vid=2.js\"></script>");
                server.Page("https://delivery.vidible.tv/jsonp/pid=1/vid=2.js",
                    "var player = {config: {\"bid\":{\"videos\":[{\"name\":\"AOL clip\","
                    + "\"fullsizeThumbnail\":\"http://img.aol.com/t.jpg\","
                    + "\"videoUrls\":[\"http://cdn.aol.com/v.m3u8\",\"http://cdn.aol.com/v.mp4\"],"
                    + "\"metadata\":{\"duration\":125400}}]}};", "text/javascript");
                server.UseAsProxy();

                var info = new AOLResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("AOL clip", info.Title);
                Assert.Equal("http://cdn.aol.com/v.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal(VideoStreamTypes.MP4, info.MappedUrl.StreamType);
                Assert.Equal("00:02:05", info.Duration);
                Assert.Equal("http://img.aol.com/t.jpg", info.Thumbnail);
                Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
            }
        }
    }
}
