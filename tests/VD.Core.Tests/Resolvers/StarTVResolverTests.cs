using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class StarTVResolverTests
    {
        [Fact]
        public void ResolvesTheHlsAddressFromTheVideoJson()
        {
            const string url = "http://www.startv.com.tr/dizi/yasak-elma/bolumler/1-bolum";
            using (var server = new WebServer())
            {
                server.Page(url, "<html><head><title>Yasak Elma 1. Bolum</title>"
                    + "<meta property=\"og:image\" content=\"http://img.example/t.jpg?w=640\"></head>"
                    + "<script>var videoUrl = 'http://startv.example/video.json';</script></html>");
                server.Page("http://startv.example/video.json",
                    "{\"hds\":\"http:\\/\\/dogus.example\\/v\\/manifest.f4m\",\"hls\":\"http:\\/\\/dogus.example\\/v\\/master.m3u8\"}");
                server.UseAsProxy();

                var info = new StarTVResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Yasak Elma 1. Bolum", info.Title);
                var f4m = Assert.IsType<F4MResourceLocation>(info.MappedUrl);
                Assert.Equal("http://dogus.example/v/master.m3u8", f4m.URL);
                Assert.Equal(5, f4m.VideoStreamQuality);
                Assert.Equal(F4MProtocol.M3U8, f4m.F4mProtocol);
                Assert.Equal("http://dogus.example/v/master.m3u8", f4m.M3U8Location.URL);
                Assert.Equal("http://img.example/t.jpg", info.Thumbnail);
                Assert.Same(f4m, Assert.Single(info.Mirrors));
                Assert.Equal(url, info.MetaDataInfo.VideoUrl);
            }
        }

        [Fact]
        public void PageWithoutVideoUrlGivesNothing()
        {
            const string url = "http://www.startv.com.tr/x";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>Bos</title><meta property=\"og:image\" content=\"http://img.startv.com.tr/a.jpg\">");
                server.UseAsProxy();

                Assert.Null(new StarTVResolver().GetInitialResourceInfo(new ResourceLocation(url)));
            }
        }
    }
}
