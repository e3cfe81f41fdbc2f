/*
 * Feeds log entries from its Data list into one collection view as a single section. The
 * constructor registers itself as that view's data source. GetItem creates a LogItem cell per
 * entry, hands it the model and applies the entry's striped or plain background.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace TelmeLin.ViewControllers.LogMessages
{
	public class LogDataSource : NSCollectionViewDataSource
	{
		public NSCollectionView ParentCollectionView { get; set; }

		public List<LogModel> Data { get; set; } = new List<LogModel>();

		public LogDataSource(NSCollectionView parent)
		{
			ParentCollectionView = parent;
			parent.DataSource = this;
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
			var item = collectionView.MakeItem ("LogItem", indexPath) as LogItemController;
			item.LogItem = Data [(int)indexPath.Item];

			item.SetAlternatingColor (item.LogItem.AlternatingBackground);
			return item;
		}
	}
}
