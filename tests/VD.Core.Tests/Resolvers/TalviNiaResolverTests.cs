using System.Web;
using VD.Core.Models;
using VD.Core.TalviNia;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class TalviNiaResolverTests
    {
        [Fact]
        public void ResolvesThroughTheService()
        {
            const string url = "https://abcnews.go.com/US/video/some-story-12345";
            var serverUrl = TalviNiaAPI.ServerUrl;
            using (var server = new WebServer())
            {
                try
                {
                    TalviNiaAPI.ServerUrl = server.Url("");
                    server.Page(url, string.Empty);
                    server.Page(server.Url("/api/video?url=" + HttpUtility.UrlEncode(url)),
                        "{\"title\":\"Some Story\",\"resolution\":\"1280x720\","
                        + "\"location\":{\"URL\":\"https://cdn.example/story.mp4\",\"VideoStreamQuality\":1000,\"Duration\":61},"
                        + "\"mirrors\":[{\"URL\":\"https://cdn.example/story.mp4\",\"VideoStreamQuality\":1000}]}",
                        "application/json");
                    server.UseAsProxy();

                    var info = new TalviNiaResolver().GetInitialResourceInfo(new ResourceLocation(url));

                    Assert.Equal("Some Story", info.Title);
                    Assert.Equal("https://cdn.example/story.mp4", info.MappedUrl.URL);
                    Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                    Assert.Equal("00:01:01", info.Duration);
                    Assert.Single(info.Mirrors);
                }
                finally
                {
                    TalviNiaAPI.ServerUrl = serverUrl;
                }
            }
        }
    }
}
