using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class VkVideoResolverTests
    {
        private class TestVkVideoResolver : VkVideoResolver
        {
            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors, out VideoMetaData metaData)
            {
                return ResolveVideoURL(url, pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void ResolvesQualityLinksFromThePage()
        {
            var resolver = new TestVkVideoResolver();
            const string page = "<div class=\"video_row_info_name\"><a href=\"/video1_2\">Cat &amp; Dog</a></div>"
                + "<div class=\"video_row_duration video_row_count\">2:05</div>"
                + "<link itemprop=\"thumbnailUrl\" href=\"http://img.example/t.jpg\">"
                + "<meta itemprop=\"duration\" content=\"PT2M5S\">"
                + "<script>var p = {\"url240\":\"http:\\/\\/vk.example\\/240.mp4\",\"url720\":\"http:\\/\\/vk.example\\/720.mp4\"};</script>";

            var stream = resolver.Resolve("http://vk.com/video1_2", page, out var title, out var mirrors, out var metaData);

            Assert.Equal("Cat & Dog", title);
            Assert.Equal("http://vk.example/240.mp4", stream.URL);
            Assert.Equal(6, stream.VideoStreamQuality);
            Assert.Equal(125, stream.Duration);
            Assert.Equal("http://img.example/t.jpg", stream.ThumbnailUrl);
            Assert.Equal(2, mirrors.Length);
            Assert.Equal("http://vk.example/240.mp4", mirrors[0].URL);
            Assert.Equal(1, mirrors[0].VideoStreamQuality);
            Assert.Equal("http://vk.example/720.mp4", mirrors[1].URL);
            Assert.Equal(1000, mirrors[1].VideoStreamQuality);
            Assert.Equal("http://vk.com/video1_2", metaData.VideoUrl);
            Assert.Equal("2:05", resolver.Length(page));
        }
    }
}
