/*
 * Feeds the custom-profile collection view from the Data list as a single section, with one tile
 * per model in list order. The constructor registers the instance as the view's data source, so
 * creating it is enough to wire it up. GetItem asks the view for an item with identifier
 * ProfileItem, which must be a CustomProfileController, and hands it the model at the same index.
 */
namespace VD.Mac.CollectionViews.CustomProfiles
{
    using AppKit;
    using Foundation;
    using System;
    using System.Collections.Generic;

    public class CustomProfileDataSource : NSCollectionViewDataSource
    {
        #region Public Properties

        public NSCollectionView ParentCollectionView { get; set; }

        public List<CustomProfileModel> Data { get; set; } = new List<CustomProfileModel>();

        #endregion Public Properties

        #region Public Constructors

        public CustomProfileDataSource(NSCollectionView parent)
        {
            this.ParentCollectionView = parent;
            parent.DataSource = this;
        }

        #endregion Public Constructors

        #region Public Methods

        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return 1;
        }

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return this.Data.Count;
        }

        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            CustomProfileController newItem = (CustomProfileController)collectionView.MakeItem("ProfileItem", indexPath);

            newItem.ProfileItem = this.Data[(int)indexPath.Item];

            return newItem;
        }

        #endregion Public Methods
    }
}
