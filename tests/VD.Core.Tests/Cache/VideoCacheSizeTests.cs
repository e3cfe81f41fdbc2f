using System;
using System.IO;
using System.Linq;
using VD.Core.Enums;
using VD.Core.Settings;
using VD.Core.Video.Cache;
using Xunit;

namespace VD.Core.Tests.Cache
{
    [Collection("network")]
    public class VideoCacheSizeTests
    {
        [Fact]
        public void TheCacheFolderStaysWithinItsSizeDroppingTheOldestCompleteCopyFirst()
        {
            long before = ApplicationSettings.Instance.MaxCacheFolderSizeBytes;
            long limit = FolderSize() + 350 * 1024;
            ApplicationSettings.Instance.MaxCacheFolderSizeBytes = limit;
            var files = new[] { VideoCache.NewCacheFile(".mp4"), VideoCache.NewCacheFile(".mp4"), VideoCache.NewCacheFile(".mp4"), VideoCache.NewCacheFile(".mp4") };
            try
            {
                // The oldest is a paused download's partial file, which waits for its download.
                foreach (var file in files)
                {
                    File.WriteAllBytes(file, new byte[100 * 1024]);
                    VideoCache.Instance.AddToCache("http://www.example.com/watch/" + Guid.NewGuid(), file, "A clip", (int)VideoQuality.HD720, file == files[0], null, null, null);
                }

                Assert.Equal(new[] { true, false, true, true }, files.Select(File.Exists));
                Assert.True(FolderSize() <= limit);
            }
            finally
            {
                ApplicationSettings.Instance.MaxCacheFolderSizeBytes = before;
                foreach (var file in files)
                {
                    VideoCache.Instance.DeleteCacheItem(file);
                }
            }
        }

        private static long FolderSize()
        {
            return new DirectoryInfo(ApplicationSettings.CacheLocation).GetFiles().Sum(f => f.Length);
        }
    }
}
