using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class VineResolverTests
    {
        private sealed class TestResolver : VineResolver
        {
            public Dictionary<string, string> Pages { get; } = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, out string title, out ResourceLocation[] mirrors)
            {
                return ResolveVideoURL(url, string.Empty, out title, out mirrors, out _);
            }
        }

        [Fact]
        public void ResolvesVideoUrlFromEmbedConfiguration()
        {
            var resolver = new TestResolver();
            resolver.Pages["https://vine.co/v/abc123/embed/simple"] =
                "<title>Vine page</title><div class=\"description\"> Funny cat </div>"
                + "<script type=\"application/json\" id=\"configuration\">"
                + "{\"videoUrl\":\"https:\\/\\/v.cdn.vine.co\\/r\\/videos\\/abc.mp4?versionId=1\","
                + "\"thumbnailUrl\":\"https:\\/\\/v.cdn.vine.co\\/r\\/thumbs\\/abc.jpg?versionId=2\"}</script>";

            var location = resolver.Resolve("https://vine.co/v/abc123", out string title, out ResourceLocation[] mirrors);

            Assert.Equal("Funny cat", title);
            Assert.Equal("https://v.cdn.vine.co/r/videos/abc.mp4?versionId=1", location.URL);
            Assert.Equal(1, location.VideoStreamQuality);
            Assert.Equal("https://v.cdn.vine.co/r/thumbs/abc.jpg", location.ThumbnailUrl);
            Assert.Same(location, Assert.Single(mirrors));
        }
    }
}
