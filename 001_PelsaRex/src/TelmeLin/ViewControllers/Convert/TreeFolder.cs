/*
 * A node of the folder sidebar tree. It holds a display name, a path and an icon, flags that
 * decide group or tag drawing and selection, and a mutable child list. HasFolders only tests
 * whether children are already loaded, so a folder not yet read reports none.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using VD.Core.Localization;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.Convert
{
	public class TreeFolder : NSObject
	{
		public string Name { get; set; }
		public string Path { get; set; }
		public NSImage Icon { get; set; }
		public bool IsGroup { get; set; }
		public bool IsFixed { get; set; }
		public bool IsSystem { get; set; }
		public bool IsTag { get; set; }
		public SidebarDefaultFolders DefaultFolderType { get; set; }
		public bool HasFolders { get { return Folders.Count > 0 ? true : false; } }
		public List<TreeFolder> Folders = new List<TreeFolder> ();
		/// <summary>
		/// New folders start with a clear tag color, which the sidebar draws as an outlined empty
		/// dot.
		/// </summary>
		public NSColor TagColor { get; set; } = NSColor.Clear;

		public TreeFolder ()
		{
		}

		public TreeFolder(string name, string path, NSImage icon)
		{
			Name = name;
			Path = path;
			Icon = icon;
		}
	}
}
