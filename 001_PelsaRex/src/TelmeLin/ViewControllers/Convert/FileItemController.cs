/*
 * A collection-view item that shows one file and paints its selected state. It turns mouse presses
 * into selection and double-click calls on FileViewDelegate, and it renames the file on disk from
 * an inline title editor. FileItemModel is the key-value-observable model bound to that view. The
 * delegate is reached through the view's superview, so item events route only while the view sits
 * in an NSCollectionView whose Delegate is a FileViewDelegate. Selected repaints on every set, and
 * ViewWillLayout reassigns it so colors follow appearance changes. The model keeps derived keys
 * notified together with the properties they depend on, and exposes a child list through indexed
 * array accessors.
 */
using System;
using System.IO;

using Foundation;
using AppKit;
using CoreGraphics;
using VD.Core.Localization;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.Convert
{
	[Register("FileItemController")]
	public class FileItemController : NSCollectionViewItem
	{
		private  FileItemModel fileItem;

		[Export("FileItem")]
		public FileItemModel FileItem
		{
			get { return fileItem; }
			set
			{
				// The will/did pair tells bound controls in the nib to re-read FileItem. Methods
				// in this class read the fileItem field directly.
				WillChangeValue("FileItem");
				fileItem = value;
				DidChangeValue("FileItem");
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public FileItemController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public FileItemController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public FileItemController() : base("FileItem", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Call to load from a given XIB/NIB file
		public FileItemController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		/// <summary>
		/// Folders stay clickable even when the file type is not supported. A FullPath no longer on
		/// disk is no folder.
		/// </summary>
		bool IsItemSelectable()
		{
			var isFolder = Directory.Exists(fileItem.FullPath);
			return (fileItem.IsSupported || isFolder);
		}

		/// <summary>
		/// Reads and writes the fill of the boxContainer outlet, so it can only be used once the
		/// view is loaded.
		/// </summary>
		public NSColor BackgroundColor
		{
			get
			{
				return boxContainer.FillColor;
			}
			set
			{
				boxContainer.FillColor = value;
			}
		}

		public override bool Selected
		{
			get
			{
				return base.Selected;
			}
			set
			{
				// The base selection is stored first. The colors are then rebuilt from the new
				// value and the current light or dark appearance, so setting the same value again
				// just repaints.
				base.Selected = value;
				bool isDmedMode = Helper.IsViewInDarkMode(View);
				if (value)
				{
					// When selected, the text box gets a blue fill and both labels turn white. The
					// image box gets a 7% white tint in dark mode and a 7% black tint in light
					// mode.
					containerText.FillColor = NSColor.FromRgb(31, 118, 250);

					containerImage.FillColor = isDmedMode? NSColor.White.ColorWithAlphaComponent(0.07f) : NSColor.Black.ColorWithAlphaComponent(0.07f);

					lblVideoTitle.TextColor = NSColor.White;
					lblFileSize.TextColor = NSColor.White;
				}
				else
				{
					// When not selected, both boxes are cleared and the labels go back to white in
					// dark mode or black in light mode.
					containerText.FillColor = NSColor.Clear;

					containerImage.FillColor = NSColor.Clear;

					lblVideoTitle.TextColor = isDmedMode? NSColor.White : NSColor.Black;
					lblFileSize.TextColor = isDmedMode? NSColor.White : NSColor.Black;
				}
			}
		}

		public override void ViewWillLayout()
		{
			// Assigning Selected to itself reruns the setter's repaint, so a switch between light
			// and dark mode is picked up at layout without changing the selection.
			Selected = Selected;

			base.ViewWillLayout();
		}

		//strongly typed view accessor
		public new FileItem View
		{
			get
			{
				return (FileItem)base.View;
			}
		}

		public override void RightMouseDown(NSEvent theEvent)
		{
			// A right click on an unselectable item is dropped entirely, and even the base handler
			// is not called.
			if (!IsItemSelectable()) return;

			// The superview check guards the cast. Without Command, SetManualSelection clears all
			// other selection, so the right-clicked item becomes the only selection before the
			// base handler runs.
			if (View.Superview is NSCollectionView)
			{
				(((View.Superview as NSCollectionView).Delegate) as FileViewDelegate).SetManualSelection(fileItem);
				Selected = true;
			}

			base.RightMouseDown(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// The base handler runs before the selectability check, so presses on unselectable
			// items still reach it.
			base.MouseDown(theEvent);
			if (!IsItemSelectable()) return;
			
			// Only the first press selects. For a double click the second press has ClickCount 2
			// and skips this block, and MouseUp handles it.
			if (theEvent.ClickCount <= 1)
			{
				// With Command held, SetManualSelection gets true: the existing selection is kept
				// and only FileSelected moves to this item. Without Command, it replaces the
				// selection.
				var ctrl = theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask);
				(((View.Superview as NSCollectionView).Delegate) as FileViewDelegate).SetManualSelection(fileItem, ctrl);
				Selected = true;
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			if (!IsItemSelectable()) return;

			// A release with ClickCount above 1, such as the second release of a double click,
			// opens the item through the delegate.
			if (theEvent.ClickCount > 1)
			{
				(((View.Superview as NSCollectionView).Delegate) as FileViewDelegate).ItemDoubleClicked(fileItem);
			}

			base.MouseUp(theEvent);
		}

		public override void ViewDidLoad()
		{
			//Editable Title delegates
			(txtFileName as EditableTitle).EscapePressed += (sender, e) => {
				fileItem.InEditMode = false;
				fileItem.FileName = Path.GetFileName(fileItem.FullPath);
			};
			base.ViewDidLoad();
		}

		/// <summary>
		/// The alert is modal and blocks until its single localized "Ok" button is pressed.
		/// </summary>
		void ShowAlert(string message, NSAlertStyle style)
		{
			var alert = new NSAlert()
			{
                MessageText = "TelmeLin",
				InformativeText = message,
				AlertStyle = style
			};

			alert.AddButton(LocExtension.GetString("Ok"));
            alert.RunModal();
		}

		#region Outlets

		[Outlet]
		NSBox Background { get; set; }

		[Outlet]
		NSBox boxContainer { get; set; }

		[Outlet]
		NSButton ButtonConvert { get; set; }

		[Outlet]
		NSButton ButtonFlashConvert { get; set; }

		[Outlet]
		NSBox containerImage { get; set; }

		[Outlet]
		NSBox containerText { get; set; }

		[Outlet]
		NSTextField LabelDateCreated { get; set; }

		[Outlet]
		NSTextField LabelFileSize { get; set; }

		[Outlet]
		NSTextField lblFileSize { get; set; }

		[Outlet]
		NSTextField lblVideoTitle { get; set; }

		[Outlet]
		NSImageView ThumbnailContainer { get; set; }

		[Outlet]
		NSTextField TitleEdited { get; set; }

		[Outlet]
		NSTextField txtFileName { get; set; }

		#endregion

		#region Actions

		[Action("ConvertClicked:")]
		void ConvertClicked(NSObject sender)
		{
			// A null sender returns without doing anything. Otherwise the button's file is handed
			// to the delegate.
			if (sender == null)
				return;

			(((View.Superview as NSCollectionView).Delegate) as FileViewDelegate).ConvertItemClicked(fileItem);
		}

		[Action("FlashConvertClicked:")]
		void FlashConvertClicked(NSObject sender)
		{
			if (sender == null)
				return;

			(((View.Superview as NSCollectionView).Delegate) as FileViewDelegate).FlashConvertItemClicked(fileItem);
		}

		[Action("OnEdit:")]
		void OnEdit(NSObject sender)
		{
			if (sender == null)
				return;

			// The new name comes from the edit field. The steps are: reject an empty name, probe
			// the path, add back a missing extension, move the file on disk, then update the
			// model.
			string newName = ((NSControl)txtFileName).StringValue;
			if (string.IsNullOrEmpty(newName))
			{
				// An empty name shows an alert and returns while InEditMode is still true, so the
				// editor stays open.
				ShowAlert("File name can not be empty!", 
						  NSAlertStyle.Critical);
				return;
			}

			// The target stays in the same directory as the current file, joined with '/'.
			var toPath = Path.GetDirectoryName(fileItem.FullPath) + "/" + newName;

			try
			{
				// Building an NSUrl from the percent-escaped path is used as a validity check. If
				// it throws, the rename stops with an alert.
				var nsurl = new NSUrl(NSUrlUtilities_NSString.CreateStringByAddingPercentEscapes(new NSString(toPath), NSStringEncoding.UTF8));
			}
			catch
			{
				ShowAlert("File name is invalid", NSAlertStyle.Critical);
				return;
			}

			// A name typed without an extension keeps the old one. For example, "Movie" for
			// "/v/old.mov" becomes "/v/Movie.mov".
			if (string.IsNullOrEmpty(Path.GetExtension(toPath)))
				toPath += Path.GetExtension(fileItem.FullPath);

			// Case-insensitive compare skips the move when only letter case differs, e.g.
			// "Clip.mp4" vs "clip.mp4". A move that fails, as onto a name already taken, keeps the
			// old name and says why.
			if (fileItem.FullPath.ToLower() != toPath.ToLower())
			{
				try
				{
					File.Move(fileItem.FullPath, toPath);
				}
				catch (Exception ex)
				{
					ShowAlert(ex.Message, NSAlertStyle.Critical);
					return;
				}
			}

			// The model is updated only after the move succeeds or is skipped, so FullPath and
			// FileName match the disk. Clearing InEditMode last shows the title again.
			fileItem.FullPath = toPath;
			fileItem.FileName = Path.GetFileName(toPath);
			fileItem.InEditMode = false;
		}

		#endregion

		/// <summary>
		/// Each outlet is disposed and set to null. The null checks make a second call do nothing.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (containerImage != null)
			{
				containerImage.Dispose();
				containerImage = null;
			}

			if (containerText != null)
			{
				containerText.Dispose();
				containerText = null;
			}

			if (Background != null)
			{
				Background.Dispose();
				Background = null;
			}

			if (boxContainer != null)
			{
				boxContainer.Dispose();
				boxContainer = null;
			}

			if (ButtonConvert != null)
			{
				ButtonConvert.Dispose();
				ButtonConvert = null;
			}

			if (ButtonFlashConvert != null)
			{
				ButtonFlashConvert.Dispose();
				ButtonFlashConvert = null;
			}

			if (LabelDateCreated != null)
			{
				LabelDateCreated.Dispose();
				LabelDateCreated = null;
			}

			if (LabelFileSize != null)
			{
				LabelFileSize.Dispose();
				LabelFileSize = null;
			}

			if (lblFileSize != null)
			{
				lblFileSize.Dispose();
				lblFileSize = null;
			}

			if (lblVideoTitle != null)
			{
				lblVideoTitle.Dispose();
				lblVideoTitle = null;
			}

			if (ThumbnailContainer != null)
			{
				ThumbnailContainer.Dispose();
				ThumbnailContainer = null;
			}

			if (TitleEdited != null)
			{
				TitleEdited.Dispose();
				TitleEdited = null;
			}

			if (txtFileName != null)
			{
				txtFileName.Dispose();
				txtFileName = null;
			}
		}
	}

	/// <summary>
	/// FileItemModel is the bound data for one file tile. Every settable exported property brackets
	/// its write with will/did notices, and derived keys are announced together with the properties
	/// they depend on.
	/// </summary>
	[Register ("FileItemModel")]
	public class FileItemModel : NSObject
	{
		string fileName;
		string dateCreated;
		string dateModified;
		long fileSize;
		NSImage icon;

		public string FullPath { get; set; }
		public bool IsSupported { get; set; }
		/// <summary>
		/// The extension is cached from the first FileName whose extension is not empty, and it is
		/// kept through later renames. For example, after "a.mov" then "b.mp4", Extension stays
		/// ".mov".
		/// </summary>
		string @extension = string.Empty;

		/// <summary>
		/// This is the backing store of the fileItemModelArray key used by the array accessors
		/// below.
		/// </summary>
		NSMutableArray results = new NSMutableArray ();
		[Export ("InEditMode")]
		public bool InEditMode 
		{
			get
			{
               // Edit mode has no field of its own: it is stored as TitleHidden. EditBoxHidden is
               // derived as its opposite.
               return TitleHidden;
			}
			set
			{
				// One write changes three keys, so all three are announced: true hides the title
				// and shows the edit box.
				this.WillChangeValue ("InEditMode");
				this.WillChangeValue ("TitleHidden");
				this.WillChangeValue ("EditBoxHidden");

				TitleHidden = value;

				this.DidChangeValue ("InEditMode");
				this.DidChangeValue ("TitleHidden");
				this.DidChangeValue ("EditBoxHidden");
			}
		}

		[Export ("Extension")]
		public string Extension 
		{
			get
			{
                // The extension of FileName is used only when nothing is cached, which after the
                // setter below means FileName had no extension. For example, "notes" gives "".
                if (!string.IsNullOrEmpty(@extension))
					return @extension;
				else
					return Path.GetExtension(FileName);
			}
		}

		[Export ("TitleHidden")]
		public bool TitleHidden { get; private set; }

		[Export ("EditBoxHidden")]
		public bool EditBoxHidden
		{
			get
			{
				return !TitleHidden;
			}
		}

		[Export ("FileName")]
		public string FileName 
		{ 
			get
			{
				return fileName;
			}
			set
			{
				// The cache is filled before the notices, so observers of Extension read the
				// updated value.
				if (string.IsNullOrEmpty(@extension))
					@extension = Path.GetExtension(value);

				WillChangeValue ("FileName");
				WillChangeValue ("Extension");
				fileName = value;
				DidChangeValue ("FileName");
				DidChangeValue ("Extension");
			}
		}

		[Export ("DateCreated")]
		public string DateCreated
		{
			get
			{
				return dateCreated;
			}
			set
			{
				WillChangeValue ("DateCreated");
				dateCreated = value;
				DidChangeValue ("DateCreated");
			}
		}

		[Export ("DateModified")]
		public string DateModified
		{
			get
			{
				return dateModified;
			}
			set
			{
				WillChangeValue ("DateModified");
				dateModified = value;
				DidChangeValue ("DateModified");
			}
		}

		[Export ("Icon")]
		public NSImage Icon
		{
			get
			{
				return icon;
			}
			set
			{
				WillChangeValue ("Icon");
				icon = value;
				DidChangeValue ("Icon");
			}
		}

		public bool ImageIsThumbnail { get; set; }

		[Export ("FileSize")]
		public long FileSize
		{
			get
			{
                return fileSize;
			}
			set
			{
				WillChangeValue ("FileSize");
				// FileSizeFormatted is derived from fileSize, so it is announced with every size
				// change.
				WillChangeValue ("FileSizeFormatted");
				fileSize = value;
				DidChangeValue ("FileSize");
				DidChangeValue ("FileSizeFormatted");
			}
		}

		[Export ("FileSizeFormatted")]
		public string FileSizeFormatted
		{
			get
			{
                return VD.Core.Common.Converters.ConvertFileSize(fileSize);
			}
		}

		[Export ("fileItemModelArray")]
		public NSArray FileItems
		{
			get
			{ 
                return results;
			}
		}

		[Export ("NumberOfResults")]
		public nint NumberOfResults
		{
			get
			{
                return (nint)results.Count;
			}
		}

		[Export ("addObject:")]
		public void AddFileItem (FileItemModel result)
		{
			WillChangeValue ("fileItemModelArray");
            // The insert and remove selectors follow the key-value coding indexed-accessor pattern
            // for fileItemModelArray, so bindings can change the list through them.
            results.Add (result);
			DidChangeValue ("fileItemModelArray");
		}

		[Export ("insertObject:inFileItemModelArrayAtIndex:")]
		public void InsertFeed (FileItemModel result, nint index)
		{
			WillChangeValue ("fileItemModelArray");
            results.Insert (result, index);
			DidChangeValue ("fileItemModelArray");
		}

		[Export ("removeObjectFromFileItemModelArrayAtIndex:")]
		public void RemoveFileItem (nint index)
		{
			WillChangeValue ("fileItemModelArray");
            results.RemoveObject (index);
			DidChangeValue ("fileItemModelArray");
		}

		[Export ("setFileItemModelArray:")]
        public void SetFiles (NSMutableArray array)
		{
			WillChangeValue ("fileItemModelArray");
            // The caller's array itself is stored, so later changes made to it through that
            // reference show up here.
            results = array;
			DidChangeValue ("fileItemModelArray");
		}
	}
}
