/*
 * Forwards user actions on feed items to the owning VDFeedsTabLogic and keeps that controller's
 * selection state in step with the collection view. Index paths from the view are mapped to models
 * through FeedsDataSource.Data. The chosen models are kept in two places: AllFeedsSelected holds
 * the full multi-selection, and FeedSelected holds the single current item. Double-clicking
 * expands a group (a playlist or channel) and plays any other item.
 */
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core;
using System;
using VD.Core.Models;
using TelmeLin.TabControllers;

namespace TelmeLin.ViewControllers.Feeds
{
	public class FeedViewDelegate : NSCollectionViewDelegateFlowLayout
	{
		public VDFeedsTabLogic ParentViewController { get; set; }

		public FeedViewDelegate (VDFeedsTabLogic parentViewController)
		{
			ParentViewController = parentViewController;
		}

		public void PlayPlaylist (FeedModel item)
		{
			ParentViewController.PlayItem (item);
		}

		public void ItemDoubleClicked (FeedModel item)
		{
			if (item.IsGroup) {
				ParentViewController.ExpandGroup (item);
			} else {
				ParentViewController.PlayItem (item);
			}
		}

		public void DownloadItemClicked (FeedModel item)
		{
			ParentViewController.DownloadSingleItem (item);
		}

		public void FlashDownloadItemClicked (FeedModel item)
		{
			ParentViewController.FlashDownloadSingleItem (item);
		}

		public void DownloadGroupClicked (FeedModel item)
		{
			ParentViewController.DownloadGroup (item);
		}

		public void FlashDownloadGroupClicked (FeedModel item)
		{
			ParentViewController.FlashDownloadGroup (item);
		}

		public override void ItemsSelected (NSCollectionView collectionView, NSSet indexPaths)
		{
			// Set FeedModel as selected
			NSIndexPath[] paths = indexPaths.ToArray<NSIndexPath>();
			// FeedSelected becomes the first path in the set's array order, which NSSet does not
			// fix. This line needs at least one index path.
			int lasIndexPath = (int)paths [0].Item;
			ParentViewController.FeedSelected = ParentViewController.FeedsDataSource.Data [lasIndexPath];
			foreach (NSIndexPath indexPath in paths) {
				FeedModel item = ParentViewController.FeedsDataSource.Data [(int)indexPath.Item];
				// The contains check keeps the selection list free of duplicates when a selected
				// item is reported again.
				if (!ParentViewController.AllFeedsSelected.Contains (item)) {
					ParentViewController.AllFeedsSelected.Add (item);
				}
			}
		}
		
		public override void ItemsDeselected (NSCollectionView collectionView, NSSet indexPaths)
		{
			NSIndexPath[] indexes = indexPaths.ToArray<NSIndexPath>();
			foreach (NSIndexPath indexPath in indexes) {
				FeedModel item = ParentViewController.FeedsDataSource.Data [(int)indexPath.Item];
				if (ParentViewController.AllFeedsSelected.Contains (item)) {
					ParentViewController.AllFeedsSelected.Remove (item);
				}
			}
			// FeedSelected is cleared only when nothing is left selected. While other items remain
			// selected, it is left unchanged.
			if(ParentViewController.AllFeedsSelected.Count == 0){
				ParentViewController.FeedSelected = null;
			}
		}

		//manually select one index path and remove all others
		public void SetManualSelection (FeedModel item)
		{
			
			ParentViewController.FeedSelected = item;
			// If the item is already in the selection, only FeedSelected moves, and the
			// multi-selection is kept. Otherwise the list, the feed list and the tile and table
			// views are all cleared, and the item becomes the only selection.
			if (!ParentViewController.AllFeedsSelected.Contains (item)) {
				// clear all local selections
				ParentViewController.AllFeedsSelected.Clear ();
				// clear all selections in GUI
				this.ParentViewController.FeedsList.DeselectAll (this);
				ParentViewController.DeselectAllInTiles ();
				ParentViewController.DeselectAllInTable ();
				// set manual selection
				ParentViewController.AllFeedsSelected.Add (item);
				ParentViewController.FeedSelected = item;
			}
		}
	}
}
