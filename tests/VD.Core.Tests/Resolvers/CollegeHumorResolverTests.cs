using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class CollegeHumorResolverTests
    {
        private sealed class TestResolver : CollegeHumorResolver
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
        public void VideoResolvesToTheHqStreamOfTheMoogaloopInfo()
        {
            var resolver = new TestResolver();
            resolver.Pages["http://www.collegehumor.com/moogaloop/video/6812345"] =
                "<videos><video>" +
                "<file><![CDATA[http://cdn.example/ch/normal.f4m]]></file>" +
                "<hq><![CDATA[http://cdn.example/ch/hq.f4m]]></hq>" +
                "<thumbnail><![CDATA[http://cdn.example/ch/thumb.jpg]]></thumbnail>" +
                "<duration>93500</duration>" +
                "</video></videos>";
            const string page = "<html><head><title>Cat Fail - Video - CollegeHumor</title></head></html>";

            var result = resolver.Resolve("http://www.collegehumor.com/video/6812345/cat-fail", page, out var title, out var mirrors);

            Assert.Equal("Cat Fail", title);
            Assert.StartsWith("http://cdn.example/ch/hq.f4m?hdcore=2.6.8&g=", result.URL);
            Assert.Equal(1000, result.VideoStreamQuality);
            Assert.Equal(93, result.Duration);
            Assert.Equal("http://cdn.example/ch/thumb.jpg", result.ThumbnailUrl);
            Assert.Equal(2, mirrors.Length);
            Assert.Same(result, mirrors[0]);
            Assert.Equal("http://cdn.example/ch/normal.f4m", mirrors[1].URL);
            Assert.Equal(1, mirrors[1].VideoStreamQuality);
        }
    }
}
