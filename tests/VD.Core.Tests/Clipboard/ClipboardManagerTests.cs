using VD.Core.Clipboard;
using VD.Core.Settings;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Clipboard
{
    [Collection("network")]
    public class ClipboardManagerTests
    {
        private const string VideoUrl = "http://www.aol.com/video/view/clip/123/";

        private static WebServer ServeVideoPage()
        {
            var server = new WebServer();
            server.Page(VideoUrl, "<script src=\"https://delivery.vidible.tv/jsonp/pid=1/vid=2.js\"></script>");
            server.Page("https://delivery.vidible.tv/jsonp/pid=1/vid=2.js",
                "var player = {config: {\"bid\":{\"videos\":[{\"name\":\"AOL clip\","
                + "\"fullsizeThumbnail\":\"http://img.aol.com/t.jpg\","
                + "\"videoUrls\":[\"http://cdn.aol.com/v.mp4\"],"
                + "\"metadata\":{\"duration\":125400}}]}};", "text/javascript");
            server.UseAsProxy();
            return server;
        }

        [Fact]
        public void ACopiedVideoAddressBecomesAClip()
        {
            using (ServeVideoPage())
            {
                ClipboardItem item;

                Assert.True(ClipboardManager.Instance.IsClipboardUrl(VideoUrl + "\n", out item));

                Assert.Equal(VideoUrl, item.ItemURL);
                Assert.Equal(ClipboardItemType.Video, item.ItemType);
                Assert.Equal("AOL clip", item.ItemTitle);
                Assert.Equal("http://img.aol.com/t.jpg", item.ItemImageURL);
                Assert.Equal("00:02:05", item.VideoLengthFormatted);
            }
        }

        [Fact]
        public void AnAddressNoResolverTakesIsNoClip()
        {
            ClipboardItem item;

            Assert.False(ClipboardManager.Instance.IsClipboardUrl("http://www.example.com/about.html", out item));
            Assert.Null(item);
        }

        [Fact]
        public void AnIgnoredAddressStaysIgnored()
        {
            var ignored = ApplicationSettings.Instance.IgnoredClipboardUrls;
            using (ServeVideoPage())
            {
                ignored.Add(VideoUrl);
                try
                {
                    ClipboardItem item;

                    Assert.False(ClipboardManager.Instance.IsClipboardUrl(VideoUrl, out item));
                }
                finally
                {
                    ignored.Remove(VideoUrl);
                }
            }
        }
    }
}
