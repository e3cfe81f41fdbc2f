using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Resolvers
{
    public class FlickrAltResolverTests
    {
        private sealed class TestResolver : FlickrAltResolver
        {
            public Dictionary<string, string> Pages { get; } = new Dictionary<string, string>();

            public override string GetData(ResourceLocation resource, int timeoutMs = 35000)
            {
                return Pages[resource.URL];
            }

            public ResourceLocation Resolve(string url, string pageData, out string title)
            {
                return ResolveVideoURL(url, pageData, out title, out _, out _);
            }
        }

        [Fact]
        public void ResolvesStreamFromPlaylistOfTheNodeId()
        {
            var resolver = new TestResolver();
            resolver.Pages["https://secure.flickr.com/apps/video/video_mtl_xml.gne?v=x&photo_id=555&secret=abc123"] =
                "<Data><Item id=\"id\">777</Item></Data>";
            resolver.Pages["http://www.flickr.com/video_playlist.gne?node_id=777&secret=abc123"] =
                "<Playlist><TITLE>Sunset</TITLE><DURATION>42</DURATION>"
                + "<THUMB TYPE=\"FULLSIZETHUMB\">http://farm.flickr.com/t.jpg</THUMB>"
                + "<STREAM APP=\"http://vid.flickr.com/\" FULLPATH=\"video.mp4?s=1&amp;e=2\" /></Playlist>";
            const string page = "<title>Sunset &amp; Sea | Flickr</title>"
                + "<link rel=\"video_src\" href=\"http://www.flickr.com/apps/video/stewart.swf?photo_id=555&photo_secret=abc123&v=1\">"
                + "<script>{\"photoId\":\"555\"}</script>";

            var location = resolver.Resolve("http://flic.kr/p/abc", page, out string title);

            Assert.Equal("Sunset & Sea", title);
            Assert.Equal("http://vid.flickr.com/video.mp4?s=1&e=2", location.URL);
            Assert.Equal(0, location.VideoStreamQuality);
            Assert.Equal(42, location.Duration);
            Assert.Equal("http://farm.flickr.com/t.jpg", location.ThumbnailUrl);
        }
    }
}
