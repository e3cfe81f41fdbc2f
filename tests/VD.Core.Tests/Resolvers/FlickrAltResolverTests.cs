using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    [Collection("network")]
    public class FlickrAltResolverTests
    {
        [Fact]
        public void ResolvesStreamFromPlaylistOfTheNodeId()
        {
            const string url = "http://flic.kr/p/abc";
            using (var server = new WebServer())
            {
                server.Page(url, "<title>Sunset &amp; Sea | Flickr</title>"
                    + "<link rel=\"video_src\" href=\"http://www.flickr.com/apps/video/stewart.swf?photo_id=555&photo_secret=abc123&v=1\">"
                    + "<script>{\"photoId\":\"555\"}</script>");
                server.Page("https://secure.flickr.com/apps/video/video_mtl_xml.gne?v=x&photo_id=555&secret=abc123",
                    "<Data><Item id=\"id\">777</Item></Data>", "text/xml");
                server.Page("http://www.flickr.com/video_playlist.gne?node_id=777&secret=abc123",
                    "<Playlist><TITLE>Sunset</TITLE><DURATION>42</DURATION>"
                    + "<THUMB TYPE=\"FULLSIZETHUMB\">http://farm.flickr.com/t.jpg</THUMB>"
                    + "<STREAM APP=\"http://vid.flickr.com/\" FULLPATH=\"video.mp4?s=1&amp;e=2\" /></Playlist>", "text/xml");
                server.UseAsProxy();

                var info = new FlickrAltResolver().GetInitialResourceInfo(new ResourceLocation(url));

                Assert.Equal("Sunset & Sea", info.Title);
                Assert.Equal("http://vid.flickr.com/video.mp4?s=1&e=2", info.MappedUrl.URL);
                Assert.Equal(0, info.MappedUrl.VideoStreamQuality);
                Assert.Equal("00:00:42", info.Duration);
                Assert.Equal("http://farm.flickr.com/t.jpg", info.Thumbnail);
            }
        }
    }
}
