using System;
using System.IO;
using VD.Core.Enums;
using VD.Core.Tests.Support;
using VD.Core.Video.Cache;
using Xunit;

namespace VD.Core.Tests.Cache
{
    [Collection("network")]
    public class VideoCacheTests
    {
        [Fact]
        public void AnAddedFileIsFoundAgainAfterANewLoad()
        {
            string page = "http://www.example.com/watch/" + Guid.NewGuid();
            string file = VideoCache.NewCacheFile(".mp4");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            VideoCache.Instance.AddToCache(page, file, "A clip", (int)VideoQuality.HD720, false, "http://img/t.jpg", "00:02:05", null);

            using (var newLoad = new NewLoad())
            {
                object cache = newLoad.InstanceOf(typeof(VideoCache));
                var getCacheItem = cache.GetType().GetMethod(nameof(VideoCache.GetCacheItem));
                object quality = Enum.ToObject(getCacheItem.GetParameters()[1].ParameterType, (int)VideoQuality.HD720);

                object item = getCacheItem.Invoke(cache, new[] { page, quality });

                Assert.NotNull(item);
                Assert.Equal(file, item.GetType().GetProperty(nameof(VideoCacheItem.LocalFile)).GetValue(item));
                Assert.Equal("A clip", item.GetType().GetProperty(nameof(VideoCacheItem.Caption)).GetValue(item));
            }
        }
    }
}
