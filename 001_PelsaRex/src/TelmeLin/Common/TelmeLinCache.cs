/*
 * Keeps a list of cached video items in memory and mirrors it to an XML file, which is read when
 * the object is built and rewritten on a new thread whenever items are added or removed. Downloads
 * go through GetCacheItemTargetStream, which opens a buffered file for a URL and records it in
 * cachedItemStreams. A later CloseStream with the same URL flushes and closes that file, registers
 * it with VideoCache, builds thumbnails and saves. GetCachedItemStream serves a finished item as
 * an HTTP response header followed by the file bytes. The item list, the open-stream table and
 * cacheLock are shared by all of these paths.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Threading;
using System.Net.Security;
using System.Drawing;
using System.ComponentModel;
using System.Data;

using VD.Core.Video.Cache;

using VD.Core.Models;
using VD.Core.Cache;
using VD.Core.Video;
using VD.Core.Helpers;

namespace TelmeLin.Common
{
    /// <summary>
    /// Holds CacheItem records for ICache and owns a BackgroundWorker that Dispose releases.
    /// </summary>
    public class TelmeLinCache : ICache, IDisposable
    {
        /// <summary>
        /// Assigned by LoadCache, which falls back to a new empty list when the file is missing or
        /// cannot be read.
        /// </summary>
        SerializableList<CacheItem> cachedItems;
        /// <summary>
        /// Path of the XML file that LoadCache reads and SaveCache overwrites as a whole.
        /// </summary>
        string cacheFileLocation;

        /// <summary>
        /// {0} is the last-modified date, {1} the content type and {2} the current date. The
        /// literal "x" in Content-Length is replaced with the real byte count after formatting. The
        /// download file name is always video.flv.
        /// </summary>
        private const string HTTP_RESPONSE_HEADER_TEMPLATE = "HTTP/1.1 200 OK\r\nLast-Modified: {0} GMT\r\nContent-Type: {1}\r\nContent-Length: x\r\nConnection: close\r\nContent-Disposition: attachment; filename=\"video.flv\"\r\nDate: {2} GMT\r\nServer: TelmeLinCache\r\n\r\n";

        #region IDisposable Members
        /// <summary>
        /// Only the managed path does work: when called from Dispose() it disposes the thumbnail
        /// worker.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.thumbnailsUpdater.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // There is nothing left for a finalizer to do once Dispose(true) has run.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members

        /// <summary>
        /// Maps a URL passed to GetCacheItemTargetStream to its open write stream until CloseStream
        /// removes it. Dictionary.Add throws for a duplicate key, so a second target stream for a
        /// URL that is still open fails.
        /// </summary>
        Dictionary<string, Stream> cachedItemStreams = new Dictionary<string, Stream>();

        /// <summary>
        /// Regenerates thumbnails in the background for saved items that LoadCache found without
        /// preview images.
        /// </summary>
        BackgroundWorker thumbnailsUpdater = new BackgroundWorker();

        /// <summary>
        /// Taken by AddCacheItem, GetCacheItemTargetStream and SaveCache, and around CloseStream's
        /// access to the stream table.
        /// </summary>
        object cacheLock = new object();
        /// <summary>
        /// The constructor swallows any exception, so it never throws to the caller.
        /// </summary>
        public TelmeLinCache(string cacheFileLocation)
        {
            try
            {
                this.cacheFileLocation = cacheFileLocation;
                #region media cache
                VideoCache.Instance.FileRemovedFromCache += Instance_FileRemovedFromCache;
                #endregion

                #region thumbnails updater
                thumbnailsUpdater.DoWork += thumbnailsUpdater_DoWork;
                #endregion

            
                // The CollectionChanged handler is attached only after loading. This way the
                // removals LoadCache makes for missing files neither schedule a save nor raise
                // Changed.
                LoadCache();
                if (cachedItems != null)
                {
                    cachedItems.CollectionChanged += cachedItems_CollectionChanged;
                }
            }
            #region catch
            catch (Exception ex)
            {

            }
            #endregion
        }

        /// <summary>
        /// Runs on a worker thread with the list built by LoadCache. Each item is wrapped in its
        /// own try, so one bad file does not stop thumbnails for the rest.
        /// </summary>
        void thumbnailsUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {

                var collection = e.Argument as IList<CacheItem>;
                if (collection != null)
                {

                    foreach (var ci in collection)
                    {
                        try
                        {
                            CreateThumbnailsProc(ci);
                        }
                        #region catch
                        catch (Exception ex)
                        {

                        }
                        #endregion
                    }



                }
            }
        }

        /// <summary>
        /// Removes every item whose FileName equals the file that VideoCache dropped.
        /// </summary>
        void Instance_FileRemovedFromCache(object sender, VD.Core.Models.FileEventArgs e)
        {
            var removeItems = from ci in cachedItems
                              where ci.FileName == e.FileName
                              select ci;
            if (removeItems != null)
            {
                // ToArray takes a snapshot of the lazy query so that removing items does not
                // disturb the enumeration. Each Remove raises CollectionChanged, which schedules a
                // save.
                foreach (var ci in removeItems.ToArray())
                {
                    cachedItems.Remove(ci);
                }
            }
        }

        /// <summary>
        /// Only Add and Remove schedule a save and raise Changed. Replace, Move and Reset do
        /// neither.
        /// </summary>
        void cachedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                try
                {
                    SaveProc();
                    

                }
                #region catch
                catch (Exception ex)
                {

                }
                #endregion

                if (Changed != null)
                    Changed(this, e);
            }
        }



        /// <summary>
        /// An empty or null mainurl is ignored. Items are matched by RefererURL. A new item is
        /// added to the list, and that raises CollectionChanged and a save. A matching item is
        /// updated in place, which raises no collection event, so SaveProc is called directly
        /// instead.
        /// </summary>
        public void AddCacheItem(string caption, string mainurl, string length = "", string thumbnail = "", DateTime? fViewed = null, DateTime? lViewed = null, VD.Core.Clipboard.ClipboardItemType itemType = VD.Core.Clipboard.ClipboardItemType.AllTypes, string groupId = "", string siteName = "")
        {
            if (string.IsNullOrEmpty(mainurl))
                return;


            lock (cacheLock)
            {
                try
                {

                    var newItem = new CacheItem() {
                         Caption = caption.SafeHTMLDecode(),
                         RefererURL = mainurl,
                         ItemType = itemType,
                         VideoLength = length,
                         Thumbnail = thumbnail,
                         GroupId = groupId, 
                         SiteName = siteName
                    };
                    // The main URL is also stored as a location, so lookups by location in
                    // GetCacheItemTargetStream and IsCached find the item.
                    newItem.ItemLocations.Add(mainurl);

                    var foundItem = cachedItems.FirstOrDefault(i => i.RefererURL == newItem.RefererURL);

                    if (foundItem != null)
                    {
                        // On a match, the freshly built object is discarded and every assignment
                        // below acts on the stored item.
                        newItem = cachedItems.FirstOrDefault(i => i.RefererURL == newItem.RefererURL);
                        newItem.ViewsCount ++;
                        newItem.LastViewed = DateTime.Now;
                    }

                    
                    // Both timestamps are set to now for found and new items alike. Non-null
                    // fViewed and lViewed arguments then take precedence.
                    newItem.FirstViewed = DateTime.Now;
                    newItem.LastViewed = newItem.FirstViewed;
                   

                    if (fViewed != null)
                        newItem.FirstViewed = Convert.ToDateTime(fViewed);

                    if (lViewed != null)
                        newItem.LastViewed = Convert.ToDateTime(lViewed);

                    if (newItem.FirstViewed == null)
                        newItem.FirstViewed = DateTime.Now;

                    // A cache file name is only assigned when the item has none, so an existing
                    // item keeps its file.
                    if (string.IsNullOrEmpty(newItem.FileName))
                    {
                        newItem.FileName = VideoCache.NewCacheFile(".flv");
                    }
                    newItem.ViewsCount ++; 

                    // GetCachedItem returns only items with Saved set. CloseStream sets the flag
                    // once the download is registered.
                    newItem.Saved = false;
                    if (foundItem == null)
                        cachedItems.Add(newItem);
                    else
                        SaveProc();

                  

                }
                #region Catch
                catch (Exception ex)
                {

                }
                #endregion

                
            }


           
        }


        /// <summary>
        /// Returns null for an empty URL. Otherwise it finds the item listing this URL as a
        /// location, or creates one, and returns a 1 MiB (1024 × 1024 = 1048576 bytes) buffered
        /// stream over its file. The caller must later call CloseStream with the same URL.
        /// </summary>
        public Stream GetCacheItemTargetStream(string cacheItemURL)
        {
            lock (cacheLock)
            {
                if (string.IsNullOrEmpty(cacheItemURL))
                    return null;
                
                Stream newStream = null;

                CacheItem item = null;
                try
                {
                    
                    item = cachedItems.FirstOrDefault(i => i.ItemLocations.Contains(cacheItemURL));
                    


                }
                catch (Exception ex)
                {
                
                }
                finally
                {
                    // This sits in finally so that a new item is still created when the lookup
                    // throws.
                    if (item == null)
                    {
                        item = new CacheItem();
                        item.FirstViewed = DateTime.Now;
                        item.LastViewed = item.FirstViewed;
                        item.ItemLocations.Add(cacheItemURL);

                        if (!string.IsNullOrEmpty(item.Caption))
                        {
                            item.Caption = VideoCache.Instance.GetCacheItemCaption(cacheItemURL);
                        }
                        // Falls back to VideoCache's temporary title when no caption is set.
                        if (string.IsNullOrEmpty(item.Caption))
                            item.Caption = VideoCache.Instance.GetTempCacheTitle(cacheItemURL);

                        // SetCaption only starts a thread, so the resolved caption may arrive
                        // after this method has returned.
                        SetCaption(item);

                        // Adding raises CollectionChanged, which schedules a save.
                        cachedItems.Add(item);
                    }
                    if (!item.FirstViewed.HasValue)
                    {
                        item.FirstViewed = DateTime.Now;
                    }

                    if (string.IsNullOrEmpty(item.FileName))
                    {
                        item.FileName = VideoCache.NewCacheFile(".flv");
                    }

                    item.LastViewed = DateTime.Now;
                    item.ViewsCount ++;

                    // FileMode.Create truncates an existing file, so repeating a download for the
                    // same item overwrites its earlier content.
                    newStream = new BufferedStream(new FileStream(item.FileName, FileMode.Create), 1048576);

                    cachedItemStreams.Add(cacheItemURL, newStream);
                }

                return newStream;
            }
        }
        /// <summary>
        /// Uses RefererURL, or the first location when RefererURL is empty, and resolves it on a
        /// new thread with the resolver of the handler matched to that URL. Caption and VideoLength
        /// change only when the resolver yields a non-empty mapped URL and a non-null title. The
        /// update then saves, without taking cacheLock.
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
                        new Thread(delegate()
                        {
                            string title = null;
                            string duration = null;
                            VideoDownloadHandler handler = VD.Core.Video.VideoDownloadExtension.GetHandlerByURL(url);
                            if (handler != null)
                            {

                                ResourceLocation rl = new ResourceLocation(url);
                                Type t = handler.Type;
                                try
                                {
                                    // The resolver type comes from handler.Type and is built by
                                    // Activator. It therefore needs a public parameterless
                                    // constructor and must derive from BaseResolver.
                                    InitialResourceInfo iri = ((VD.Core.Video.Resolvers.BaseResolver)Activator.CreateInstance(t)).GetInitialResourceInfo(rl, false, false);

                                    if (iri.MappedUrl != null && !string.IsNullOrEmpty(iri.MappedUrl.URL))
                                    {

                                        title = iri.Title;
                                        duration = iri.Duration;
                                    }
                                }
                                #region Catch
                                catch (Exception ex)
                                {

                                }
                                #endregion
                            }

                            if (title != null)
                            {
                                item.Caption = title.SafeHTMLDecode();
                                item.VideoLength = duration;
                                SaveProc();
                            }
                            
                        }).Start();
                    }
                    #region Catch
                    catch (Exception)
                    {

                    }
                    #endregion
                }


            }
        }



        /// <summary>
        /// Returns null when no stream is registered for the URL. cacheLock is held only for the
        /// table lookup and the removal, so flushing, thumbnail work and file I/O run outside it.
        /// </summary>
        public CacheItem CloseStream(string cacheItemURL)
        {
            CacheItem tbr = null;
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
                            stream.Flush();
                        }
                        try
                        {
                            newItem = cachedItems.FirstOrDefault(i => i.ItemLocations.Contains(cacheItemURL));


                        }
                        #region Catch
                        catch
                        {

                        }
                        #endregion

                        // Files of 1024 bytes or fewer are closed but never registered or marked
                        // Saved. A 500-byte response, for example, is not served by GetCachedItem.
                        if (newItem != null && stream.Length > 1024)
                        {
                            VideoCache.Instance.AddToCache(cacheItemURL, newItem.FileName, null, 1, false, string.Empty, string.Empty, "");
                            newItem.Saved = true;

                           


                            // Size is read here because the length can no longer be read once the
                            // stream is closed.
                            if (stream.CanWrite || stream.CanRead)
                                newItem.Size = stream.Length;
                        }

                    }
                    finally
                    {
                        #region Close stream
                        try
                        {
                            stream.Close();
                            if (newItem != null)
                            {
                                // Thumbnails are built after Close so the converter reads a
                                // complete file that is no longer open for writing. This runs on
                                // the caller's thread.
                                CreateThumbnailsProc(newItem);
                                
                            }
                        }
                        #region Catch
                        catch { }
                        #endregion

                        try
                        {
                            lock (cacheLock)
                            {
                                // After removal the same URL can open a new target stream.
                                cachedItemStreams.Remove(cacheItemURL);
                            }
                        }
                        #region Catch
                        catch { }
                        #endregion
                        #endregion
                        // Saving comes after thumbnail creation so that preview images and stream
                        // info reach the file.
                        SaveProc();

                    }
                    tbr = newItem;
                }

            }
            return tbr;
        }

        /// <summary>
        /// VideoConverter writes 300×235 thumbnail files and reports stream info. The bitrates and
        /// duration are copied onto the item. PreviewImages is cleared first, so a rerun replaces
        /// the old images. Each image is read into memory and its file deleted, and an image that
        /// fails is skipped.
        /// </summary>
        private void CreateThumbnailsProc(CacheItem newItem)
        {
            try
            {
                VideoConverter vc = new VideoConverter();
                VideoStreamInfo streamInfo;
                var filesGenerated = vc.CreateThumbnails(newItem.FileName, new Size( 300, 235), out streamInfo );
                 
                // TimeSpan(long) reads the value as 100-ns ticks: 10,000,000 gives one second.
                newItem.Length = new TimeSpan(streamInfo.VideoDuration);
                newItem.LongLength = streamInfo.VideoDuration;
                newItem.VideoBitrate = streamInfo.VideoBitrate;
                newItem.AudioBitrate = streamInfo.AudioBitrate;
                newItem.AudioSamplingrate = streamInfo.AudioSamplingRate;

                newItem.PreviewImages.Clear();
                foreach (var file in filesGenerated)
                {
                    try
                    {
                        newItem.PreviewImages.Add(File.ReadAllBytes(file));
                        File.Delete(file);
                    }
                    #region Catch
                    catch (Exception ex)
                    {

                    }
                    #endregion
                }
            }
            #region Catch
            catch (Exception ex)
            {

            }
            #endregion
        }

        /// <summary>
        /// Each call starts a new thread. SaveCache takes cacheLock, so overlapping saves run one
        /// after another, and each one rewrites the whole file.
        /// </summary>
        private void SaveProc()
        {
            new Thread(SaveCache).Start();
        }


        /// <summary>
        /// Skips the item when the same instance is present, or when any item has this RefererURL
        /// or lists it as a location.
        /// </summary>
        public void AppendItemToCache(CacheItem newItem)
        {
            var found = cachedItems.FirstOrDefault(i => i.RefererURL == newItem.RefererURL || i.ItemLocations.Contains(newItem.RefererURL));

            if (!cachedItems.Contains(newItem) && found == null)
                cachedItems.Add(newItem);
        }



        /// <summary>
        /// Matches by PageURL or location and, unlike GetCachedItem, does not require Saved. An
        /// empty URL gives false.
        /// </summary>
        public bool IsCached(string cacheItemURL)
        {
            return (! string.IsNullOrEmpty(cacheItemURL)) && cachedItems.FirstOrDefault(i => ( i.PageURL == cacheItemURL || i.ItemLocations.Contains(cacheItemURL) )) != null;
        }

        private delegate void SimpleSilentDelegate();
        /// <summary>
        /// Returns the first Saved item listing the URL as a location, or null on any exception.
        /// mappedURL is assigned null just above, so the first branch is the one that runs.
        /// </summary>
        public CacheItem GetCachedItem(string cacheItemURL)
        {
            try
            {
                string mappedURL = null;

                CacheItem reti;
                if (mappedURL == null)
                {
                    reti = cachedItems.FirstOrDefault(i => i.ItemLocations.Contains(cacheItemURL) && i.Saved);
                }
                else
                {
                    reti = cachedItems.FirstOrDefault(i => (i.RefererURL == mappedURL || i.ItemLocations.Contains(cacheItemURL)) && i.Saved);
                }
                return reti;
            }
            #region Catch
            catch
            {
                return null;
            }
            #endregion
        }


        #region cache i/o
        /// <summary>
        /// Exposes the live collection. Adds and removes made through it raise CollectionChanged
        /// and so schedule saves.
        /// </summary>
        public ObservableCollection<CacheItem> CachedItems
        {
            get { return cachedItems; }
        }

        /// <summary>
        /// Deserializes the XML file and then prunes and scans the loaded items. Unsaved items are
        /// kept whatever the state of their files.
        /// </summary>
        public void LoadCache() {

            try
            {
                if (File.Exists(cacheFileLocation))
                {
                    IList<CacheItem> rereadThumbNCacheItems = new List<CacheItem>();
                    var fs = new FileStream(cacheFileLocation, FileMode.Open);
                    var ser = new XmlSerializer(typeof(SerializableList<CacheItem>));
                    cachedItems = (SerializableList<CacheItem>)ser.Deserialize(fs);
                    fs.Close();
                    

                    

                        // ToArray lets items be removed inside the loop. A Saved item without an
                        // existing file is dropped. One with Size above zero but no previews is
                        // queued for thumbnails.
                        foreach (var cacheItem in cachedItems.ToArray())
                        {
                            if (cacheItem.Saved)
                            {
                                if (cacheItem.FileName == null || !File.Exists(cacheItem.FileName))
                                {
                                    cachedItems.Remove(cacheItem);
                                }
                                else if (cacheItem.Size > 0)
                                {
                                    if (cacheItem.PreviewImages == null || cacheItem.PreviewImages.Count == 0)
                                    {
                                        rereadThumbNCacheItems.Add(cacheItem);
                                    }
                                }
                            }
                        }
                    
                    // The worker receives the queue even when it is empty. In that case DoWork
                    // simply iterates over nothing.
                    thumbnailsUpdater.RunWorkerAsync(rereadThumbNCacheItems);

                }
                else
                {
                    cachedItems = new SerializableList<CacheItem>();
                }


            }
            #region catch
            catch { cachedItems = new SerializableList<CacheItem>(); }
            #endregion
        }

        /// <summary>
        /// FileMode.Create truncates the file before the whole list is written again. Serialization
        /// errors are swallowed.
        /// </summary>
        public void SaveCache()
        {

            try
            {
                lock (cacheLock)
                {
                    var fs = new FileStream(cacheFileLocation, FileMode.Create);
                    var ser = new XmlSerializer(typeof(SerializableList<CacheItem>));
                    ser.Serialize(fs, cachedItems);
                    fs.Close();
                }
            }
            #region catch
            catch (Exception ex) { }
            #endregion



        }
        #endregion

        /// <summary>
        /// Serves only Saved items with Size above zero and an existing file, as a MultiStream: the
        /// header first, then the file bytes, so a reader gets a complete HTTP response. LastViewed
        /// and ViewsCount are updated but not saved here.
        /// </summary>
        public Stream GetCachedItemStream(string cacheItemURL)
        {

            var cItem = GetCachedItem(cacheItemURL);
           


            Stream reti;

            if (cItem != null && cItem.Size > 0 && !string.IsNullOrEmpty(cItem.FileName) && File.Exists(cItem.FileName))
            {

                try
                {
                    var stFile = new FileStream(cItem.FileName, FileMode.Open, FileAccess.Read);
                    cItem.LastViewed = DateTime.Now;
                    cItem.ViewsCount++;



                    

                    var stMulty = new MultiStream();
                    // The header is ASCII-encoded. A null FirstViewed makes the cast throw, and the
                    // catch below then returns null.
                    stMulty.AddStream(new MemoryStream(Encoding.ASCII.GetBytes(GenerateHTTPResponseHeader("video/x-flv", stFile.Length, (DateTime)cItem.FirstViewed ))));
                    stMulty.AddStream(stFile);

                    reti = stMulty;
                }
                #region Catch
                catch
                {
                    reti = null;

                }
                #endregion
            }
            else
            {
                reti = null;
            }

            return reti;
        }
        /// <summary>
        /// Raised after a save has been scheduled, and only for Add and Remove changes.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> Changed;

        /// <summary>
        /// Both dates use the en-US pattern "ddd, d MMM yyyy HH:mm:ss" as passed, with DateTime.Now
        /// supplying the Date header. A contentLength of 2048, for example, yields "Content-Length:
        /// 2048".
        /// </summary>
        string GenerateHTTPResponseHeader(string contentType, long contentLength, DateTime lastModified)
        {
            string responseHeader = string.Format(HTTP_RESPONSE_HEADER_TEMPLATE, lastModified.ToString("ddd, d MMM yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-us")), contentType, DateTime.Now.ToString("ddd, d MMM yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-us")));

            // Content-Length counts only the file that follows this header, not the header itself.
            return responseHeader.Replace("Content-Length: x", string.Format("Content-Length: {0}", contentLength ));
            

        }



        /// <summary>
        /// Adds newURL once to every item matching url by referer or location. This raises no
        /// collection event and starts no save, so the change reaches the file only with a later
        /// save.
        /// </summary>
        public void UpdateItemLocation(string url, string newURL)
        {

            try
            {
                var items = from c in cachedItems
                            where c.RefererURL == url || c.ItemLocations.Contains(url)
                            select c;


                foreach (var item in items)
                {
                    if (!item.ItemLocations.Contains(newURL))
                        item.ItemLocations.Add(newURL);
                }
            }
            #region catch
            catch (Exception ex)
            {

            }
            #endregion

        }

        /// <summary>
        /// Matches only by PageURL. LastViewed is updated, while ViewsCount ends unchanged after
        /// the increment and decrement. Nothing is saved here.
        /// </summary>
        public void UpdateItemLastViewed(string url)
        {

            try
            {
                var items = from c in cachedItems
                            where c.PageURL == url
                            select c;


                foreach (var item in items)
                {
                    item.LastViewed = DateTime.Now;
                    item.ViewsCount ++;
                    item.ViewsCount --;

                }
            }
            #region catch
            catch (Exception ex)
            {

            }
            #endregion

        }

        /// <summary>
        /// Locations are matched with UrlComparer and the referer by plain equality. Files are
        /// deleted, but the items stay in the list with Saved cleared and FileName null.
        /// GetCachedItem no longer returns them, and a later download assigns them a new file name.
        /// </summary>
        public void DestroyCacheItem(string cacheItemURL)
        {
            var foundItems = from c in cachedItems
                         where c.RefererURL == cacheItemURL || c.ItemLocations.Contains(cacheItemURL, new VD.Core.Common.UrlComparer<string>())
                            select c;

            IList<CacheItem> toSave = new List<CacheItem>();

            // The lazy query is enumerated once here and its matches are gathered in toSave.
            foreach (var found in foundItems)
            {
                // File.Exists returns false for a null FileName, so items without a file skip the
                // delete.
                if (File.Exists(found.FileName))
                {
                    try
                    {
                        File.Delete(found.FileName);
                    }
                    #region Catch
                    catch (Exception ex)
                    {
                       
                    }
                    #endregion
                }

                toSave.Add(found);
            }


            // This lock is taken on the list object itself, not on cacheLock.
            lock (cachedItems)
            {
                foreach (var found in toSave)
                {
                    found.Saved = false;
                    found.FileName = null;
                }
            }

            // Clearing fields raises no collection event, so the save is started explicitly.
            SaveProc();

        }
    }
}
