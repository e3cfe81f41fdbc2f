/*
 * Turns a selection in the folder collection view into a FolderSelected call on the owning
 * VDSaveAsController, passing the model found at the selected index.
 */
using AppKit;
using Foundation;

namespace VD.Mac.CollectionViews.FinderFolders
{
    public class FinderFolderDelegate : NSCollectionViewDelegateFlowLayout
    {
        public VDSaveAsController ParentViewController { get; private set; }

        public FinderFolderDelegate(VDSaveAsController parentController)
        {
            ParentViewController = parentController;
        }

        public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
        {
            // Only the first index path in the set is used. The model is read from the data
            // source's Data, so the view's DataSource must be a FinderFolderDataSource.
            int x = (int)indexPaths.ToArray<NSIndexPath>()[0].Item;
            FinderFolderModel folder = ((collectionView.DataSource as FinderFolderDataSource).Data[x]);
            ParentViewController.FolderSelected(collectionView, folder);
        }
    }   
}
