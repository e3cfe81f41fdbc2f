/*
 * Presents one DownloadModel as an item in an NSCollectionView. On load it fits its subviews to
 * the main window width and starts a 30 ms timer. The timer polls whichever task the model carries
 * (download, conversion, merge or completed) to choose between the progress bars and the
 * duration/size labels, and animates the bars for live downloads. Clicks and double-clicks go to
 * the DownloadViewDelegate found through the enclosing collection view. The run/pause button's
 * image doubles as its state: RunPauseCommand reads it to decide between pausing and resuming, and
 * the Selected setter swaps its blue and white variants.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.Enums;
using VD.Core.Localization;
using TelmeLin.Common;
using VD.Core.Common;
using VD.Core.Tasks;
using TelmeLin.ViewControllers.Download;

namespace VD.Mac.TableViews.Download
{
    public partial class DownloadItemTableController : NSCollectionViewItem
    {

        #region Private Variables

        /// <summary>
        /// Backing field for Download; the timer callback and the mouse handlers read it directly,
        /// so it must be set before they run.
        /// </summary>
        private DownloadModel download;
        /// <summary>
        /// Created at most once per item; the null check in InitializeLiveTimer keeps a second
        /// ViewDidLoad from starting another timer.
        /// </summary>
        private PclTimer progressTimer;

        #endregion

        #region Constructors

        public DownloadItemTableController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public DownloadItemTableController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public DownloadItemTableController() : base("DownloadItemTable", NSBundle.MainBundle)
        {
            Initialize();
        }

        public DownloadItemTableController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        #endregion

        #region Computed Properties

        /// <summary>
        /// Casts the nib's root view; this throws if that view is not a DownloadItemTable.
        /// </summary>
        public new DownloadItemTable View => (DownloadItemTable)base.View;

        [Export("Download")]
        public DownloadModel Download 
        {

            get => download;
            // The WillChangeValue/DidChangeValue pair lets key-value observers of the exported
            // "Download" key see the new model.
            set
            {
                WillChangeValue("Download");
                download = value;
                DidChangeValue("Download");
            }
        }

        #endregion

        #region Override Methods

        public override void ViewDidLoad()
        {
            // Gives the view a reference back to this controller.
            View.ParentController = this;

            // Both bars start hidden; the timer decides later whether they show, and the Selected
            // setter only swaps them while one of them is visible.
            Progress.Hidden = true;
            ProgressSelected.Hidden = true;

            imgThumbnail.WantsLayer = true;
            imgThumbnail.Layer.CornerRadius = 2;
            imgThumbnail.Layer.BorderWidth = 0.5f;
            imgThumbnail.Layer.BorderColor = NSColor.Black.ColorWithAlphaComponent(0.21f).CGColor;


            // The row is 20 points narrower than the window, e.g. a window 800 wide gives a row
            // 780 wide; with no main window the cached width is used, and if that is 0 nothing is
            // resized.
            if (NSApplication.SharedApplication.MainWindow != null)
            {
				Resize((double)(NSApplication.SharedApplication.MainWindow.Frame.Width - 20));
			}
			else {
				if(TelmeLin.Common.Helper.MainWindowWidth>0){
					Resize((double)(TelmeLin.Common.Helper.MainWindowWidth - 20));
				}
			}
            InitializeLiveTimer();
            base.ViewDidLoad();
        }

        /// <summary>
        /// For a completed download whose ending has finished, the mouse position is ignored: the
        /// hover box is shown exactly when the task has children. Otherwise the hover and normal
        /// boxes simply follow mouseOver.
        /// </summary>
        public void SwitchMouseOver(bool mouseOver, bool overThumbnail)
        {

            if (this.Download.OriginalTaskStatus == TaskStatus.Completed && this.Download.OnEndingFinished)
            {
                var hasChildren = false;
                if (this.Download.OriginalTask != null
                && this.Download.OriginalTask.Children != null
                && this.Download.OriginalTask.Children.Count>0)
                {
                    hasChildren = true;
                }
					
                boxHover.Hidden = !hasChildren;
                boxNormal.Hidden = hasChildren;
            }
            else
            {
                boxHover.Hidden = !mouseOver;
                boxNormal.Hidden = mouseOver;
            }
        }

        /// <summary>
        /// A plain click makes this row the delegate's manual selection; a Command-click skips that
        /// and is left to the base handling.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)
               && View.Superview is NSCollectionView)
            {
                
                var del = GetDelegate();
                del.SetManualSelection(download);
                    
                this.Selected = true;
            }
            base.MouseDown(theEvent);
        }

        /// <summary>
        /// A right-click selects the row whatever the modifier keys, so it becomes the current
        /// selection.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (View.Superview is NSCollectionView)
            {
                var del = GetDelegate();
                del.SetManualSelection(download);
                this.Selected = true;
            }
            base.RightMouseDown(theEvent);
        }

        public NSColor BackgroundColor
        {
            get => boxContainer.FillColor;
            set => boxContainer.FillColor = value;
        }

        public NSColor ForegroundColor
        {
            get => txtTitle.TextColor;
            // One assignment colors all four text fields; the getter reports only the title's
            // color.
            set => txtTitle.TextColor = txtStatus.TextColor = txtDuration.TextColor = txtFileSize.TextColor = value;
        }

        /// <summary>
        /// Lays the row out from right to left, each step reading a frame set by the step before.
        /// For example, with w = 780 and a status field 100 wide, the status field's X is 667, both
        /// boxes end at 667, and the title stretches to boxNormal's left edge.
        /// </summary>
        public void Resize(double w)
        {
            boxContainer.SetFrameSize(new CGSize(w, boxContainer.Frame.Height));
            txtStatus.SetFrameOrigin(new CGPoint(w - txtStatus.Frame.Width -13, txtStatus.Frame.Y));
            boxNormal.SetFrameOrigin(new CGPoint(txtStatus.Frame.X - boxNormal.Frame.Width, boxNormal.Frame.Y));
            boxHover.SetFrameOrigin(new CGPoint(txtStatus.Frame.X - boxHover.Frame.Width, boxHover.Frame.Y));
            txtTitle.SetFrameSize(new CGSize(boxNormal.Frame.X - txtTitle.Frame.X, txtTitle.Frame.Height));
        }

        public void ResetFontColor()
        {
            var isDarkMode = TelmeLin.Common.Helper.IsViewInDarkMode(View);
            // Text is white in dark mode and black otherwise; the title gets alpha 0.82 and the
            // other labels 0.72.
            txtTitle.TextColor = isDarkMode ? NSColor.FromRgba(255, 255, 255, 0.82f) : NSColor.FromRgba(0, 0, 0, 0.82f);
            txtStatus.TextColor = txtDuration.TextColor = txtFileSize.TextColor = isDarkMode ? NSColor.FromRgba(255, 255, 255, 0.72f) : NSColor.FromRgba(0, 0, 0, 0.72f);

        }

        public override void ViewWillLayout()
        {
            // The icons are picked again on every layout pass, so they follow appearance changes.
            imgPlayVideo.Image = TelmeLin.Common.Helper.IsViewInDarkMode(View) ? NSImage.ImageNamed("video_dark") : NSImage.ImageNamed("video_light");
            imgGroup.Image = TelmeLin.Common.Helper.IsViewInDarkMode(View) ? NSImage.ImageNamed("tbar_playlist_dark") : NSImage.ImageNamed("tbar_playlist_light");

			// Setting Selected again reruns its setter, which reapplies the selection colors or
			// the dark/light text colors for the current appearance.
			Selected = this.Selected;
			
            base.ViewWillLayout();
        }

        /// <summary>
        /// Selected gives a blue fill with white text and icons, unselected a clear fill with blue
        /// icons. While a bar is showing, an unfinished item shows ProgressSelected when selected
        /// and Progress otherwise, and the hidden bar is also moved to Y = -500. An item with
        /// OriginalCompletedTask hides both bars.
        /// </summary>
        public override bool Selected
        {
            get => base.Selected;
            set
            {
                base.Selected = value;

                if (value)
                {
                    BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    ForegroundColor = NSColor.White;

                    if (!Progress.Hidden||!ProgressSelected.Hidden)
                    {
                        if (this.Download.OriginalCompletedTask == null)
                        {
                            Progress.Hidden = true;
                            Progress.SetFrameOrigin(new CGPoint(Progress.Frame.X, -500));
                            ProgressSelected.Hidden = false;
                            ProgressSelected.SetFrameOrigin(new CGPoint(Progress.Frame.X, 10));
                        }
                        else
                        {
                            Progress.Hidden = true;
                            ProgressSelected.Hidden = true;
						}
                            
                    }

                    // Only a play or pause image in the other color is swapped; any other image is
                    // left as it is.
                    if (btnRunPause.Image == NSImage.ImageNamed("d_play_blue"))
                        btnRunPause.Image = NSImage.ImageNamed("d_play_white");
                    else if (btnRunPause.Image == NSImage.ImageNamed("d_pause_blue"))
                        btnRunPause.Image = NSImage.ImageNamed("d_pause_white");

                    btnCancel.Image = NSImage.ImageNamed("d_close_white");
                }
                else
                {
                    BackgroundColor = NSColor.Clear;
                    ResetFontColor();

                    if (!Progress.Hidden || !ProgressSelected.Hidden)
                    {

                        if (this.Download.OriginalCompletedTask == null)
                        {
                            
                            Progress.Hidden = false;
                            Progress.SetFrameOrigin(new CGPoint(Progress.Frame.X, 10));
                            ProgressSelected.Hidden = true;
                            ProgressSelected.SetFrameOrigin(new CGPoint(Progress.Frame.Y, -500));
                        }
                        else { 
                            Progress.Hidden = true;
                            ProgressSelected.Hidden = true;
                        }
                    }
                    if (btnRunPause.Image == NSImage.ImageNamed("d_play_white"))
                        btnRunPause.Image = NSImage.ImageNamed("d_play_blue");
                    else if (btnRunPause.Image == NSImage.ImageNamed("d_pause_white"))
                        btnRunPause.Image = NSImage.ImageNamed("d_pause_blue");

                    btnCancel.Image = NSImage.ImageNamed("d_close_blue");
                }
            }
        }

        /// <summary>
        /// A double-click expands a master task through the delegate. Otherwise it asks the
        /// delegate to play the target file, or shows a "file not ready" alert if the file does not
        /// exist yet.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
			if (theEvent.ClickCount > 1)
            {
                var del = GetDelegate();
                if (this.Download.IsMasterDownloadTask)
                {
                    del.ExpandItem(this.Download);
                }
                else
                {
					
                    if (!File.Exists(this.Download.SpecifiedTargetFile))
                    {
                        TelmeLin.Common.Helper.ShowAlert(LocExtension.GetString("FileNotReady"), NSAlertStyle.Critical, false);
                        // Returning here skips base.MouseUp for this click.
                        return;
                    }
                   
                    del.PlayItem(this.Download);
                }
            }
			base.MouseUp(theEvent);
        }

		#endregion

		#region Actions

        /// <summary>
        /// A call with a null sender does nothing. For a download task, every cancellable child is
        /// cancelled and then the parent if it allows it. If nothing can be cancelled, for example
        /// a finished task with no children, the item is removed from the list instead. A
        /// conversion task is cancelled while converting and removed otherwise.
        /// </summary>
        partial void CancelCommand(NSObject sender)
        {
            if (sender == null) return;

            var del = GetDelegate();
            if (this.Download != null && this.Download.OriginalTask != null)
            {
                var hasChildren = this.Download.OriginalTask.Children != null && this.Download.OriginalTask.Children.Count > 0;
                var canCancel = hasChildren
                    ? this.Download.OriginalTask.Children.Any(t => t.CanBeCanceled)
                    : this.Download.OriginalTask.CanBeCanceled;

                if (!canCancel)
                {
                    del.RemoveItem(this.Download, true);
                    return;
                }

                if (hasChildren)
                {
                    foreach (var child in this.Download.OriginalTask.Children)
                    {
                        if (child.CanBeCanceled)
                            child.Cancel();
                    }
                }

                if (this.Download.OriginalTask.CanBeCanceled)
                    this.Download.OriginalTask.Cancel();
            }
            else if (this.Download != null && this.Download.OriginalConversionTask != null)
            {
                if (download.OriginalConversionTask.Status == TaskStatus.Converting)
                    download.OriginalConversionTask.Cancel();
                else
                    del.RemoveItem(this.Download, true);
            }
        }

        /// <summary>
        /// Opens the target file in the system's default application, after the same existence
        /// check used for double-clicks.
        /// </summary>
        partial void Play_Command(NSObject sender)
        {
            if (sender == null) return;

            if (!File.Exists(this.Download.SpecifiedTargetFile))
            {
                TelmeLin.Common.Helper.ShowAlert(LocExtension.GetString("FileNotReady"), NSAlertStyle.Critical, false);
                return;
            }

            TelmeLin.Common.Helper.OpenWithDefaultApplication(this.Download.SpecifiedTargetFile);
        }

        partial void RunPauseCommand(NSObject sender)
        {
            if (sender == null) return;

            // A pause icon in either color means the task is taken to be running.
            var isRunning = btnRunPause.Image == NSImage.ImageNamed("d_pause_blue") || btnRunPause.Image == NSImage.ImageNamed("d_pause_white");
            if (isRunning)
            {
                btnRunPause.Image = Selected ? NSImage.ImageNamed("d_play_white") : NSImage.ImageNamed("d_play_blue");
                // The icon changes even when the task refuses to pause or resume, or has no
                // OriginalTask.
                if (this.Download != null && this.Download.OriginalTask != null && this.Download.OriginalTask.CanBePaused)
                    this.Download.OriginalTask.Pause();
            }
            else
            {
                btnRunPause.Image = Selected ? NSImage.ImageNamed("d_pause_white") : NSImage.ImageNamed("d_pause_blue");
                if (this.Download != null && this.Download.OriginalTask != null && this.Download.OriginalTask.CanBeResumed)
                {
                    // An exception from ResumeTask is discarded, and the pause icon set above
                    // stays.
                    try
                    {
                        TaskManager.Instance.ResumeTask(this.Download.OriginalTask);
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (this.Download != null && this.Download.OriginalTask != null && this.Download.OriginalTask.CanBeReDownloaded)
                {
                    // A task that cannot resume but can be downloaded again is put back into the
                    // queue by setting its status.
                    this.Download.OriginalTask.Status = TaskStatus.Queued;
                }
            }
        }

		#endregion

		#region Methods

		/// <summary>
		/// Returns null when the view is not directly inside an NSCollectionView or the collection
		/// view's delegate is not a DownloadViewDelegate.
		/// </summary>
		private DownloadViewDelegate GetDelegate()
        {
            var cv = View.Superview as NSCollectionView;
            if (cv != null)
            {
                return cv.Delegate as DownloadViewDelegate;
            }
            return null;
        }

        /// <summary>
        /// The timer callback checks the task kinds in a fixed order: download, conversion, merge,
        /// completed. It stops itself only for a completed conversion or a completed item; for the
        /// other kinds it keeps polling.
        /// </summary>
        private void InitializeLiveTimer()
        {
            if (progressTimer == null)
            {
                progressTimer = new PclTimer(TimeSpan.FromMilliseconds(30), () =>
                {
                    if (download.OriginalTask != null)
                    {
                        // The bars hide once a download has completed and run its ending, or has
                        // failed; the duration and size labels are shown exactly when the bars are
                        // hidden.
                        Progress.Hidden = ProgressSelected.Hidden = (download.OriginalTask.Status == VD.Core.Enums.TaskStatus.Completed && download.OriginalTask.OnEndingWasRun) || download.OriginalTask.Status == VD.Core.Enums.TaskStatus.Error;
                        txtDuration.Hidden = txtFileSize.Hidden = !Progress.Hidden;
                    }
                    else if (download.OriginalConversionTask != null)
                    {
                        Progress.Hidden = ProgressSelected.Hidden = download.OriginalConversionTask.Status == VD.Core.Enums.TaskStatus.Completed || download.OriginalConversionTask.Status == VD.Core.Enums.TaskStatus.Error;
                        txtDuration.Hidden = txtFileSize.Hidden = !Progress.Hidden;
                        if (download.OriginalConversionTask.Status == VD.Core.Enums.TaskStatus.Completed)
                        {
                            progressTimer.Stop();
                        }
                    }
                    else if (download.OriginalMergeTask != null)
                    {
                        Progress.Hidden = ProgressSelected.Hidden = download.OriginalMergeTask.Status == VD.Core.Enums.TaskStatus.Completed || download.OriginalMergeTask.Status == VD.Core.Enums.TaskStatus.Error;
                        txtDuration.Hidden = txtFileSize.Hidden = !Progress.Hidden;
                    }
                    else if (download.OriginalCompletedTask != null)
                    {
                        Progress.Hidden = true;
                        ProgressSelected.Hidden = true;
                        txtDuration.Hidden = txtFileSize.Hidden = !Progress.Hidden;
                        progressTimer.Stop();
                    }


                    // Only live downloads go on to the animation below; live progress has no known
                    // total.
                    if(Progress == null || download == null || download.OriginalTask == null || !download.OriginalTask.IsLive) return;

                    if (download.OriginalTask.Status != VD.Core.Enums.TaskStatus.Working)
                    {
                        Progress.DoubleValue = 0;
						ProgressSelected.DoubleValue = 0;
                    }
                    else
                    {
                        // The bars count 1 to 100 and wrap, so a value of 100 becomes 1; at one
                        // step per 30 ms a cycle takes about 3 seconds. A task that is not working
                        // resets both bars to 0.
                        Progress.DoubleValue = Progress.DoubleValue >= 100 ? 1 : Progress.DoubleValue + 1;
                        ProgressSelected.DoubleValue = ProgressSelected.DoubleValue >= 100 ? 1 : ProgressSelected.DoubleValue + 1;
                    }
                }, false);

                progressTimer.Start();
            }
        }

        #endregion
    }
}
