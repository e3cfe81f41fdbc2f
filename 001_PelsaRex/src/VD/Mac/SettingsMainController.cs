/*
 * Builds the front page of the settings window: a grid of localized, icon-sized buttons that each
 * swap the window's content to one settings page owned by the window controller. Navigation state
 * lives in two places: the owning VDSettingsWindow, which is looked up once the view appears, and
 * ForwardController, which another page sets so that a forward button can return to it. Every page
 * switch goes through GoController, which first records the window's top edge in the window's
 * WindowPosition and then replaces the window's ContentViewController. When the window was opened
 * for a custom profile, the page jumps straight to the profiles page and starts adding one.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace VD.Mac
{
    [Register("SettingsMainController")]
    public class SettingsMainController : NSViewController
    {
        /// <summary>
        /// Owning window controller; it stays null until ViewDidAppear runs, so every action and
        /// GoController depend on the view having appeared first.
        /// </summary>
        VDSettingsWindow myWindow;

        public SettingsMainController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Exported so that Cocoa bindings can observe the key; it is true exactly while
        /// ForwardController holds a page.
        /// </summary>
        [Export("CanGoForward")]
        public bool CanGoForward { get { return ForwardController != null; } }

        NSViewController forwardController;

        /// <summary>
        /// The page to return to through GoForwardCommand; assigning null disables going forward.
        /// </summary>
        public NSViewController ForwardController
        {
            get
            {
                return forwardController;
            }
            set
            {
                // Brackets the assignment with will/did change notifications for the CanGoForward
                // key, because that property is computed and raises no notification of its own;
                // without this, observers bound to the key would keep showing a stale value.
                WillChangeValue("CanGoForward");
                forwardController = value;
                DidChangeValue("CanGoForward");
            }
        }

        public override void ViewDidLoad()
        {
            // Layer backing is turned on before the outlets are configured.
            View.WantsLayer = true;
            Localize();
            // Each button image is forced to 40 by 40 points, whatever the asset's native size.
            btnIntegration.Image.Size = new CGSize(40, 40);
            btnGeneral.Image.Size = new CGSize(40, 40);
            btnDownloads.Image.Size = new CGSize(40, 40);
            btnScheduler.Image.Size = new CGSize(40, 40);
            btnNotifications.Image.Size = new CGSize(40, 40);
            btnConnections.Image.Size = new CGSize(40, 40);
            btnFormats.Image.Size = new CGSize(40, 40);
            btnSubtitles.Image.Size = new CGSize(40, 40);

            // The base call comes last here, after localization and image sizing are done.
            base.ViewDidLoad();
        }

        /// <summary>
        /// Switches the window to another page. WindowPosition stores the window's top-left corner
        /// in AppKit's bottom-up coordinates before the content is replaced.
        /// </summary>
        void GoController(NSViewController controller)
        {
            // Example: with a frame of X=100, Y=200 and Height=400, the stored point is (100,
            // 600), which is the top edge rather than the origin.
            myWindow.WindowPosition = new CGPoint(myWindow.Window.Frame.X, myWindow.Window.Frame.Y + myWindow.Window.Frame.Height);
            // Replacing the content view controller takes this page's view out of the window; the
            // new page's view takes its place.
            myWindow.Window.ContentViewController = controller;
        }

        private void Localize()
        {
            // Each label and button title is a string resource looked up by key through
            // LocExtension.
            lblHeader.StringValue = global::VD.Core.Localization.LocExtension.GetString("SettingsMac");
            // The header uses the title bar font at 13 points.
            lblHeader.Font = NSFont.TitleBarFontOfSize(13);
            btnGeneral.Title = global::VD.Core.Localization.LocExtension.GetString("Main");
            btnDownloads.Title = global::VD.Core.Localization.LocExtension.GetString("DownloadsTab");
            btnIntegration.Title = global::VD.Core.Localization.LocExtension.GetString("IntegrationTab");
            btnScheduler.Title = global::VD.Core.Localization.LocExtension.GetString("SchedulerTab");
            btnNotifications.Title = global::VD.Core.Localization.LocExtension.GetString("NotificationsTab");
            btnConnections.Title = global::VD.Core.Localization.LocExtension.GetString("Connections");
            btnFormats.Title = global::VD.Core.Localization.LocExtension.GetString("OutputFormats");
            btnSubtitles.Title = global::VD.Core.Localization.LocExtension.GetString("SubtitlesTab");
        }

        /// <summary>
        /// The window controller is only reachable once the view is in a window, so it is resolved
        /// here and not in ViewDidLoad.
        /// </summary>
        public override void ViewDidAppear()
        {
            // The `as` cast yields null when the window is not a VDSettingsWindow, and the next
            // line then throws.
            myWindow = View.Window.WindowController as VDSettingsWindow;
            // In custom-profile mode the user never sees this page's buttons, because the window
            // moves straight to the profiles page.
            if (myWindow.ForCustomProfile)
            {
                GoController(myWindow.ProfilesController);
               // AddCustomProfile is called after the profiles page has been installed as content,
               // so its view is in the window when the call runs.
               myWindow.ProfilesController.AddCustomProfile();
            }

            base.ViewDidAppear();
        }

        #region Outlets
        [Outlet]
        AppKit.NSBox boxContent { get; set; }

        [Outlet]
        AppKit.NSBox boxTop { get; set; }

        [Outlet]
        AppKit.NSButton btnConnections { get; set; }

        [Outlet]
        AppKit.NSButton btnDownloads { get; set; }

        [Outlet]
        AppKit.NSButton btnFormats { get; set; }

        [Outlet]
        AppKit.NSButton btnGeneral { get; set; }

        [Outlet]
        AppKit.NSButton btnGoForward { get; set; }

        [Outlet]
        AppKit.NSButton btnIntegration { get; set; }

        [Outlet]
        AppKit.NSButton btnNotifications { get; set; }

        [Outlet]
        AppKit.NSButton btnScheduler { get; set; }

        [Outlet]
        AppKit.NSButton btnSubtitles { get; set; }

        [Outlet]
        AppKit.NSTextField lblHeader { get; set; }
        #endregion

        #region IBActions
        [Action("CloseWindowCommand:")]
        void CloseWindowCommand(Foundation.NSObject sender)
        {
            // Every action returns at once when its sender is null, so invoking one in code
            // without a sender does nothing.
            if (sender == null)
                return;
            myWindow.Window.Close();
        }

        [Action("GoConnectionsCommand:")]
        void GoConnectionsCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.ConnectionsController);
        }

        [Action("GoDownloadsCommand:")]
        void GoDownloadsCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.DownloadsController);
        }

        [Action("GoForwardCommand:")]
        void GoForwardCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            // Nothing happens until some page has set ForwardController. The notifications page
            // does this when the user goes back.
            if (ForwardController != null)
            {
                GoController(this.ForwardController);
            }
        }

        [Action("GoGeneralCommand:")]
        void GoGeneralCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.GeneralController);
        }



        [Action("GoIntegrationCommand:")]
        void GoIntegrationCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.IntegrationController);
        }

        [Action("GoNotificationsCommand:")]
        void GoNotificationsCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.NotificationsController);
        }

        [Action("GoProfilesCommand:")]
        void GoProfilesCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.ProfilesController);
        }

        [Action("GoSchedulerCommand:")]
        void GoSchedulerCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.SchedulerController);
        }

        [Action("OpenSubtitlesCommand:")]
        void OpenSubtitlesCommand(Foundation.NSObject sender)
        {
            if (sender == null)
                return;
            GoController(myWindow.SubtitlesController);
        }
        #endregion

        /// <summary>
        /// Disposes each outlet that is still set and clears the reference, so calling this again
        /// skips the outlets it has already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (boxContent != null)
            {
                boxContent.Dispose();
                boxContent = null;
            }

            if (boxTop != null)
            {
                boxTop.Dispose();
                boxTop = null;
            }

            if (btnGoForward != null)
            {
                btnGoForward.Dispose();
                btnGoForward = null;
            }

            if (btnIntegration != null)
            {
                btnIntegration.Dispose();
                btnIntegration = null;
            }

            if (lblHeader != null)
            {
                lblHeader.Dispose();
                lblHeader = null;
            }

            if (btnGeneral != null)
            {
                btnGeneral.Dispose();
                btnGeneral = null;
            }

            if (btnConnections != null)
            {
                btnConnections.Dispose();
                btnConnections = null;
            }

            if (btnDownloads != null)
            {
                btnDownloads.Dispose();
                btnDownloads = null;
            }

            if (btnScheduler != null)
            {
                btnScheduler.Dispose();
                btnScheduler = null;
            }

            if (btnNotifications != null)
            {
                btnNotifications.Dispose();
                btnNotifications = null;
            }

            if (btnFormats != null)
            {
                btnFormats.Dispose();
                btnFormats = null;
            }

            if (btnSubtitles != null)
            {
                btnSubtitles.Dispose();
                btnSubtitles = null;
            }
        }
    }
}
