/*
 * Supplies items for two collection views, a tile grid and a table-style list, from one shared
 * list of FeedModel entries. The constructor makes the same instance the data source of both
 * views, so both show the same Data in a single section. GetItem picks the item kind by the view's
 * identifier and binds the feed by its index. It then sets opacity and loading indicators from the
 * feed's group, disabled, loaded and loading flags.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using VD.Mac.TableViews.Feeds;

namespace TelmeLin.ViewControllers.Feeds;
public class FeedDataSource : NSCollectionViewDataSource
    {
        /// <summary>
        /// GetNumberofItems reports this list's count and GetItem indexes it by item position, so
        /// the views read it with no bounds check of their own.
        /// </summary>
        public List<FeedModel> Data { get; set; } = [];

        public NSCollectionView ParentCollectionView { get; set; }

        public NSCollectionView ParentCollectionViewTable { get; set; }

        public FeedDataSource(NSCollectionView parent, NSCollectionView parentTable)
        {
            ParentCollectionView = parent;
            ParentCollectionViewTable = parentTable;
            parent.DataSource = this;
            parentTable.DataSource = this;
        }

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
            // Only a view whose Identifier is exactly "feedsListTiles" gets tile items. Any other
            // view, including one with no identifier, gets the table item kind.
            if (collectionView.Identifier == "feedsListTiles")
            {
                var item = collectionView.MakeItem("FeedItem", indexPath) as FeedItemController;
                item.Feed = Data[(int)indexPath.Item];
                item.SetDurationSize();

                // Font colour is reset only for unselected items, so a selected item keeps its
                // selection styling.
                if (!item.Selected)
                {
                    item.ResetFontColor();
                }

                // Non-group feeds return early with full opacity and every loading element hidden.
                // Each value is set explicitly because MakeItem can return a recycled item that
                // still shows an earlier feed's state.
                if (!item.Feed.IsGroup)
                {
                    item.MainView.Layer.Opacity = 1.0f;
                    item.LoadingOverlay.Hidden = true;
                    item.LoadingProgress.Hidden = true;
                    item.LoadingText.Hidden = true;
                    return item;
                }

                // For groups, a disabled group is drawn at 0.4 opacity, and the overlay stays
                // visible until Loaded is true. For example, a group with Loading true and Loaded
                // false shows the overlay and a spinning progress indicator.
                item.MainView.Layer.Opacity = item.Feed.IsDisabled ? 0.4f : 1.0f;
                item.LoadingOverlay.Hidden = item.Feed.Loaded;

                if (item.Feed.Loading)
                {
                    item.LoadingProgress.Hidden = false;
                    item.LoadingProgress.StartAnimation(this);
                }
                else
                {
                    item.LoadingProgress.Hidden = true;
                    item.LoadingProgress.StopAnimation(this);
                }
                return item;
            }
            else
            {
                var item = collectionView.MakeItem("FeedItemTable", indexPath) as FeedItemTableController;
                item.Feed = Data[(int)indexPath.Item];

                if (!item.Selected)
                {
                    item.ResetFontColor();
                }

                if (!item.Feed.IsGroup)
                {
                    item.MainView.Layer.Opacity = 1.0f;
                    item.LoadingOverlay.Hidden = true;
                    item.LoadingProgress.Hidden = true;
                    item.LoadingText.Hidden = true;
                    return item;
                }

                item.MainView.Layer.Opacity = item.Feed.IsDisabled ? 0.4f : 1.0f;
                item.LoadingOverlay.Hidden = item.Feed.Loaded;

                // Same loading handling as the tile branch, plus ToggleTitle, which gets true
                // while loading and false otherwise.
                if (item.Feed.Loading)
                {
                    item.LoadingProgress.Hidden = false;
                    item.LoadingProgress.StartAnimation(this);
                    item.ToggleTitle(true);
                }
                else
                {
                    item.LoadingProgress.Hidden = true;
                    item.LoadingProgress.StopAnimation(this);
                    item.ToggleTitle(false);
                }
                    return item;
            }
        }
    }
