using System;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.Common;
using TelmeLin.ViewControllers.Convert;

namespace VD.Mac.TableViews.Convert
{
	/// <summary>
	/// Table delegate for the convert tab that renders file rows and forwards selection changes and
	/// double clicks to the convert tab logic.
	/// </summary>
	public class ConvertTableViewDelegate : NSTableViewDelegate
	{
		// Cell identifier
		private const string cellIdentifier = "FileTableItemCell";

		// Parent data source
		private readonly FileTableDataSource DataSource;

		// Parent controller
		private TelmeLin.TabControllers.VDConvertTabLogic parentController;

		// Keep pointer to table view
		private NSTableView table;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VD.Mac.TableViews.Convert.ConvertTableViewDelegate"/> class
		/// </summary>
		/// <param name="dataSource">Data source</param>
		/// <param name="tableView">Table view</param>
		public ConvertTableViewDelegate(FileTableDataSource dataSource, TelmeLin.TabControllers.VDConvertTabLogic parent, NSTableView tableView)
		{
			table = tableView;

			// Keep reference to the data source
			DataSource = dataSource;

			// Keep reference to the parent controller
			parentController = parent;

			// ClickedRow is -1 when the double click lands outside any row, so that case is
			// ignored before indexing the data.
			table.DoubleClick += (object sender, EventArgs e) =>
			{
				var row = table.ClickedRow;
				if (row < 0)
					return;

				var m = DataSource.Data[(int)row];
				if (m != null)
				{
					parentController.FileItemDoubleClicked(m);
				}
			};
		}

		public override void SelectionDidChange(NSNotification notification)
		{
			parentController.TableViewSelectionChanged();
		}

		/// <summary>
		/// This method is called when a specific cell is being rendered by the tableview
		/// </summary>
		/// <returns>The view for item.</returns>
		/// <param name="tableView">Table view</param>
		/// <param name="tableColumn">Table column</param>
		/// <param name="row">Row</param>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// This pattern allows you to reuse existing views when they are no-longer in use.
			// If the returned view is null, you instance up a new view
			// If a non-null view is returned, you modify it enough to reflect the new data
			NSTableCellView view = (NSTableCellView)tableView.MakeView(cellIdentifier, this);
			// MakeView returns null when no reusable cell exists yet, so a new cell with a text
			// field and image view is built here.
			if (view == null)
			{
				view = new NSTableCellView();
				var imageView = new NSImageView(new CGRect(0, 0, 16, 16));
				imageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
				
				var textView = new NSTextField(new CGRect(20, 0, 400, 16))
				{
					Identifier = cellIdentifier,
					BackgroundColor = NSColor.Clear,
					Bordered = false,
					Selectable = false,
					Editable = false
				};


				view.TextField = textView;
				view.ImageView = imageView;
				view.AddSubview(imageView);
				view.AddSubview(textView);
			}

			// Setup view based on the model
			view.TextField.StringValue = DataSource.Data[(int)row].FileName;
            // The row text and icon are always set, whether the cell is new or reused, so a reused
            // cell never shows another row's data.
            view.ImageView.Image = DataSource.Data[(int)row].Icon;

			// GetAttributes throws for a path that no longer exists or cannot be read; the empty
			// catch leaves the cell at whatever alpha it already had.
			try
			{
				var item = DataSource.Data[(int)row];
				if (item != null)
				{
					//check if item is directory
					bool isDir = File.GetAttributes(item.FullPath).HasFlag(FileAttributes.Directory);
				    // Only unsupported files are dimmed; directories stay at full opacity even
				    // when marked unsupported.
				    if (!item.IsSupported && !isDir)
					{
						view.AlphaValue = 0.4f;
					}
					else
					{
						view.AlphaValue = 1.0f;
					}
				}
			}
			catch { }

			return view;
		}
	}
}
