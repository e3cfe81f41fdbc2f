using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class FiftySixResolverTests
    {
        [Fact]
        public void VideoResolvesToTheRedirectTargetOfItsFile()
        {
            const string url = "http://www.56.com/u12/v_12345.html";
            _56ComObjectHolder.Result = null;
            using (var server = new WebServer())
            {
                server.Page(url, "<title> Panda Dance </title><script>var videoInfo = {\"id\":12345,\"Subject\":\"x\"};</script>");
                server.Page("http://vxml.56.com/json/12345/?src=site&ref=www.56.com",
                    "{\"info\": {\"img\": \"http://img.56.com/12345.jpg\", \"duration\": \"125000\", " +
                    "\"rfiles\": [{\"url\": \"http://vxml.56.com/file/12345.mp4\", \"type\": \"normal\"}]}, \"msg\": \"ok\"}",
                    "application/json");
                server.Route("http://vxml.56.com/file/12345.mp4", _ => new WebServer.Response
                {
                    Status = 302,
                    Headers = { ["Location"] = "http://f1.56.com/real/12345.mp4" }
                });
                server.UseAsProxy();

                try
                {
                    var info = new FiftySixResolver().GetInitialResourceInfo(new ResourceLocation(url));

                    Assert.Equal("Panda Dance", info.Title);
                    Assert.Equal("http://f1.56.com/real/12345.mp4", info.MappedUrl.URL);
                    Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                    Assert.Equal("00:02:05", info.Duration);
                    Assert.Equal("http://img.56.com/12345.jpg", info.Thumbnail);
                    Assert.Same(info.MappedUrl, Assert.Single(info.Mirrors));
                }
                finally
                {
                    _56ComObjectHolder.Result = null;
                    _56ComObjectHolder.Mirrors = null;
                    _56ComObjectHolder.VideoMetaData = null;
                    _56ComObjectHolder.VideoTitle = string.Empty;
                }
            }
        }
    }
}
