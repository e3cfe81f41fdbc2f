/*
 * Handles selection and item actions for the search result collection views by forwarding them to
 * the owning search tab logic. Click and button handlers route a result to play, expand, download,
 * flash download, follow or unfollow, choosing by the result's playlist and channel flags.
 * Selection callbacks keep the tab's SearchResultSelected and AllSearchResultsSelected in step
 * with the views, with indexes resolved against the tab's SearchDatasource.Data.
 */
using AppKit;
using Foundation;
using TelmeLin.ViewControllers.Search;
using System.Linq;
using System.Collections.Generic;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.TalviNia;
using VD.Core.Common;
using System;
using TelmeLin.TabControllers;

namespace TelmeLin.ViewControllers.Search
{
	public class SearchViewDelegate : NSCollectionViewDelegateFlowLayout
	{
		public TelmeLin.TabControllers.VDSearchTabLogic ParentViewController { get; private set; }

		public SearchViewDelegate (TelmeLin.TabControllers.VDSearchTabLogic parentViewController) : base()
		{
			ParentViewController = parentViewController;
		}

		public void PlayPlaylist(SearchResultModel item)
		{
			ParentViewController.PlayPlaylist (item);
		}

		public void ItemDoubleClicked(SearchResultModel item)
		{
			// Groups are expanded rather than played, so a playlist or channel never reaches
			// PlayVideo.
			if (item.IsGroup) 
			{
				ParentViewController.ExpandGroup (item, false, false);
				return;
			}

			ParentViewController.PlayVideo (item);
		}

		public void DownloadItemClicked(SearchResultModel item)
		{
			ParentViewController.DownloadSingleItem (item);
		}

		public void FlashDownloadItemClicked(SearchResultModel item)
		{
			// Playlists take the group path, plain videos get a single-item flash download, and
			// channels match neither branch, so nothing happens for them.
			if (item.IsPlaylist) 
			{
				ParentViewController.FlashDownloadSingleGroup (item);
				return;
			}

			if (!item.IsGroup)
				ParentViewController.FlashDownloadSingleItem (item);
		}

		public void DownloadGroupClicked(SearchResultModel item)
		{
			ParentViewController.DownloadSingleItem (item);
		}

		public void FollowGroupClicked(SearchResultModel item)
		{
			ParentViewController.FollowGroup (item);
		}

		public void UnfollowGroupClicked(SearchResultModel item)
		{
			ParentViewController.UnfollowGroup (item);
		}

		public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
		{
			var path = indexPaths.ToArray<NSIndexPath> ();
			// The first index path in the array taken from the set becomes the focused result, and
			// every selected result is then added to the running selection without duplicates.
			var item = (int)path [0].Item;
			ParentViewController.SearchResultSelected = ParentViewController.SearchDatasource.Data [item];

			foreach (var p in path)
			{
				var result = ParentViewController.SearchDatasource.Data [(int)p.Item];

				if(!ParentViewController.AllSearchResultsSelected.Contains(result))
					ParentViewController.AllSearchResultsSelected.Add (result);
			}
		}

		public void SetManualSelection(SearchResultModel item)
		{
			// set this as selected item if not selected previously
			ParentViewController.SearchResultSelected = item;
			// An item already in the selection keeps the current multi-selection intact; otherwise
			// every view is cleared and this item becomes the only selected result.
			if (!ParentViewController.AllSearchResultsSelected.Contains (item)) {
				ParentViewController.AllSearchResultsSelected.Clear ();
				ParentViewController.SearchList.DeselectAll (this);
				ParentViewController.DeselectAllInTiles ();
				ParentViewController.DeselectAllInTable ();
				ParentViewController.AllSearchResultsSelected.Add (item);
				ParentViewController.SearchResultSelected = item;
			}
		}

		public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
		{
			foreach (var p in indexPaths.ToArray<NSIndexPath> ()) 
			{
				var result = ParentViewController.SearchDatasource.Data [(int)p.Item];
				if (ParentViewController.AllSearchResultsSelected.Contains (result))
					ParentViewController.AllSearchResultsSelected.Remove (result); 
			}

			// Once the last result is deselected, no focused result remains.
			if (ParentViewController.AllSearchResultsSelected.Count == 0)
				ParentViewController.SearchResultSelected = null;
		}
	}
}
