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
        private class TestResolver : TalviNiaResolver
        {
            public ResourceLocation Resolve(string url, out string title, out ResourceLocation[] mirrors)
            {
                return ResolveVideoURL(url, string.Empty, out title, out mirrors, out _);
            }
        }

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
                    server.Page(server.Url("/api/video?url=" + HttpUtility.UrlEncode(url)),
                        "{\"title\":\"Some Story\",\"resolution\":\"1280x720\","
                        + "\"location\":{\"URL\":\"https://cdn.example/story.mp4\",\"VideoStreamQuality\":1000,\"Duration\":61},"
                        + "\"mirrors\":[{\"URL\":\"https://cdn.example/story.mp4\",\"VideoStreamQuality\":1000}]}",
                        "application/json");

                    var stream = new TestResolver().Resolve(url, out var title, out var mirrors);

                    Assert.Equal("Some Story", title);
                    Assert.Equal("https://cdn.example/story.mp4", stream.URL);
                    Assert.Equal(1000, stream.VideoStreamQuality);
                    Assert.Equal(61, stream.Duration);
                    Assert.Single(mirrors);
                }
                finally
                {
                    TalviNiaAPI.ServerUrl = serverUrl;
                }
            }
        }
    }
}
