using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class GoogleVideoResolverTests
    {
        private sealed class TestResolver : GoogleVideoResolver
        {
            public ResourceLocation Resolve(string url, string pageData, out string title, out VideoMetaData metaData)
            {
                return ResolveVideoURL(url, pageData, out title, out _, out metaData);
            }
        }

        [Fact]
        public void ResolvesPlayerVideoUrlFromEscapedScript()
        {
            const string page = "<title>My clip</title><script>var p = '/googleplayer.swf?videoUrl\\x3d"
                + "http%3A%2F%2Fv1.google.com%2Fvideoplayback%3Fid%3Dabc%26itag%3D5\\x26thumbnailUrl\\x3dx';</script>";

            var location = new TestResolver().Resolve("http://video.google.com/videoplay?docid=-123", page,
                out string title, out VideoMetaData metaData);

            Assert.Equal("My clip", title);
            Assert.Equal("http://v1.google.com/videoplayback?id=abc&itag=5", location.URL);
            Assert.Equal(0, location.VideoStreamQuality);
            Assert.Equal("http%3A%2F%2Fv1.google.com%2Fvideoplayback?id=abc%26itag=5", metaData.VideoUrl);
        }
    }
}
