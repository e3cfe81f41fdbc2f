using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class FaceBookResolverTests
    {
        private class TestResolver : FaceBookResolver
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
        public void ResolvesTheBestQualityOfTheDashManifest()
        {
            const string page = "<title>Cat Video</title>"
                + "<meta property=\"og:image\" content=\"https://img.example/cat.jpg\" />"
                + @"<script>{""m"":""mediaPresentationDuration=\""PT1M30.5S\"" ""}</script>";
            var resolver = new TestResolver();
            resolver.Pages["https://www.facebook.com/video/tahoe/async/1234567890/?chain=true&isvideo=true&payloadtype=primary"] =
                @"for (;;);{""payload"":{""dash_manifest"":""\u003CMPD>"
                + @"\u003CRepresentation FBQualityLabel=\""360p\"">\u003CBaseURL>https:\/\/video.example\/v360.mp4\u003C\/BaseURL>"
                + @"\u003CRepresentation FBQualityLabel=\""720p\"">\u003CBaseURL>https:\/\/video.example\/v720.mp4?a=1&amp;b=2\u003C\/BaseURL>""}}";

            var stream = resolver.Resolve("https://www.facebook.com/watch/?v=1234567890", page, out var title, out var mirrors);

            Assert.Equal("Cat Video", title);
            Assert.Equal("https://video.example/v720.mp4?a=1&b=2", stream.URL);
            Assert.Equal(1000, stream.VideoStreamQuality);
            Assert.Equal(90, stream.Duration);
            Assert.Equal("https://img.example/cat.jpg", stream.ThumbnailUrl);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal("https://video.example/v360.mp4", mirrors[1].URL);
            Assert.Equal(1, mirrors[1].VideoStreamQuality);
        }

        [Fact]
        public void PrivateVideoPageThrows()
        {
            Assert.Throws<TelmeLinException>(() => new TestResolver().Resolve(
                "https://www.facebook.com/watch/?v=1234567890", "<div class=\"_585r _50f4\">private</div>", out _, out _));
        }
    }
}
