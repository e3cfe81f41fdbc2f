/*
 * Passes a tag clicked in a TagController on to the owning VDSaveAsController; the call comes from
 * the item's mouse handler, not from a collection view selection callback.
 */
using AppKit;


namespace VD.Mac.CollectionViews.Tags
{
    public class TagsViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        public VDSaveAsController ParentViewController { get; set; }

        public TagsViewDelegate(VDSaveAsController controller)
        {
            ParentViewController = controller;
        }

        public void TagClicked(TagModel model)
        {
            ParentViewController.TagClicked(model);
        }
    }
}
