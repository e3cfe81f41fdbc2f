using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class GoogleVideoResolverTests
    {
        [Fact]
        public void ResolvesPlayerVideoUrlFromEscapedScript()
        {
            const string url = "http://video.google.com/videoplay?docid=-123";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>My clip</title><script>var p = '/googleplayer.swf?videoUrl\\x3d"
                    + "http%3A%2F%2Fv1.google.com%2Fvideoplayback%3Fid%3Dabc%26itag%3D5\\x26thumbnailUrl\\x3dx';</script>");
                server.UseAsProxy();

                var info = new GoogleVideoResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("My clip", info.Title);
                Assert.Equal("http://v1.google.com/videoplayback?id=abc&itag=5", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("http%3A%2F%2Fv1.google.com%2Fvideoplayback?id=abc%26itag=5", info.MetaDataInfo.VideoUrl);
            }
        }
    }
}
