using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class BreakResolverTests
    {
        private sealed class TestResolver : BreakResolver
        {
            public Dictionary<string, string> Pages = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, string pageData, out ResourceLocation[] mirrors)
            {
                return ResolveVideoURL(url, pageData, out _, out mirrors, out _);
            }

            public string Title(string pageData)
            {
                return GetTitle(pageData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void PageWithoutFlashVarsResolvesThroughTheEmbedJson()
        {
            var resolver = new TestResolver();
            resolver.Pages["http://www.break.com/embed/2659958"] =
                "{\"videoLengthInSeconds\": \"125\", \"thumbUri\": \"http://media2.break.com/thumb.jpg\", " +
                "\"media\": [{\"uri\": \"http://media2.break.com/dnet/media/2660/2659958.mp4\", \"height\": 360}]}";
            const string page =
                "<meta name=\"title\" content=\"Funny Cat\" />" +
                "<meta name=\"embed_video_url\" content=\"http://www.break.com/embed/2659958\" />";

            var result = resolver.Resolve("http://www.break.com/video/funny-cat-2659958", page, out var mirrors);

            Assert.Equal("Funny Cat", resolver.Title(page));
            Assert.Equal("http://media2.break.com/dnet/media/2660/2659958.mp4", result.URL);
            Assert.Equal(0, result.VideoStreamQuality);
            Assert.Equal(125, result.Duration);
            Assert.Equal("http://media2.break.com/thumb.jpg", result.ThumbnailUrl);
            Assert.Equal(new[] { result }, mirrors);
            Assert.Equal("02:05", resolver.Length(page));
        }
    }
}
