/*
 * Feeds the playlist collection view from Data as a single section, one tile per
 * PlaylistVideoModel, and registers itself as the view's data source when constructed. GetItem
 * makes a tile with identifier PlaylistVideo and assigns the model, which starts that tile's URL
 * lookup. It then links the model back to the tile through Controller.
 */
namespace VD.Mac.CollectionViews.Playlists
{
    using AppKit;
    using Foundation;
    using System;
    using System.Collections.Generic;

    public class PlaylistVideoDataSource : NSCollectionViewDataSource
    {
        #region Public Properties

        public NSCollectionView ParentCollectionView { get; private set; }

        public List<PlaylistVideoModel> Data { get; set; } = new List<PlaylistVideoModel>();

        #endregion Public Properties

        #region Public Methods

        public PlaylistVideoDataSource(NSCollectionView parent)
        {
            this.ParentCollectionView = parent;
            parent.DataSource = this;
        }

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
            PlaylistVideoController newItem = collectionView.MakeItem("PlaylistVideo", indexPath) as PlaylistVideoController;

            newItem.Video = Data[(int)indexPath.Item];
            newItem.Video.Controller = newItem;

            // Assigning IsPlaying its own value runs its setter again now that Controller points
            // at this tile.
            newItem.Video.IsPlaying = newItem.Video.IsPlaying;

            return newItem;
        }

        #endregion Public Methods
    }
}
