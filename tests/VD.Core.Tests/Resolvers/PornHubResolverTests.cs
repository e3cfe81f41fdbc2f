using System.Linq;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class PornHubResolverTests
    {
        private const string Url = "http://www.pornhub.com/view_video.php?viewkey=123";

        [Fact]
        public void BestQualityOfThePlayerVariablesIsTheVideo()
        {
            using (var server = new WebServer())
            {
                server.Page(Url,
                    "var flashvars_123 = {\"video_title\":\"Some Clip\",\"image_url\":\"http%3A%2F%2Fcdn.example%2Ft.jpg\",\"video_duration\":\"300\"};\n" +
                    "var player_quality_720p = 'http://cdn.example/720.mp4';\n" +
                    "var player_quality_480p = 'http://cdn.example/480.mp4';\n" +
                    "var player_quality_240p = 'false';\n");
                server.UseAsProxy();

                var info = new PornHubResolver().GetInitialResourceInfo(new ResourceLocation(Url));

                Assert.Equal("Some Clip", info.Title);
                Assert.Equal("http://cdn.example/720.mp4", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal(VideoStreamTypes.MP4, info.MappedUrl.StreamType);
                Assert.Equal("00:05:00", info.Duration);
                Assert.Equal("http://cdn.example/t.jpg", info.Thumbnail);
                Assert.Equal(new[] { "http://cdn.example/720.mp4", "http://cdn.example/480.mp4" }, info.Mirrors.Select(m => m.URL));
                Assert.Equal(100, info.Mirrors[1].VideoStreamQuality);
            }
        }

        [Fact]
        public void PageWithoutFlashVarsGivesNoInfo()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<html>removed</html>");
                server.UseAsProxy();

                Assert.Null(new PornHubResolver().GetInitialResourceInfo(new ResourceLocation(Url)));
            }
        }
    }
}
