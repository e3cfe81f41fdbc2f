/*
 * Connects collection-view selection and item-controller events to VDConvertTabLogic. It keeps
 * AllFilesSelected and FileSelected in step with the selected index paths and repaints the
 * affected FileItemController tiles. Index paths are mapped into FileItemsDataSource.Data by their
 * Item, so the data order must match the order in the collection. The remaining methods pass calls
 * straight through to the parent.
 */
using System;
using System.Linq;

using AppKit;
using Foundation;

using TelmeLin.TabControllers;

namespace TelmeLin.ViewControllers.Convert
{
	public class FileViewDelegate : NSCollectionViewDelegateFlowLayout
	{
		public VDConvertTabLogic ParentViewController { get; set; }

		public FileViewDelegate(VDConvertTabLogic parentViewController)
		{
			ParentViewController = parentViewController;
		}

		public void ItemDoubleClicked(FileItemModel item)
		{
			ParentViewController.FileItemDoubleClicked(item);
		}

		public void ConvertItemClicked(FileItemModel item)
		{
			ParentViewController.ConvertItem(item);
		}

		public void FlashConvertItemClicked(FileItemModel item)
		{
			ParentViewController.FlashConvertItem(item);
		}

		public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
		{
			var selectedIndexes = indexPaths.ToArray<NSIndexPath>();
			// The first index path in the set's array becomes FileSelected. This requires at least
			// one index path.
			var firstIndex = (int)selectedIndexes[0].Item ;
			ParentViewController.FileSelected = ParentViewController.FileItemsDataSource.Data[firstIndex];

			foreach(NSIndexPath index in selectedIndexes)
			{
				var fileItem = ParentViewController.FileItemsDataSource.Data[(int)index.Item];
				// The Contains check keeps AllFilesSelected free of duplicates when an item is
				// selected again.
				if (!ParentViewController.AllFilesSelected.Contains(fileItem))
					ParentViewController.AllFilesSelected.Add(fileItem);

				var item = ParentViewController.FilesList.ItemAtIndex(index.Item);
				var itemCtrl = item as FileItemController;
				// The as-cast skips items that are not FileItemController.
				if (itemCtrl != null)
				{
					itemCtrl.Selected = true;
				}
			}

			ParentViewController.TilesViewSelectionChanged();
		}

		public void SetManualSelection(FileItemModel item, bool ctrl = false)
		{
			// Without the modifier flag, the list, the collection selection, the tiles and the
			// table are all cleared, and this item becomes the only entry. With the flag, the list
			// is left as it is and only FileSelected changes.
			if (!ctrl)
			{
				ParentViewController.AllFilesSelected.Clear();
				ParentViewController.FilesList.DeselectAll(this);
				ParentViewController.DeselectAllInTiles();
				ParentViewController.DeselectAllInTable();
				ParentViewController.AllFilesSelected.Add(item);
			}

			ParentViewController.FileSelected = item;
		}

		public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
		{
			var selectedIndexes = indexPaths.ToArray<NSIndexPath>();
			foreach (NSIndexPath index in selectedIndexes)
			{
				var fileItem = ParentViewController.FileItemsDataSource.Data[(int)index.Item];
				if (ParentViewController.AllFilesSelected.Contains(fileItem))
					ParentViewController.AllFilesSelected.Remove(fileItem);

				var item = ParentViewController.FilesList.ItemAtIndex(index.Item);
				var itemCtrl = item as FileItemController;
				if (itemCtrl != null)
				{
					itemCtrl.Selected = false;
				}
			}

			// FileSelected is cleared only once nothing is selected. Otherwise it keeps its
			// earlier value, even if that item was just deselected.
			if (ParentViewController.AllFilesSelected.Count == 0)
			   ParentViewController.FileSelected = null;

			ParentViewController.TilesViewSelectionChanged();
		}
	}
}
