using System.Collections.Generic;
using System.Linq;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class YouTubeResolverTests
    {
        private sealed class TestResolver : YouTubeResolver
        {
            public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                string page;
                return Pages.TryGetValue(resource.URL, out page) ? page : string.Empty;
            }

            public ResourceLocation Resolve(string url, string pageData, out string title, out ResourceLocation[] mirrors)
            {
                VideoMetaData metaData;
                return ResolveVideoURL(url, pageData, out title, out mirrors, out metaData);
            }

            public string Length(string pageData) => ReadVideoLength(pageData);
        }

        [Fact]
        public void ResolvesTheBestFormatOfThePlayerResponse()
        {
            const string url = "http://www.youtube.com/watch?v=abcdefghijk";
            const string page = @"<meta name=""title"" content=""Tom &amp; Jerry"">
<meta itemprop=""duration"" content=""PT4M13S"">
<script src=""/s/player/p1/base.js""></script>
<script>var ytInitialPlayerResponse = {""streamingData"":{
""formats"":[{""itag"":18,""url"":""http://rr.example/v?itag=18&clen=10"",""mimeType"":""video/mp4; codecs=\""avc1\"""",""width"":640,""height"":360}],
""adaptiveFormats"":[{""itag"":137,""url"":""http://rr.example/v?itag=137&clen=99"",""mimeType"":""video/mp4; codecs=\""avc1\"""",""width"":1920,""height"":1080},
{""itag"":140,""url"":""http://rr.example/v?itag=140&clen=5"",""mimeType"":""audio/mp4; codecs=\""mp4a\"""",""bitrate"":128000}]}};</script>";
            using (var server = new WebServer())
            {
                server.Page("https://www.youtube.com/s/player/p1/base.js", "var player;", "text/javascript");
                server.UseAsProxy();
                var resolver = new TestResolver();
                resolver.Pages[url] = page;

                string title;
                ResourceLocation[] mirrors;
                var best = resolver.Resolve(url, page, out title, out mirrors);

                Assert.Equal("Tom & Jerry", title);
                Assert.Equal("http://rr.example/v?itag=137&clen=99&ratebypass=yes", best.URL);
                Assert.Equal(2000, best.VideoStreamQuality);
                Assert.Equal(253, best.Duration);
                Assert.Equal(3, mirrors.Length);
                Assert.Equal(6, mirrors.Single(m => m.URL.Contains("itag=18")).VideoStreamQuality);
                Assert.Equal("00:04:13", resolver.Length(page));
            }
        }
    }
}
