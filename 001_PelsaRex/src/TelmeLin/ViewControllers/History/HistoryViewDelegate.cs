/*
 * Receives collection view callbacks and per-item button actions for the history tab and forwards
 * them to its VDHistoryTabLogic. Action methods go straight to download, play, follow or expand
 * calls. Selection callbacks copy the collection view's selection into the tab's
 * AllHistoryItemsSelected list and HistoryItemSelected. They map index paths to entries through
 * HistoryItemsDataSource.Data.
 */
using AppKit;
using Foundation;
using VD.Core.Clipboard;
using TelmeLin.TabControllers;

namespace TelmeLin.ViewControllers.History;
public class HistoryViewDelegate : NSCollectionViewDelegateFlowLayout
{
    public VDHistoryTabLogic ParentViewController { get; private set; }

    public HistoryViewDelegate(VDHistoryTabLogic parentViewController)
    {
        ParentViewController = parentViewController;
    }

    public void ItemDoubleClicked(HistoryItemModel item)
    {
        // Entries whose OriginalItem has any type other than Video are expanded as groups. Videos
        // and entries with no OriginalItem are downloaded, which matches IsVideo.
        if (item.OriginalItem != null && item.OriginalItem.ItemType != ClipboardItemType.Video)
        {
            ParentViewController.ExpandGroup(item, false);
        }
        else
        {
            ParentViewController.DownloadItem(item);
        }
    }

    public void DownloadItemClicked(HistoryItemModel item)
    {
        ParentViewController.DownloadItem(item);
    }

    public void FlashDownloadItemClicked(HistoryItemModel item)
    {
        ParentViewController.FlashDownloadItem(item);
    }

    public void PlayItemClicked(HistoryItemModel item)
    {
        ParentViewController.PlayVideo(item);
    }

    public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
    {
        var indexArray = indexPaths.ToArray<NSIndexPath>();
        // The first index path taken from the set becomes the current item. The rest are only
        // added to the full selection list.
        var calculatedIndex = (int)indexArray[0].Item;
        ParentViewController.HistoryItemSelected = ParentViewController.HistoryItemsDataSource.Data[calculatedIndex];

        foreach (var indexPath in indexArray)
        {
            var historyItem = ParentViewController.HistoryItemsDataSource.Data[(int)indexPath.Item];

            // The Contains check keeps the list free of duplicates when an already selected item
            // is reported again.
            if (!ParentViewController.AllHistoryItemsSelected.Contains(historyItem))
            {
                ParentViewController.AllHistoryItemsSelected.Add(historyItem);
            }
        }
    }

    public void FollowClicked(HistoryItemModel item)
    {
        ParentViewController.FollowGroup(item);
    }

    public void UnfollowClicked(HistoryItemModel item)
    {
        ParentViewController.UnfollowGroup(item);
    }

    public void SetManualSelection(HistoryItemModel item)
    {
        ParentViewController.HistoryItemSelected = item;
        // When the item is already part of the selection, only the current item changes. Otherwise
        // all selection in the list, tiles and table is dropped, so the item becomes the sole
        // selected entry.
        if (!ParentViewController.AllHistoryItemsSelected.Contains(item))
        {
            ParentViewController.AllHistoryItemsSelected.Clear();
            ParentViewController.HistoryList.DeselectAll(this);
            ParentViewController.DeselectAllInTiles();
            ParentViewController.DeselectAllInTable();
            ParentViewController.AllHistoryItemsSelected.Add(item);
            ParentViewController.HistoryItemSelected = item;
        }
    }

    public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
    {
        foreach (var indexPath in indexPaths.ToArray<NSIndexPath>())
        {
            var historyItem = ParentViewController.HistoryItemsDataSource.Data[(int)indexPath.Item];

            if (ParentViewController.AllHistoryItemsSelected.Contains(historyItem))
            {
                ParentViewController.AllHistoryItemsSelected.Remove(historyItem);
            }
        }

        // The current item is cleared only once nothing stays selected. Deselecting one of several
        // items leaves it unchanged, even when it was the one deselected.
        if (ParentViewController.AllHistoryItemsSelected.Count == 0)
        {
            ParentViewController.HistoryItemSelected = null;
        }
    }
}
