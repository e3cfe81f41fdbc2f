/*
 * Delegate for the log-message collection view. It keeps the LogList controller and passes a
 * double-clicked LogModel to its ShowItem; whatever detects the double click has to call
 * ItemDoubleClicked.
 */
namespace VD.Mac.CollectionViews.LogMessages
{
    using AppKit;
    using TelmeLin;
    using TelmeLin.ViewControllers.LogMessages;

    public class LogItemViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        #region Public Properties

        public LogList ParentViewController { get; set; }
        #endregion Public Properties

        #region Public Constructors

        public LogItemViewDelegate(LogList controller)
        {
            this.ParentViewController = controller;
        }

        #endregion Public Constructors

        #region Public Methods

        public void ItemDoubleClicked(LogModel logItem)
        {
            this.ParentViewController.ShowItem(logItem);
        }

        #endregion Public Methods
    }
}
