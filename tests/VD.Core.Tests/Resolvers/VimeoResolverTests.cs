using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class VimeoResolverTests
    {
        private class TestResolver : VimeoResolver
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
        public void ResolvesTheFirstProgressiveFileOfThePlayerConfig()
        {
            const string page = "<meta property=\"og:title\" content=\"Mountain &amp; Sea\">"
                + "<div data-config-url=\"https://player.vimeo.com/video/76979871/config?a=1&amp;b=2\"></div>";
            var resolver = new TestResolver();
            resolver.Pages["https://player.vimeo.com/video/76979871/config?a=1&b=2"] =
                "{\"request\":{\"files\":{\"progressive\":["
                + "{\"width\":1920,\"height\":1080,\"url\":\"https://vod.example/1080.mp4\"},"
                + "{\"width\":640,\"height\":360,\"url\":\"https://vod.example/360.mp4\"}]}},"
                + "\"video\":{\"thumbs\":{\"640\":\"https://i.example/t.jpg\"},\"duration\":95}}";

            var stream = resolver.Resolve("https://vimeo.com/76979871", page, out var title, out var mirrors);

            Assert.Equal("Mountain & Sea", title);
            Assert.Equal("https://vod.example/1080.mp4", stream.URL);
            Assert.Equal(2000, stream.VideoStreamQuality);
            Assert.Equal(95, stream.Duration);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal(1, mirrors[1].VideoStreamQuality);
        }
    }
}
