/*
 * Drives one row of a download list. The item controller holds a DownloadModel, lays its controls
 * out for the collection view's width, recolors itself for selection and for light or dark
 * appearance, and turns button clicks into calls on the download's task. Selection is set from the
 * mouse handlers, which first report the model to the collection view's DownloadViewDelegate. The
 * play/pause button's current image is the only record of whether the row shows a running or a
 * paused task, so both ViewWillLayout and PlayPause_Command read it before swapping it.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.Tasks;
using TelmeLin.ViewControllers.Download;
using VD.Core.Enums;

namespace VD.Mac.CollectionViews.Download
{
    [Register ("SimpleDownloadItemController")]
    public partial class SimpleDownloadItemController : NSCollectionViewItem
	{
        private DownloadModel download;

        /// <summary>
        /// The setter brackets the assignment with change notices so bindings on the "Download" key
        /// path refresh.
        /// </summary>
        [Export("Download")]
        public DownloadModel Download 
        { 
            get { return download; }
            set { 
                WillChangeValue("Download");
                download = value;
                DidChangeValue("Download");
            }
        }

        /// <summary>
        /// The row is 260 points narrower than w, and the buttons and progress bar are placed from
        /// the right edge inward. Example: w = 800 gives a 540-wide view; with a 20-wide cancel
        /// button, the cancel button sits at X 520, play/pause at X 500, and the progress bar
        /// becomes 470 wide. The labels read View.Frame.Width, so the view must be resized before
        /// them.
        /// </summary>
        public void Resize(double w)
        {
            View.SetFrameSize(new CoreGraphics.CGSize(w-260, View.Frame.Height));
            boxContainer.SetFrameSize(new CoreGraphics.CGSize(w-260, View.Frame.Height));
            lblTitle.SetFrameSize(new CoreGraphics.CGSize(View.Frame.Width, lblTitle.Frame.Height));
            lblStatus.SetFrameSize(new CoreGraphics.CGSize(View.Frame.Width, lblStatus.Frame.Height));
            btnCancel.SetFrameOrigin(new CoreGraphics.CGPoint(View.Frame.Width - btnCancel.Frame.Width, btnCancel.Frame.Y));
            btnPlayPause.SetFrameOrigin(new CoreGraphics.CGPoint(btnCancel.Frame.X - 20, btnPlayPause.Frame.Y));
            progressBar.SetFrameSize(new CoreGraphics.CGSize(btnPlayPause.Frame.X -30, progressBar.Frame.Height));
        }

        public NSColor BackgroundColor
        {
            get { return boxContainer.FillColor; }
            set { boxContainer.FillColor = value; }
        }

        public NSColor ForegroundColor 
        { 
            get { return lblTitle.TextColor; }
            set { lblTitle.TextColor = lblStatus.TextColor = value;}
        }

        /// <summary>
        /// base.Selected is set before ViewWillLayout so that the image choice there, which treats
        /// a selected row like dark mode, sees the new state. The selected branch then overrides
        /// the dimmed text color that ViewWillLayout applied. Only one of the two progress bars is
        /// visible at a time.
        /// </summary>
        public override bool Selected {
            get { return base.Selected; }
            set { 
                base.Selected = value;
                ViewWillLayout();
                if (value)
                {
                    BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    ForegroundColor = NSColor.White;
                    progressBar.Hidden = true;
                    progressBarSelected.Hidden = false;
                }
                else
                {
                    BackgroundColor = NSColor.Clear;
                    ResetFontColor();
                    progressBar.Hidden = false;
                    progressBarSelected.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Reapplies the looks that depend on appearance. Dimmed text and the cancel image follow
        /// dark mode, and the play/pause image keeps its meaning (play or pause) while switching to
        /// the dark variant when the view is dark or selected. An image that matches neither pair
        /// is left unchanged.
        /// </summary>
        public override void ViewWillLayout ()
        {
            base.ViewWillLayout ();
            var dark = TelmeLin.Common.Helper.IsViewInDarkMode(View);
            ResetFontColor ();
            btnCancel.Image = dark ? NSImage.ImageNamed("tbar_remove_dark") : NSImage.ImageNamed("tbar_remove_light");
            if (btnPlayPause.Image == NSImage.ImageNamed("tbar_playcircle_dark") || btnPlayPause.Image == NSImage.ImageNamed("tbar_playcircle_light"))
            {
                btnPlayPause.Image = dark || Selected ? NSImage.ImageNamed("tbar_playcircle_dark") : NSImage.ImageNamed("tbar_playcircle_light");
            }
            else if (btnPlayPause.Image == NSImage.ImageNamed("tbar_pause_dark") || btnPlayPause.Image == NSImage.ImageNamed("tbar_pause_light"))
            {
                btnPlayPause.Image = dark || Selected ? NSImage.ImageNamed("tbar_pause_dark") : NSImage.ImageNamed("tbar_pause_light");
            }
        }

        /// <summary>
        /// Text is drawn at 49% alpha, white on dark appearance and black on light.
        /// </summary>
        public void ResetFontColor()
        {
            ForegroundColor = TelmeLin.Common.Helper.IsViewInDarkMode(View) ? NSColor.FromRgba(255, 255, 255, 0.49f) : NSColor.FromRgba(0, 0, 0, 0.49f);
        }

        /// <summary>
        /// Without Command held, the row is reported to the delegate and marked selected; with
        /// Command held, only the base handling runs.
        /// </summary>
        public override void MouseDown (NSEvent theEvent)
        {
            if (!theEvent.ModifierFlags.HasFlag (NSEventModifierMask.CommandKeyMask)) 
            {
                if (View.Superview is NSCollectionView) 
                {
                    ((View.Superview as NSCollectionView).Delegate as DownloadViewDelegate).SetManualSelection(download);
                    Selected = true;
                }
            }
            base.MouseDown (theEvent);
        }

        /// <summary>
        /// A right click selects the row whatever modifiers are held.
        /// </summary>
        public override void RightMouseDown (NSEvent theEvent)
        {
            if (View.Superview is NSCollectionView) 
            {
                ((View.Superview as NSCollectionView).Delegate as DownloadViewDelegate).SetManualSelection(download);
                Selected = true;
            }
            base.RightMouseDown (theEvent);
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
            View.WantsLayer = true;
        }

        public SimpleDownloadItemController (IntPtr handle) : base (handle)
		{
            Initialize ();
		}

		[Export ("initWithCoder:")]
		public SimpleDownloadItemController (Foundation.NSCoder coder) : base (coder)
		{
            Initialize ();
		}

		/// <summary>
		/// Loads the "SimpleDownloadItem" nib from the main bundle.
		/// </summary>
		public SimpleDownloadItemController () : base ("SimpleDownloadItem", NSBundle.MainBundle)
		{
            Initialize ();
		}

		public SimpleDownloadItemController (string nibName, NSBundle nibBundle) : base (nibName, nibBundle)
		{
            Initialize ();
		}

		void Initialize ()
		{
		}
        
		/// <summary>
		/// Hides the base View with the typed root view; the cast throws if the nib's root is
		/// another view class.
		/// </summary>
		public new SimpleDownloadItem View {
			get {
				return (SimpleDownloadItem)base.View;
			}
		}

        #region " Control Actions "


        /// <summary>
        /// The download task takes priority: the conversion task is cancelled only when there is no
        /// download task, and nothing happens when Download is null.
        /// </summary>
        [Action ("Cancel_Command:")]
        void Cancel_Command (NSObject sender)
        {
            if (Download != null && Download.OriginalTask != null)
                Download.OriginalTask.Cancel();
            else if (Download != null && Download.OriginalConversionTask != null)
                download.OriginalConversionTask.Cancel();
        }

        [Action ("PlayPause_Command:")]
        void PlayPause_Command (NSObject sender)
        {
            bool dark = TelmeLin.Common.Helper.IsViewInDarkMode(View);
            // A pause image means the row shows a running task, so the click switches to the play
            // image and pauses the task. The image changes even when the task cannot be paused or
            // is absent.
            if (btnPlayPause.Image == NSImage.ImageNamed("tbar_pause_dark") || btnPlayPause.Image == NSImage.ImageNamed("tbar_pause_light"))
            {
                btnPlayPause.Image = dark || Selected ? NSImage.ImageNamed("tbar_playcircle_dark") : NSImage.ImageNamed("tbar_playcircle_light");
                if (Download != null && Download.OriginalTask != null && Download.OriginalTask.CanBePaused)
                    Download.OriginalTask.Pause();
            }
            else
            {
                btnPlayPause.Image = dark || Selected ? NSImage.ImageNamed("tbar_pause_dark") : NSImage.ImageNamed("tbar_pause_light");
                // A resumable task goes back through TaskManager, and any exception from it is
                // discarded while the pause image stays shown. Otherwise a task that can be
                // downloaded again is set to Waiting.
                if (Download != null && Download.OriginalTask != null && Download.OriginalTask.CanBeResumed)
                {
                    try {
                        TaskManager.Instance.ResumeTask(Download.OriginalTask);
                    }
                    catch (Exception) { }
                }
                else if (Download != null && Download.OriginalTask != null && Download.OriginalTask.CanBeReDownloaded)
                    Download.OriginalTask.Status = TaskStatus.Waiting;
            }
        }
        #endregion
    }
}
