/*
 * Window delegate for the main window that forwards resize and close events to VDMainController
 * and keeps the split view's left panel at a fixed width during a live resize. Clicking the close
 * button hides the application instead of closing the window.
 */
namespace VD.Mac
{
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using GAMeasurement;
    using TelmeLin;
    using TelmeLin.Common;

    public class VDWindowDelegate : NSWindowDelegate
    {
        VDMainController ParentViewController { get; set; }

        public VDWindowDelegate(VDMainController controller)
        {
            this.ParentViewController = controller;
        }

        [Export("windowDidResize:")]
        public override void DidResize(NSNotification notification)
        {
            if (this.ParentViewController != null)
            {
                ParentViewController.OnResize();
            }
        }

        /// <summary>
        /// Moves the sheet's anchor rectangle 115 points lower on the Y axis before AppKit places
        /// the sheet.
        /// </summary>
        public override CGRect WillPositionSheet(NSWindow window, NSWindow sheet, CGRect usingRect)
        {
            usingRect.Y -= 115;
            return usingRect;
        }

        /// <summary>
        /// Swaps the minimum-width constraint for an exact one at the panel's current width, so the
        /// left panel keeps its size while the window is dragged.
        /// </summary>
        public override void WillStartLiveResize(NSNotification notification)
        {
            if (this.ParentViewController != null)
            {
                var subview = ParentViewController.ConvertSplitView.Subviews[0];
                CGRect subviewFrame = subview.Frame;

                this.ParentViewController.DiskLeftPanelConstraintMorOrEqual.Active = false;
                this.ParentViewController.DiskLeftPanelConstraintEqual.Constant = subviewFrame.Width;
                this.ParentViewController.DiskLeftPanelConstraintEqual.Active = true;
            }
        }

        /// <summary>
        /// Reverses the swap made in WillStartLiveResize and moves the divider back to the width
        /// the left panel had at the end of the drag.
        /// </summary>
        public override void DidEndLiveResize(NSNotification notification)
        {
            if (this.ParentViewController != null)
            {
                var subview = ParentViewController.ConvertSplitView.Subviews[0];
                CGRect subviewFrame = subview.Frame;

                this.ParentViewController.DiskLeftPanelConstraintMorOrEqual.Active = true;
                this.ParentViewController.DiskLeftPanelConstraintEqual.Active = false;
                ParentViewController.ConvertSplitView.SetPositionOfDivider(subviewFrame.Width, 0);
            }
        }

        /// <summary>
        /// The analytics session ends even when there is no parent controller.
        /// </summary>
        public override void WillClose(NSNotification notification)
        {
            ApplicationTrackManager.Instance.EndSession();

            if (this.ParentViewController != null)
            {
                ParentViewController.OnClose();
            }
        }

        /// <summary>
        /// Stores the main window's width in Helper before the window is minimized, if a main
        /// window exists.
        /// </summary>
        public override void WillMiniaturize(NSNotification notification)
        {
            if (NSApplication.SharedApplication.MainWindow != null)
            {
                Helper.MainWindowWidth = NSApplication.SharedApplication.MainWindow.Frame.Width;
            }
        }

        /// <summary>
        /// Returning false keeps the window open and hides the application instead, so WillClose
        /// runs only for closes that skip this check.
        /// </summary>
        public override bool WindowShouldClose(NSObject sender)
        {
            NSApplication.SharedApplication.Hide(this);

            return false;
        }
    }
}
