using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class AOLResolverTests
    {
        private sealed class TestResolver : AOLResolver
        {
            public Dictionary<string, string> Pages { get; } = new Dictionary<string, string>();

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
        public void ResolvesFirstMp4FromVidiblePlayerScript()
        {
            var resolver = new TestResolver();
            resolver.Pages["https://delivery.vidible.tv/jsonp/pid=1/vid=2.js"] =
                "var player = {config: {\"bid\":{\"videos\":[{\"name\":\"AOL clip\","
                + "\"fullsizeThumbnail\":\"http://img.aol.com/t.jpg\","
                + "\"videoUrls\":[\"http://cdn.aol.com/v.m3u8\",\"http://cdn.aol.com/v.mp4\"],"
                + "\"metadata\":{\"duration\":125400}}]}};";
            const string page = "<script src=\"https://delivery.vidible.tv/jsonp/pid=1/vid=2.js\"></script>";

            var location = resolver.Resolve("http://www.aol.com/video/view/clip/123/", page, out string title,
                out ResourceLocation[] mirrors);

            Assert.Equal("AOL clip", title);
            Assert.Equal("http://cdn.aol.com/v.mp4", location.URL);
            Assert.Equal(0, location.VideoStreamQuality);
            Assert.Equal(VideoStreamTypes.MP4, location.StreamType);
            Assert.Equal(125, location.Duration);
            Assert.Equal("http://img.aol.com/t.jpg", location.ThumbnailUrl);
            Assert.Same(location, Assert.Single(mirrors));
        }
    }
}
