using System.Linq;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class YouTubeResolverTests
    {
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
                server.Page(url, page);
                server.Page("https://www.youtube.com/s/player/p1/base.js", "var player;", "text/javascript");
                server.UseAsProxy();

                var info = new YouTubeResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Tom & Jerry", info.Title);
                Assert.Equal("http://rr.example/v?itag=137&clen=99&ratebypass=yes", info.MappedUrl.URL);
                Assert.Equal(2000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:04:13", info.Duration);
                Assert.Equal(3, info.Mirrors.Count);
                Assert.Equal(6, info.Mirrors.Single(m => m.URL.Contains("itag=18")).VideoStreamQuality);
            }
        }

        [Fact]
        public void CaptionsKeepTheLastCueAndTheFractionsOfASecond()
        {
            var settings = ApplicationSettings.Instance;
            string selected = settings.CCLanguageSelected;
            using (var server = new WebServer())
            {
                try
                {
                    settings.CCLanguageSelected = "en";
                    server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&type=list", "<transcript_list><track id=\"0\" lang_code=\"en\"/></transcript_list>");
                    server.Page("http://www.youtube.com/api/timedtext?v=abcdefghijk&lang=en",
                        "<transcript><text start=\"1.5\" dur=\"2.25\">Hello</text><text start=\"4\" dur=\"1.5\">Bye</text></transcript>");
                    server.UseAsProxy();

                    var srt = new YouTubeResolver().GetSRTData("http://www.youtube.com/watch?v=abcdefghijk");

                    string nl = System.Environment.NewLine;
                    Assert.Equal("1" + nl + "00:00:01,500 --> 00:00:03,750" + nl + "Hello" + nl + nl
                        + "2" + nl + "00:00:04,000 --> 00:00:05,500" + nl + "Bye" + nl + nl, srt);
                }
                finally
                {
                    settings.CCLanguageSelected = selected;
                }
            }
        }
    }
}
