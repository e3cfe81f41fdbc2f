using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class DailyMotionResolverTests
    {
        private class TestResolver : DailyMotionResolver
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
        public void ResolvesTheLastVariantOfThePlayersMasterPlaylist()
        {
            const string page = "<title>Sunset Walk - Video Dailymotion</title>\n"
                + "<meta property=\"video:duration\" content=\"125\" />\n"
                + "<meta name=\"twitter:player\" value=\"https://www.dailymotion.com/embed/video/x7abc\" />";
            var resolver = new TestResolver();
            resolver.Pages["https://www.dailymotion.com/embed/video/x7abc"] =
                "{\"qualities\":{\"auto\":[{\"type\":\"application/x-mpegURL\",\"url\":\"https:\\/\\/cdn.example\\/x7abc.m3u8\"}]},\"x\":1}";
            resolver.Pages["https://cdn.example/x7abc.m3u8"] = "#EXTM3U\n"
                + "#EXT-X-STREAM-INF:BANDWIDTH=800000,RESOLUTION=640x360,NAME=\"360\"\n"
                + "https://cdn.example/360.m3u8#cell=core\n"
                + "#EXT-X-STREAM-INF:BANDWIDTH=2000000,RESOLUTION=1280x720,NAME=\"720\"\n"
                + "https://cdn.example/720.m3u8#cell=core\n";

            var stream = resolver.Resolve("https://www.dailymotion.com/video/x7abc", page, out var title, out var mirrors);

            Assert.Equal("Sunset Walk", title);
            Assert.Equal("https://cdn.example/720.m3u8", stream.URL);
            Assert.Equal(1000, stream.VideoStreamQuality);
            Assert.Equal(125, stream.Duration);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal("https://cdn.example/360.m3u8", mirrors[0].URL);
            Assert.Equal(6, mirrors[0].VideoStreamQuality);
            Assert.Equal("125", resolver.Length(page));
        }

        [Fact]
        public void PageWithoutPlayerThrows()
        {
            Assert.Throws<TelmeLinException>(() => new TestResolver().Resolve(
                "https://www.dailymotion.com/video/x7abc", "<title>Gone - Video Dailymotion</title>", out _, out _));
        }
    }
}
