// Stand-in for Xamarin.Mac (AppKit): menus and their items. No menu is shown; the items keep their titles,
// states and order, and an item performed sends its action as a click on it would.
using System;
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu ()
		{
		}

		public NSMenu (IntPtr handle) : base (handle)
		{
		}

		public string Title { get; set; }
		public string Identifier { get; set; }
		public nint Count => items.Count;
		public NSMenuItem[] Items => items.ToArray ();

		public void AddItem (NSMenuItem newItem)
		{
			InsertItem (newItem, items.Count);
		}

		public void InsertItem (NSMenuItem newItem, nint index)
		{
			newItem.Menu?.items.Remove (newItem);
			items.Insert ((int)index, newItem);
			newItem.Menu = this;
		}

		public void RemoveAllItems ()
		{
			foreach (var item in items)
				item.Menu = null;
			items.Clear ();
		}

		public NSMenuItem ItemAt (nint index) => index >= 0 && index < items.Count ? items [(int)index] : null;

		/// <summary>As a click on the item: its Activated handlers run, else its action goes to its target.</summary>
		public void PerformActionForItem (nint index)
		{
			ItemAt (index).Perform ();
		}

		internal nint IndexOf (NSMenuItem item) => items.IndexOf (item);
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem ()
		{
		}

		public NSMenuItem (IntPtr handle) : base (handle)
		{
		}

		public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

		public string Title { get; set; } = string.Empty;
		public NSAttributedString AttributedTitle { get; set; }
		public string Identifier { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Hidden { get; set; }
		public NSImage Image { get; set; }
		public nint IndentationLevel { get; set; }
		public nint Tag { get; set; }
		public bool IsSeparatorItem { get; private set; }
		public NSObject RepresentedObject { get; set; }
		public NSMenu Submenu { get; set; }
		public NSMenu Menu { get; internal set; }
		public Selector Action { get; set; }
		public NSObject Target { get; set; }

		public NSCellStateValue State { get; set; }

		public event EventHandler Activated;

		internal void Perform ()
		{
			if (Activated != null) {
				lock (MainThread)
					Activated (this, EventArgs.Empty);
			} else if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}
}
