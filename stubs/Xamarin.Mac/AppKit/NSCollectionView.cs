// Stand-in for Xamarin.Mac (AppKit): collection, table and outline views with their data sources and delegates.
// Nothing is shown. Items and rows are asked of the data source when the code asks for them; the selection
// keeps what was set.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public struct NSEdgeInsets
	{
		public NSEdgeInsets (nfloat top, nfloat left, nfloat bottom, nfloat right)
		{
			Top = top;
			Left = left;
			Bottom = bottom;
			Right = right;
		}

		public nfloat Top;
		public nfloat Left;
		public nfloat Bottom;
		public nfloat Right;
	}

	public class NSCollectionViewLayout : NSObject
	{
		public NSCollectionViewLayout ()
		{
		}

		public NSCollectionViewLayout (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSCollectionViewFlowLayout : NSCollectionViewLayout
	{
		public NSCollectionViewFlowLayout ()
		{
		}

		public NSCollectionViewFlowLayout (IntPtr handle) : base (handle)
		{
		}

		public CGSize ItemSize { get; set; } = new CGSize (50, 50);
		public nfloat MinimumInteritemSpacing { get; set; } = 10;
		public nfloat MinimumLineSpacing { get; set; } = 10;
		public NSEdgeInsets SectionInset { get; set; }
	}

	public class NSCollectionViewDataSource : NSObject
	{
		public NSCollectionViewDataSource ()
		{
		}

		public NSCollectionViewDataSource (IntPtr handle) : base (handle)
		{
		}

		public virtual nint GetNumberOfSections (NSCollectionView collectionView) => 1;

		public virtual nint GetNumberofItems (NSCollectionView collectionView, nint section) => 0;

		public virtual NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath) => null;
	}

	public class NSCollectionViewDelegate : NSObject
	{
		public NSCollectionViewDelegate ()
		{
		}

		public NSCollectionViewDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual void ItemsSelected (NSCollectionView collectionView, NSSet indexPaths) { }

		public virtual void ItemsDeselected (NSCollectionView collectionView, NSSet indexPaths) { }
	}

	public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
	{
		public NSCollectionViewDelegateFlowLayout ()
		{
		}

		public NSCollectionViewDelegateFlowLayout (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSCollectionViewItem : NSViewController
	{
		public NSCollectionViewItem ()
		{
		}

		public NSCollectionViewItem (IntPtr handle) : base (handle)
		{
		}

		public NSCollectionViewItem (NSCoder coder) : base (coder)
		{
		}

		public NSCollectionViewItem (string nibName, NSBundle nibBundle) : base (nibName, nibBundle)
		{
		}

		public virtual bool Selected { get; set; }
	}

	public class NSCollectionView : NSView
	{
		readonly Dictionary<string, Type> itemClasses = new Dictionary<string, Type> ();
		readonly Dictionary<nint, NSCollectionViewItem> items = new Dictionary<nint, NSCollectionViewItem> ();
		NSIndexSet selection = new NSIndexSet ();

		public NSCollectionView ()
		{
		}

		public NSCollectionView (IntPtr handle) : base (handle)
		{
		}

		public NSCollectionView (NSCoder coder) : base (coder)
		{
		}

		public NSCollectionView (CGRect frameRect) : base (frameRect)
		{
		}

		public NSCollectionViewDataSource DataSource { get; set; }
		public NSCollectionViewDelegate Delegate { get; set; }
		public bool Selectable { get; set; }
		public bool AllowsMultipleSelection { get; set; }

		public NSCollectionViewLayout CollectionViewLayout { get; set; }

		/// <summary>The selected item indexes (section 0); setting it updates the Selected flag of made items.</summary>
		public NSIndexSet SelectionIndexes {
			get => selection;
			set {
				selection = value ?? new NSIndexSet ();
				foreach (var pair in items)
					pair.Value.Selected = selection.Contains ((nuint)pair.Key);
			}
		}

		public void RegisterClassForItem (Type itemClass, string identifier)
		{
			itemClasses [identifier] = itemClass;
		}

		/// <summary>A new item of the class registered for the identifier, with its view loaded.</summary>
		public NSCollectionViewItem MakeItem (string identifier, NSIndexPath indexPath)
		{
			if (!itemClasses.TryGetValue (identifier, out var type))
				throw new InvalidOperationException ($"No item class is registered for '{identifier}'.");
			var ctor = type.GetConstructor (Type.EmptyTypes);
			var item = (NSCollectionViewItem)(ctor != null ? ctor.Invoke (null) : Activator.CreateInstance (type, IntPtr.Zero));
			_ = item.View;
			return item;
		}

		/// <summary>Forgets the items made so far; they are asked of the data source again when needed.</summary>
		public void ReloadData ()
		{
			items.Clear ();
		}

		public nint GetNumberOfItems (nint section) => DataSource?.GetNumberofItems (this, section) ?? 0;

		/// <summary>The item at the index in section 0, asked of the data source the first time; its view goes in this view.</summary>
		public NSCollectionViewItem ItemAtIndex (nint index)
		{
			if (index < 0 || index >= GetNumberOfItems (0))
				return null;
			if (!items.TryGetValue (index, out var item)) {
				item = DataSource.GetItem (this, NSIndexPath.FromItemSection (index, 0));
				if (item == null)
					return null;
				AddSubview (item.View);
				item.Selected = selection.Contains ((nuint)index);
				items [index] = item;
			}
			return item;
		}

		public void SelectAll (NSObject sender)
		{
			var all = new NSIndexSet ();
			for (nint i = 0, n = GetNumberOfItems (0); i < n; i++)
				all.Add ((nuint)i);
			SelectionIndexes = all;
		}

		public void DeselectAll (NSObject sender)
		{
			SelectionIndexes = new NSIndexSet ();
		}
	}

	public enum NSTableViewSelectionHighlightStyle : long
	{
		None = -1,
		Regular = 0,
		SourceList = 1,
	}

	public class NSTableColumn : NSObject
	{
	}

	public class NSTableRowView : NSView
	{
		public NSTableRowView ()
		{
		}

		public NSTableRowView (IntPtr handle) : base (handle)
		{
		}

		public virtual bool Emphasized { get; set; }
	}

	public class NSTableCellView : NSView
	{
		public NSTableCellView ()
		{
		}

		public NSTableCellView (IntPtr handle) : base (handle)
		{
		}

		public NSImageView ImageView { get; set; }
		public NSTextField TextField { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public NSTableViewDataSource ()
		{
		}

		public NSTableViewDataSource (IntPtr handle) : base (handle)
		{
		}

		public virtual nint GetRowCount (NSTableView tableView) => 0;
	}

	public class NSTableViewDelegate : NSObject
	{
		public NSTableViewDelegate ()
		{
		}

		public NSTableViewDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

		public virtual void SelectionDidChange (NSNotification notification) { }
	}

	public class NSTableView : NSControl
	{
		nint selectedRow = -1;

		public NSTableView ()
		{
		}

		public NSTableView (IntPtr handle) : base (handle)
		{
		}

		public NSTableView (NSCoder coder) : base (coder)
		{
		}

		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public NSColor BackgroundColor { get; set; }
		public NSColor GridColor { get; set; }
		public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
		public nint ClickedRow { get; set; } = -1;

		public event EventHandler DoubleClick;

		internal virtual nint RowCount => DataSource?.GetRowCount (this) ?? 0;

		public nint SelectedRow => selectedRow;

		/// <summary>There is no nib of cell views: no view is made, so the delegate makes its own.</summary>
		public NSView MakeView (string identifier, NSObject owner) => null;

		public virtual void ReloadData ()
		{
		}

		/// <summary>Selects the row and tells the delegate that the selection changed.</summary>
		public void SelectRow (nint row, bool byExtendingSelection)
		{
			if (selectedRow == row)
				return;
			selectedRow = row;
			OnSelectionChanged ();
		}

		private protected virtual void OnSelectionChanged ()
		{
			Delegate?.SelectionDidChange (new NSNotification ("NSTableViewSelectionDidChangeNotification", this, null));
		}
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public NSOutlineViewDataSource ()
		{
		}

		public NSOutlineViewDataSource (IntPtr handle) : base (handle)
		{
		}

		public virtual nint GetChildrenCount (NSOutlineView outlineView, NSObject item) => 0;

		public virtual NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) => null;

		public virtual bool ItemExpandable (NSOutlineView outlineView, NSObject item) => false;
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public NSOutlineViewDelegate ()
		{
		}

		public NSOutlineViewDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
		public virtual nfloat GetRowHeight (NSOutlineView outlineView, NSObject item) => 17;
		public virtual bool IsGroupItem (NSOutlineView outlineView, NSObject item) => false;
		public virtual bool ShouldSelectItem (NSOutlineView outlineView, NSObject item) => true;
		public virtual void ItemWillExpand (NSNotification notification) { }
		public virtual void SelectionDidChange (NSNotification notification) { }
	}

	/// <summary>
	/// An outline whose rows are the data source's top-level items followed, for each expanded item, by its
	/// children; rows are asked of the data source when the code asks for them.
	/// </summary>
	public class NSOutlineView : NSTableView
	{
		readonly HashSet<NSObject> expanded = new HashSet<NSObject> ();

		public NSOutlineView ()
		{
		}

		public NSOutlineView (IntPtr handle) : base (handle)
		{
		}

		public NSOutlineView (NSCoder coder) : base (coder)
		{
		}

		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }

		List<NSObject> Rows ()
		{
			var rows = new List<NSObject> ();
			void Add (NSObject parent)
			{
				var n = DataSource?.GetChildrenCount (this, parent) ?? 0;
				for (nint i = 0; i < n; i++) {
					var child = DataSource.GetChild (this, i, parent);
					rows.Add (child);
					if (child != null && expanded.Contains (child))
						Add (child);
				}
			}
			Add (null);
			return rows;
		}

		internal override nint RowCount => Rows ().Count;

		public NSObject ItemAtRow (nint row)
		{
			var rows = Rows ();
			return row >= 0 && row < rows.Count ? rows [(int)row] : null;
		}

		public nint RowForItem (NSObject item) => Rows ().IndexOf (item);

		public NSTableRowView GetRowView (nint row, bool makeIfNecessary) => makeIfNecessary && row >= 0 && row < RowCount ? new NSTableRowView () : null;

		public void ExpandItem (NSObject item)
		{
			if (item == null || expanded.Contains (item) || DataSource == null || !DataSource.ItemExpandable (this, item))
				return;
			var userInfo = new NSDictionary ();
			userInfo ["NSObject"] = item;
			Delegate?.ItemWillExpand (new NSNotification ("NSOutlineViewItemWillExpandNotification", this, userInfo));
			expanded.Add (item);
		}

		public override void ReloadData ()
		{
			expanded.RemoveWhere (i => RowForItem (i) < 0);
		}

		private protected override void OnSelectionChanged ()
		{
			Delegate?.SelectionDidChange (new NSNotification ("NSOutlineViewSelectionDidChangeNotification", this, null));
		}
	}
}
