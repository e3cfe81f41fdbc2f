using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;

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
        /// Raised for each file the cache deleted, so that what points at it can go.
        /// </summary>
        public event EventHandler<FileEventArgs> FileRemovedFromCache;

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
            KeepWithinSize();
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
            bool deleted;
            lock (Items)
            {
                if (Items.Any(i => i.LocalFile == filePath && i.IsLocked))
                {
                    return;
                }
                Items.RemoveAll(i => i.LocalFile == filePath);
                deleted = DeleteFile(filePath);
            }
            Save();
            if (deleted)
            {
                OnFileRemoved(filePath);
            }
        }

        /// <summary>
        /// Deletes every cached file that no task reads and forgets it.
        /// </summary>
        public void ClearCache()
        {
            Forget(i => !i.IsLocked);
        }

        /// <summary>
        /// Deletes the partial and temporary files of the cache that no task reads or will
        /// resume (a paused download keeps its file), e.g. when the program closes.
        /// </summary>
        public static void DeleteTempFiles()
        {
            var used = new HashSet<string>(TaskManager.Instance.Tasks.OfType<DownloadTask>()
                .Select(t => t.GetState())
                .SelectMany(s => new[] { s.TempFile, s.TempAudioFilePath })
                .Where(f => !string.IsNullOrEmpty(f)));
            Instance.Forget(i => i.IsPartial && !i.IsLocked && !used.Contains(i.LocalFile));
        }

        /// <summary>
        /// The caption of the complete copy of pageUrl, or null.
        /// </summary>
        public string GetCacheItemCaption(string pageUrl)
        {
            lock (Items)
            {
                return Items.LastOrDefault(i => i.PageURL == pageUrl && !i.IsPartial && !string.IsNullOrEmpty(i.Caption))?.Caption;
            }
        }

        /// <summary>
        /// A title for an address whose data is being cached: the caption known for it, else
        /// the last part of its path, else its host; null for no address.
        /// </summary>
        public string GetTempCacheTitle(string url)
        {
            lock (Items)
            {
                var caption = Items.LastOrDefault(i => i.PageURL == url && !string.IsNullOrEmpty(i.Caption))?.Caption;
                if (caption != null)
                {
                    return caption;
                }
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return null;
            }
            string name = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(uri.AbsolutePath.TrimEnd('/')));
            return string.IsNullOrEmpty(name) ? uri.Host : name;
        }

        /// <summary>
        /// Deletes the files of the items that match and forgets them.
        /// </summary>
        private void Forget(Func<VideoCacheItem, bool> match)
        {
            var deleted = new List<string>();
            lock (Items)
            {
                foreach (var item in Items.Where(match).ToList())
                {
                    if (DeleteFile(item.LocalFile))
                    {
                        deleted.Add(item.LocalFile);
                    }
                    DeleteFile(item.SRTFile);
                    Items.Remove(item);
                }
            }
            Save();
            deleted.ForEach(OnFileRemoved);
        }

        /// <summary>
        /// Deletes the oldest complete copies that no task reads while the files of the cache
        /// folder take more than MaxCacheFolderSizeBytes; a partial file waits for its download.
        /// </summary>
        private void KeepWithinSize()
        {
            var files = new DirectoryInfo(ApplicationSettings.CacheLocation).GetFiles();
            long size = files.Sum(f => f.Length);
            var dropped = new List<VideoCacheItem>();
            lock (Items)
            {
                foreach (var item in Items.Where(i => !i.IsPartial && !i.IsLocked))
                {
                    if (size <= ApplicationSettings.Instance.MaxCacheFolderSizeBytes)
                    {
                        break;
                    }
                    size -= files.Where(f => f.FullName == item.LocalFile || f.FullName == item.SRTFile).Sum(f => f.Length);
                    dropped.Add(item);
                }
            }
            if (dropped.Count > 0)
            {
                Forget(dropped.Contains);
            }
        }

        private void OnFileRemoved(string path)
        {
            FileRemovedFromCache?.Invoke(this, new FileEventArgs(path));
        }

        /// <summary>
        /// Whether the file was there and is deleted now.
        /// </summary>
        private static bool DeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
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
