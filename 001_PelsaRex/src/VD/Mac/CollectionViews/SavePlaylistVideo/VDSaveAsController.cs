/*
 * Shows a playlist's videos as selectable collection view items. SavePlaylistVideoDataSource
 * creates each item from the "SavePlaylistVideo" nib, binds it to a SavePlaylistVideoModel and
 * links the model back to the item through Controller. A click on an item goes to
 * SavePlaylistVideoDelegate.ItemClicked, which flips the model's IsSelected. That setter pushes
 * the value to the item's Selected, which recolors it. The model wraps each change in
 * WillChangeValue/DidChangeValue, so key-value observers of the exported keys see every update.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.Common;
using VD.Core.Models;
using TelmeLin.Common;

namespace VD.Mac.CollectionViews.SavePlaylistVideo
{
	#region Save Playlist Video View

	/// <summary>
	/// Root view of each item; its constructors only forward to NSView, since Initialize is empty.
	/// </summary>
	[Register("SavePlaylistVideo")]
	public class SavePlaylistVideo : NSView
	{
		#region Constructors
		// Called when created from unmanaged code
		public SavePlaylistVideo(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SavePlaylistVideo(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		#endregion

		// Shared initialization code
		void Initialize()
		{
		}
	}

	#endregion

	#region Save Playlist Video Controller

	[Register("SavePlaylistVideoController")]
	public class SavePlaylistVideoController : NSCollectionViewItem
	{
		// Backing field for the video model
		private SavePlaylistVideoModel video;

		/// <summary>
		/// Gets or sets the video model displayed by this item
		/// </summary>
		[Export("Video")]
		public SavePlaylistVideoModel Video
		{
			get { return video; }
			set
			{
				// The exported "Video" key raises key-value observing notifications around the
				// swap, so observers of this item see the new model.
				WillChangeValue("Video");
				video = value;
				DidChangeValue("Video");
			}
		}

		/// <summary>
		/// Gets or sets whether the item is selected and updates its colors
		/// </summary>
		public override bool Selected
		{
			get { return base.Selected; }
			set
			{
				base.Selected = value;

				// Selected items get a blue fill and white text. The early return keeps the
				// unselected colors below from overwriting them. This setter never writes back to
				// the model.
				if (value)
				{
					boxContainer.FillColor = Helper.GetNSColorFromHexstring("#0e7bdd");
					lblTitle.TextColor = lblVideoInfo.TextColor = NSColor.White;
					return;
				}

				boxContainer.FillColor = NSColor.ControlBackground;
				lblTitle.TextColor = lblVideoInfo.TextColor = NSColor.LabelColor;
			}
		}

		/// <summary>
		/// Notifies the collection view delegate that the item was clicked
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			// Command-clicks are ignored and base.MouseDown is not called. A plain click acts only
			// when the view sits directly in an NSCollectionView whose delegate is a
			// SavePlaylistVideoDelegate.
			if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask) && View.Superview is NSCollectionView)
			{
				var collectionView = View.Superview as NSCollectionView;
				if (collectionView.Delegate is SavePlaylistVideoDelegate)
				{
					(collectionView.Delegate as SavePlaylistVideoDelegate).ItemClicked(Video);
				}
			}
		}

		/// <summary>
		/// Resizes and positions the duration badge, or hides it when there is no duration
		/// </summary>
		public void SetDurationSize()
		{
			// A missing model or a zero duration hides the badge and its label together.
			if (Video == null || Video.Duration == 0)
			{
				boxDuration.Hidden = lblDuration.Hidden = true;
				return;
			}

			// The badge is right-aligned 5 px inside the thumbnail's right edge. Example: text
			// measuring 40 px gives a width of 50, and a thumbnail at X 10 with width 160 gives
			// right 165, so origin X is 115. Heights and Y stay unchanged.
			int width = Helper.GetStringLengthInPixels(Video.DurationFormatted, lblDuration.Font) + 10;
			nfloat right = imgThumbnail.Frame.X + imgThumbnail.Frame.Width - 5;

			boxDuration.SetFrameSize(new CGSize(width, boxDuration.Frame.Height));
			lblDuration.SetFrameSize(new CGSize(width, lblDuration.Frame.Height));
			boxDuration.SetFrameOrigin(new CGPoint(right - width, boxDuration.Frame.Y));
			lblDuration.SetFrameOrigin(new CGPoint(right - width, lblDuration.Frame.Y));

			// Unhidden explicitly because a reused item may have been hidden for an earlier model.
			boxDuration.Hidden = lblDuration.Hidden = false;
		}

		#region Constructors
		// Called when created from unmanaged code
		public SavePlaylistVideoController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SavePlaylistVideoController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public SavePlaylistVideoController() : base("SavePlaylistVideo", NSBundle.MainBundle)
		{
			Initialize();
		}

		public SavePlaylistVideoController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
		{
			Initialize();
		}
		#endregion

		// Shared initialization code
		void Initialize()
		{
		}

		// Strongly typed view accessor
		public new SavePlaylistVideo View
		{
			// The cast throws InvalidCastException if the loaded view is not a SavePlaylistVideo.
			get { return (SavePlaylistVideo)base.View; }
		}

		#region Outlets
		[Outlet]
		NSBox boxContainer { get; set; }

		[Outlet]
		NSBox boxDuration { get; set; }

		[Outlet]
		NSImageView imgThumbnail { get; set; }

		[Outlet]
		NSTextField lblDuration { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSTextField lblVideoInfo { get; set; }

		/// <summary>
		/// Disposes each connected outlet and nulls it, so later null checks see it as gone.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (boxContainer != null)
			{
				boxContainer.Dispose();
				boxContainer = null;
			}

			if (imgThumbnail != null)
			{
				imgThumbnail.Dispose();
				imgThumbnail = null;
			}

			if (lblTitle != null)
			{
				lblTitle.Dispose();
				lblTitle = null;
			}

			if (lblVideoInfo != null)
			{
				lblVideoInfo.Dispose();
				lblVideoInfo = null;
			}

			if (boxDuration != null)
			{
				boxDuration.Dispose();
				boxDuration = null;
			}

			if (lblDuration != null)
			{
				lblDuration.Dispose();
				lblDuration = null;
			}
		}
		#endregion
	}

	#endregion

	#region Save Playlist Video Model

	[Register("SavePlaylistVideoModel")]
	public class SavePlaylistVideoModel : NSObject
	{
		// Private backing fields
		private string videoTitle;
		private NSImage thumbnail;
		private int duration;
		private string durationFormatted;
		private string videoInfo;
		private bool isSelected;

		/// <summary>
		/// Gets or sets the video page URL
		/// </summary>
		public string VideoPageUrl { get; set; }

		/// <summary>
		/// Gets or sets the controller displaying this model
		/// </summary>
		public SavePlaylistVideoController Controller { get; set; }

		/// <summary>
		/// Gets or sets the original movie info
		/// </summary>
		public MovieInfo OriginalMovieInfo { get; set; }

		// Child videos
		private NSMutableArray videos = new NSMutableArray();

		public SavePlaylistVideoModel()
		{
		}

		[Export("IsSelected")]
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				// After notifying observers, the value is pushed to the linked item only when it
				// differs, which avoids recoloring it again. There is no loop back, because
				// Controller.Selected never sets IsSelected.
				WillChangeValue("IsSelected");
				isSelected = value;
				DidChangeValue("IsSelected");

				// Keep the controller selection in sync
				if (Controller != null && Controller.Selected != isSelected)
				{
					Controller.Selected = isSelected;
				}
			}
		}

		[Export("VideoTitle")]
		public string VideoTitle
		{
			get { return videoTitle; }
			set
			{
				WillChangeValue("VideoTitle");
				videoTitle = value;
				DidChangeValue("VideoTitle");
			}
		}

		[Export("VideoInfo")]
		public string VideoInfo
		{
			get { return videoInfo; }
			set
			{
				WillChangeValue("VideoInfo");
				videoInfo = value;
				DidChangeValue("VideoInfo");
			}
		}

		[Export("Thumbnail")]
		public NSImage Thumbnail
		{
			get { return thumbnail; }
			set
			{
				WillChangeValue("Thumbnail");
				thumbnail = value;
				DidChangeValue("Thumbnail");
			}
		}

		[Export("Duration")]
		public int Duration
		{
			get { return duration; }
			set
			{
				// DurationFormatted is announced as well, because its getter derives the text from
				// duration whenever no explicit string is set.
				WillChangeValue("Duration");
				WillChangeValue("DurationFormatted");
				duration = value;
				DidChangeValue("Duration");
				DidChangeValue("DurationFormatted");
			}
		}

		[Export("DurationFormatted")]
		public string DurationFormatted
		{
			get
			{
				// An explicit non-empty string wins. Setting it to null or empty falls back to
				// Converters.ConvertDuration(duration).
				if (!string.IsNullOrEmpty(durationFormatted))
					return durationFormatted;

				return Converters.ConvertDuration(duration);
			}
			set
			{
				WillChangeValue("DurationFormatted");
				durationFormatted = value;
				DidChangeValue("DurationFormatted");
			}
		}

		[Export("savePlaylistVideoModelArray")]
		public NSArray SavePlaylistVideos
		{
			// Returns the mutable backing array typed as NSArray, so callers see later changes
			// made by the methods below.
			get { return videos; }
		}

		[Export("addObject:")]
		public void AddVideo(SavePlaylistVideoModel video)
		{
			WillChangeValue("savePlaylistVideoModelArray");
			videos.Add(video);
			DidChangeValue("savePlaylistVideoModelArray");
		}

		/// <summary>
		/// Selector names follow the key-value coding pattern for indexed to-many accessors of
		/// savePlaylistVideoModelArray. Each one is bracketed by change notifications for that key.
		/// </summary>
		[Export("insertObject:inSavePlaylistVideoModelArrayAtIndex:")]
		public void InsertDownload(SavePlaylistVideoModel video, nint index)
		{
			WillChangeValue("savePlaylistVideoModelArray");
			videos.Insert(video, index);
			DidChangeValue("savePlaylistVideoModelArray");
		}

		[Export("removeObjectFromSavePlaylistVideoModelArrayAtIndex:")]
		public void RemoveDownload(nint index)
		{
			WillChangeValue("savePlaylistVideoModelArray");
			videos.RemoveObject(index);
			DidChangeValue("savePlaylistVideoModelArray");
		}

		[Export("setSavePlaylistVideoModelArray:")]
		public void SetPlaylistVideos(NSMutableArray array)
		{
			WillChangeValue("savePlaylistVideoModelArray");
			// Replaces the backing reference rather than copying it, so later edits to the
			// caller's array show through this model.
			videos = array;
			DidChangeValue("savePlaylistVideoModelArray");
		}
	}

	#endregion

	#region Save Playlist Video Data Source

	/// <summary>
	/// Serves one section whose item count is Data.Count. Data must be kept in step with what the
	/// collection view was last told.
	/// </summary>
	public class SavePlaylistVideoDataSource : NSCollectionViewDataSource
	{
		/// <summary>
		/// Gets the parent collection view
		/// </summary>
		public NSCollectionView ParentCollectionView { get; private set; }

		/// <summary>
		/// Gets or sets the displayed videos
		/// </summary>
		public List<SavePlaylistVideoModel> Data { get; set; } = new List<SavePlaylistVideoModel>();

		public SavePlaylistVideoDataSource(NSCollectionView parent)
		{
			ParentCollectionView = parent;
			// The constructor registers itself as the collection view's data source.
			parent.DataSource = this;
		}

		public override nint GetNumberOfSections(NSCollectionView collectionView)
		{
			return 1;
		}

		public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
		{
			return Data.Count;
		}

		public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
		{
			var item = collectionView.MakeItem("SavePlaylistVideo", indexPath) as SavePlaylistVideoController;
			// MakeItem may hand back a recycled item still linked to its previous model. That link
			// is cleared only if it still points here, so the old model's IsSelected changes stop
			// recoloring a cell that now shows another video. Example: an item showing A reused
			// for B leaves A.Controller null and sets B.Controller to the item.
			if (item.Video != null && item.Video.Controller == item)
				item.Video.Controller = null;
			// If indexPath.Item is not less than Data.Count, the list indexer throws
			// ArgumentOutOfRangeException.
			item.Video = Data[(int)indexPath.Item];
			item.Video.Controller = item;
			// Selection and badge size are applied only after Video is assigned, because
			// SetDurationSize reads it.
			item.Selected = item.Video.IsSelected;
			item.SetDurationSize();

			return item;
		}
	}

	#endregion

	#region Save Playlist Video Delegate

	public class SavePlaylistVideoDelegate : NSCollectionViewDelegateFlowLayout
	{
		/// <summary>
		/// Gets or sets the parent view controller
		/// </summary>
		public VDSaveAsController ParentViewController { get; set; }

		public SavePlaylistVideoDelegate(VDSaveAsController parent)
		{
			ParentViewController = parent;
		}

		/// <summary>
		/// Toggles the selection of the clicked item and notifies the parent
		/// </summary>
		public void ItemClicked(SavePlaylistVideoModel model)
		{
			// The model is toggled before the parent is told, so the model's state and the item's
			// colors already reflect the click.
			model.IsSelected = !model.IsSelected;
			ParentViewController.PlaylistVideoClicked(model);
		}
	}

	#endregion
}
