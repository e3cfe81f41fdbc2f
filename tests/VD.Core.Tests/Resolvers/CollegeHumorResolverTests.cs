using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class CollegeHumorResolverTests
    {
        [Fact]
        public void VideoResolvesToTheHqStreamOfTheMoogaloopInfo()
        {
            const string url = "http://www.collegehumor.com/video/6812345/cat-fail";
            using (var server = new WebServer())
            {
                server.Page(url, "<html><head><title>Cat Fail - Video - CollegeHumor</title></head></html>");
                server.Page("http://www.collegehumor.com/moogaloop/video/6812345",
                    "<videos><video>" +
                    "<file><![CDATA[http://cdn.example/ch/normal.f4m]]></file>" +
                    "<hq><![CDATA[http://cdn.example/ch/hq.f4m]]></hq>" +
                    "<thumbnail><![CDATA[http://cdn.example/ch/thumb.jpg]]></thumbnail>" +
                    "<duration>93500</duration>" +
                    "</video></videos>", "text/xml");
                server.UseAsProxy();

                var info = new CollegeHumorResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Cat Fail", info.Title);
                Assert.StartsWith("http://cdn.example/ch/hq.f4m?hdcore=2.6.8&g=", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:01:33", info.Duration);
                Assert.Equal("http://cdn.example/ch/thumb.jpg", info.Thumbnail);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Same(info.MappedUrl, info.Mirrors[0]);
                Assert.Equal("http://cdn.example/ch/normal.f4m", info.Mirrors[1].URL);
                Assert.Equal(1, info.Mirrors[1].VideoStreamQuality);
            }
        }
    }
}
