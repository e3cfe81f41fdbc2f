/*
 * Supplies row counts to an AppKit table. The constructor stores the given table view and makes
 * itself that table's data source, and GetRowCount reports how many items the Data list holds.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using TelmeLin.ViewControllers.Convert;
using TelmeLin.Common;
using VD.Core;
using VD.Core.Localization;

namespace VD.Mac.TableViews.Convert
{
	public class FileTableDataSource : NSTableViewDataSource
	{
		#region Computed Properties
		public NSTableView ParentTableView { get; set; }

		public List<FileItemModel> Data { get; set; } = new List<FileItemModel>();

		#endregion

		#region Constructors
		public FileTableDataSource(NSTableView view)
		{
			ParentTableView = view;
			ParentTableView.DataSource = this;
		}
		#endregion

		#region Override Methods
		public override nint GetRowCount(NSTableView tableView)
		{
			return Data.Count;
		}
		#endregion
	}
}
