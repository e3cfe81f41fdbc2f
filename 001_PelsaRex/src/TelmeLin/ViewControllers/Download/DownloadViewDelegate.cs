/*
 * Keeps the download tab's selection state in step with its collection views and forwards play,
 * expand and remove actions to the tab logic. On selection and deselection, the view's identifier
 * decides whether index paths map into the simple list's data source or the main one. The
 * resulting models are added to or removed from the shared AllDownloadsSelected list without
 * duplicates. DownloadSelected holds an item from the latest selection and is cleared once nothing
 * remains selected.
 */
using AppKit;
using Foundation;
using System.Linq;
using TelmeLin.TabControllers;
using System.Diagnostics;

namespace TelmeLin.ViewControllers.Download
{
    /// <summary>
    /// CollectionView delegate --> reaction on selection change
    /// </summary>
    public class DownloadViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        #region Constructors

        public DownloadViewDelegate(VDDownloadTabLogic parentViewController)
        {
            DownloadTabLogic = parentViewController;
        }

        #endregion

        #region Properties

        public VDDownloadTabLogic DownloadTabLogic { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the model's target file with the default application; a model without any task
        /// yields an empty path.
        /// </summary>
        public void PlayItem(DownloadModel model)
        {
            TelmeLin.Common.Helper.OpenWithDefaultApplication(model.SpecifiedTargetFile);
        }

        public void ExpandItem(DownloadModel model)
        {
            DownloadTabLogic.ExpandGroup(model);
        }

        /// <summary>
        /// Nothing is removed unless the user confirms; deleteFile is passed through unchanged.
        /// </summary>
        public void RemoveItem(DownloadModel model, bool deleteFile = false)
        {
            if (!DownloadTabLogic.ConfirmRemoval())
                return;

            DownloadTabLogic.RemoveTask(model, deleteFile);
        }

        public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
        {
            NSIndexPath[] items = indexPaths.ToArray<NSIndexPath>();

            // Reading items[0] requires at least one index path in the set.
            int index = (int)items[0].Item;

            // Any view other than the simple list reads from the main data source, and each index
            // is a position in that source's Data list.
            if (collectionView.Identifier != "DownloadSimpleList")
            {
                DownloadTabLogic.DownloadSelected = DownloadTabLogic.DownloadDatasource.Data[index];
                foreach (var item in items)
                {
                    var recent = DownloadTabLogic.DownloadDatasource.Data[(int)item.Item];
                    if (!DownloadTabLogic.AllDownloadsSelected.Contains(recent))
                    {
                        DownloadTabLogic.AllDownloadsSelected.Add(recent);
                    }
                }
            }
            else
            {
                DownloadTabLogic.DownloadSelected = DownloadTabLogic.SimpleDownloadDatasource.Data[index];
                foreach (var item in items)
                {
                    var recent = DownloadTabLogic.SimpleDownloadDatasource.Data[(int)item.Item];
                    if (!DownloadTabLogic.AllDownloadsSelected.Contains(recent))
                    {
                        DownloadTabLogic.AllDownloadsSelected.Add(recent);
                    }
                }
            }
        }

        /// <summary>
        /// An item that is already selected only becomes the primary selection. Any other item
        /// clears the selection in every list, tile set and table first, then becomes the sole
        /// selected item.
        /// </summary>
        public void SetManualSelection(DownloadModel item)
        {
            DownloadTabLogic.DownloadSelected = item;
            if (!DownloadTabLogic.AllDownloadsSelected.Contains(item))
            {
                DownloadTabLogic.AllDownloadsSelected.Clear();

                DownloadTabLogic.DownloadList.DeselectAll(this);
                DownloadTabLogic.SimpleDownloadList.DeselectAll(this);
                DownloadTabLogic.DeselectAllInTiles();
                DownloadTabLogic.DeselectAllInTable();
                DownloadTabLogic.DeselectAllInSimple();

                DownloadTabLogic.AllDownloadsSelected.Add(item);
                DownloadTabLogic.DownloadSelected = item;
            }
        }

        public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
            NSIndexPath[] items = indexPaths.ToArray<NSIndexPath>();

            if (collectionView.Identifier != "DownloadSimpleList")
            {
                foreach (var item in items)
                {
                    var recent = DownloadTabLogic.DownloadDatasource.Data[(int)item.Item];
                    if (DownloadTabLogic.AllDownloadsSelected.Contains(recent))
                    {
                        DownloadTabLogic.AllDownloadsSelected.Remove(recent);
                    }
                }
            }
            else
            {
                foreach (var item in items)
                {
                    var recent = DownloadTabLogic.SimpleDownloadDatasource.Data[(int)item.Item];
                    if (DownloadTabLogic.AllDownloadsSelected.Contains(recent))
                    {
                        DownloadTabLogic.AllDownloadsSelected.Remove(recent);
                    }
                }
            }

            // The primary selection is cleared only when nothing is left selected; otherwise it
            // keeps its value, even if that item was just deselected.
            if (DownloadTabLogic.AllDownloadsSelected.Count == 0)
            {
                DownloadTabLogic.DownloadSelected = null;
            }
        }

        #endregion
    }
}
