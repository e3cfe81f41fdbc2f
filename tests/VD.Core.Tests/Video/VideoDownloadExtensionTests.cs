using VD.Core.Video;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Video
{
    public class VideoDownloadExtensionTests
    {
        [Fact]
        public void SiteListedOnlyByTheServiceGoesToTalviNiaResolver()
        {
            var handler = "https://abcnews.go.com/US/video/some-story-12345".GetHandlerByURL();
            Assert.Equal(typeof(TalviNiaResolver), handler.Type);
            Assert.Equal("TalviNia", handler.ToString());
        }

        [Fact]
        public void PlaylistAddressFindsItsPlaylistDownloader()
        {
            var handler = "https://www.dailymotion.com/playlist/x5nmbq".GetPlaylistDownloader();
            Assert.Equal(typeof(DailyMotionResolver), handler.Type);
        }
    }
}
