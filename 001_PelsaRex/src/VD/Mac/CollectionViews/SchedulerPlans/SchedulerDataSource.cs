/*
 * Feeds the scheduler-plan collection view from the Data list as a single section, one tile per
 * SchedulerModel in list order. The constructor registers the instance as the view's data source.
 * GetItem asks for an item with identifier SchedulerItem, which must be a SchedulerController, and
 * gives it the model at the same index.
 */
namespace VD.Mac.CollectionViews.SchedulerPlans
{
    using AppKit;
    using Foundation;
    using System;
    using System.Collections.Generic;

    public class SchedulerDataSource : NSCollectionViewDataSource
    {
        #region Public Properties

        public NSCollectionView ParentCollectionView { get; set; }

        public List<SchedulerModel> Data { get; set; } = new List<SchedulerModel>();

        #endregion Public Properties

        #region Public Constructors

        public SchedulerDataSource(NSCollectionView parent)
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
            SchedulerController newItem = (SchedulerController)collectionView.MakeItem("SchedulerItem", indexPath);

            newItem.SchedulerItem = this.Data[(int)indexPath.Item];

            return newItem;
        }

        #endregion Public Methods
    }
}
