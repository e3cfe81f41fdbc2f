using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class KeekResolverTests
    {
        private const string Url = "http://www.keek.com/keek/abc";

        [Fact]
        public void ResolvesContentUrlTitleAndDuration()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<title dir=\"ltr\">Hello Keek</title>"
                    + "<meta property=\"og:image\" content=\"http://cdn.keek.com/t.jpg\" />"
                    + "<meta property=\"video:duration\" content=\"135\" />"
                    + "<meta itemprop=\"duration\" content=\"PT2M15S\" />"
                    + "<meta itemprop=\"contentURL\" content=\"http://cdn.keek.com/v.mp4\" />");
                server.UseAsProxy();

                var info = new KeekResolver().GetInitialResourceInfo(new ResourceLocation(Url));

                Assert.Equal("Hello Keek", info.Title);
                Assert.Equal("http://cdn.keek.com/v.mp4", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:02:15", info.Duration);
                Assert.Equal("http://cdn.keek.com/t.jpg", info.Thumbnail);
            }
        }

        [Fact]
        public void PageWithoutVideoGivesNoInfo()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<title dir=\"ltr\">No video</title>");
                server.UseAsProxy();

                Assert.Null(new KeekResolver().GetInitialResourceInfo(new ResourceLocation(Url)));
            }
        }
    }
}
