using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class KeekResolverTests
    {
        private sealed class TestResolver : KeekResolver
        {
            public ResourceLocation Resolve(string url, string pageData, out string title)
            {
                return ResolveVideoURL(url, pageData, out title, out _, out _);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void ResolvesContentUrlTitleAndDuration()
        {
            const string page = "<title dir=\"ltr\">Hello Keek</title>"
                + "<meta property=\"og:image\" content=\"http://cdn.keek.com/t.jpg\" />"
                + "<meta property=\"video:duration\" content=\"135\" />"
                + "<meta itemprop=\"duration\" content=\"PT2M15S\" />"
                + "<meta itemprop=\"contentURL\" content=\"http://cdn.keek.com/v.mp4\" />";
            var resolver = new TestResolver();

            var location = resolver.Resolve("http://www.keek.com/keek/abc", page, out string title);

            Assert.Equal("Hello Keek", title);
            Assert.Equal("http://cdn.keek.com/v.mp4", location.URL);
            Assert.Equal(0, location.VideoStreamQuality);
            Assert.Equal(135, location.Duration);
            Assert.Equal("http://cdn.keek.com/t.jpg", location.ThumbnailUrl);
            Assert.Equal("2:15", resolver.Length(page));
        }

        [Fact]
        public void PageWithoutVideoThrows()
        {
            Assert.Throws<TelmeLinException>(() =>
                new TestResolver().Resolve("http://www.keek.com/keek/abc", "<title dir=\"ltr\">No video</title>", out _));
        }
    }
}
