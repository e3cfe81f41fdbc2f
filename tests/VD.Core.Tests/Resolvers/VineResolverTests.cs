using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class VineResolverTests
    {
        [Fact]
        public void ResolvesVideoUrlFromEmbedConfiguration()
        {
            const string url = "https://vine.co/v/abc123";
            using (var server = new WebServer())
            {
                server.Page(url, string.Empty);
                server.Page(url + "/embed/simple",
                    "<title>Vine page</title><div class=\"description\"> Funny cat </div>"
                    + "<script type=\"application/json\" id=\"configuration\">"
                    + "{\"videoUrl\":\"https:\\/\\/v.cdn.vine.co\\/r\\/videos\\/abc.mp4?versionId=1\","
                    + "\"thumbnailUrl\":\"https:\\/\\/v.cdn.vine.co\\/r\\/thumbs\\/abc.jpg?versionId=2\"}</script>");
                server.UseAsProxy();

                var info = new VineResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Funny cat", info.Title);
                Assert.Equal("https://v.cdn.vine.co/r/videos/abc.mp4?versionId=1", info.MappedUrl.URL);
                Assert.Equal(1, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("https://v.cdn.vine.co/r/thumbs/abc.jpg", info.Thumbnail);
                Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
            }
        }
    }
}
