/*
 * Feeds a single-section collection view of folders from the Data list. Each item is made from the
 * "FinderFolderItem" prototype, bound to its model and sized to the collection view's width.
 * Changing Data sends nothing to the collection view, and nothing here reloads it.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;

namespace VD.Mac.CollectionViews.FinderFolders
{
    public class FinderFolderDataSource : NSCollectionViewDataSource
    {
        #region Computed Properties

        public NSCollectionView ParentCollectionView { get; private set; }

        public List<FinderFolderModel> Data { get; set; } = new List<FinderFolderModel>();

        #endregion

        #region Constructors

        public FinderFolderDataSource(NSCollectionView parent)
        {
            ParentCollectionView = parent;
            // Registers itself, so creating the object is enough to attach it.
            parent.DataSource = this;
        }

        #endregion

        #region Overrides

        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return 1;
        }

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return Data.Count;
        }

        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            FinderFolderItemController item = collectionView.MakeItem("FinderFolderItem", indexPath) as FinderFolderItemController;
            item.Folder = Data[(Int32)indexPath.Item];
            item.Resize(collectionView.Frame.Width);
            // A selected item keeps its white selection text; only unselected items get the color
            // that depends on appearance.
            if (!item.Selected)
                item.ResetFontColor();
            return item;
        }

        #endregion
    }
}
