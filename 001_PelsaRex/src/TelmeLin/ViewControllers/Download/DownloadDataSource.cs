/*
 * Supplies the items for up to four download collection views from a single shared list of
 * DownloadModel. The constructor makes this object the data source of every view it is given, so
 * all of them show the same Data in one section. GetItem picks the item kind by the collection
 * view's Identifier. Tile and simple-list views get a DownloadItemController, and any other view
 * gets a DownloadItemTableController. Each item is linked back to its model so that the model can
 * reach the cell showing it.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;
using VD.Core.Models;
using TelmeLin.Common;
using VD.Mac.TableViews.Download;

namespace TelmeLin.ViewControllers.Download
{
	public class DownloadDataSource:NSCollectionViewDataSource
	{
		public List<DownloadModel> Data { get; set; } = new List<DownloadModel>();
		public NSCollectionView ParentCollectionView { get; set; }
		public NSCollectionView ParentCollectionViewTable { get; set; }
		public NSCollectionView ParentSimpleCollectionView { get; set; }
		public NSCollectionView ParentSimpleTableCollectionView { get; set; }

		/// <summary>
		/// Any view passed as null is skipped. A view that is given shares this instance, so a
		/// change to Data shows in all of them once they reload.
		/// </summary>
		public DownloadDataSource (NSCollectionView parent = null, NSCollectionView parentTable = null, NSCollectionView parentSimple = null, NSCollectionView parentSimpleTable = null)
		{
			ParentCollectionView = parent;
			ParentCollectionViewTable = parentTable;
			ParentSimpleCollectionView = parentSimple;
			ParentSimpleTableCollectionView = parentSimpleTable;

			if (parent != null)
				parent.DataSource = this;
			if (parentTable != null)
				parentTable.DataSource = this;
			if (parentSimple != null)
				parentSimple.DataSource = this;
			if (parentSimpleTable != null)
				parentSimpleTable.DataSource = this;
		}

		public override nint GetNumberOfSections (NSCollectionView collectionView)
		{
			return 1;
		}

		/// <summary>
		/// The section argument is ignored because GetNumberOfSections always reports one section,
		/// so indexPath.Item indexes Data directly.
		/// </summary>
		public override nint GetNumberofItems (NSCollectionView collectionView, nint section)
		{
			return Data.Count;
		}

		public override NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath)
		{
			//Always use same DownloadTask if it's not the media view list.
			if (collectionView.Identifier == "downloadListTiles" || collectionView.Identifier == "DownloadSimpleList") {
				// MakeItem may hand back a recycled item, so every per-model field below is set
				// again on each call.
				var item = collectionView.MakeItem(new NSString("DownloadTask"), indexPath) as DownloadItemController;
				
				item.Download = Data [(int)indexPath.Item];
				// The back-reference lets the model update this tile cell. The table branch sets
				// the separate TableController reference instead.
				item.Download.Controller = item;
				item.SetDurationSize ();
				//If a controller gets unselected inside collection view we have to reset fonts and buttons.
				if (!item.Selected) {
					item.ResetFontColor ();
				}

				// The thumbnail is rescaled only for downloads that have a conversion task and
				// whose conversion thumbnail is not yet resolved.
				if (item.Download.OriginalConversionTask != null && !item.Download.ThumbnailResolvedForConversion) {
					item.SetThumbnailScale ();
				}

				return item;
			} else {
				
				var item = collectionView.MakeItem(new NSString("DownloadTaskTable"), indexPath) as DownloadItemTableController;
				item.Download = Data [(int)indexPath.Item];
				item.Download.TableController = item;
				//If a controller gets unselected inside collection view we have to reset fonts and buttons.
				if (!item.Selected) {
					item.ResetFontColor ();
				}

				return item;
			}
		}
	}
}
