/*
 * Connects the custom-profile collection view to its SettingsProfilesController and forwards
 * selection changes to it. A tile calls SetManualSelection on a plain click. The collection view
 * calls ItemsDeselected, which maps each deselected index path back to a model through the
 * controller's DataSource.Data.
 */
namespace VD.Mac.CollectionViews.CustomProfiles
{
    using AppKit;
    using Foundation;

    public class CustomProfileViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        #region Public Constructors
        public CustomProfileViewDelegate(SettingsProfilesController controller)
        {
            this.ParentViewController = controller;
        }
        #endregion Public Constructors

        #region Public Properties

        public SettingsProfilesController ParentViewController { get; set; }
        #endregion Public Properties

        #region Public Methods

        public void SetManualSelection(CustomProfileModel profile)
        {
            this.ParentViewController.ProfileSelected(profile);
        }

        public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
            NSIndexPath[] deselectedPaths = indexPaths.ToArray<NSIndexPath>();

            foreach (var selectionToRemove in deselectedPaths)
            {
                // There is only one section, so Item indexes Data directly; for example, a path
                // with item 2 deselects Data[2].
                CustomProfileModel itemToRemove = this.ParentViewController.DataSource.Data[(int)selectionToRemove.Item];

                this.ParentViewController.ProfileDeselected(itemToRemove);
            }
        }
        #endregion Public Methods
    }
}
