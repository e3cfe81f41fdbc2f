/*
 * Forwards clicks and selection changes from the clipboard collection view to the
 * VDClipboardTabLogic that owns it. Item actions such as play, follow and download go straight to
 * the matching logic method. Double-click and flash download first pick a path from the item's
 * kind. Selection events keep the logic's AllClipsSelected list and ClipSelected field in step
 * with the view. Each event looks up an item in ClipsDatasource.Data by the index path's Item, so
 * the view's order and the data order must match.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

using TelmeLin.ViewControllers.Search;
using TelmeLin.Common;
using TelmeLin.TabControllers;

namespace TelmeLin.CollectionViews.Clipboard {
    public class ClipboardViewDelegate : NSCollectionViewDelegateFlowLayout {
        public VDClipboardTabLogic ParentViewController { get; set; }

        public ClipboardViewDelegate (VDClipboardTabLogic parentViewController)
        {
            ParentViewController = parentViewController;
        }

        public void PlayPlaylist (SearchResultModel item)
        {
            ParentViewController.PlayPlaylist (item);
        }

        public void ItemDoubleClicked (SearchResultModel item)
        {
            // A group is expanded rather than played, and the method returns before PlayVideo.
            if (item.IsGroup) {
                ParentViewController.ExpandGroup (item, false);
                return;
            }
            ParentViewController.PlayVideo (item);
        }

        public void FollowGroup (SearchResultModel item)
        {
            ParentViewController.FollowGroup (item);
        }

        public void UnfollowGroup (SearchResultModel item)
        {
            ParentViewController.UnfollowGroup (item);
        }

        public void DownloadItemClicked (SearchResultModel item)
        {
            ParentViewController.DownloadSingleItem (item);
        }

        public void FlashDownloadItemClicked (SearchResultModel item)
        {
            // A playlist gets a group flash download and any other non-group item a single one. A
            // group that is not a playlist matches neither branch and nothing happens.
            if (item.IsPlaylist) {
                ParentViewController.FlashDownloadSingleGroup (item);
            } else if (!item.IsGroup) {
                ParentViewController.FlashDownloadSingleItem (item);
            }
        }

        public void DownloadGroupClicked (SearchResultModel item)
        {
            ParentViewController.DownloadSingleItem (item);
        }

        public void FollowGroupClicked (SearchResultModel item)
        {
            ParentViewController.FollowGroup (item);
        }

        public override void ItemsSelected (NSCollectionView collectionView, NSSet indexPaths)
        {
            var indexes = indexPaths.ToArray<NSIndexPath> ();
            // ClipSelected becomes the item at the first index path the set yields. Only Item is
            // read, so the section is ignored.
            var firstIndex = (int)indexes [0].Item;
            ParentViewController.ClipSelected = ParentViewController.ClipsDatasource.Data [firstIndex];
            foreach (var path in indexes) {
                var type = ParentViewController.ClipsDatasource.Data [(int)path.Item];
                // The Contains check keeps AllClipsSelected free of duplicates when an already
                // tracked item is reported again.
                if (!ParentViewController.AllClipsSelected.Contains (type)) {
                    ParentViewController.AllClipsSelected.Add (type);
                }
            }
        }

        public void SetManualSelection (SearchResultModel item)
        {
            ParentViewController.ClipSelected = item;
            // If the item is already selected, only ClipSelected moves, so a multi-selection
            // survives a click on one of its members. Otherwise the list, tile and table
            // selections are all cleared and the item becomes the only selected clip.
            if (!ParentViewController.AllClipsSelected.Contains (item)) {
                ParentViewController.AllClipsSelected.Clear ();
                ParentViewController.ClipsList.DeselectAll (this);
                ParentViewController.DeselectAllInTiles ();
                ParentViewController.DeselectAllInTable ();
                ParentViewController.AllClipsSelected.Add (item);
                ParentViewController.ClipSelected = item;
            }
        }

        public override void ItemsDeselected (NSCollectionView collectionView, NSSet indexPaths)
        {
            var indexes = indexPaths.ToArray<NSIndexPath> ();
            foreach (var path in indexes) {
                var type = ParentViewController.ClipsDatasource.Data [(int)path.Item];
                if (ParentViewController.AllClipsSelected.Contains (type)) {
                    ParentViewController.AllClipsSelected.Remove (type);
                }
            }
            // ClipSelected is cleared only once nothing is left selected. While other items
            // remain, it keeps its earlier value, even if that item was just removed.
            if (ParentViewController.AllClipsSelected.Count == 0) {
                ParentViewController.ClipSelected = null;
            }
        }

    }
}
