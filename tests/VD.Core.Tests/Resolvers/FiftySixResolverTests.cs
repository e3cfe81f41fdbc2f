using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class FiftySixResolverTests
    {
        private sealed class TestResolver : FiftySixResolver
        {
            public Dictionary<string, string> Pages = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                if (!resource.AllowAutoRedirect)
                {
                    resource.Headers["Location"] = Pages[resource.URL];
                    return string.Empty;
                }
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors)
            {
                return ResolveVideoURL(url, pageData, out title, out mirrors, out _);
            }

            public string Length(string pageData)
            {
                return ReadVideoLength(pageData);
            }
        }

        [Fact]
        public void VideoResolvesToTheRedirectTargetOfItsFile()
        {
            _56ComObjectHolder.Result = null;
            var resolver = new TestResolver();
            resolver.Pages["http://vxml.56.com/json/12345/?src=site&ref=www.56.com"] =
                "{\"info\": {\"img\": \"http://img.56.com/12345.jpg\", \"duration\": \"125000\", " +
                "\"rfiles\": [{\"url\": \"http://vxml.56.com/file/12345.mp4\", \"type\": \"normal\"}]}, \"msg\": \"ok\"}";
            resolver.Pages["http://vxml.56.com/file/12345.mp4"] = "http://f1.56.com/real/12345.mp4";
            const string page = "<title> Panda Dance </title><script>var videoInfo = {\"id\":12345,\"Subject\":\"x\"};</script>";

            try
            {
                var result = resolver.Resolve("http://www.56.com/u12/v_12345.html", page, out var title, out var mirrors);

                Assert.Equal("Panda Dance", title);
                Assert.Equal("http://f1.56.com/real/12345.mp4", result.URL);
                Assert.Equal(0, result.VideoStreamQuality);
                Assert.Equal(125, result.Duration);
                Assert.Equal("http://img.56.com/12345.jpg", result.ThumbnailUrl);
                Assert.Equal(new[] { result }, mirrors);
                Assert.Equal("00:02:05", resolver.Length(page));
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
