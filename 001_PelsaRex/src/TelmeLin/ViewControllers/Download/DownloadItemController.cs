/*
 * Drives one cell of a downloads collection view by mirroring a DownloadModel's task state onto
 * its thumbnail, duration badge, progress bars and buttons. ViewDidLoad starts a 30 ms timer. On
 * each tick the timer reads the model's main, conversion, merge or completed task and shows or
 * hides a pair of progress indicators. The Selected setter then decides which indicator of that
 * pair is visible and recolors the cell. Mouse handlers select the item and send double-clicks
 * through the collection view's DownloadViewDelegate, while the button actions pause, resume,
 * requeue, cancel or remove the task. SetDurationSize, SwitchMouseOver and MouseUp use Download
 * without a null check, so it must be set before they run.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Tasks;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.Download
{
    [Register("DownloadItemController")]
    public partial class DownloadItemController : NSCollectionViewItem
    {
        /// <summary>
        /// Backing field for Download; the timer closure reads it on every tick and returns early
        /// while it is null.
        /// </summary>
        DownloadModel download;
        /// <summary>
        /// Created once per controller by InitializeLiveTimer. It is stopped only when a conversion
        /// task reaches Success or a completed task is shown.
        /// </summary>
        private PclTimer progressTimer;

        #region Constructors

        // Called when created from unmanaged code
        public DownloadItemController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DownloadItemController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public DownloadItemController() : base("DownloadItem", NSBundle.MainBundle)
        {
            Initialize();
        }

        public DownloadItemController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        public override void ViewDidLoad()
        {
            // Gives the DownloadItem view a reference back to this controller.
            View.ParentController = this;

            // The timer starts before the indicators are hidden below. Its callback later sets
            // them visible again when the task is unfinished.
            InitializeLiveTimer();

            Progress.Hidden = true;
            ProgressSelected.Hidden = true;

            // WantsLayer makes AppKit create a backing layer, so Layer is non-null for the corner
            // radius and border set next: 2 pt corners and a 0.5 pt black border at 21% alpha.
            imgThumbnail.WantsLayer = true;
            imgThumbnail.Layer.CornerRadius = 2;
            imgThumbnail.Layer.BorderWidth = 0.5f;
            imgThumbnail.Layer.BorderColor = AppKit.NSColor.Black.ColorWithAlphaComponent (0.21f).CGColor;

            base.ViewDidLoad();
        }
        
        /// <summary>
        /// Hides the base View with a typed cast, which throws InvalidCastException if the loaded
        /// view is not a DownloadItem.
        /// </summary>
        public new DownloadItem View { get { return (DownloadItem)base.View; } }

        /// <summary>
        /// Exported so Objective-C key-value coding can reach it. The Will/DidChangeValue pair
        /// notifies observers of the "Download" key on every assignment.
        /// </summary>
        [Export("Download")]
        public DownloadModel Download
        {
            get { return download; }
            set
            {
                WillChangeValue("Download");
                download = value;
                DidChangeValue("Download");
            }
        }

        /// <summary>
        /// Hides the duration badge when there is no duration. Otherwise it sizes the badge to the
        /// text plus 10 pt and pins it 9 pt from the right edge. For example, with text 40 px wide
        /// in a 200 pt view, the width is 50 and x = 200 - 50 - 9 = 141.
        /// </summary>
        public void SetDurationSize()
        {
            if ((this.Download.Duration == 0) && ((download.DurationFormatted == "00:00" || download.DurationFormatted == "00:00:00")))
            {
                this.boxDuration.Hidden = this.lblDuration.Hidden = true;
            }
            else
            {
                var maxTextWidth = Helper.GetStringLengthInPixels(this.Download.DurationFormatted, lblDuration.Font) + 10;
                this.boxDuration.SetFrameSize(new CGSize(maxTextWidth, this.boxDuration.Frame.Height));
                this.lblDuration.SetFrameSize(new CGSize(maxTextWidth, this.lblDuration.Frame.Height));
                this.boxDuration.SetFrameOrigin(
                    new CGPoint(
                        View.Frame.Width - maxTextWidth - 9,
                        this.boxDuration.Frame.Y));
                this.lblDuration.SetFrameOrigin(
                    new CGPoint(
                        View.Frame.Width - maxTextWidth - 9,
                        this.lblDuration.Frame.Y));
                boxDuration.Hidden = lblDuration.Hidden = false;
            }
        }

        /// <summary>
        /// A Command-click skips the manual selection and goes straight to the base handler. This
        /// requires the collection view's delegate to be a DownloadViewDelegate, because
        /// GetDelegate returns null otherwise.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (!theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
            {
                if (View.Superview is NSCollectionView)
                {
                    this.GetDelegate().SetManualSelection(download);
                    this.Selected = true;
                }
            }

            base.MouseDown(theEvent);
        }

        /// <summary>
        /// Selects the item on a right click whatever modifiers are held, before base handling
        /// runs.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (View.Superview is NSCollectionView)
            {
                this.GetDelegate().SetManualSelection(download);
                this.Selected = true;
            }
            base.RightMouseDown(theEvent);
        }

        /// <summary>
        /// There are two modes. A finished download (Success status with OnEndingFinished) can show
        /// the play overlay and the blurred thumbnail, but only over the thumbnail and only when
        /// the task has no children. For example, a finished item with no children, hovered outside
        /// the thumbnail, gets a hidden overlay, a disabled play button, the normal image, hidden
        /// actions and a hidden status.
        /// </summary>
        public void SwitchMouseOver(bool mouseOver, bool overThumbnail, bool fromMouseMove = false)
        {
            if ((Download.OriginalTaskStatus == TaskStatus.Success) && Download.OnEndingFinished)
            {
                bool hasChildren = false;

                if ((Download.OriginalTask != null) && (Download.OriginalTask.Children != null) && (Download.OriginalTask.Children.Count > 0))
                {
                    hasChildren = true;
                }

                this.boxPlay.Hidden = !mouseOver || !overThumbnail || hasChildren;
                this.btnPlay.Enabled = mouseOver && overThumbnail && !(hasChildren);

                // The blur transition is skipped for mouse-move updates and for items with
                // children.
                if (!fromMouseMove && !hasChildren)
                {
                    Helper.ApplyBlurTransition(imgThumbnail, "videoImageAnimation");
                }

                this.imgThumbnail.Image = mouseOver && overThumbnail ? this.Download.BlurredThumbnail : this.Download.Thumbnail;
                this.ActionsContainer.Hidden = !hasChildren || !mouseOver;
                this.Status.Hidden = hasChildren || mouseOver;
            }
            else
            {
                // Unfinished items apply the transition unless they are master tasks. On hover
                // they swap the status text for the action buttons.
                if (!this.download.IsMasterDownloadTask)
                {
                    Helper.ApplyBlurTransition(imgThumbnail, "videoImageAnimation");
                }
                this.ActionsContainer.Hidden = (!mouseOver);
                this.Status.Hidden = mouseOver;
                boxPlay.Hidden = true;
                btnPlay.Enabled = false;
                this.imgThumbnail.Image = this.Download.Thumbnail;
            }

            // Applies the same zero-duration test as SetDurationSize again, so hover changes never
            // reveal an empty badge.
            if ((Download.Duration == 0) && (download.DurationFormatted == "00:00" || download.DurationFormatted == "00:00:00"))
            {
                this.boxDuration.Hidden = this.lblDuration.Hidden = true;
            }
        }

        public override void MouseUp(NSEvent theEvent)
        { 
            // ClickCount above 1 marks a double click. A master task expands in the delegate, and
            // any other item plays only if its target file exists.
            if (theEvent.ClickCount > 1)
            {
                var del = GetDelegate();

                if (this.Download.IsMasterDownloadTask)
                {
                    del.ExpandItem(this.Download);
                }
                else
                {
                    if (System.IO.File.Exists(Download.SpecifiedTargetFile) == false)
                    {
                        Helper.ShowAlert(LocExtension.GetString("FileNotReady"), NSAlertStyle.Critical);
                        // Returns before base.MouseUp, so the base class does not receive this
                        // mouse-up when the file is missing.
                        return;
                    }
                    else
                    {
                        del.PlayItem(this.Download);
                    }
                }
            }
            base.MouseUp(theEvent);
        }

        /// <summary>
        /// Returns null when the view is not inside an NSCollectionView or when the delegate is of
        /// another type.
        /// </summary>
        private DownloadViewDelegate GetDelegate()
        {
            var collectionView = (View.Superview as NSCollectionView);
            if (collectionView != null)
            {
                return (collectionView.Delegate as DownloadViewDelegate);
            }
            return null;
        }

        void InitializeLiveTimer()
        {
            // The guard keeps a single timer per controller even if ViewDidLoad runs again.
            if (progressTimer == null)
            {
                progressTimer = new PclTimer(TimeSpan.FromMilliseconds(30), () =>
                {
                    if (download == null)
                    {
                        return;
                    }

                    // Branches are checked in priority order: main task, conversion task, merge
                    // task, then completed task. Only the first non-null one sets the indicators.
                    if (download.OriginalTask != null)
                    {
                        // A single task counts as finished on Success after OnEndingWasRun, or on
                        // SuccessWithWarnings. A master task also needs every child to have
                        // succeeded. For example, a Success parent with children [Success,
                        // Running] leaves areChildrenFinished false, so the bars stay visible.
                        var isSingleTask = (download.OriginalTask.Status == TaskStatus.Success && download.OriginalTask.OnEndingWasRun) ||
                                           download.OriginalTask.Status == TaskStatus.SuccessWithWarnings;
                        var areChildrenFinished = true;
                        if (download.IsMasterDownloadTask && download.OriginalTask.Children != null)
                        {
                            foreach (var child in download.OriginalTask.Children)
                            {
                                if ((child.Status != TaskStatus.Success) && (child.Status != TaskStatus.SuccessWithWarnings))
                                {
                                    areChildrenFinished = false;
                                    break;
                                }
                            }
                        }
                        var isTaskFinished = isSingleTask && areChildrenFinished;
                        // Both indicators get the same value here. The Selected setter later
                        // chooses which one of the pair stays shown.
                        Progress.Hidden = ProgressSelected.Hidden = isTaskFinished;
                    }
                    else if (download.OriginalConversionTask != null)
                    {
                        Progress.Hidden = ProgressSelected.Hidden =
                            download.OriginalConversionTask.Status == TaskStatus.Success ||
                            download.OriginalConversionTask.Status == TaskStatus.SuccessWithWarnings;
                        // The timer stops only on plain Success; SuccessWithWarnings hides the
                        // bars but keeps ticking.
                        if (download.OriginalConversionTask.Status == TaskStatus.Success)
                        {
                            progressTimer.Stop();
                        }
                    }
                    else if (download.OriginalMergeTask != null)
                    {
                        Progress.Hidden = ProgressSelected.Hidden =
                            download.OriginalMergeTask.Status == TaskStatus.Success ||
                            download.OriginalMergeTask.Status == TaskStatus.SuccessWithWarnings;
                    }
                    else if (download.OriginalCompletedTask != null)
                    {
                        Progress.Hidden = true;
                        ProgressSelected.Hidden = true;
                        progressTimer.Stop();
                    }

                    // The live-progress animation below applies only to downloads with a main
                    // task.
                    if (Progress == null || download == null || download.OriginalTask == null)
                    {
                        return;
                    }

                    if (download.OriginalTask.IsLive)
                    {
                        if (download.OriginalTask.Status == TaskStatus.Running)
                        {
                            // For live streams the bar sweeps up by 1 each tick and wraps to 1
                            // once it reaches 100. At 30 ms per tick, going from 1 to 100 takes 99
                            // ticks, about 3 seconds. Any non-running live task resets the bar to
                            // 0.
                            Progress.DoubleValue = Progress.DoubleValue >= 100 ? 1 : Progress.DoubleValue + 1;
                            ProgressSelected.DoubleValue = ProgressSelected.DoubleValue >= 100 ? 1 : ProgressSelected.DoubleValue + 1;
                        }
                        else
                        {
                            Progress.DoubleValue = 0;
                            ProgressSelected.DoubleValue = 0;
                        }
                    }
                }, false);

                progressTimer.Start();
            }
        }

        public void SetThumbnailScale()
        {
            this.imgThumbnail.ImageScaling = NSImageScale.ProportionallyUpOrDown;
        }

        public NSColor BackgroundColor
        {
            get { return Background.FillColor; }
            set { Background.FillColor = value; }
        }

        /// <summary>
        /// A white border is drawn with zero width; any other color gets width 1.
        /// </summary>
        public NSColor BackgroundBorder
        {
            get { return Background.BorderColor; }
            set
            {
                Background.BorderColor = value;
                if (value == NSColor.White)
                {
                    Background.BorderWidth = 0; 
                }
                else
                {
                    Background.BorderWidth = 1;
                }
            }
        }

        /// <summary>
        /// The getter reads only the title color, while the setter writes both the title and the
        /// status.
        /// </summary>
        public NSColor ForegroundColor
        {
            get { return VideoTitle.TextColor; }
            set 
            { 
                VideoTitle.TextColor = value;
                Status.TextColor = value;
            }
        }

        public void ResetFontColor()
        {
            // Dark mode uses white text and light mode uses black, with the title at 82% alpha and
            // the status at 72%.
            var isInDarkMode = Helper.IsViewInDarkMode(View);
            VideoTitle.TextColor = isInDarkMode ? NSColor.FromRgba(255, 255, 255, 0.82f) : NSColor.FromRgba(0, 0, 0, 0.82f);
            Status.TextColor = isInDarkMode ? NSColor.FromRgba(255, 255, 255, 0.72f) : NSColor.FromRgba(0, 0, 0, 0.72f);
        }

        public override void ViewWillLayout()
        {
            // Reassigning Selected re-runs its setter on each layout. This recomputes the colors
            // through ResetFontColor after an appearance change.
            Selected = Selected;
            lblPlaylistItemsNumber.TextColor = Helper.IsViewInDarkMode(View) ? NSColor.White : NSColor.Black;
            imgPlaylistIcon.Image = Helper.IsViewInDarkMode(View) ? NSImage.ImageNamed("playlist-white") : NSImage.ImageNamed("playlist-grey");
            base.ViewWillLayout();
        }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;

                // Selected cells get a blue (31,118,250) fill and white text. The visible
                // indicator is swapped rather than recolored: Progress moves to y = -500, outside
                // the cell, and ProgressSelected moves to y = 19 at Progress's x position.
                if (value)
                {
                    this.BackgroundColor = NSColor.FromRgb(31, 118, 250);
                    this.ForegroundColor = NSColor.White;

                    // The swap only happens when an indicator is already visible, so a finished
                    // item is not revealed. In that case download must be non-null, because its
                    // OriginalCompletedTask is read.
                    if (!Progress.Hidden || !ProgressSelected.Hidden)
                    {
                        if (download.OriginalCompletedTask == null)
                        {
                            Progress.Hidden = true;
                            Progress.SetFrameOrigin(new CGPoint(Progress.Frame.X, -500));
                            ProgressSelected.Hidden = false;
                            ProgressSelected.SetFrameOrigin(new CGPoint(Progress.Frame.X, 19));
                        }
                        else
                        {
                            Progress.Hidden = true;
                            ProgressSelected.Hidden = true;
                        }
                    }

                    // Icons are matched against named images to keep the play or pause state while
                    // switching between the blue and white variants.
                    if (PlayPauseButton.Image == NSImage.ImageNamed("d_play_blue"))
                    {
                        this.PlayPauseButton.Image = NSImage.ImageNamed("d_play_white");
                    }
                    else if (PlayPauseButton.Image == NSImage.ImageNamed("d_pause_blue"))
                    {
                        this.PlayPauseButton.Image = NSImage.ImageNamed("d_pause_white");
                    }

                    RemoveButton.Image = NSImage.ImageNamed("d_close_white");
                }
                else
                {
                    // Deselection reverses the swap: Progress returns to y = 19 and
                    // ProgressSelected moves off to y = -500. Text colors come back from
                    // ResetFontColor.
                    this.BackgroundColor = NSColor.Clear;
                    ResetFontColor();

                    if (!Progress.Hidden || !ProgressSelected.Hidden)
                    {
                        if (download.OriginalCompletedTask == null)
                        {
                            Progress.Hidden = false;
                            Progress.SetFrameOrigin(new CGPoint(Progress.Frame.X, 19));
                            ProgressSelected.Hidden = true;
                            ProgressSelected.SetFrameOrigin(new CGPoint(Progress.Frame.X, -500));
                        }
                        else
                        {
                            Progress.Hidden = true;
                            ProgressSelected.Hidden = true;
                        }
                    }

                    if (PlayPauseButton.Image == NSImage.ImageNamed("d_play_white"))
                    {
                        this.PlayPauseButton.Image = NSImage.ImageNamed("d_play_blue");
                    }
                    else if (PlayPauseButton.Image == NSImage.ImageNamed("d_pause_white"))
                    {
                        this.PlayPauseButton.Image = NSImage.ImageNamed("d_pause_blue");
                    }

                    RemoveButton.Image = NSImage.ImageNamed("d_close_blue");
                }
            }
        }

        partial void Play_Command(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            if (this.Download == null)
            {
                return;
            }

            // A missing target file shows an alert instead of opening.
            if (System.IO.File.Exists(Download.SpecifiedTargetFile) == false)
            {
                Helper.ShowAlert(LocExtension.GetString("FileNotReady"), NSAlertStyle.Critical);
                return;
            }

            Helper.OpenWithDefaultApplication(Download.SpecifiedTargetFile);
        }

        partial void PlayPauseClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            // The pause icon means the task is treated as running. The icon is changed before the
            // task call, whether or not the task accepts the pause. The white or blue variant
            // follows Selected, as in its setter.
            if (PlayPauseButton.Image == NSImage.ImageNamed("d_pause_blue") ||
                PlayPauseButton.Image == NSImage.ImageNamed("d_pause_white"))
            {
                PlayPauseButton.Image = Selected ? NSImage.ImageNamed("d_play_white") : NSImage.ImageNamed("d_play_blue");
                if (this.Download != null && this.Download.OriginalTask != null && this.Download.OriginalTask.CanBePaused)
                {
                    Download.OriginalTask.Pause();
                }
            }
            else
            {
                PlayPauseButton.Image = Selected ? NSImage.ImageNamed("d_pause_white") : NSImage.ImageNamed("d_pause_blue");
                // Resume is tried only for a Paused task that can be resumed, and exceptions from
                // ResumeTask are discarded. Otherwise, a task that can be re-downloaded is put
                // back to Queued.
                if (this.Download != null && this.Download.OriginalTask != null && this.Download.OriginalTask.CanBeResumed && Download.OriginalTask.Status == TaskStatus.Paused)
                {
                    try
                    {
                        TaskManager.Instance.ResumeTask(Download.OriginalTask);
                    }
                    catch { }
                }
                else if (this.Download != null && this.Download.OriginalTask != null && this.Download.OriginalTask.CanBeReDownloaded)
                {
                    Download.OriginalTask.Status = VD.Core.Enums.TaskStatus.Queued;
                }
            }
        }

        partial void RemoveClicked(NSObject sender)
        {
            if (sender == null)
            {
                return;
            }

            var del = this.GetDelegate();
            if (this.Download != null && this.Download.OriginalTask != null)
            {
                var canBeCanceled = false;
                // Without children, the decision rests on the task's own CanBeCanceled. With
                // children, it is true if any child can be canceled, and the parent's own flag is
                // ignored. For example, a parent whose children all succeeded gets canBeCanceled
                // false, so it is removed.
                var hasChildren = this.Download.OriginalTask.Children != null &&
                                  this.Download.OriginalTask.Children.Count > 0;

                if (!hasChildren) { canBeCanceled = this.Download.OriginalTask.CanBeCanceled; }
                else canBeCanceled = this.Download.OriginalTask.Children.Where(t => t.CanBeCanceled).ToList().Count > 0;

                if (canBeCanceled)
                {
                    // The parent and its children are canceled between the TaskManager's Suspend
                    // and Resume calls. Only parents with children get the "Canceled" status text.
                    TaskManager.Instance.Suspend();

                    if (this.Download.OriginalTask.CanBeCanceled)
                    {
                        this.Download.OriginalTask.Cancel();
                    }

                    if (hasChildren)
                    {
                        foreach (var child in this.Download.OriginalTask.Children)
                        {
                            if (child.CanBeCanceled)
                            {
                                child.Cancel();
                            }
                        }

                        Download.Status = LocExtension.GetString("Canceled");
                    }

                    TaskManager.Instance.Resume();
                }
                else
                {
                    del.RemoveItem(this.Download);
                }
            }
            else if (this.Download != null && this.Download.OriginalConversionTask != null)
            {
                // A converting task is canceled. In any other state the item is removed from the
                // delegate. A download with neither a main nor a conversion task does nothing
                // here.
                if (download.OriginalConversionTask.Status == TaskStatus.Converting)
                {
                    download.OriginalConversionTask.Cancel();
                }
                else
                {
                    del.RemoveItem(this.Download);
                }
            }
        }
    }
}
