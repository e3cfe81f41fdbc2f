/*
 * Holds one history entry as a key-value-observable object for Cocoa bindings. It can also act as
 * a container whose historyItemModelArray lists other entries for an array controller. Each setter
 * wraps its change in WillChangeValue and DidChangeValue and also announces any derived key that
 * depends on it, so bound views refresh both. Site icon, thumbnail and blurred thumbnail images
 * are fetched or computed on first read, then cached in fields.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.Cache;
using VD.Core.Clipboard;
using VD.Core.Common;
using VD.Core.Localization;
using VD.Mac.TableViews.History;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.History;

[Register(nameof(HistoryItemModel))]
public class HistoryItemModel : NSObject
{

    #region Private Variables
    private string title;
    private string url;
    private string firstViewed;
    private string lastViewed;
    private string siteIconUrl;
    private string thumbnailUrl;
    private NSImage thumbnailImage;
    private int duration;
    private string durationFormatted;
    private NSImage blurredThumbnail;
    private NSImage siteIcon;
    #endregion

    #region NSArray of results
    /// <summary>
    /// Backing store for the container role. It starts empty, and HistoryItems returns this same
    /// object.
    /// </summary>
    private NSMutableArray results = new NSMutableArray();

    [Export("historyItemModelArray")]
    public NSArray HistoryItems
    {
        get
        {
            return results;
        }
    }

    #endregion

    #region ArrayController Methods & Properties
    [Export("NumberOfResults")]
    public nint NumberOfResults
    {
        get
        {
            return (nint)results.Count;
        }
    }

    /// <summary>
    /// Each of these mutators brackets its change with notifications for historyItemModelArray, so
    /// observers of HistoryItems see every add, insert, removal or replacement.
    /// </summary>
    [Export("addObject:")]
    public void AddHistoryItem(HistoryItemModel result)
    {
        WillChangeValue("historyItemModelArray");
        results.Add(result);
        DidChangeValue("historyItemModelArray");
    }

    [Export("insertObject:inHistoryItemModelArrayAtIndex:")]
    public void InsertFeed(HistoryItemModel result, nint index)
    {
        WillChangeValue("historyItemModelArray");
        results.Insert(result, index);
        DidChangeValue("historyItemModelArray");
    }

    [Export("removeObjectFromHistoryItemModelArrayAtIndex:")]
    public void RemoveHistoryItem(nint index)
    {
        WillChangeValue("historyItemModelArray");
        // This RemoveObject overload takes an index, so it removes the entry at that position
        // rather than a matching object.
        results.RemoveObject(index);
        DidChangeValue("historyItemModelArray");
    }

    [Export("setHistoryItemModelArray:")]
    public void SetFeeds(NSMutableArray array)
    {
        WillChangeValue("historyItemModelArray");
        // The passed array itself becomes the store, so later changes made to it directly bypass
        // these notifications.
        results = array;
        DidChangeValue("historyItemModelArray");
    }
    #endregion
    public CacheItem OriginalItem { get; set; }

    public HistoryItemController ParentTilesController { get; set; }
    public HistoryItemTableController ParentTableController { get; set; }

    [Export("IsPlaylist")]
    public bool IsPlaylist
    {
        get
        {
            return OriginalItem != null && OriginalItem.ItemType == ClipboardItemType.Playlist;
        }
    }

    [Export("IsChannel")]
    public bool IsChannel
    {
        get
        {
            return OriginalItem != null && OriginalItem.ItemType == ClipboardItemType.Channel;
        }
    }

    [Export("IsVideo")]
    public bool IsVideo
    {
        get
        {
            // A missing OriginalItem counts as a video, while IsPlaylist and IsChannel are both
            // false in that case.
            return OriginalItem == null || (OriginalItem != null && OriginalItem.ItemType == ClipboardItemType.Video);
        }
    }

    [Export("Title")]
    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            WillChangeValue("Title");
            title = value;
            DidChangeValue("Title");
        }
    }

    [Export("Url")]
    public string Url
    {
        get
        {
            return url;
        }
        set
        {
            WillChangeValue("Url");
            url = value;
            DidChangeValue("Url");
        }
    }

    [Export("Icon")]
    public NSImage Icon
    {
        get
        {
            // A cached image is returned first. Otherwise a null or empty URL gives null and
            // fetches nothing, and any other URL is fetched once through Helper.GetImageFromUrl
            // and kept.
            if (siteIcon != null)
            {
                return siteIcon;
            }

            if (string.IsNullOrEmpty(siteIconUrl))
            {
                return null;
            }

            siteIcon = Helper.GetImageFromUrl(siteIconUrl);
            return siteIcon;
        }
    }

    [Export("SiteIconUrl")]
    public string SiteIconUrl
    {
        get
        {
            return siteIconUrl;
        }
        set
        {
            WillChangeValue("SiteIconUrl");
            // Icon is announced too because its value is read from this URL.
            WillChangeValue("Icon");
            siteIconUrl = value;
            DidChangeValue("SiteIconUrl");
            DidChangeValue("Icon");
        }
    }

    [Export("Duration")]
    public int Duration
    {
        get
        {
            return duration;
        }
        set
        {
            WillChangeValue("Duration");
            // DurationFormatted is derived from duration unless set explicitly, so it is announced
            // along with Duration.
            WillChangeValue("DurationFormatted");
            duration = value;
            DidChangeValue("Duration");
            DidChangeValue("DurationFormatted");
            // The null-conditional call does nothing for entries with no tile controller.
            ParentTilesController?.SetDurationSize();
        }
    }

    [Export("DurationFormatted")]
    public string DurationFormatted
    {
        get
        {
            // A non-empty string set explicitly takes priority. Null or empty falls back to
            // Converters.ConvertDuration on the stored duration, so setting it to an empty string
            // brings back the computed text.
            if (!string.IsNullOrEmpty(durationFormatted))
            {
                return durationFormatted;
            }

            return Converters.ConvertDuration(duration);
        }
        set
        {
            WillChangeValue("DurationFormatted");
            durationFormatted = value;
            DidChangeValue("DurationFormatted");
            ParentTilesController?.SetDurationSize();
        }
    }

    [Export("ThumbnailUrl")]
    public string ThumbnailUrl
    {
        get
        {
            return thumbnailUrl;
        }
        set
        {
            WillChangeValue("ThumbnailUrl");
            WillChangeValue("Thumbnail");
            thumbnailUrl = value;
            DidChangeValue("ThumbnailUrl");
            DidChangeValue("Thumbnail");
        }
    }

    public NSImage BlurredThumbnail
    {
        get
        {
            // The value is built from Thumbnail, so reading it may trigger the thumbnail fetch
            // first. A null thumbnail gives null and nothing is cached. It is not exported, so
            // bindings cannot observe it.
            if (Thumbnail == null)
            {
                return null;
            }

            if (blurredThumbnail != null)
            {
                return blurredThumbnail;
            }

            blurredThumbnail = Helper.GetImageBlurred(Thumbnail);
            return blurredThumbnail;
        }
    }

    [Export("Thumbnail")]
    public NSImage Thumbnail
    {
        get
        {
            if (thumbnailImage != null)
            {
                return thumbnailImage;
            }

            if (string.IsNullOrEmpty(thumbnailUrl))
            {
                return null;
            }

            // Fetched at most once per cached image. A later read returns the stored image even
            // after ThumbnailUrl changes, unless Thumbnail is set.
            thumbnailImage = Helper.GetImageFromUrl(thumbnailUrl);
            return thumbnailImage;
        }
        set
        {
            WillChangeValue("Thumbnail");
            thumbnailImage = value;
            DidChangeValue("Thumbnail");
        }
    }

    [Export("LastViewed")]
    public string LastViewed
    {
        get
        {
            return lastViewed;
        }
        set
        {
            WillChangeValue("LastViewed");
            WillChangeValue("LastViewedFormatted");
            lastViewed = value;
            DidChangeValue("LastViewed");
            DidChangeValue("LastViewedFormatted");
        }
    }

    [Export("FirstViewedFormatted")]
    public string FirstViewedFormatted
    {
        get
        {
            // Joins the localized label, a colon and the raw value. With a null FirstViewed the
            // result is the label followed by ": ".
            return LocExtension.GetString("FirstViewed") + ": " + FirstViewed;
        }
    }

    [Export("LastViewedFormatted")]
    public string LastViewedFormatted
    {
        get
        {
            return LocExtension.GetString("LastViewed") + ": " + LastViewed;
        }
    }

    [Export("Visited")]
    public string Visited
    {
        get
        {
            // Same format as LastViewedFormatted, but with the Visited label.
            return LocExtension.GetString("Visited") + ": " + LastViewed;
        }
    }

    [Export("FirstViewed")]
    public string FirstViewed
    {
        get
        {
            return firstViewed;
        }
        set
        {
            WillChangeValue("FirstViewed");
            WillChangeValue("FirstViewedFormatted");
            firstViewed = value;
            DidChangeValue("FirstViewed");
            DidChangeValue("FirstViewedFormatted");
        }
    }
}
