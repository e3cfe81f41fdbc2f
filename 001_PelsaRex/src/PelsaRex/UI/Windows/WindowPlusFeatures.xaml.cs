/*
 * Dialog telling the user that a feature is limited, filled from a PlusFeatureWarnings value and
 * an optional item count. FormatText1 builds the headline and, for every value except LimitedFeeds
 * and LimitedConversions, collapses the grid's second row and shrinks the window to 220.
 * FormatText2 builds the detail line, which has text only for those two values. The buttons close
 * the dialog through DialogResult: true for Upgrade, false for Close and Learn, so a ShowDialog
 * caller can detect an upgrade request.
 */
using System.Windows;
using VD.Core.Enums;
using VD.Core.Feeds;
using VD.Core.Localization;
using VD.Core.Settings;

namespace PelsaRex.UI.Windows
{
    public partial class WindowPlusFeatures : Window
    {
        public WindowPlusFeatures(PlusFeatureWarnings feature, int? numberOfItems = null)
        {
            this.InitializeComponent();
            this.txt1.Text = this.FormatText1(feature);
            this.txt2.Text = this.FormatText2(feature, numberOfItems);
        }

        /// <summary>
        /// Changes the layout as a side effect, so it must run after InitializeComponent has
        /// created grdMain.
        /// </summary>
        private string FormatText1(PlusFeatureWarnings feature)
        {
            switch (feature)
            {
                case PlusFeatureWarnings.LimitedBatchDownloads:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("LimitedBatchDownloads");
                case PlusFeatureWarnings.LimitedFeeds:
                    return LocExtension.GetString("LimitedFeeds");
                case PlusFeatureWarnings.LimitedConversions:
                    return LocExtension.GetString("LimitedConversions");
                case PlusFeatureWarnings.LimitedHistory:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("LimitedHistory");
                case PlusFeatureWarnings.LimitedPlaylistDownloads:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("LimitedPlaylistDownloads");
                case PlusFeatureWarnings.LimitedHighResolution:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("LimitedHighResolution");
                case PlusFeatureWarnings.LimitedCustomProfiles:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("LimitedCustomProfiles");
                case PlusFeatureWarnings.LimitedScheduler:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("LimitedScheduler");
                case PlusFeatureWarnings.PremiumVersionOnly:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("PremiumVersionOnly");
                // Any value not listed falls back to the PremiumVersionOnly text and the compact
                // layout.
                default:
                    this.grdMain.RowDefinitions[1].Height = new GridLength(0.0);
                    this.Height = 220.0;
                    return LocExtension.GetString("PremiumVersionOnly");
            }
        }
        private string FormatText2(PlusFeatureWarnings feature, int? numberOfItems = null)
        {
            switch (feature)
            {
                case PlusFeatureWarnings.LimitedBatchDownloads:
                    return string.Empty;
                case PlusFeatureWarnings.LimitedFeeds:
                    // Shows how many feeds remain out of 3. With 1 feed, num is 2; with 5 feeds,
                    // the negative result is clamped to 0.
                    int count = FeedsManager.Instance.FeedDescriptions.Count;
                    int num = 3 - count;
                    if (num < 0)
                    {
                        num = 0;
                    }
                    return string.Format(LocExtension.GetString("LimitedNumberFeeds"), num);
                case PlusFeatureWarnings.LimitedConversions:
                    // LNC is capped at 3 before the subtraction, so the first placeholder ranges
                    // from 0 to 3: LNC 1 gives "2" and LNC 7 gives "0". The second placeholder is
                    // numberOfItems, or 0 when none was passed.
                    int lNC = ApplicationSettings.Instance.LNC;
                    int num2 = (lNC > 3) ? 3 : lNC;
                    return string.Format(LocExtension.GetString("LimitedNumberConversions"), (3 - num2).ToString(), numberOfItems.HasValue ? numberOfItems.Value : 0);
                default:
                    return string.Empty;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
        }

        private void btnLearn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the features page through the shell, then closes the dialog with a false
            // result.
            System.Diagnostics.Process.Start("https://video-tool.example/features");
            this.DialogResult = new bool?(false);
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
        }
    }
}
