using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class BreakResolverTests
    {
        [Fact]
        public void PageWithoutFlashVarsResolvesThroughTheEmbedJson()
        {
            const string url = "http://www.break.com/video/funny-cat-2659958";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<meta name=\"title\" content=\"Funny Cat\" />" +
                    "<meta name=\"embed_video_url\" content=\"http://www.break.com/embed/2659958\" />");
                server.Page("http://www.break.com/embed/2659958",
                    "{\"videoLengthInSeconds\": \"125\", \"thumbUri\": \"http://media2.break.com/thumb.jpg\", " +
                    "\"media\": [{\"uri\": \"http://media2.break.com/dnet/media/2660/2659958.mp4\", \"height\": 360}]}",
                    "application/json");
                server.UseAsProxy();

                var info = new BreakResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("http://media2.break.com/dnet/media/2660/2659958.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:02:05", info.Duration);
                Assert.Equal("http://media2.break.com/thumb.jpg", info.Thumbnail);
                Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
            }
        }
    }
}
