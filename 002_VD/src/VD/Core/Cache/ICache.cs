using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using VD.Core.Clipboard;

namespace VD.Core.Cache
{
    /// <summary>
    /// The history of viewed pages that each app keeps (its TelmeLinCache), with the cache files
    /// their videos were written to.
    /// </summary>
    public interface ICache
    {
        ObservableCollection<CacheItem> CachedItems { get; }

        /// <summary>
        /// Raised when an entry is added to or removed from CachedItems.
        /// </summary>
        event EventHandler<NotifyCollectionChangedEventArgs> Changed;

        /// <summary>
        /// Adds a viewed page, or counts one more view of it when it is listed already.
        /// </summary>
        void AddCacheItem(string caption, string mainurl, string length = "", string thumbnail = "",
            DateTime? firstViewed = null, DateTime? lastViewed = null,
            ClipboardItemType itemType = ClipboardItemType.Unknown, string groupId = "", string siteName = "");

        /// <summary>
        /// Adds the entry unless one of the same page is listed.
        /// </summary>
        void AppendItemToCache(CacheItem newItem);

        bool IsCached(string cacheItemURL);

        /// <summary>
        /// The saved entry of the address, or null.
        /// </summary>
        CacheItem GetCachedItem(string cacheItemURL);

        /// <summary>
        /// The saved file of the address, served as an HTTP response, or null.
        /// </summary>
        Stream GetCachedItemStream(string cacheItemURL);

        /// <summary>
        /// A new stream to write the data of the address to; CloseStream ends it.
        /// </summary>
        Stream GetCacheItemTargetStream(string cacheItemURL);

        CacheItem CloseStream(string cacheItemURL);

        void LoadCache();

        void SaveCache();

        void UpdateItemLocation(string url, string newURL);

        void UpdateItemLastViewed(string url);

        /// <summary>
        /// Deletes the file of the address's entries and marks them unsaved.
        /// </summary>
        void DestroyCacheItem(string cacheItemURL);
    }
}
