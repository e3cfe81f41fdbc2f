using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class StarTVResolverTests
    {
        private class TestStarTVResolver : StarTVResolver
        {
            public Dictionary<string, string> Pages { get; } = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors, out VideoMetaData metaData)
            {
                return ResolveVideoURL(url, pageData, out title, out mirrors, out metaData);
            }
        }

        [Fact]
        public void ResolvesTheHdsAddressFromTheVideoJson()
        {
            var resolver = new TestStarTVResolver();
            resolver.Pages["http://startv.example/video.json"] = "{\"hds\":\"http:\\/\\/dogus.example\\/v\\/master.m3u8\",\"hls\":\"http:\\/\\/dogus.example\\/other.m3u8\"}";
            const string page = "<html><head><title>Yasak Elma 1. Bolum</title>"
                + "<meta property=\"og:image\" content=\"http://img.example/t.jpg?w=640\"></head>"
                + "<script>var videoUrl = 'http://startv.example/video.json';</script></html>";

            var stream = resolver.Resolve("http://www.startv.com.tr/dizi/yasak-elma/bolumler/1-bolum", page, out var title, out var mirrors, out var metaData);

            Assert.Equal("Yasak Elma 1. Bolum", title);
            var f4m = Assert.IsType<F4MResourceLocation>(stream);
            Assert.Equal("http://dogus.example/v/master.m3u8", f4m.URL);
            Assert.Equal(5, f4m.VideoStreamQuality);
            Assert.Equal(F4MProtocol.M3U8, f4m.F4mProtocol);
            Assert.Equal("http://dogus.example/v/master.m3u8", f4m.M3U8Location.URL);
            Assert.Equal("http://img.example/t.jpg", f4m.ThumbnailUrl);
            Assert.Same(stream, Assert.Single(mirrors));
            Assert.Equal("http://www.startv.com.tr/dizi/yasak-elma/bolumler/1-bolum", metaData.VideoUrl);
        }

        [Fact]
        public void PageWithoutVideoUrlThrows()
        {
            var resolver = new TestStarTVResolver();

            Assert.Throws<TelmeLinException>(() => resolver.Resolve("http://www.startv.com.tr/x", "<title>Bos</title><meta property=\"og:image\" content=\"http://img.startv.com.tr/a.jpg\">", out _, out _, out _));
        }
    }
}
