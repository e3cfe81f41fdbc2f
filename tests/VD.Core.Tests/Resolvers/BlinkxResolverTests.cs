using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class BlinkxResolverTests
    {
        [Fact]
        public void VideoResolvesToTheFirstMediaLinkOfTheApi()
        {
            const string url = "http://www.blinkx.com/watch-video/skateboard-trick/abc123";
            using (var server = new WebServer())
            {
                server.Page(url,
                    "<meta property=\"og:url\" content=\"http://www.blinkx.com/watch-video/skateboard-trick/abc123\" />" +
                    "<meta property=\"og:title\" content=\"Page Title\" />");
                server.Page("https://apib4.blinkx.com/api.php?action=play_video&video=abc123&num_results=1",
                    "{\"api\": {\"results\": [{\"description\": \"Skateboard Trick\", \"media\": [" +
                    "{\"type\": \"mp4\", \"link\": \"http://v.blinkx.com/abc123.mp4\"}," +
                    "{\"type\": \"jpg\", \"link\": \"http://i.blinkx.com/abc123.jpg\"}]}]}}", "application/json");
                server.UseAsProxy();

                var info = new BlinkxResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Skateboard Trick", info.Title);
                Assert.Equal("http://v.blinkx.com/abc123.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("http://i.blinkx.com/abc123.jpg", info.Thumbnail);
                Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
            }
        }

        [Fact]
        public void LowercaseWatchVideoLinkFindsTheResolver()
        {
            var handler = "http://www.blinkx.com/watch-video/skateboard-trick/abc123".GetHandlerByURL();

            Assert.Equal(typeof(BlinkxResolver), handler?.Type);
        }
    }
}
