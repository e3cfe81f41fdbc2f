using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class BlinkxResolverTests
    {
        private sealed class TestResolver : BlinkxResolver
        {
            public Dictionary<string, string> Pages = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors)
            {
                return ResolveVideoURL(url, pageData, out title, out mirrors, out _);
            }
        }

        [Fact]
        public void VideoResolvesToTheFirstMediaLinkOfTheApi()
        {
            var resolver = new TestResolver();
            resolver.Pages["https://apib4.blinkx.com/api.php?action=play_video&video=abc123&num_results=1"] =
                "{\"api\": {\"results\": [{\"description\": \"Skateboard Trick\", \"media\": [" +
                "{\"type\": \"mp4\", \"link\": \"http://v.blinkx.com/abc123.mp4\"}," +
                "{\"type\": \"jpg\", \"link\": \"http://i.blinkx.com/abc123.jpg\"}]}]}}";
            const string page =
                "<meta property=\"og:url\" content=\"http://www.blinkx.com/watch-video/skateboard-trick/abc123\" />" +
                "<meta property=\"og:title\" content=\"Page Title\" />";

            var result = resolver.Resolve("http://www.blinkx.com/watch-video/skateboard-trick/abc123", page, out var title, out var mirrors);

            Assert.Equal("Skateboard Trick", title);
            Assert.Equal("http://v.blinkx.com/abc123.mp4", result.URL);
            Assert.Equal(0, result.VideoStreamQuality);
            Assert.Equal("http://i.blinkx.com/abc123.jpg", result.ThumbnailUrl);
            Assert.Equal(new[] { result }, mirrors);
        }
    }
}
