/*
 * Keeps a list of cached video items that map request URLs to local files, and stores that list as
 * XML at the path given to the constructor. On the write path, GetCacheItemTargetStream finds or
 * creates an item and opens a buffered file stream, which is registered under the request URL.
 * CloseStream later flushes that stream, marks the item saved, registers the file with VideoCache,
 * renders thumbnails and unregisters the stream. On the read path, GetCachedItemStream returns a
 * saved file with a generated HTTP response header in front of it. Items added through this class
 * are added on the creator's dispatcher, and every Add or Remove on the list saves the file and
 * raises Changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VD.Core.Cache;
using System;
using System.Windows.Threading;

using VD.Core.Video;
using System.IO;
using System.Collections.ObjectModel;
using VD.Core.Models;
using System.Linq;
using System.Globalization;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Threading;
using VD.Core.Helpers;
using VD.Core.Common;
using VD.Core.Video.Cache;
using System.Drawing;
using VD.Core.Clipboard;
using VD.Core.Video.Resolvers;
namespace PelsaRex.Instrumentation.Cache {
    public class TelmeLinCache : ICache , IDisposable {
        /// <summary>
        /// Only the thumbnail worker is released, and only when disposing is true; a call with
        /// false releases nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                thumbnailsUpdater.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Assigned by LoadCache on every path, its catch included, so it stays null only if the
        /// constructor throws before LoadCache runs.
        /// </summary>
        private SerializableList<CacheItem> cachedItems;
        private readonly string cacheFileLocation;
        /// <summary>
        /// Open write streams keyed by the exact request URL. Dictionary.Add throws if a stream for
        /// the same URL is still registered, so CloseStream must run before that URL is opened
        /// again.
        /// </summary>
        private readonly Dictionary<string, Stream> cachedItemStreams = new Dictionary<string, Stream>();
        /// <summary>
        /// Consulted in insertion order by GetMappedURL, GetCachedItem and HandleRequest.
        /// </summary>
        private readonly IList<ICacheExtender> cacheExtenders = new List<ICacheExtender>();
        /// <summary>
        /// Captured in the constructor. Dispatcher.Invoke runs the given delegate synchronously on
        /// the creating thread, so additions to cachedItems, and the CollectionChanged handling
        /// they trigger, happen there.
        /// </summary>
        private readonly Dispatcher dispatcherOfCreator;

        /// <summary>
        /// Parameterless delegate type that wraps the lambdas handed to Dispatcher.Invoke.
        /// </summary>
        private delegate void SimpleSilentDelegate();
        /// <summary>
        /// Renders previews in the background for saved items loaded from disk without any.
        /// </summary>
        private readonly BackgroundWorker thumbnailsUpdater = new BackgroundWorker();
        /// <summary>
        /// Serialises item creation and stream opening, and guards the dictionary access in
        /// CloseStream.
        /// </summary>
        private readonly object cacheLock = new object();
        /// <summary>
        /// Keeps concurrent SaveCache calls from writing the cache file at the same time.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>
        /// {0} is the last-modified time, {1} the content type and {2} the current time. The
        /// literal x after Content-Length is not a format slot; GenerateHTTPResponseHeader replaces
        /// it. The closing blank CRLF line separates the header from the body.
        /// </summary>
        private const string HTTP_RESPONSE_HEADER_TEMPLATE = "HTTP/1.1 200 OK\r\nLast-Modified: {0} GMT\r\nContent-Type: {1}\r\nContent-Length: x\r\nConnection: close\r\nContent-Disposition: attachment; filename=\"video.flv\"\r\nDate: {2} GMT\r\nServer: TelmeLinCache\r\n\r\n";
        /// <summary>
        /// Raised only for Add and Remove actions on the item list, after the save attempt.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> Changed;
        
        /// <summary>
        /// Any exception here is swallowed, so a failed construction can leave cachedItems null or
        /// leave the object partly wired.
        /// </summary>
        public TelmeLinCache(string cacheFileLocation)
        {
            try
            {
                this.cacheFileLocation = cacheFileLocation;
                InitCacheExtenders();
                this.dispatcherOfCreator = Dispatcher.CurrentDispatcher;

                VideoCache.Instance.FileRemovedFromCache += Instance_FileRemovedFromCache;

                // DoWork must be attached before LoadCache, because LoadCache may call
                // RunWorkerAsync.
                thumbnailsUpdater.DoWork += thumbnailsUpdater_DoWork;
                LoadCache();
                // Subscribed only after loading, so the removals LoadCache makes while pruning
                // neither save the file nor raise Changed.
                if (this.cachedItems != null)
                {
                    this.cachedItems.CollectionChanged += cachedItems_CollectionChanged;
                }
            }
            catch { }
            

        }

        /// <summary>
        /// Runs on a worker thread and expects the IList of items queued by LoadCache. A failure on
        /// one item is written to Debug output and does not stop the remaining items.
        /// </summary>
        private void thumbnailsUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                var argCollection = e.Argument as IList<CacheItem>;
                if (argCollection != null)
                {
                    foreach (var item in argCollection)
                    {
                        try
                        {
                                CreateThumbnailsProc(item);
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                        }
                     

                    }
                }
            }
        }
        /// <summary>
        /// Removes every item whose FileName equals the file VideoCache dropped. This runs on
        /// whichever thread raises the event, and each Remove triggers a save and Changed.
        /// </summary>
        void Instance_FileRemovedFromCache(object sender, FileEventArgs e)
        {
            var itemsToRemove = cachedItems.Where(ci => ci.FileName == e.FileName);
            if (itemsToRemove != null)
            {
                // Materialised first, because removing from cachedItems while the lazy Where is
                // still enumerating it would throw.
                var itemsToRemoveArray = itemsToRemove.ToArray();
                foreach (var item in itemsToRemoveArray)
                {
                    cachedItems.Remove(item);
                }
            }
        }
        private void InitCacheExtenders()
        {
            this.cacheExtenders.Add(new YouTubeInfoHandler(this));
        }

        /// <summary>
        /// Replace, Move and Reset actions are ignored, so they neither save nor notify. Changed is
        /// raised even if the save fails.
        /// </summary>
        private void cachedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Add)
            {
                try
                {
                    SaveCache();
                }
                catch
                {
                }
                Changed?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Returns the first non-null mapping, trying extenders in order and skipping any that
        /// throw; returns null if none maps the URL.
        /// </summary>
        private string GetMappedURL(string url)
        {
            string result = null;
            foreach (var extender in cacheExtenders)
            {
                try
                {
                    result = extender.GetMappedURL(url);
                    if (result != null)
                    {
                        break;
                    }
                }catch
                {
                }
            }
            return result;
        }


        /// <summary>
        /// Fills both timestamps with the current time and forwards to the full overload.
        /// </summary>
        public void AddCacheItem(string caption, string mainurl, string length = "", string thumbnail = "", ClipboardItemType itemType = ClipboardItemType.Unknown, string groupId = "", string siteName = "")
        {
            AddCacheItem(caption, mainurl, length,thumbnail, DateTime.Now, DateTime.Now, itemType, groupId, siteName);
        }
        /// <summary>
        /// An empty mainurl adds nothing. An item whose RefererURL is already cached is not added
        /// again; instead the existing item's view count and LastViewed are bumped.
        /// </summary>
        public void AddCacheItem(string caption, string mainurl,string length = "", string thumbnail = "",DateTime? firstViewed = null, DateTime? lastViewed = null, ClipboardItemType itemType = ClipboardItemType.Unknown, string groupId = "", string siteName = "")
        {
            
            if (string.IsNullOrEmpty(mainurl))
            {
                return;
            }
            // cacheLock serialises adding items and opening streams; CloseStream takes it only
            // around its dictionary access. The lookup methods do not take it.
            lock (cacheLock)
            {
                try
                {
                    TimeSpan ts;
                    // A failed parse leaves ts at TimeSpan.Zero; "3:25" parses as 3 hours 25
                    // minutes, since h:m is read as hours and minutes.
                    TimeSpan.TryParse(length, out ts);
                    var newItem = new CacheItem
                    {
                        Caption = caption.SafeHTMLDecode(),
                        RefererURL = mainurl,
                        VideoLength = length,
                        Thumbnail = thumbnail,
                        FirstViewed = firstViewed == null ? DateTime.Now : firstViewed.Value,
                        LastViewed = lastViewed == null ? DateTime.Now : lastViewed.Value,
                        ItemType = itemType,
                        GroupId = groupId,
                        SiteName = siteName,
                        Length = ts,
                        
                    };
                    newItem.ItemLocations.Add(mainurl);
                    // The existence check runs on the calling thread, and the lookup is repeated
                    // on the dispatcher. The newly built item is then discarded, so its caption,
                    // thumbnail and other fields are not applied to the existing item.
                    if (cachedItems.FirstOrDefault(i => i.RefererURL == newItem.RefererURL) != null)
                    { // the current cached item had already been cached:
                        dispatcherOfCreator.Invoke(new SimpleSilentDelegate(() =>
                        {
                            newItem = cachedItems.FirstOrDefault(i => i.RefererURL == newItem.RefererURL);
                            ++newItem.ViewsCount;
                            newItem.LastViewed = DateTime.Now;
                        }), null);
                        return;

                    }

                    // A new item gets a fresh .flv cache file name from VideoCache and stays
                    // unsaved, so GetCachedItem will not return it until CloseStream marks it
                    // saved.
                    dispatcherOfCreator.Invoke(new SimpleSilentDelegate(() =>
                        {
                            newItem.FirstViewed = DateTime.Now;
                            newItem.LastViewed = newItem.FirstViewed;
                            if (!newItem.FirstViewed.HasValue)
                            {
                                newItem.FirstViewed = DateTime.Now;
                            }
                            if (string.IsNullOrEmpty(newItem.FileName))
                            {
                                newItem.FileName = VideoCache.NewCacheFile(".flv");
                            }
                            newItem.LastViewed = DateTime.Now;
                            ++newItem.ViewsCount;

                            newItem.Saved = false; // waiting for the file to be saved

                            // Adding here, on the dispatcher thread, raises CollectionChanged,
                            // which saves the cache and raises Changed.
                            cachedItems.Add(newItem);
                        }), null);
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Returns null for an empty URL. Otherwise it finds or creates the item, opens its file
        /// with FileMode.Create, which truncates existing content, and registers the stream under
        /// cacheItemURL. The caller writes the data and must then call CloseStream with the same
        /// URL.
        /// </summary>
        public Stream GetCacheItemTargetStream(string cacheItemURL)
        {
            Stream result;
            lock (cacheLock)
            {
                if (string.IsNullOrEmpty(cacheItemURL))
                {
                    result = null;
                }
                else
                {
                    result = null;
                    CacheItem newItem = null;
                    string mappedURL = GetMappedURL(cacheItemURL);

                    try
                    {
                        
                            if (mappedURL == null)
                            {
                                // With no mapping, only the item's recorded locations can match
                                // the URL.
                                newItem = cachedItems.FirstOrDefault(i => i.ItemLocations.Contains(cacheItemURL));
                            }
                            else
                            {
                                // With a mapping, an item matches either by its referer URL or by
                                // the raw request URL among its locations.
                                newItem = cachedItems.FirstOrDefault(i => i.RefererURL == mappedURL || i.ItemLocations.Contains(cacheItemURL));
                            }
                        

                    }
                    catch
                    {
                    }
                    finally
                    {
                        // This runs in finally, so a new item is created even if the lookup threw.
                        if (newItem == null)
                        {
                            dispatcherOfCreator.Invoke(new SimpleSilentDelegate(() =>
                                 {
                                 newItem = new CacheItem();

                                 newItem.FirstViewed = DateTime.Now;
                                 newItem.LastViewed = newItem.FirstViewed;
                                 // The referer is set only when an extender mapped the URL;
                                 // otherwise the new item is identified by its single location.
                                 if (mappedURL != null)
                                 {
                                     newItem.RefererURL = mappedURL;
                                 }


                                 newItem.ItemLocations.Add(cacheItemURL);
                                 if (!string.IsNullOrEmpty(newItem.Caption))
                                 {
                                     newItem.Caption = VideoCache.Instance.GetCacheItemCaption(cacheItemURL);
                                 }
                                 // Falls back to VideoCache's temporary title; SetCaption may
                                 // replace it later from a background thread.
                                 if (string.IsNullOrEmpty(newItem.Caption))
                                 {
                                     newItem.Caption = VideoCache.Instance.GetTempCacheTitle(cacheItemURL);
                                 }
                                 SetCaption(newItem);
                                 cachedItems.Add(newItem);
                             }), null);


                        }
                        // These steps apply to found and new items alike. An existing item keeps
                        // its FileName, so its file is reopened and truncated.
                        if (!newItem.FirstViewed.HasValue)
                        {
                            newItem.FirstViewed = DateTime.Now;
                        }
                        if (string.IsNullOrEmpty(newItem.FileName))
                        {
                            newItem.FileName = VideoCache.NewCacheFile(".flv");
                        }
                        newItem.LastViewed = DateTime.Now;
                        ++newItem.ViewsCount;
                        // The buffer is 1 * 1024 * 1024 = 1,048,576 bytes, so data reaches the
                        // file in large chunks or on Flush.
                        var stream = new BufferedStream(new FileStream(newItem.FileName, FileMode.Create), 1 * 1024 * 1024);
                        // Add throws for a URL that is still registered, and the exception leaves
                        // this method because the finally block has no catch.
                        cachedItemStreams.Add(cacheItemURL, stream);
                        result = stream;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the referer URL, or else the first location; callers add a location before calling
        /// this, so index 0 exists.
        /// </summary>
        private void SetCaption(CacheItem item)
        {
            if (item != null)
            {
                string url = !string.IsNullOrEmpty(item.RefererURL) ? item.RefererURL : item.ItemLocations[0];
                
                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        // Resolution runs on its own thread. The handler's Type is created with
                        // Activator, which needs a parameterless constructor, and its title is
                        // used only when the resolver returns a non-empty mapped URL.
                        Thread titleGetterThread = new Thread(new ThreadStart(() =>
                        {
                            string title = null;
                            string duration = null;
                            var handler = url.GetHandlerByURL();
                            if (handler != null)
                            {
                                ResourceLocation location = new ResourceLocation(url);
                                Type resolverType = handler.Type;
                                try
                                {
                                    VD.Core.Video.Resolvers.BaseResolver _bestMatchResolver = (VD.Core.Video.Resolvers.BaseResolver)Activator.CreateInstance(resolverType);

                                    var resourceInfo = _bestMatchResolver.GetInitialResourceInfo(location, false, false);
                                    if (resourceInfo.MappedUrl != null && !string.IsNullOrEmpty(resourceInfo.MappedUrl.URL))
                                    {
                                        title = resourceInfo.Title;
                                        duration = resourceInfo.Duration;

                                    }
                                }
                                catch
                                { }

                            }
                            // The caption and length are set from this background thread, and the
                            // result is written to disk through SaveProc.
                            if (title != null)
                            {
                                item.Caption = title.SafeHTMLDecode();
                                item.VideoLength = duration;
                                SaveProc();
                            }
                        }));
                        titleGetterThread.Start();
                    }
                    catch { }
                }
            }

        }
        /// <summary>
        /// Returns the item behind the stream, or null if no stream is registered under
        /// cacheItemURL. The dictionary is read under cacheLock, but flushing, closing and saving
        /// happen outside it.
        /// </summary>
        public CacheItem CloseStream(string cacheItemURL)
        {
            CacheItem ret = null;
            Stream stream = null;
            bool found;
            lock (cacheLock)
            {
                found = cachedItemStreams.TryGetValue(cacheItemURL, out stream);
            }
            if (found)
            {
                
                if (stream != null)
                {
                    CacheItem newItem = null;
                    try
                    {
                        if (stream.CanWrite)
                        {
                            // Pushes the BufferedStream's remaining buffered bytes into the file
                            // before the length is read and the file is registered.
                            stream.Flush();

                        }
                        try
                        {
                            string mappedURL = GetMappedURL(cacheItemURL);
                            // The item is matched only by its recorded locations, not by referer
                            // URL.
                            newItem = cachedItems.FirstOrDefault(i => i.ItemLocations.Contains(cacheItemURL));
                        }
                        catch { }
                        // Files over 1024 bytes count as complete: a 1024-byte file leaves the
                        // item unsaved, while a 1025-byte file is registered with VideoCache and
                        // marked Saved.
                        if(newItem != null && stream.Length > 1024)
                        {
                            VideoCache.Instance.AddToCache(cacheItemURL, newItem.FileName, null, 1, false, string.Empty, string.Empty, "");
                            newItem.Saved = true;
                            if (stream.CanWrite || stream.CanRead)
                            {
                                // Length is read while the stream is still open, so Size reflects
                                // the flushed file length.
                                newItem.Size = stream.Length;
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            stream.Close();
                            if (newItem != null)
                            {
                                // Thumbnails are rendered synchronously on the caller's thread,
                                // and are attempted even when the item was not marked saved.
                                CreateThumbnailsProc(newItem);
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            lock (cacheLock)
                            {
                                // The stream is unregistered even if closing or thumbnailing
                                // failed, so the URL can be opened again.
                                cachedItemStreams.Remove(cacheItemURL);
                            }
                        }
                        catch
                        {
                        }
                        // Persists the updated item on a separate thread, whatever happened above.
                        SaveProc();
                    }
                    ret = newItem;
                }
            }
            return ret;
        }

        /// <summary>
        /// Rendering failures are swallowed and leave the item's existing fields as they were.
        /// </summary>
        private void CreateThumbnailsProc(CacheItem newItem)
        {
            try
            {
                VideoConverter vc = new VideoConverter();
                VideoStreamInfo info;
                // VideoConverter writes 300x235 thumbnail files and reports the stream details
                // through info.
                string[] thumbnails = vc.CreateThumbnails(newItem.FileName, new Size(300, 235), out info);
                // new TimeSpan(long) reads its argument as ticks, so a VideoDuration of 50,000,000
                // becomes 5 seconds.
                newItem.Length = new TimeSpan(info.VideoDuration);
                newItem.LongLength = info.VideoDuration;
                newItem.VideoBitrate = info.VideoBitrate;
                newItem.AudioBitrate = info.AudioBitrate;
                newItem.AudioSamplingrate = info.AudioSamplingRate;
                // Cleared first so that a repeated render replaces the previews rather than adding
                // to them.
                newItem.PreviewImages.Clear();
                foreach (var thumbnail in thumbnails)
                {
                    try
                    {
                        // Each thumbnail file is copied into memory and then deleted; a failure on
                        // one file skips only that file.
                        newItem.PreviewImages.Add(File.ReadAllBytes(thumbnail));
                        File.Delete(thumbnail);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            
        }
        /// <summary>
        /// Starts a new thread for every call; saveLock inside SaveCache keeps overlapping saves
        /// from interleaving.
        /// </summary>
        private void SaveProc()
        {
            Thread saverThread = new Thread(new ThreadStart(SaveCache));
            saverThread.Start();
        }
        /// <summary>
        /// Adds the item only if it is not already present and no existing item has its RefererURL
        /// as referer or location. The add runs on the dispatcher, which triggers a save and
        /// Changed.
        /// </summary>
        public void AppendItemToCache(CacheItem newItem)
        {
            var cachedItem = cachedItems.FirstOrDefault(i => i.RefererURL == newItem.RefererURL || i.ItemLocations.Contains(newItem.RefererURL));
 

            if (!this.cachedItems.Contains(newItem) && cachedItem == null)
            {
                dispatcherOfCreator.Invoke(new ThreadStart(() =>
                {
                    cachedItems.Add(newItem);

                }));
            }
        }

        /// <summary>
        /// Matches by PageURL rather than RefererURL, takes no lock and counts unsaved items too,
        /// unlike GetCachedItem.
        /// </summary>
        public bool IsCached(string cacheItemURL)
        {
            return !string.IsNullOrEmpty(cacheItemURL) && cachedItems.FirstOrDefault(i => i.PageURL == cacheItemURL || i.ItemLocations.Contains(cacheItemURL)) != null;
        }

        /// <summary>
        /// Returns only Saved items. Unlike GetMappedURL, an extender that throws here ends the
        /// whole lookup in the catch, and the method returns null.
        /// </summary>
        public CacheItem GetCachedItem(string cacheItemURL)
        {
            CacheItem result = null;
            try
            {
                string mappedURL = null;
                
                foreach (var extender in cacheExtenders)
                {
                    mappedURL = extender.GetMappedURL(cacheItemURL);
                    if (mappedURL != null)
                    {
                        break;
                    }
                }
                if (mappedURL == null)
                {
                    result = cachedItems.FirstOrDefault(i =>i.ItemLocations.Contains(cacheItemURL) && i.Saved);
                }
                else
                {
                    result = cachedItems.FirstOrDefault(i => (i.RefererURL == mappedURL || i.ItemLocations.Contains(cacheItemURL)) && i.Saved);
                }

            }
            catch
            {
            }

            return result;
        }
        /// <summary>
        /// A missing cache file starts an empty list, and any failure while loading also falls back
        /// to an empty list. A later save then overwrites the file.
        /// </summary>
        public void LoadCache()
        {
            try
            {
           
                if (File.Exists(cacheFileLocation))
                {
                     IList<CacheItem> previewRenderQueue = new List<CacheItem>();   
                    var fileStream = new FileStream(cacheFileLocation, FileMode.Open);
                    var serializer = new XmlSerializer(typeof(SerializableList<CacheItem>));
                    cachedItems = (SerializableList<CacheItem>)serializer.Deserialize(fileStream);
                    fileStream.Close();
                    // Walks a snapshot so that items can be removed during the loop. Unsaved items
                    // are kept as they are.
                    foreach (var item in cachedItems.ToArray())
                    {
                        if (item.Saved)
                        {
                            // A saved item whose file is gone is dropped, since it can no longer
                            // be served.
                            if (item.FileName == null || !File.Exists(item.FileName))
                            {
                                cachedItems.Remove(item);
                            }
                            else if (item.Size > 0 && (item.PreviewImages == null || item.PreviewImages.Count == 0))
                            {
                                previewRenderQueue.Add(item);
                            }
                        }
                    }
                    thumbnailsUpdater.RunWorkerAsync(previewRenderQueue);


                }
                else
                {
                    cachedItems = new SerializableList<CacheItem>();
                }
            }
            catch {
                cachedItems = new SerializableList<CacheItem>();
            }
        }

        /// <summary>
        /// FileMode.Create truncates the file, and the whole list is rewritten on each save. Errors
        /// are swallowed, so a failed save leaves no trace.
        /// </summary>
        public void SaveCache()
        {
            try
            {
                lock (saveLock)
                {
                    var fileStream = new FileStream(cacheFileLocation, FileMode.Create);
                    var serializer = new XmlSerializer(typeof(SerializableList<CacheItem>));
                    serializer.Serialize(fileStream, cachedItems);
                    fileStream.Close();
                }
            }
            catch { }
            

        }

        /// <summary>
        /// Serves only a saved item with a non-zero Size whose file still exists; otherwise it
        /// returns null. The returned stream yields the ASCII header first and then the file bytes.
        /// </summary>
        public Stream GetCachedItemStream(string cacheItemURL)
        {

            
             
            var item = GetCachedItem(cacheItemURL);
            if (item != null && item.Size > 0 && !string.IsNullOrEmpty(item.FileName) && File.Exists(item.FileName))
            {
                try
                {
                                        var fileStream = new FileStream(item.FileName, FileMode.Open, FileAccess.Read);
                    // The view count and LastViewed change without a collection change, so they
                    // are persisted only by the next save.
                    item.LastViewed = DateTime.Now;
                    ++item.ViewsCount;
                    MultiStream multiStream = new MultiStream();
                    // FirstViewed.Value throws when it is null, and the catch below then makes the
                    // method return null.
                    multiStream.AddStream(new MemoryStream(Encoding.ASCII.GetBytes(GenerateHTTPResponseHeader("video/x-flv", fileStream.Length, item.FirstViewed.Value))));
                    multiStream.AddStream(fileStream);
                    return multiStream;
                }
                catch { }

            }
            
            return null;
        }

        /// <summary>
        /// Exposes the live list, so changes made through it trigger the same save and Changed
        /// handling.
        /// </summary>
        public ObservableCollection<CacheItem> CachedItems
        {
            get
            {
                return this.cachedItems;
            }
        }
        /// <summary>
        /// Returns the first extender that is a VideoInfoHandler and accepts the request, or null
        /// if none does.
        /// </summary>
        public VideoInfoHandler HandleRequest(string requestedURL, StringDictionary headers)
        {
            VideoInfoHandler result = null;
            foreach(var handler in cacheExtenders)
            {
                if(typeof(VideoInfoHandler).IsInstanceOfType(handler))
                {
                    VideoInfoHandler instruction = (VideoInfoHandler)handler;
                    if(instruction.HandleRequestedResult(requestedURL,headers))
                    {
                        result = instruction;
                        break;
                    }
                }
            }
            return result;
        }


        private string GenerateHTTPResponseHeader(string contentType, long contentLength, DateTime lastModified)
        {
            // The Content-Length value is the file length alone, not the header.
            string result = string.Format(HTTP_RESPONSE_HEADER_TEMPLATE, lastModified.ToString("ddd, d MMM yyyy HH:mm:ss", new CultureInfo("en-us")), contentType, DateTime.Now.ToString("ddd, d MMM yyyy HH:mm:ss", new CultureInfo("en-us")));

            // The length is written as a plain number; a 1,048,576-byte file yields
            // "Content-Length: 1048576".
            return result.Replace("Content-Length: x", string.Format("Content-Length: {0}", contentLength));
        }

        /// <summary>
        /// Adds newURL as an extra location to every item that matches url by referer or location,
        /// skipping items that already have it. No collection change is raised, so this is not
        /// saved right away.
        /// </summary>
        public void UpdateItemLocation(string url, string newURL)
        {
            try
            {
                IEnumerable<CacheItem> matchedItems = cachedItems.Where(c => c.RefererURL == url || c.ItemLocations.Contains(url));
                foreach (CacheItem item in matchedItems)
                {
                    if (!item.ItemLocations.Contains(newURL))
                        item.ItemLocations.Add(newURL);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Matches by PageURL only and bumps LastViewed and the view count of every match.
        /// </summary>
        public void UpdateItemLastViewed(string url)
        {
            try
            {
                IEnumerable<CacheItem> matchedItems = cachedItems.Where(c => c.PageURL == url);
                foreach (CacheItem item in matchedItems)
                {
                    item.LastViewed = DateTime.Now;
                    long oldViewsCount = item.ViewsCount;
                    item.ViewsCount = ++oldViewsCount;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Matches by exact referer, or by location using UrlComparer. File deletions are started
        /// asynchronously, while the items stay in the list.
        /// </summary>
        public void DestroyCacheItem(string cacheItemURL)
        {
            IEnumerable<CacheItem> itemsToDestroy = cachedItems.Where(c => c.RefererURL == cacheItemURL || c.ItemLocations.Contains(cacheItemURL, new UrlComparer<string>()));
            IList<CacheItem> itemsToDelete = new List<CacheItem>();
            foreach (CacheItem item in itemsToDestroy)
            {
                if (File.Exists(item.FileName))
                {
                    try
                    {
                        // Start is called on the task returned by DeleteFileAsync, so the deletion
                        // runs in the background and is not awaited.
                        Common.DeleteFileAsync(item.FileName).Start();
                        
                    }
                    catch
                    {
                    }
                    
                }
                // Items are marked even when their file is already gone.
                itemsToDelete.Add(item);
            }
            dispatcherOfCreator.Invoke(new SimpleSilentDelegate(() =>
            {
                lock (cachedItems)
                {

                    foreach (CacheItem item in itemsToDelete)
                    {
                        // Clearing Saved and FileName keeps GetCachedItem from returning the item,
                        // and LoadCache keeps it because it is unsaved.
                        item.Saved = false;
                        item.FileName = null;


                    }
                }

            }), null);

            // The changes above raise no collection event, so they are persisted here on a
            // background thread.
            SaveProc();

        }
    }
}
