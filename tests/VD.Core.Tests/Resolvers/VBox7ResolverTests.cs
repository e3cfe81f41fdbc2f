using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class VBox7ResolverTests
    {
        private sealed class TestResolver : VBox7Resolver
        {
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
        public void ResolvesMp4FromDashContentUrl()
        {
            const string page = "<script>var videoTitle = 'Песен';v.setAttribute('durationHint','125');</script>"
                + "<meta itemprop=\"contentURL\" content=\"https://media.vbox7.com/s/ab/abc.mpd\">"
                + "<meta itemprop=\"thumbnailUrl\" content=\"//i49.vbox7.com/o/abc.jpg\">"
                + "<meta itemprop=\"duration\" content=\"T2M5S\">";
            var resolver = new TestResolver();

            var location = resolver.Resolve("https://www.vbox7.com/play:abc", page, out string title,
                out ResourceLocation[] mirrors);

            Assert.Equal("Песен", title);
            Assert.Equal("https://media.vbox7.com/s/ab/abc.mp4", location.URL);
            Assert.Equal(0, location.VideoStreamQuality);
            Assert.Equal(125, location.Duration);
            Assert.Equal("https://i49.vbox7.com/o/abc.jpg", location.ThumbnailUrl);
            Assert.Same(location, Assert.Single(mirrors));
            Assert.Equal("00:02:05", resolver.Length(page));
        }
    }
}
