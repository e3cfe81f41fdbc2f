using System;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class PornHubResolverTests
    {
        private sealed class TestResolver : PornHubResolver
        {
            public ResourceLocation Resolve(string pageData, out string title, out ResourceLocation[] mirrors)
            {
                VideoMetaData metaData;
                return ResolveVideoURL("http://www.pornhub.com/view_video.php?viewkey=123", pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void BestQualityOfThePlayerVariablesIsTheVideo()
        {
            const string page =
                "var flashvars_123 = {\"video_title\":\"Some Clip\",\"image_url\":\"http%3A%2F%2Fcdn.example%2Ft.jpg\",\"video_duration\":\"300\"};\n" +
                "var player_quality_720p = 'http://cdn.example/720.mp4';\n" +
                "var player_quality_480p = 'http://cdn.example/480.mp4';\n" +
                "var player_quality_240p = 'false';\n";
            var resolver = new TestResolver();

            string title;
            ResourceLocation[] mirrors;
            var stream = resolver.Resolve(page, out title, out mirrors);

            Assert.Equal("Some Clip", title);
            Assert.Equal("http://cdn.example/720.mp4", stream.URL);
            Assert.Equal(1000, stream.VideoStreamQuality);
            Assert.Equal(VideoStreamTypes.MP4, stream.StreamType);
            Assert.Equal(300, stream.Duration);
            Assert.Equal("http://cdn.example/t.jpg", stream.ThumbnailUrl);
            Assert.Equal(new[] { "http://cdn.example/720.mp4", "http://cdn.example/480.mp4" }, Array.ConvertAll(mirrors, m => m.URL));
            Assert.Equal(100, mirrors[1].VideoStreamQuality);
            Assert.Equal("300", resolver.Length(page));
        }

        [Fact]
        public void PageWithoutFlashVarsThrows()
        {
            string title;
            ResourceLocation[] mirrors;
            Assert.Throws<TelmeLinException>(() => new TestResolver().Resolve("<html>removed</html>", out title, out mirrors));
        }
    }
}
