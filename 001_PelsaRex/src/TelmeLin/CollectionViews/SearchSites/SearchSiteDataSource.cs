/*
 * Supplies a one-section list of SearchSiteModel rows to an NSCollectionView and sets itself as
 * that view's data source when constructed. Each row is made from the "SearchSiteItem" identifier
 * and bound to its model. Its layer is then given a zebra stripe that depends on the index and on
 * dark mode.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

using TelmeLin.Common;

namespace TelmeLin.CollectionViews.SearchSites {
    public class SearchSiteDataSource : NSCollectionViewDataSource {
        public List<SearchSiteModel> Data { get; set; } = new List<SearchSiteModel> ();
        public NSCollectionView ParentCollectionView { get; set; }

        public SearchSiteDataSource (NSCollectionView parent) : base ()
        {
            ParentCollectionView = parent;
            // Assigning itself here means the caller does not set DataSource separately.
            ParentCollectionView.DataSource = this;
        }

        public override nint GetNumberOfSections (NSCollectionView collectionView)
        {
            return 1;
        }

        public override nint GetNumberofItems (NSCollectionView collectionView, nint section)
        {
            return Data.Count;
        }

        public override NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath)
        {
            // The as cast yields null if the registered item is not a SearchSiteController.
            var item = collectionView.MakeItem ("SearchSiteItem", indexPath) as SearchSiteController;
            var index = (int)indexPath.Item;
            item.Site = Data [index];
            // A backing layer must exist before Layer.BackgroundColor is set below.
            item.View.WantsLayer = true;
            item.View.Controller = item;
            // Indexes 0 and 2 are even and 1 is odd, so rows alternate. In light mode that is
            // white then 247 grey; in dark mode it is 40 grey then 50 grey.
            var isEven = index % 2 == 0;
            item.IsEvenInList = isEven;

            // The mode is read once per item at creation, so the colour stays fixed until the item
            // is made again.
            var isDark = Helper.IsViewInDarkMode(item.View);
            if (isEven) {
                item.View.Layer.BackgroundColor = isDark ? NSColor.FromRgb ((nfloat)(40 / 255.0), (nfloat)(40 / 255.0), (nfloat)(40 / 255.0)).CGColor : NSColor.White.CGColor;
            } else {
                item.View.Layer.BackgroundColor = isDark ? NSColor.FromRgb ((nfloat)(50 / 255.0), (nfloat)(50 / 255.0), (nfloat)(50 / 255.0)).CGColor : NSColor.FromRgb ((nfloat)(247 / 255.0), (nfloat)(247 / 255.0), (nfloat)(247 / 255.0)).CGColor;
            }

            return item;
        }
    }
}
