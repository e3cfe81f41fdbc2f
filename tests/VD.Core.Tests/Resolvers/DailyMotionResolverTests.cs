using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class DailyMotionResolverTests
    {
        private const string Url = "https://www.dailymotion.com/video/x7abc";

        [Fact]
        public void ResolvesTheLastVariantOfThePlayersMasterPlaylist()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<title>Sunset Walk - Video Dailymotion</title>\n"
                    + "<meta property=\"video:duration\" content=\"125\" />\n"
                    + "<meta name=\"twitter:player\" value=\"https://www.dailymotion.com/embed/video/x7abc\" />");
                server.Page("https://www.dailymotion.com/embed/video/x7abc",
                    "{\"qualities\":{\"auto\":[{\"type\":\"application/x-mpegURL\",\"url\":\"https:\\/\\/cdn.example\\/x7abc.m3u8\"}]},\"x\":1}");
                server.Page("https://cdn.example/x7abc.m3u8", "#EXTM3U\n"
                    + "#EXT-X-STREAM-INF:BANDWIDTH=800000,RESOLUTION=640x360,NAME=\"360\"\n"
                    + "https://cdn.example/360.m3u8#cell=core\n"
                    + "#EXT-X-STREAM-INF:BANDWIDTH=2000000,RESOLUTION=1280x720,NAME=\"720\"\n"
                    + "https://cdn.example/720.m3u8#cell=core\n", "application/x-mpegURL");
                server.UseAsProxy();

                var info = new DailyMotionResolver().GetInitialResourceInfo(new ResourceLocation(Url));

                Assert.Equal("Sunset Walk", info.Title);
                Assert.Equal("https://cdn.example/720.m3u8", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:02:05", info.Duration);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Equal("https://cdn.example/360.m3u8", info.Mirrors[0].URL);
                Assert.Equal(6, info.Mirrors[0].VideoStreamQuality);
            }
        }

        [Fact]
        public void PageWithoutPlayerGivesNoInfo()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<title>Gone - Video Dailymotion</title>");
                server.UseAsProxy();

                Assert.Null(new DailyMotionResolver().GetInitialResourceInfo(new ResourceLocation(Url)));
            }
        }
    }
}
