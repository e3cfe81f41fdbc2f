using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class FaceBookResolverTests
    {
        private const string Url = "https://www.facebook.com/watch/?v=1234567890";

        [Fact]
        public void ResolvesTheBestQualityOfTheDashManifest()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<title>Cat Video</title>"
                    + "<meta property=\"og:image\" content=\"https://img.example/cat.jpg\" />"
                    + @"<script>{""m"":""mediaPresentationDuration=\""PT1M30.5S\"" ""}</script>");
                server.Page("https://www.facebook.com/video/tahoe/async/1234567890/?chain=true&isvideo=true&payloadtype=primary",
                    @"for (;;);{""payload"":{""dash_manifest"":""\u003CMPD>"
                    + @"\u003CRepresentation FBQualityLabel=\""360p\"">\u003CBaseURL>https:\/\/video.example\/v360.mp4\u003C\/BaseURL>"
                    + @"\u003CRepresentation FBQualityLabel=\""720p\"">\u003CBaseURL>https:\/\/video.example\/v720.mp4?a=1&amp;b=2\u003C\/BaseURL>""}}");
                server.UseAsProxy();

                var info = new FaceBookResolver().GetInitialResourceInfo(new ResourceLocation(Url));

                Assert.Equal("Cat Video", info.Title);
                Assert.Equal("https://video.example/v720.mp4?a=1&b=2", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:01:30", info.Duration);
                Assert.Equal("https://img.example/cat.jpg", info.Thumbnail);
                Assert.Equal(2, info.Mirrors.Count);
                Assert.Equal("https://video.example/v360.mp4", info.Mirrors[1].URL);
                Assert.Equal(1, info.Mirrors[1].VideoStreamQuality);
            }
        }

        [Fact]
        public void PrivateVideoPageGivesNoInfo()
        {
            using (var server = new WebServer())
            {
                server.Page(Url, "<div class=\"_585r _50f4\">private</div>");
                server.UseAsProxy();

                Assert.Null(new FaceBookResolver().GetInitialResourceInfo(new ResourceLocation(Url)));
            }
        }
    }
}
