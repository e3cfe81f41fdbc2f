/*
 * Supplies history entries from one shared Data list to two collection views at once, a tile view
 * and a table view. The constructor makes this object the data source of both, and each view shows
 * a single section with one item per entry. GetItem chooses the tile or table layout by the view's
 * identifier and links the model back to the item that shows it. For channel entries, it also
 * tells the item whether a feed with the same URL already exists.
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

namespace TelmeLin.ViewControllers.History
{
	public class HistoryDataSource : NSCollectionViewDataSource
	{
		public NSCollectionView ParentCollectionView { get; private set; }

		public NSCollectionView ParentCollectionViewTable { get; private set; }

		public List<HistoryItemModel> Data { get; set; } = new List<HistoryItemModel>();

		public HistoryDataSource(NSCollectionView parent, NSCollectionView parentTable)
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

		public override nint GetNumberofItems (NSCollectionView collectionView, nint section)
		{
			return Data.Count;
		}

		public override NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath)
		{
			// Only the view with identifier historyListTiles gets tile items; any other
			// identifier, including the table view's, falls through to the table layout below.
			if (collectionView.Identifier == "historyListTiles") 
			{
				var item = collectionView.MakeItem ("HistoryItem", indexPath) as HistoryItemController;
				item.History = Data [(int)indexPath.Item];
				// The back-reference lets the model reach the tile item currently displaying it.
				item.History.ParentTilesController = item;
				item.SetDurationSize ();
				if (!item.Selected)
					item.ResetFontColor ();

				if (item.History.IsChannel) 
				{
					var currentUrl = item.History.Url;
					// A channel counts as already present when any feed description's OriginalUrl
					// equals the entry's Url exactly.
					var existing = FeedsManager.Instance.FeedDescriptions.FirstOrDefault (f => f.OriginalUrl == currentUrl) != null;
					item.SetChannelAction (existing);
				}
				return item;
			}

			var itemTable = collectionView.MakeItem ("HistoryTableItem", indexPath) as VD.Mac.TableViews.History.HistoryItemTableController;
			itemTable.History = Data [(int)indexPath.Item];
			itemTable.History.ParentTableController = itemTable;

			if (!itemTable.Selected)
				itemTable.ResetFontColor ();

			if (itemTable.History.IsChannel) 
			{
				var currentUrl = itemTable.History.Url;
				var existing = FeedsManager.Instance.FeedDescriptions.FirstOrDefault (f => f.OriginalUrl == currentUrl) != null;
				itemTable.SetChannelAction (existing);
			}
			return itemTable;
		}
	}
}
