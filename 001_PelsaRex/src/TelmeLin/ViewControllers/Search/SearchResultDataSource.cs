/*
 * Supplies search results from one shared Data list to a tile collection view and, when one is
 * given, a table collection view. Both views show one section with an item per result. GetItem
 * picks the tile layout for the searchListTiles or clipsListTiles identifiers and the table layout
 * otherwise. It links the model back to the item displaying it and marks channel results by
 * whether a feed with the same page URL exists. Any exception while building an item is caught,
 * and the method then returns null.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using VD.Core.Localization;
using VD.Core.TalviNia;
using VD.Core.Feeds;
using VD.Core.Common;
using System.Linq;

namespace TelmeLin.ViewControllers.Search
{
	public class SearchResultDataSource : NSCollectionViewDataSource
	{
		public NSCollectionView ParentCollectionView { get; private set; }

		public NSCollectionView ParentTableCollectionView { get; private set; }

		public List<SearchResultModel> Data { get; set; } = new List<SearchResultModel>();

		public SearchResultDataSource(NSCollectionView parent, NSCollectionView parentTable = null)
		{
			ParentCollectionView = parent;
			ParentTableCollectionView = parentTable;
			parent.DataSource = this;
			// The table view is optional; when it is null, only the tile view is wired up.
			if (parentTable != null)
			    parentTable.DataSource = this;
		}

		public override nint GetNumberOfSections(NSCollectionView collectionView)
		{
			return 1;
		}

		public override nint GetNumberofItems (NSCollectionView collectionView, nint section)
		{
			return Data.Count;
		}

		public override NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath)
		{
			try 
			{
				if (collectionView.Identifier == "searchListTiles" || collectionView.Identifier == "clipsListTiles") 
				{
					var item = collectionView.MakeItem ("SearchResultItem", indexPath) as SearchItemController;
					item.Search = Data [(int)indexPath.Item];
					item.Search.ParentTilesController = item;
					// Only tile items get SetDurationSize; the table branch below skips it.
					item.SetDurationSize ();
					if (!item.Selected)
						item.ResetFontColor ();

					if (item.Search.IsChannel) 
					{
						var currentUrl = item.Search.PageUrl;
						// Channels are matched on PageUrl against each feed's OriginalUrl with
						// exact string equality.
						var existing = FeedsManager.Instance.FeedDescriptions.FirstOrDefault (f => f.OriginalUrl == currentUrl) != null;
						item.SetChannelAction (existing);
					}

					return item;
				}

				var itemTable = collectionView.MakeItem ("SearchResultTableItem", indexPath) as VD.Mac.TableViews.Search.SearchItemTableController;
				itemTable.Search = Data [(int)indexPath.Item];
				itemTable.Search.ParentTableController = itemTable;

				if (!itemTable.Selected)
					itemTable.ResetFontColor ();

				if (itemTable.Search.IsChannel) 
				{
					var currentUrl = itemTable.Search.PageUrl;
					var existing = FeedsManager.Instance.FeedDescriptions.FirstOrDefault (f => f.OriginalUrl == currentUrl) != null;
					itemTable.SetChannelAction (existing);
				}

				return itemTable;
			} 
			catch (Exception e)
			{
				var error = e.Message;
			}
			return null;
		}
	}
}
