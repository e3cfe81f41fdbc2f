using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class MetaCafeResolverTests
    {
        [Fact]
        public void ResolvesMediaUrlWithGdaKey()
        {
            const string url = "http://www.metacafe.com/watch/123/cafe_clip/";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>Cafe clip</title>"
                    + "<meta property=\"og:image\" content=\"http://s.mcstatic.com/t.jpg?v=1\" />"
                    + "<meta property=\"video:duration\" content=\"95\" />"
                    + "<script>var f = 'gdaKey=KEY1&mediaURL=http%3A%2F%2Fcdn.metacafe.com%2Fv.mp4&x=1'; var d = {\"duration\":\"95\"};</script>");
                server.UseAsProxy();

                var info = new MetaCafeResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Cafe clip", info.Title);
                Assert.Equal("http://cdn.metacafe.com/v.mp4?__gda__=KEY1", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:01:35", info.Duration);
                Assert.Equal("http://s.mcstatic.com/t.jpg", info.Thumbnail);
            }
        }

        [Fact]
        public void PageWithoutAnyMediaSourceGivesNothing()
        {
            const string url = "http://www.metacafe.com/watch/124/no_media/";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>No media</title>"
                    + "<meta property=\"og:image\" content=\"http://s.mcstatic.com/t.jpg\" />"
                    + "<script>var f = 'gdaKey=KEY1&x=1';</script>"
                    + "<script id=\"meta_player_src\" src=\"http://player.example/p.js\"></script>");
                server.UseAsProxy();

                Assert.Null(new MetaCafeResolver().GetInitialResourceInfo(new ResourceLocation(url)));
            }
        }
    }
}
