using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class SouthParkStudiosResolverTests
    {
        private const string Mgid = "mgid:arc:video:southparkstudios.com:abc-123";

        [Fact]
        public void ClipPageGivesTheHighestRendition()
        {
            const string url = "http://southpark.cc.com/clips/abc123/cartman-sings";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<meta property=\"og:title\" content=\"Cartman Sings - Video Clips - South Park Studios\">" +
                    "<meta property=\"og:image\" content=\"http://img.example/clip.jpg\">" +
                    "<link rel=\"canonical\" href=\"" + url + "\">" +
                    "<div data-mgid=\"" + Mgid + "\"></div>");
                server.Page("http://www.southparkstudios.com/feeds/video-player/mediagen?uri=" + Mgid,
                    "<rendition width=\"640\" height=\"360\" duration=\"200\" type=\"video/mp4\"><src>rtmpe://cp.example/360.mp4</src></rendition>" +
                    "<rendition width=\"1280\" height=\"720\" duration=\"200\" type=\"video/mp4\"><src>rtmpe://cp.example/720.mp4</src></rendition>");
                server.Page("http://www.southparkstudios.com/feeds/video-player/mrss/" + Mgid,
                    "<media:content duration=\"200.5\" url=\"http://feed.example/part1\" />");
                server.UseAsProxy();

                var info = new SouthParkStudiosResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Cartman Sings", info.Title);
                Assert.Equal("rtmpe://cp.example/720.mp4", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal(VideoStreamTypes.MP4, info.MappedUrl.StreamType);
                Assert.Equal("1280x720", info.MappedUrl.Resolution);
                Assert.Equal("00:03:20", info.Duration);
                Assert.Equal("http://img.example/clip.jpg", info.Thumbnail);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Equal(1, info.Mirrors[0].VideoStreamQuality);
            }
        }

        [Fact]
        public void ClipPageOnTheOtherSiteWithAHostPrefixGivesItsRendition()
        {
            const string url = "http://www.southpark.com/clips/abc123/cartman-sings";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<meta property=\"og:title\" content=\"Cartman Sings - Video Clips - South Park Studios\">" +
                    "<link rel=\"canonical\" href=\"" + url + "\">" +
                    "<div data-mgid=\"" + Mgid + "\"></div>");
                server.Page("http://www.southparkstudios.com/feeds/video-player/mediagen?uri=" + Mgid,
                    "<rendition width=\"1280\" height=\"720\" duration=\"200\" type=\"video/mp4\"><src>rtmpe://cp.example/720.mp4</src></rendition>");
                server.Page("http://www.southparkstudios.com/feeds/video-player/mrss/" + Mgid,
                    "<media:content duration=\"200.5\" url=\"http://feed.example/part1\" />");
                server.UseAsProxy();

                var info = new SouthParkStudiosResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("rtmpe://cp.example/720.mp4", info?.MappedUrl.URL);
            }
        }
    }
}
