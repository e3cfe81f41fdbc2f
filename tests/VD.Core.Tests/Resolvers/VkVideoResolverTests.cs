using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class VkVideoResolverTests
    {
        [Fact]
        public void ResolvesQualityLinksFromThePage()
        {
            const string url = "http://vk.com/video1_2";
            using (var server = new WebServer())
            {
                server.Page(url, "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat &amp; Dog</a></div>"
                    + "<div class=\"video_row_duration video_row_count\">2:05</div>"
                    + "<link itemprop=\"thumbnailUrl\" href=\"http://img.example/t.jpg\">"
                    + "<meta itemprop=\"duration\" content=\"PT2M5S\">"
                    + "<script>var p = {\"url240\":\"http:\\/\\/vk.example\\/240.mp4\",\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>");
                server.UseAsProxy();

                var info = new VkVideoResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Cat & Dog", info.Title);
                Assert.Equal("http://vk.example/240.mp4", info.MappedUrl.URL);
                Assert.Equal(6, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:02:05", info.Duration);
                Assert.Equal("http://img.example/t.jpg", info.Thumbnail);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Equal("http://vk.example/240.mp4", info.Mirrors[0].URL);
                Assert.Equal(1, info.Mirrors[0].VideoStreamQuality);
                Assert.Equal("http://vk.example/720.mp4", info.Mirrors[1].URL);
                Assert.Equal(1000, info.Mirrors[1].VideoStreamQuality);
                Assert.Equal(url, info.MetaDataInfo.VideoUrl);
            }
        }

        [Fact]
        public void EncodedLinkIsDecodedOnlyOnce()
        {
            const string url = "http://vk.com/video1_3";
            using (var server = new WebServer())
            {
                server.Page(url, "<div class=\"video_row_info_name\"><a href=\"/video1_3\">Cat</a></div>"
                    + "<script>var p = {\"url240\":\"http%3A%2F%2Fvk.example%2F240.mp4%3Fsig%3Da%252Bb\"};</script>");
                server.UseAsProxy();

                var info = new VkVideoResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("http://vk.example/240.mp4?sig=a%2Bb", info.MappedUrl.URL);
            }
        }
    }
}
