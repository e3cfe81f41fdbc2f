/*
 * Supplies a single-section collection view of tags from the Data list, making each item from the
 * "TagItem" identifier and assigning its TagModel, which makes the item paint its swatch. The
 * constructor registers the object as the view's data source; changing Data sends nothing to the
 * view.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;

namespace VD.Mac.CollectionViews.Tags
{
    public class TagsDataSource : NSCollectionViewDataSource
    {
        public NSCollectionView ParentCollectionView { get; set; }

        #region Computed Properties

        public List<TagModel> Data { get; set; } = new List<TagModel>();

        #endregion

        #region Constructors

        public TagsDataSource(NSCollectionView parent)
        {
            ParentCollectionView = parent;
            ParentCollectionView.DataSource = this;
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

            var item = collectionView.MakeItem("TagItem", indexPath);
            // A direct cast, so an item of any other class throws InvalidCastException here.
            var controller = (TagController)item;
            controller.Tag = Data[(Int32)indexPath.Item];
            return controller;
        }

        #endregion
    }
}
