using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class SouthParkStudiosResolverTests
    {
        private const string Mgid = "mgid:arc:video:southparkstudios.com:abc-123";

        private sealed class TestResolver : SouthParkStudiosResolver
        {
            public Dictionary<string, string> Pages { get; } = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors)
            {
                VideoMetaData metaData;
                return ResolveVideoURL(url, pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void ClipPageGivesTheHighestRendition()
        {
            const string page =
                "<meta property=\"og:title\" content=\"Cartman Sings - Video Clips - South Park Studios\">" +
                "<meta property=\"og:image\" content=\"http://img.example/clip.jpg\">" +
                "<link rel=\"canonical\" href=\"http://southpark.cc.com/clips/abc123/cartman-sings\">" +
                "<div data-mgid=\"" + Mgid + "\"></div>";
            var resolver = new TestResolver();
            resolver.Pages["http://www.southparkstudios.com/feeds/video-player/mediagen?uri=" + Mgid] =
                "<rendition width=\"640\" height=\"360\" duration=\"200\" type=\"video/mp4\"><src>rtmpe://cp.example/360.mp4</src></rendition>" +
                "<rendition width=\"1280\" height=\"720\" duration=\"200\" type=\"video/mp4\"><src>rtmpe://cp.example/720.mp4</src></rendition>";
            resolver.Pages["http://www.southparkstudios.com/feeds/video-player/mrss/" + Mgid] =
                "<media:content duration=\"200.5\" url=\"http://feed.example/part1\" />";

            string title;
            ResourceLocation[] mirrors;
            var stream = resolver.Resolve("http://southpark.cc.com/clips/abc123/cartman-sings", page, out title, out mirrors);

            Assert.Equal("Cartman Sings", title);
            Assert.Equal("rtmpe://cp.example/720.mp4", stream.URL);
            Assert.Equal(1000, stream.VideoStreamQuality);
            Assert.Equal(VideoStreamTypes.MP4, stream.StreamType);
            Assert.Equal("1280x720", stream.Resolution);
            Assert.Equal(200, stream.Duration);
            Assert.Equal("http://img.example/clip.jpg", stream.ThumbnailUrl);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal(1, mirrors[0].VideoStreamQuality);
            Assert.Equal("200.5", resolver.Length(page));
        }
    }
}
