/*
 * Base for cache extenders that watch proxied traffic and turn what they see into cache entries.
 * The constructor requires a cache manager. HanledReceivedResult passes readable response streams
 * on to the subclass's ParseReceivedResult. The SetCacheItem overloads merge a set of mirror URLs,
 * a caption and a page URL into one CacheItem, reusing an existing item when any mirror is already
 * cached. DecodeReceivedStream wraps a body in a gzip or deflate decompressor according to its
 * Content-Encoding header.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using VD.Core.Cache;
using VD.Core.Common;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Video.Resolvers;

namespace PelsaRex.Instrumentation.Cache
{
  public abstract class VideoInfoHandler : ICacheExtender
  {
    /// <summary>
    /// Shared by the SetCacheItem overloads for both lookup and insertion; it is never null after
    /// construction.
    /// </summary>
    protected ICache cacheManager;

    /// <summary>
    /// Maps a stream URL to a video name, using the default ordinal, case-sensitive key comparison.
    /// </summary>
    protected Dictionary<String, String> videoInfo = new Dictionary<string, String>();
    private const String HEADER_CONTENT_ENCODING = "Content-Encoding";
    /// <summary>
    /// Checked only when the first spelling is absent.
    /// </summary>
    private const String HEADER_CONTENT_ENCODING1 = "content-encoding";
    private const String HEADER_CONTENT_GZIP = "gzip";
    private const String HEADER_CONTENT_DEFLATE = "deflate";

    public VideoInfoHandler(ICache cacheManager)
    {
      if (cacheManager == null)
      {
        throw new ArgumentNullException("cacheManager");
      }

      this.cacheManager = cacheManager;
    }

    /// <summary>
    /// Null streams and unreadable streams, such as closed ones, are dropped without calling the
    /// subclass.
    /// </summary>
    public void HanledReceivedResult(String resultURL, StringDictionary headers, Stream resStream)
    {
      if (resStream != null && resStream.CanRead)
      {
        this.ParseReceivedResult(resultURL, headers, resStream);
      }
    }

    public abstract bool HandleRequestedResult(String requestedURL, StringDictionary headers);

    protected abstract void ParseReceivedResult(String resultURL, StringDictionary headers, Stream resStream);

    public String GetVideoName(String videoStreamURL)
    {
      if (this.videoInfo.Keys.Contains(videoStreamURL))
      {
        return this.videoInfo[videoStreamURL];
      }
      else
      {
        return null;
      }
    }

    public abstract String GetMappedURL(String requestedURL);

    protected void SetCacheItem(String mirrorURL, String refererURL, String caption)
    {
      // Wraps the single mirror in an array so that it shares the merge logic of the array
      // overload.
      this.SetCacheItem(new String[] { mirrorURL }, refererURL, caption);
    }

    protected void SetCacheItem(String[] mirrorURLs, String refererURL, String caption)
    {
      CacheItem existingItem = null;

      // Stops at the first mirror the cache already knows. Example: for mirrors A, B and C where
      // only B is cached, A misses, B hits, and C is never queried.
      for (int i = 0; i < mirrorURLs.Length && existingItem == null; i++)
      {
        existingItem = this.cacheManager.GetCachedItem(mirrorURLs[i]);
      }

      // The existing item takes the new page URL and caption, overwriting the old values, and
      // gains any mirror it lacks, so repeated calls add no duplicate locations.
      if (existingItem != null)
      {
        existingItem.RefererURL = refererURL;
        existingItem.Caption = Utils.SafeHTMLDecode(caption);

        foreach (var mirror in mirrorURLs)
        {
          if (!existingItem.ItemLocations.Contains(mirror))
          {
            existingItem.ItemLocations.Add(mirror);
          }
        }
      }
      else
      {
        // A new item starts with zero views and receives every mirror as given; this path does not
        // check for duplicates within the input array.
        existingItem = new CacheItem 
        {
            ViewsCount = 0,
            Caption = Utils.SafeHTMLDecode(caption),
            RefererURL = refererURL
        };

        foreach (var mirror in mirrorURLs)
        {
          existingItem.ItemLocations.Add(mirror);
        }

        // Only new items go to AppendItemToCache; an existing item is changed through the object
        // that GetCachedItem returned.
        this.cacheManager.AppendItemToCache(existingItem);
      }
    }

    /// <summary>
    /// Performs the same merge as the string overload, using each location's URL as the key.
    /// </summary>
    protected void SetCacheItem(ResourceLocation[] mirrorURLs, String refererURL, String caption)
    {
      CacheItem existingItem = null;

      for (int i = 0; i < mirrorURLs.Length && existingItem == null; i++)
      {
        existingItem = this.cacheManager.GetCachedItem(mirrorURLs[i].URL);
      }

      if (existingItem != null)
      {
        existingItem.RefererURL = refererURL;
        existingItem.Caption = Utils.SafeHTMLDecode(caption);

        foreach (var mirror in mirrorURLs)
        {
          if (!existingItem.ItemLocations.Contains(mirror.URL))
          {
            existingItem.ItemLocations.Add(mirror.URL);
          }
        }
      }
      else
      {
        existingItem = new CacheItem
        {
          ViewsCount = 0,
          Caption = Utils.SafeHTMLDecode(caption),
          RefererURL = refererURL
        };

        foreach (var mirror in mirrorURLs)
        {
          existingItem.ItemLocations.Add(mirror.URL);
        }

        this.cacheManager.AppendItemToCache(existingItem);
      }
    }

    internal Stream ParseReceivedStream(Stream resStream)
    {
      // Sizing the buffer from Length needs a seekable stream. Position is reset so that earlier
      // reads do not shorten the copy, and nBytes keeps the count a single Read actually returned.
      Byte[] bytes = new byte[resStream.Length];
      resStream.Position = 0;

      int nBytes = resStream.Read(bytes, 0, (int)resStream.Length);

      int i;
      // These four bytes, CR LF CR LF, end an HTTP header block.
      char[] patChars = ("\r\n" + "\r\n").ToCharArray();
      // After the loop, i is the index of the separator, or nBytes when none is found. The offset
      // then becomes the index just past the four bytes, or 0 when no separator exists or it
      // starts at byte 0. Example: a separator at index 10 gives 14, so bytes 0 to 13 form the
      // header.
      for (i = 0; i < nBytes; i++)
      {
        // The first test keeps the lookahead to bytes[i + 3] inside the read bytes.
        if (i + 3 < nBytes && bytes[i] == patChars[0] && bytes[i + 1] == patChars[1] && bytes[i + 2] == patChars[2] && bytes[i + 3] == patChars[3])
        {
          // The loop stops at the first separator, so the same sequence appearing later in the
          // body does not move the split.
          break;
        }
      }
      // Did we fail to find the pattern in binaryData?
      i = i > 0 && i < nBytes ? i + patChars.Length : 0;

      // Convert the header info to an ASCII string. We could use the StreamReader class 
      // instead of the Encoding class. ASCII encoding might not be appropriate for 
      // non-English-language  sites. 
      String header = Encoding.ASCII.GetString(bytes, 0, i);

      return null;
    }

    /// <summary>
    /// The returned decompressor reads from srcStream, so srcStream must stay open while the result
    /// is read.
    /// </summary>
    internal Stream DecodeReceivedStream(Stream srcStream, StringDictionary receivedHeaders)
    {
      // The empty default means a missing header falls through to returning the source stream
      // unchanged.
      String contentEncoding = String.Empty;

      if (receivedHeaders.ContainsKey(HEADER_CONTENT_ENCODING))
      {
        contentEncoding = receivedHeaders[HEADER_CONTENT_ENCODING];
      }
      else if (receivedHeaders.ContainsKey(HEADER_CONTENT_ENCODING1))
      {
        contentEncoding = receivedHeaders[HEADER_CONTENT_ENCODING1];
      }

      // A substring test, so "x-gzip" or a list containing gzip selects gzip. Gzip is tested
      // before deflate when both appear.
      if (contentEncoding.ToLower().Contains(HEADER_CONTENT_GZIP))
      {
        return new GZipStream(srcStream, CompressionMode.Decompress);
      }
      else if (contentEncoding.ToLower().Contains(HEADER_CONTENT_DEFLATE))
      {
        return new DeflateStream(srcStream, CompressionMode.Decompress);
      }
      else
      {
        return srcStream;
      }
    }
  }
}
