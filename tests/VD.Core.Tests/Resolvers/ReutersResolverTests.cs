using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class ReutersResolverTests
    {
        private const string Url = "http://www.reuters.com/video?videoId=123";

        [Fact]
        public void FlvAddressOnThePageIsTheVideo()
        {
            using (var server = new WebServer())
            {
                server.Page(Url,
                    "<title>Markets rally</title>\n" +
                    "{ 'flv': 'http://vid.example/123.flv',\n" +
                    "\"thumbnail\": \"http://img.example/123.jpg?w=320\", 'seconds': '95', \"duration\": \"1:35\" }");
                server.UseAsProxy();

                var info = new ReutersResolver().GetInitialResourceInfo(new ResourceLocation(Url));

                Assert.Equal("Markets rally", info.Title);
                Assert.Equal("http://vid.example/123.flv", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:01:35", info.Duration);
                Assert.Equal("http://img.example/123.jpg", info.Thumbnail);
                Assert.Null(info.Mirrors);
            }
        }

        [Fact]
        public void PageWithoutFlvGivesNothing()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<title>No video</title>");
                server.UseAsProxy();

                Assert.Null(new ReutersResolver().GetInitialResourceInfo(new ResourceLocation(Url)));
            }
        }
    }
}
