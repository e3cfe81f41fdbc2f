using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class MetaCafeResolverTests
    {
        private sealed class TestResolver : MetaCafeResolver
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
        public void ResolvesMediaUrlWithGdaKey()
        {
            const string page = "<title>Cafe clip</title>"
                + "<meta property=\"og:image\" content=\"http://s.mcstatic.com/t.jpg?v=1\" />"
                + "<meta property=\"video:duration\" content=\"95\" />"
                + "<script>var f = 'gdaKey=KEY1&mediaURL=http%3A%2F%2Fcdn.metacafe.com%2Fv.mp4&x=1'; var d = {\"duration\":\"95\"};</script>";
            var resolver = new TestResolver();

            var location = resolver.Resolve("http://www.metacafe.com/watch/123/cafe_clip/", page, out string title);

            Assert.Equal("Cafe clip", title);
            Assert.Equal("http://cdn.metacafe.com/v.mp4?__gda__=KEY1", location.URL);
            Assert.Equal(0, location.VideoStreamQuality);
            Assert.Equal(95, location.Duration);
            Assert.Equal("http://s.mcstatic.com/t.jpg", location.ThumbnailUrl);
            Assert.Equal("95", resolver.Length(page));
        }
    }
}
