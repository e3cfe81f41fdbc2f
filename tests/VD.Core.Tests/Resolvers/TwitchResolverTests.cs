using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class TwitchResolverTests
    {
        [Fact]
        public void LiveChannelResolvesToThePlaylistVariantsAfterTheChunkedOne()
        {
            const string url = "http://www.twitch.tv/catchannel";
            using (var server = new WebServer())
            {
                server.Page(url, string.Empty);
                // The "#" in sig turns the rest of the playlist address, with its random "p", into a
                // fragment that is not sent, so the address the server sees is fixed.
                server.Page("http://api.twitch.tv/api/channels/catchannel/access_token", "{\"token\": \"tok\", \"sig\": \"sig#\"}");
                server.Page("http://usher.twitch.tv/api/channel/hls/catchannel.m3u8?player=twitchweb&token=tok&sig=sig",
                    "#EXTM3U\n" +
                    "#EXT-X-MEDIA:TYPE=VIDEO,GROUP-ID=\"chunked\",NAME=\"1080p (source)\"\n" +
                    "#EXT-X-STREAM-INF:BANDWIDTH=6000000,RESOLUTION=1920x1080,VIDEO=\"chunked\"\n" +
                    "http://video.example/chunked/index.m3u8\n" +
                    "#EXT-X-MEDIA:TYPE=VIDEO,GROUP-ID=\"720p30\",NAME=\"720p\"\n" +
                    "#EXT-X-STREAM-INF:BANDWIDTH=3000000,RESOLUTION=1280x720,VIDEO=\"720p30\"\n" +
                    "http://video.example/720p30/index.m3u8\n");
                server.UseAsProxy();

                var info = new TwitchResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Unknown's LIVE stream on Twitch", info.Title);
                Assert.Equal("http://video.example/720p30/index.m3u8", info.MappedUrl.URL);
                Assert.Equal(1000, info.MappedUrl.VideoStreamQuality);
                Assert.Equal(1280, info.MappedUrl.VideoWidth);
                Assert.Equal(720, info.MappedUrl.VideoHeight);
                Assert.True(info.MappedUrl.IsLive);
                Assert.Equal(new[] { info.MappedUrl }, info.Mirrors);
            }
        }

        [Fact]
        public void LiveChannelLinkWithATrailingSlashResolvesItsChannel()
        {
            const string url = "http://www.twitch.tv/catchannel/";
            using (var server = new WebServer())
            {
                server.Page(url, string.Empty);
                server.Page("http://api.twitch.tv/api/channels/catchannel/access_token", "{\"token\": \"tok\", \"sig\": \"sig#\"}");
                server.Page("http://usher.twitch.tv/api/channel/hls/catchannel.m3u8?player=twitchweb&token=tok&sig=sig",
                    "#EXTM3U\n" +
                    "#EXT-X-MEDIA:TYPE=VIDEO,GROUP-ID=\"720p30\",NAME=\"720p\"\n" +
                    "#EXT-X-STREAM-INF:BANDWIDTH=3000000,RESOLUTION=1280x720,VIDEO=\"720p30\"\n" +
                    "http://video.example/720p30/index.m3u8\n");
                server.UseAsProxy();

                var info = new TwitchResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("http://video.example/720p30/index.m3u8", info?.MappedUrl.URL);
            }
        }
    }
}
