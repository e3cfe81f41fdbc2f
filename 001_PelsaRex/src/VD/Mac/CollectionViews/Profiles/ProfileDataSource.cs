/*
 * Feeds the profile-group collection view from the Data list as a single section, one tile per
 * ProfileModel in list order. The constructor registers the instance as the view's data source.
 * GetItem asks for an item with identifier ProfileItem, which must be a ProfileController, and
 * gives it the model at the same index, since Item indexes Data directly.
 */
namespace VD.Mac.CollectionViews.Profiles
{
    using AppKit;
    using Foundation;
    using System;
    using System.Collections.Generic;

    public class ProfileDataSource : NSCollectionViewDataSource
    {
        #region Public Properties

        public NSCollectionView ParentCollectionView { get; set; }

        public List<ProfileModel> Data { get; set; } = new List<ProfileModel>();

        #endregion Public Properties

        #region Public Constructors

        public ProfileDataSource(NSCollectionView parent)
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
            ProfileController newItem = (ProfileController)collectionView.MakeItem("ProfileItem", indexPath);

            newItem.ProfileItem = this.Data[(int)indexPath.Item];

            return newItem;
        }

        #endregion Public Methods
    }
}
