using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using VD.Core.Enums;
using VD.Core.Settings;

namespace VD.Core.Video.Cache
{
    /// <summary>
    /// The files of downloads kept for reuse, in the cache folder of the settings. Its list is
    /// kept in that folder between runs.
    /// </summary>
    public class VideoCache
    {
        private static readonly object InstanceLock = new object();
        private static VideoCache _instance;

        private static string IndexLocation => Path.Combine(ApplicationSettings.CacheLocation, "cache.xml");

        public static VideoCache Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        public List<VideoCacheItem> Items { get; set; } = new List<VideoCacheItem>();

        /// <summary>
        /// A new, unused file name in the cache folder with the given extension (".mp4" or
        /// "mp4"; none when null).
        /// </summary>
        public static string NewCacheFile(string extension)
        {
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith(".", StringComparison.Ordinal))
            {
                extension = "." + extension;
            }
            string path = Path.Combine(ApplicationSettings.CacheLocation, Guid.NewGuid().ToString("N") + extension);
            AddCacheFile(path);
            return path;
        }

        /// <summary>
        /// Counts a file as the cache's, so that ClearCache deletes it.
        /// </summary>
        public static void AddCacheFile(string path)
        {
            var cache = Instance;
            lock (cache.Items)
            {
                if (!cache.Items.Any(i => i.LocalFile == path))
                {
                    cache.Items.Add(new VideoCacheItem { LocalFile = path, IsPartial = true });
                }
            }
        }

        /// <summary>
        /// Keeps the file of a download of pageUrl as the cache's copy of that page in the given
        /// quality; a partial file only waits there for its download to resume.
        /// </summary>
        public void AddToCache(string pageUrl, string filePath, string caption, int quality, bool isPartial,
            string thumbnail, string videoLength, string srtFile)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            lock (Items)
            {
                Items.RemoveAll(i => i.LocalFile == filePath);
                Items.Add(new VideoCacheItem
                {
                    PageURL = pageUrl,
                    LocalFile = filePath,
                    Caption = caption,
                    Quality = quality,
                    IsPartial = isPartial,
                    Thumbnail = thumbnail,
                    VideoLength = videoLength,
                    SRTFile = srtFile
                });
            }
            Save();
        }

        /// <summary>
        /// The complete copy of pageUrl in the given quality whose file is still there, or null.
        /// </summary>
        public VideoCacheItem GetCacheItem(string pageUrl, VideoQuality quality)
        {
            lock (Items)
            {
                return Items.LastOrDefault(i => i.PageURL == pageUrl && i.Quality == (int)quality && !i.IsPartial
                    && File.Exists(i.LocalFile));
            }
        }

        /// <summary>
        /// Deletes the file and forgets it, unless a task reads it.
        /// </summary>
        public void DeleteCacheItem(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            lock (Items)
            {
                if (Items.Any(i => i.LocalFile == filePath && i.IsLocked))
                {
                    return;
                }
                Items.RemoveAll(i => i.LocalFile == filePath);
                DeleteFile(filePath);
            }
            Save();
        }

        /// <summary>
        /// Deletes every cached file that no task reads and forgets it.
        /// </summary>
        public void ClearCache()
        {
            lock (Items)
            {
                foreach (var item in Items.Where(i => !i.IsLocked).ToList())
                {
                    DeleteFile(item.LocalFile);
                    DeleteFile(item.SRTFile);
                    Items.Remove(item);
                }
            }
            Save();
        }

        private static void DeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static VideoCache Load()
        {
            try
            {
                if (File.Exists(IndexLocation))
                {
                    using (var stream = File.OpenRead(IndexLocation))
                    {
                        return (VideoCache)new XmlSerializer(typeof(VideoCache)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return new VideoCache();
        }

        private void Save()
        {
            try
            {
                lock (Items)
                {
                    using (var stream = File.Create(IndexLocation))
                    {
                        new XmlSerializer(typeof(VideoCache)).Serialize(stream, this);
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
