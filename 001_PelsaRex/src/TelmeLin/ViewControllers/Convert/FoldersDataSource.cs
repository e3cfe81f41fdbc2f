/*
 * Feeds an NSOutlineView from a tree of TreeFolder nodes. A null item stands for the root list
 * Folders, and any other item is read as the TreeFolder whose children are wanted. Expandability
 * is HasFolders, so it reflects only children that are already loaded.
 */
using System;
using System.Collections.Generic;

using AppKit;
using Foundation;

namespace TelmeLin.ViewControllers.Convert
{
	public class FoldersDataSource: NSOutlineViewDataSource
	{
		public List<TreeFolder> Folders = new List<TreeFolder>();

		public override nint GetChildrenCount(NSOutlineView outlineView, [NullAllowed] NSObject item)
		{
			if (item == null)
			{
				return Folders.Count;
			}
			else
			{
				var folder = item as TreeFolder;
				return folder.Folders.Count;
			}
		}

		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, [NullAllowed] NSObject item)
		{
			if (item == null)
			{
				return Folders[(int)childIndex];
			}
			else
			{
				var folder = item as TreeFolder;
				return folder.Folders[(int)childIndex];
			}
		}

		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			if (item == null)
			{
				// A null item reports the first root folder, so this needs a root list that is not
				// empty.
				return Folders[0].HasFolders;
			}
			else
			{
				var folder = item as TreeFolder;
				return folder.HasFolders;
			}
		}
	}
}
