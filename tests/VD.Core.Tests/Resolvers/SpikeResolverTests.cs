using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class SpikeResolverTests
    {
        private sealed class TestResolver : SpikeResolver
        {
            public Dictionary<string, string> Pages { get; } = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string pageData, out string title, out ResourceLocation[] mirrors)
            {
                VideoMetaData metaData;
                return ResolveVideoURL("http://www.spike.com/video-clips/abc123/bar-rescue", pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void MediagenFeedGivesTheHighestRendition()
        {
            const string page =
                "<meta itemprop=\"name\" content=\"Bar Rescue Clip\">" +
                "<meta itemprop=\"thumbnailUrl\" content=\"http://img.example/clip.jpg?w=640\">" +
                "<meta itemprop=\"duration\" content=\"T4M25S\">" +
                "<script>var player = { \"mgid\": \"mgid:arc:video:spike.com:xyz\", \"x\": 1 };</script>";
            var resolver = new TestResolver();
            resolver.Pages["http://www.spike.com/feeds/mediagen/?uri=mgid:arc:video:spike.com:xyz"] =
                "<rendition width=\"640\" height=\"360\" duration=\"265\" type=\"video/mp4\"><src>rtmpe://cp.example/360.mp4</src></rendition>" +
                "<rendition width=\"1280\" height=\"720\" duration=\"265\" type=\"video/mp4\"><src>rtmpe://cp.example/720.mp4</src></rendition>";

            string title;
            ResourceLocation[] mirrors;
            var stream = resolver.Resolve(page, out title, out mirrors);

            Assert.Equal("Bar Rescue Clip", title);
            Assert.Equal("rtmpe://cp.example/720.mp4", stream.URL);
            Assert.Equal(1000, stream.VideoStreamQuality);
            Assert.Equal(VideoStreamTypes.MP4, stream.StreamType);
            Assert.Equal("1280x720", stream.Resolution);
            Assert.Equal(265, stream.Duration);
            Assert.Equal("http://img.example/clip.jpg", stream.ThumbnailUrl);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal("4:25", resolver.Length(page));
        }
    }
}
