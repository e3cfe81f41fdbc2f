using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class SpikeResolverTests
    {
        [Fact]
        public void MediagenFeedGivesTheHighestRendition()
        {
            const string url = "http://www.spike.com/video-clips/abc123/bar-rescue";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<meta itemprop=\"name\" content=\"Bar Rescue Clip\">" +
                    "<meta itemprop=\"thumbnailUrl\" content=\"http://img.example/clip.jpg?w=640\">" +
                    "<meta itemprop=\"duration\" content=\"T4M25S\">" +
                    "<script>var player = { \"mgid\": \"mgid:arc:video:spike.com:xyz\", \"x\": 1 };</script>");
                server.Page("http://www.spike.com/feeds/mediagen/?uri=mgid:arc:video:spike.com:xyz",
                    "<rendition width=\"640\" height=\"360\" duration=\"265\" type=\"video/mp4\"><src>rtmpe://cp.example/360.mp4</src></rendition>" +
                    "<rendition width=\"1280\" height=\"720\" duration=\"265\" type=\"video/mp4\"><src>rtmpe://cp.example/720.mp4</src></rendition>");
                server.UseAsProxy();

                var info = new SpikeResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Bar Rescue Clip", info.Title);
                Assert.Equal("rtmpe://cp.example/720.mp4", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal(VideoStreamTypes.MP4, info.MappedUrl.StreamType);
                Assert.Equal("1280x720", info.MappedUrl.Resolution);
                Assert.Equal("00:04:25", info.Duration);
                Assert.Equal("http://img.example/clip.jpg", info.Thumbnail);
                Assert.Equal(2, info.Mirrors.Count);
            }
        }

        [Fact]
        public void PageWithoutThumbnailStillResolves()
        {
            const string url = "http://www.spike.com/video-clips/abc124/bar-rescue";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<meta itemprop=\"name\" content=\"Bar Rescue Clip\">" +
                    "<script>var player = { \"mgid\": \"mgid:arc:video:spike.com:xyz\", \"x\": 1 };</script>");
                server.Page("http://www.spike.com/feeds/mediagen/?uri=mgid:arc:video:spike.com:xyz",
                    "<rendition width=\"1280\" height=\"720\" duration=\"265\" type=\"video/mp4\"><src>rtmpe://cp.example/720.mp4</src></rendition>");
                server.UseAsProxy();

                var info = new SpikeResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("rtmpe://cp.example/720.mp4", info?.MappedUrl.URL);
            }
        }
    }
}
