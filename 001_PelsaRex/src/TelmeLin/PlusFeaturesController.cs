/*
 * Tells the user why a feature is limited and offers upgrade, learn-more and later buttons.
 * SetData fills the two labels from the warning kind and, for feeds and conversions, from the
 * remaining allowance. Once the view loads, the buttons are localized, sized to their titles and
 * laid out right to left. Upgrade and Later close the dialog one of two ways: if a main controller
 * was passed, they end a sheet on its window; otherwise they stop an application modal session
 * with code 1000 or 1001.
 */
using System;
using System.Diagnostics;
using Foundation;
using AppKit;
using VD.Core;
using CoreGraphics;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Feeds;
using VD.Core.Settings;
using TelmeLin.Common;

namespace TelmeLin
{
    [Register ("PlusFeaturesController")]
    public class PlusFeaturesController : NSViewController
    {
        public VDMainController MainController { get; private set; }

        [Outlet]
        NSButton ButtonLater { get; set; }

        [Outlet]
        NSButton ButtonLearnMore { get; set; }

        [Outlet]
        NSButton ButtonUpgrade { get; set; }

        [Outlet]
        NSTextField LabelDescription { get; set; }

        [Outlet]
        NSTextField LabelLeft { get; set; }

        public PlusFeaturesController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// The outlets must already be connected, so the view must have loaded before this call; a
        /// null mainController selects the modal-session way of closing.
        /// </summary>
        public void SetData(PlusFeatureWarnings feature, int? numberOfItems = null, VDMainController mainController = null)
        {
            MainController = mainController;
            LabelDescription.StringValue = FormatText1 (feature);
            LabelLeft.StringValue = FormatText2 (feature, numberOfItems);
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
            Localize ();
            // Localize must run first, because button widths come from the localized titles.
            SizeAndPositionButtons ();
        }

        public override void ViewDidAppear ()
        {
            ButtonUpgrade.BezelStyle = NSBezelStyle.Rounded;
            // Makes Upgrade the default button, so the Return key activates it.
            View.Window.DefaultButtonCell = ButtonUpgrade.Cell;
			ButtonUpgrade.Highlighted = true;
			base.ViewDidAppear ();
        }

        void Localize(){
            ButtonUpgrade.Title = "BuyPremiumVersion".GetString();
            ButtonLater.Title = "MaybeLater".GetString();
            ButtonLearnMore.Title = "LearnMore".GetString ();
        }

        /// <summary>
        /// Layout runs right to left: Upgrade's right edge sits 13 points left of x 589, Learn
        /// More's right edge touches Upgrade's left edge, and Later's touches Learn More's.
        /// </summary>
        void SizeAndPositionButtons(){
            SizeButton (ButtonUpgrade);
            PositionButton (ButtonUpgrade, 589, 13);

            SizeButton (ButtonLearnMore);
            PositionButton (ButtonLearnMore, (int)ButtonUpgrade.Frame.Left, 0);

            SizeButton (ButtonLater);
            PositionButton (ButtonLater, (int)ButtonLearnMore.Frame.Left, 0);
        }

        void SizeButton(NSButton button){
            var size = button.Frame.Size;
            // The width is the title's pixel width plus 30 points; the height is kept.
            size.Width = (nfloat)(Helper.GetStringLengthInPixels (button.Title, button.Font) + 30);
            button.SetFrameSize (size);
        }

        void PositionButton(NSButton button, int rightEdge, int margin){
            // Sets the right edge margin points left of rightEdge; for example, rightEdge 589,
            // margin 13 and width 120 give x 456.
            button.SetFrameOrigin (new CGPoint (rightEdge - margin - button.Frame.Width, button.Frame.Top));
        }

        string FormatText1(PlusFeatureWarnings feature) {
            switch (feature)
            {

                case PlusFeatureWarnings.LimitedBatchDownloads:
                    return "LimitedBatchDownloads".GetString();

                case PlusFeatureWarnings.LimitedFeeds:
                    return "LimitedFeeds".GetString();

                case PlusFeatureWarnings.LimitedConversions:
                    return "LimitedConversions".GetString();

                case PlusFeatureWarnings.LimitedUnfinishedHistory:
                    return "LimitedHistory".GetString();

                case PlusFeatureWarnings.LimitedPlaylistDownloads:
                    return "LimitedPlaylistDownloads".GetString();

                case PlusFeatureWarnings.LimitedHighResolutionDownload:
                    return "LimitedHighResolution".GetString();

                case PlusFeatureWarnings.LimitedCustomProfiles:
                    return "LimitedCustomProfiles".GetString();

                case PlusFeatureWarnings.LimitedScheduler:
                    return "LimitedScheduler".GetString();

                case PlusFeatureWarnings.RequiredPremium:
                default:
                    return "PremiumVersionOnly".GetString();
            }
        }

        string FormatText2(PlusFeatureWarnings feature, int? numberOfItems = null)
        {
            switch (feature)
            {
                case PlusFeatureWarnings.LimitedFeeds:
                    // The allowance is 3 minus the existing feeds, floored at 0; with 5 feeds the
                    // label shows 0.
                    var feedsAllowed = (3 - FeedsManager.Instance.FeedDescriptions.Count);
                    if (feedsAllowed < 0)
                        feedsAllowed = 0;
                    return string.Format("LimitedNumberFeeds".GetString(), feedsAllowed);

                case PlusFeatureWarnings.LimitedConversions:
                    // Used conversions are capped at 3, so LNC 1 shows 2 left and LNC 7 shows 0; a
                    // null item count is shown as 0.
                    var usedConversions = ApplicationSettings.Instance.LNC > 3 ? 3 : ApplicationSettings.Instance.LNC;
                    if (numberOfItems == null)
                        numberOfItems = 0;

                    return string.Format("LimitedNumberConversions".GetString(), (3 - usedConversions).ToString(), numberOfItems.Value);

                // Every other warning kind leaves the second label empty.
                default:
                    return string.Empty;
            }
        }

        [Action ("LaterClicked:")]
        void LaterClicked (Foundation.NSObject sender)
        {
            // Does nothing when called without a sender.
            if (sender == null)
                return;
            
            // As a sheet, the dialog ends with Cancel; in a modal session it stops with code 1001.
            if (MainController != null)
                MainController.View.Window.EndSheet (View.Window, NSModalResponse.Cancel);
            else
                NSApplication.SharedApplication.StopModalWithCode (1001);
        }

        [Action ("LearnClicked:")]
        void LearnClicked (Foundation.NSObject sender)
        {
			if (sender == null)
				return;
            
            // Opens the features overview page in the default application.
            Helper.OpenWithDefaultApplication ("https://www.videoapp.example/features-overview/");
        }

        [Action ("UpgradeClicked:")]
        void UpgradeClicked (Foundation.NSObject sender)
        {
			if (sender == null)
				return;
            
            // As a sheet, the dialog ends with Continue; in a modal session it stops with code
            // 1000.
            if (MainController != null)
                MainController.View.Window.EndSheet (View.Window, NSModalResponse.Continue);
            else
                NSApplication.SharedApplication.StopModalWithCode (1000);
        }

        void ReleaseDesignerOutlets ()
        {
            if (ButtonLater != null) {
                ButtonLater.Dispose ();
                ButtonLater = null;
            }

            if (ButtonUpgrade != null) {
                ButtonUpgrade.Dispose ();
                ButtonUpgrade = null;
            }

            if (ButtonLearnMore != null) {
                ButtonLearnMore.Dispose ();
                ButtonLearnMore = null;
            }

            if (LabelDescription != null) {
                LabelDescription.Dispose ();
                LabelDescription = null;
            }

            if (LabelLeft != null) {
                LabelLeft.Dispose ();
                LabelLeft = null;
            }
        }
    }
}
