/*
 * Connects the scheduler-plan collection view to its SettingsSchedulerController and forwards
 * selection changes to it. A tile calls SetManualSelection on a plain click. The collection view
 * calls ItemsDeselected, which maps each deselected index path back to a model through the
 * controller's DataSource.Data.
 */
namespace VD.Mac.CollectionViews.SchedulerPlans
{
    using AppKit;
    using Foundation;

    public class SchedulerViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        #region Public Constructors
        public SchedulerViewDelegate(SettingsSchedulerController controller)
        {
            this.ParentViewController = controller;
        }
        #endregion Public Constructors

        #region Public Properties

        public SettingsSchedulerController ParentViewController { get; set; }
        #endregion Public Properties

        #region Public Methods

        public void SetManualSelection(SchedulerModel scheduler)
        {
            this.ParentViewController.SchedulerSelected(scheduler);
        }

        public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
            NSIndexPath[] deselectedPaths = indexPaths.ToArray<NSIndexPath>();

            foreach (var selectionToRemove in deselectedPaths)
            {
                // There is only one section, so Item indexes Data directly; for example, a path
                // with item 0 deselects Data[0].
                SchedulerModel itemToRemove = this.ParentViewController.DataSource.Data[(int)selectionToRemove.Item];

                this.ParentViewController.SchedulerDeselected(itemToRemove);
            }
        }

        #endregion Public Methods
    }
}
