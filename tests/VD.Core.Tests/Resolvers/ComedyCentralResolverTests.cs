using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class ComedyCentralResolverTests
    {
        [Fact]
        public void ClipResolvesToItsHighestRenditionFromTheMediagenFeed()
        {
            const string url = "http://www.cc.com/video-clips/abc/cat-sketch";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<html><head><title>Cat Sketch | Comedy Central</title>" +
                    "<meta itemprop=\"thumbnail\" content=\"http://img.example/cat.jpg?w=640\"/></head>" +
                    "<body><div data-src=\"http://media.example/embed/mgid:arc:video:comedycentral.com:abc&quot;\"></div>" +
                    "<div class=\"video_data\">Cat Sketch (04:32)</div></body></html>");
                server.Page("http://www.comedycentral.com/feeds/mediagen/?uri=mgid:arc:video:comedycentral.com:abc",
                    "<package><video><item>" +
                    "<rendition width=\"640\" height=\"360\" duration=\"272.5\" type=\"video/mp4\"><src>rtmpe://cp.example/low.mp4</src></rendition>" +
                    "<rendition width=\"1280\" height=\"720\" duration=\"272.5\" type=\"video/mp4\"><src>rtmpe://cp.example/high.mp4</src></rendition>" +
                    "</item></video></package>", "text/xml");
                server.UseAsProxy();

                var info = new ComedyCentralResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Cat Sketch", info.Title);
                Assert.Equal("rtmpe://cp.example/high.mp4", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal(VideoStreamTypes.MP4, info.MappedUrl.StreamType);
                Assert.Equal("00:04:32", info.Duration);
                Assert.Equal("http://img.example/cat.jpg", info.Thumbnail);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Equal(1, info.Mirrors[0].VideoStreamQuality);
            }
        }
    }
}
