/*
 * Delegate for the playlist collection view that passes tile events to the
 * VDPlaylistPlayerController given at construction. ItemSelected fires when a resolved tile is
 * selected, and Download fires when a tile's Download button is pressed; both forward the
 * PlaylistVideoModel unchanged.
 */
namespace VD.Mac.CollectionViews.Playlists
{
    using AppKit;

    public class PlaylistVideoDelegate : NSCollectionViewDelegateFlowLayout
    {
        #region Public Properties

        public VDPlaylistPlayerController ParentViewController { get; set; }
        #endregion Public Properties

        #region Public Constructors

        public PlaylistVideoDelegate(VDPlaylistPlayerController parent)
        {
            this.ParentViewController = parent;
        }

        #endregion Public Constructors

        #region Public Methods

        public void ItemSelected(PlaylistVideoModel model)
        {
            this.ParentViewController.ItemSelected(model);
        }

        public void Download(PlaylistVideoModel model)
        {
            this.ParentViewController.Download(model);
        }

        #endregion Public Methods
    }
}
