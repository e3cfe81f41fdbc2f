/*
 * An outline delegate for a folder sidebar that serves whichever owner its constructor received,
 * the convert tab or the save-as controller, and forwards selection to it. Group rows are 22
 * points high, cannot be selected, and draw a dimmed small caption. Other rows are 26 points high
 * and are rebuilt on each GetView call with a label and either a file icon or a colored tag dot.
 * Subfolders are read from disk when a parent expands, skipping hidden files.
 */
using System;
using System.IO;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;

using VD.Mac;
using TelmeLin.TabControllers;

namespace TelmeLin.ViewControllers.Convert
{
	public class FoldersViewDelegate : NSOutlineViewDelegate 
	{
		/// <summary>
		/// Every view gets this identifier, but GetView never asks the outline for a reusable view
		/// and builds a new one each time.
		/// </summary>
		const string cellIdentifier = "FolderItemCell";

		readonly FoldersDataSource DataSource;
		VDConvertTabLogic parentController;
		VDSaveAsController parentSaveController;

		public FoldersViewDelegate(FoldersDataSource dataSource, VDConvertTabLogic parent)
		{
			DataSource = dataSource;
			parentController = parent;
		}

		public FoldersViewDelegate(FoldersDataSource dataSource, VDSaveAsController parent)
		{
			DataSource = dataSource;
			parentSaveController = parent;
		}

		public override nfloat GetRowHeight(NSOutlineView outlineView, NSObject item)
		{
			var viewItem = item as TreeFolder;
			// Items that are not TreeFolder get the regular 26-point height.
			return viewItem != null ? (viewItem.IsGroup ? 22 : 26) : 26;
		}

		public override void SelectionDidChange(NSNotification notification)
		{
			var outline = notification.Object as NSOutlineView;
			// A SelectedRow of -1 means nothing is selected, and nothing is forwarded.
			if (outline.SelectedRow == -1)
				return;

			var folder = outline.ItemAtRow(outline.SelectedRow) as TreeFolder;
			// The selected row view is switched to its non-emphasized selection style.
			outline.GetRowView(outline.SelectedRow, true).Emphasized = false;

			// Each constructor sets only one owner, so only one branch can run. The convert tab is
			// checked first.
			if (parentController != null)
			{
				parentController.ItemSelected(folder);
            }
			else if (parentSaveController != null)
			{
				parentSaveController.SidebarFolderSelected(folder);
			}
		}

		public override bool IsGroupItem(NSOutlineView outlineView, NSObject item)
		{
			var viewItem = item as TreeFolder;
			return viewItem != null ? viewItem.IsGroup : false;
		}

		/// <summary>
		/// Subfolders are loaded one level ahead: expanding a folder fills its children's lists so
		/// their disclosure triangles show correctly. Folders whose lists are already filled are
		/// not loaded again.
		/// </summary>
		public override void ItemWillExpand(NSNotification notification)
		{
			// The expanding item is read from the notification's "NSObject" user-info key.
			var item = notification.UserInfo["NSObject"] as TreeFolder;
			var outline = notification.Object as NSOutlineView;
			foreach (var folder in item.Folders) 
			{
				// Folders that already have children are skipped. A folder with no subfolders
				// keeps an empty list and is read again on every expand.
				if (folder.Folders.Any())
					continue;
				// The folder path is percent-escaped before it becomes a URL.
				var root = new NSUrl (NSUrlUtilities_NSString.CreateStringByAddingPercentEscapes(new NSString(folder.Path), NSStringEncoding.UTF8));
				var result = NSFileManager.DefaultManager.GetDirectoryContent(root, null, NSDirectoryEnumerationOptions.SkipsHiddenFiles, out NSError errors);
				// A null result adds nothing to the folder.
				if (result != null) 
				{
					// Only directory URLs are kept. Each one becomes a TreeFolder named by its
					// last path component, with the workspace icon for its path.
					var urls = result.ToList()
						.Where((NSUrl f) => { return f.HasDirectoryPath; })
						.ToList();

					if (urls != null)
					{
						foreach (NSUrl url in urls) 
						{
							var newFolder = new TreeFolder(url.LastPathComponent, url.Path, NSWorkspace.SharedWorkspace.IconForFile(url.Path));
							folder.Folders.Add(newFolder);
						}
					}
				}
			}
		}

		public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
		{
			var barItem = item as TreeFolder;
			// Items that are not TreeFolder stay selectable, and only group rows are refused.
			return barItem == null || !barItem.IsGroup;
		}

		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			var folderItem = item as TreeFolder;

			SidebarFolderView result = new SidebarFolderView() 
			{
				Identifier = cellIdentifier,
				WantsLayer = true,
				DataItem = folderItem
			};

			if (folderItem.IsGroup)
			{
				// A group header is a 250x20 view holding a 230x17 label at (3,0). The label is
				// 70% opaque and uses 11-point non-bold text in the label's default font family.
				result.SetFrameSize(new CGSize(250, 20));
				var folderLabel = new NSTextField ();
				folderLabel.SetFrameSize (new CGSize (230, 17));
				folderLabel.Selectable = false;
				folderLabel.Bordered = false;
				folderLabel.Editable = false;
				folderLabel.WantsLayer = true;
				folderLabel.Layer.Opacity = .7f;

				var familyName = folderLabel.Font.FontName;
				var font = NSFontManager.SharedFontManager.FontWithFamily (familyName, NSFontTraitMask.Unbold, 5, 11);
				folderLabel.Font = font;
				folderLabel.LineBreakMode = NSLineBreakMode.TruncatingTail;
				folderLabel.BackgroundColor = NSColor.Clear;

				result.AddSubview (folderLabel);
				folderLabel.SetFrameOrigin (new CGPoint (3, 0));
				folderLabel.StringValue = folderItem.Name;
				return result;
			}
			else
			{
				// A regular row is 264x22 and clips to its bounds. The 13-point label starts at x
				// 34, leaving room for the 20x20 icon or the tag dot at x 10.
				result.Layer.MasksToBounds = true;
				result.SetFrameSize(new CGSize(264, 22));
				var folderLabel = new NSTextField ();
				folderLabel.SetFrameSize (new CGSize (230, 20));
				folderLabel.Selectable = false;
				folderLabel.Bordered = false;
				folderLabel.Editable = false;

				var familyName = folderLabel.Font.FontName;
				var font = NSFontManager.SharedFontManager.FontWithFamily (familyName, NSFontTraitMask.Unbold, 5, 13);
				folderLabel.Font = font;
				folderLabel.LineBreakMode = NSLineBreakMode.TruncatingTail;
				folderLabel.BackgroundColor = NSColor.Clear;

				result.AddSubview (folderLabel);
				folderLabel.SetFrameOrigin (new CGPoint (34, 2));
				folderLabel.StringValue = folderItem.Name;

				if (!folderItem.IsTag)
				{
					NSImageView imageView = new NSImageView();
					imageView.SetFrameSize(new CGSize(20, 20));
					result.AddSubview(imageView);
					imageView.SetFrameOrigin(new CGPoint(10, 2));
					imageView.Image = folderItem.Icon;
					result.IconRepresentationView = imageView;
				}
				else
				{
					NSView tag = new NSView ();
					tag.WantsLayer = true;
					tag.Layer.BackgroundColor = folderItem.TagColor.CGColor;
					// A tag whose color is NSColor.Clear, the TreeFolder default, gets a 1-point
					// grey border so the empty dot still shows.
					tag.Layer.BorderWidth = (folderItem.TagColor == NSColor.Clear)? 1 : 0;
					tag.Layer.BorderColor = NSColor.SecondaryLabelColor.ColorWithAlphaComponent (0.55f).CGColor;
					tag.Layer.MasksToBounds = true;
					// A corner radius of 5 on a 10x10 layer draws the tag as a circle.
					tag.Layer.CornerRadius = 5;
					result.AddSubview(tag);
					tag.SetFrameSize (new CGSize (10, 10));
					tag.SetFrameOrigin (new CGPoint (10, 7));
				}
				return result;
			}
		}
	}
}
