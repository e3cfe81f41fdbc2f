using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class ReutersResolverTests
    {
        private sealed class TestResolver : ReutersResolver
        {
            public ResourceLocation Resolve(string pageData, out string title)
            {
                ResourceLocation[] mirrors;
                VideoMetaData metaData;
                var stream = ResolveVideoURL("http://www.reuters.com/video?videoId=123", pageData, out title, out mirrors, out metaData);
                Assert.Null(mirrors);
                return stream;
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void FlvAddressOnThePageIsTheVideo()
        {
            const string page =
                "<title>Markets rally</title>\n" +
                "{ 'flv': 'http://vid.example/123.flv',\n" +
                "\"thumbnail\": \"http://img.example/123.jpg?w=320\", 'seconds': '95', \"duration\": \"1:35\" }";
            var resolver = new TestResolver();

            string title;
            var stream = resolver.Resolve(page, out title);

            Assert.Equal("Markets rally", title);
            Assert.Equal("http://vid.example/123.flv", stream.URL);
            Assert.Equal(0, stream.VideoStreamQuality);
            Assert.Equal(95, stream.Duration);
            Assert.Equal("http://img.example/123.jpg", stream.ThumbnailUrl);
            Assert.Equal("1:35", resolver.Length(page));
        }

        [Fact]
        public void PageWithoutFlvThrows()
        {
            string title;
            Assert.Throws<TelmeLinException>(() => new TestResolver().Resolve("<title>No video</title>", out title));
        }
    }
}
