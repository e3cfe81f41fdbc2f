using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class ComedyCentralResolverTests
    {
        private sealed class TestResolver : ComedyCentralResolver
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

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void ClipResolvesToItsHighestRenditionFromTheMediagenFeed()
        {
            var resolver = new TestResolver();
            resolver.Pages["http://www.comedycentral.com/feeds/mediagen/?uri=mgid:arc:video:comedycentral.com:abc"] =
                "<package><video><item>" +
                "<rendition width=\"640\" height=\"360\" duration=\"272.5\" type=\"video/mp4\"><src>rtmpe://cp.example/low.mp4</src></rendition>" +
                "<rendition width=\"1280\" height=\"720\" duration=\"272.5\" type=\"video/mp4\"><src>rtmpe://cp.example/high.mp4</src></rendition>" +
                "</item></video></package>";
            const string page =
                "<html><head><title>Cat Sketch | Comedy Central</title>" +
                "<meta itemprop=\"thumbnail\" content=\"http://img.example/cat.jpg?w=640\"/></head>" +
                "<body><div data-src=\"http://media.example/embed/mgid:arc:video:comedycentral.com:abc&quot;\"></div>" +
                "<div class=\"video_data\">Cat Sketch (04:32)</div></body></html>";

            var result = resolver.Resolve("http://www.cc.com/video-clips/abc/cat-sketch", page, out var title, out var mirrors);

            Assert.Equal("Cat Sketch", title);
            Assert.Equal("rtmpe://cp.example/high.mp4", result.URL);
            Assert.Equal(1000, result.VideoStreamQuality);
            Assert.Equal(VideoStreamTypes.MP4, result.StreamType);
            Assert.Equal(272, result.Duration);
            Assert.Equal("http://img.example/cat.jpg", result.ThumbnailUrl);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal(1, mirrors[0].VideoStreamQuality);
            Assert.Equal("04:32", resolver.Length(page));
        }
    }
}
