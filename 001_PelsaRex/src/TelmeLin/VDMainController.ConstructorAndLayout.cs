/*
 * Holds the main window controller's fields, its Interface Builder outlets, menu validation and
 * the appearance pass that runs before each layout. ValidateMenuItem sends each menu check to the
 * logic object for the menu that owns the item, and uses SelectedTabIndex to decide whether the
 * search or clipboard logic answers. ViewWillLayout compares the stored Helper.CurrentTheme with
 * the live dark-mode flag to detect a change, records the new theme, and then reassigns light or
 * dark images, fills and text colors across the toolbars, tab icons, search-site list and sidebar.
 * It ends by highlighting the selected tab's container and repainting the format combo, with
 * RedrawViewSegments called partway through to swap the card and detail icons of every view-choice
 * control.
 */
using System;
using System.Web;
using CoreGraphics;
using AppKit;
using Foundation;
using WebKit;
using System.Runtime.InteropServices;
using VD.Core.Models;
using TelmeLin.Common;
using VD.Core.Settings;
using System.Runtime.CompilerServices;
using AVFoundation;
using AVKit;
using Newtonsoft.Json;
using VD.Core.Localization;
using System.Security.Cryptography;
using System.Windows;
using VD.Core;
using System.Runtime.InteropServices.ComTypes;
using VD.Mac.Common;
using VD.Core.Broadcasts;
using System.Collections.Concurrent;
using VD.Core.Cache;
using VD.Core.Helpers;

namespace TelmeLin
{
    public partial class VDMainController : NSViewController
    {
        /// <summary>
        /// Created during field initialization with the configured cache location, so the cache
        /// exists before any outlet is connected or any view loads.
        /// </summary>
        public ICache CacheManager { get; } = new TelmeLinCache(ApplicationSettings.CacheLocation);
        /// <summary>
        /// Index of the active tab, as read by the switch in ViewWillLayout: 0 Download, 1 Search,
        /// 2 Browse, 3 Follow, 4 Convert, 5 History, 6 Clipboard. Only this class can set it.
        /// </summary>
        public nint SelectedTabIndex { get; private set; } = 0;
        private NSColor actionButtonBlueBg = NSColor.FromRgb(0.1215686275f, 0.4627450980f, 0.9803921568f);
        /// <summary>
        /// A fresh GUID per controller instance with its dashes stripped, so it is always 32 hex
        /// characters; for example "3f2a…-…" becomes one unbroken run of hex digits.
        /// </summary>
        string otherGuid = Guid.NewGuid().ToString().Replace("-", string.Empty);
        /// <summary>
        /// The messenger is built once with a version provider, when the controller is constructed.
        /// </summary>
        private BackMessenger _broadcastMessenger = new BackMessenger(new VD.Mac.Common.VersionProvider());
        NSColor filterHighlightColor = NSColor.FromRgb(0, 121, 255);
        /// <summary>
        /// The conversion profile starts as "Original" until something in the controller changes
        /// it.
        /// </summary>
        string currentConversionProfile = "Original";
        /// <summary>
        /// Handle constructor used when the controller is instantiated from a storyboard or nib; it
        /// only forwards the native object pointer, and all setup happens in field initializers and
        /// later view callbacks.
        /// </summary>
        public VDMainController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Each [Outlet] property is filled in by the runtime from the Interface Builder connection
        /// of the same name and stays null until the view is loaded.
        /// </summary>
        [Outlet]
        NSBox boxBroadcast { get; set; }

        [Outlet]
        NSBox boxDownloadsHeader { get; set; }

        [Outlet]
        NSBox boxFeedsOptions { get; set; }

        [Outlet]
        NSBox boxFilterClipboardAll { get; set; }

        [Outlet]
        NSBox boxFilterClipboardChannels { get; set; }

        [Outlet]
        NSBox boxFilterClipboardPlaylists { get; set; }

        [Outlet]
        NSBox boxFilterClipboardVideos { get; set; }

        [Outlet]
        NSBox boxFilterContainerClipboard { get; set; }

        [Outlet]
        NSBox boxFilterContainerDownload { get; set; }

        [Outlet]
        NSBox boxFilterContainerFeeds { get; set; }

        [Outlet]
        NSBox boxFilterContainerHistory { get; set; }

        [Outlet]
        NSBox boxFilterContainerSearch { get; set; }

        [Outlet]
        NSBox boxFilterDownloadsActive { get; set; }

        [Outlet]
        NSBox boxFilterDownloadsAll { get; set; }

        [Outlet]
        NSBox boxFilterDownloadsCanceled { get; set; }

        [Outlet]
        NSBox boxFilterDownloadsCompleted { get; set; }

        [Outlet]
        NSBox boxFilterDownloadsFailed { get; set; }

        [Outlet]
        NSBox boxFilterFeedsAll { get; set; }

        [Outlet]
        NSBox boxFilterFeedsChannels { get; set; }

        [Outlet]
        NSBox boxFilterFeedsPlaylists { get; set; }

        [Outlet]
        NSBox boxFilterHistoryAll { get; set; }

        [Outlet]
        NSBox boxFilterHistoryChannels { get; set; }

        [Outlet]
        NSBox boxFilterHistoryPlaylists { get; set; }

        [Outlet]
        NSBox boxFilterHistoryVideos { get; set; }

        [Outlet]
        NSBox boxFilterSearchAll { get; set; }

        [Outlet]
        NSBox boxFilterSearchChannels { get; set; }

        [Outlet]
        NSBox boxFilterSearchPlaylists { get; set; }

        [Outlet]
        NSBox boxFilterSearchVideos { get; set; }

        [Outlet]
        NSBox boxNewDownloadItems { get; set; }

        [Outlet]
        NSBox boxNewFeedItems { get; set; }

        [Outlet]
        NSBox boxSearchSites { get; set; }

        [Outlet]
        NSBox boxSearchSitesContainer { get; set; }

        /// <summary>
        /// The toolbar buttons below are grouped per tab; ViewWillLayout assigns their images in
        /// shared chains, so a button added here also needs a place in one of those chains to
        /// follow the theme.
        /// </summary>
        [Outlet]
        NSButton btnBarBrowseDownload { get; set; }

        [Outlet]
        NSButton btnBarBrowsePlay { get; set; }

        [Outlet]
        NSButton btnBarClipboardDownload { get; set; }

        [Outlet]
        NSButton btnBarClipboardFlash { get; set; }

        [Outlet]
        NSButton btnBarClipboardHome { get; set; }

        [Outlet]
        NSButton btnBarClipboardReload { get; set; }

        [Outlet]
        NSButton btnBarConvertConvert { get; set; }

        [Outlet]
        NSButton btnBarConvertFlash { get; set; }

        [Outlet]
        NSButton btnBarConvertHome { get; set; }

        [Outlet]
        NSButton btnBarDownloadBack { get; set; }

        [Outlet]
        NSButton btnBarDownloadDownload { get; set; }

        [Outlet]
        NSButton btnBarDownloadFlash { get; set; }

        [Outlet]
        NSButton btnBarDownloadForward { get; set; }

        [Outlet]
        NSButton btnBarDownloadHome { get; set; }

        [Outlet]
        NSButton btnBarDownloadReload { get; set; }

        [Outlet]
        NSButton btnBarFeedsDownload { get; set; }

        [Outlet]
        NSButton btnBarFeedsFollow { get; set; }

        [Outlet]
        NSButton btnBarFeedsHome { get; set; }

        [Outlet]
        NSButton btnBarFeedsPlay { get; set; }

        [Outlet]
        NSButton btnBarHistoryDownload { get; set; }

        [Outlet]
        NSButton btnBarHistoryFlash { get; set; }

        [Outlet]
        NSButton btnBarHistoryGoBack { get; set; }

        [Outlet]
        NSButton btnBarHistoryGoForward { get; set; }

        [Outlet]
        NSButton btnBarHistoryHome { get; set; }

        [Outlet]
        NSButton btnBarHistoryReload { get; set; }

        [Outlet]
        NSButton btnBarSearchDownload { get; set; }

        [Outlet]
        NSButton btnBarSearchFlash { get; set; }

        [Outlet]
        NSButton btnBarSearchHome { get; set; }

        [Outlet]
        NSButton btnBarSearchReload { get; set; }

        [Outlet]
        NSButton btnBroadcastAction { get; set; }

        [Outlet]
        NSButton btnBroadcastClose { get; set; }

        [Outlet]
        NSButton btnBroadcastsExpand { get; set; }

        [Outlet]
        NSButton btnBrowseGoBack { get; set; }

        [Outlet]
        NSButton btnBrowseGoForward { get; set; }

        [Outlet]
        NSButton btnBrowseGoHome { get; set; }

        [Outlet]
        NSButton btnBrowseReload { get; set; }

        [Outlet]
        NSButton btnClearClipboard { get; set; }

        [Outlet]
        NSButton btnClearDownloads { get; set; }

        /// <summary>
        /// Called by AppKit before a menu item is shown or its shortcut fires; returning false
        /// disables the item. The owning menu's Identifier picks the handler, so item.Menu has to
        /// be set for the lookup to work.
        /// </summary>
        [Action("validateMenuItem:")]
        public bool ValidateMenuItem(NSMenuItem item)
        {
            switch (item.Menu.Identifier)
            {
                // The download, feeds, history and convert menus always defer to their logic
                // object, whatever tab is active.
                case "mnuDownload":
                    return logicDownload.ValidateMenuItem(item);
                case "mnuSearch":
                    // Item nine of the search menu is hidden each time any search-menu item is
                    // validated, before the tab check, so it stays hidden even when the search tab
                    // is not active.
                    menuSearch.ItemAt(9).Hidden = true;
                    // Search logic answers only while tab 1 is active; otherwise control breaks
                    // out of the switch and the clipboard check below gets a turn.
                    if (SelectedTabIndex == 1)
                    {
                        return logicSearch.ValidateMenuItem(item);
                    }
                    break;
                case "mnuFeeds":
                    return logicFeeds.ValidateMenuItem(item);
                case "mnuHistory":
                    return logicHistory.ValidateMenuItem(item);
                case "mnuConvert":
                    return logicConvert.ValidateMenuItem(item);
                default:
                    // Items in menus without a known identifier are always enabled.
                    return true;
            }

            // Reached only from the search case: when tab 6 is active, the clipboard logic
            // validates search-menu items instead.
            if (SelectedTabIndex == 6)
            {
                return logicClipboard.ValidateMenuItem(item);
            }

            // Search-menu items are disabled on any tab other than 1 or 6.
            return false;
        }

        /// <summary>
        /// Runs before every layout pass, so each appearance value below is recomputed often, not
        /// only on theme change; everything here must be cheap and idempotent.
        /// </summary>
        public override void ViewWillLayout()
        {
            base.ViewWillLayout();
            // All three are checked because layout can happen before the browser or its logic
            // object is ready.
            if (WebBrowser != null && WebBrowser.Url != null && logicBrowse != null)
            {
                if (WebBrowser.Url.ToString().StartsWith("https://app.example/tabs/"))
                {
                    // Helper.CurrentTheme still holds the theme seen on the previous pass, so a
                    // mismatch with Helper.IsInDarkMode means the appearance changed since then.
                    // For example, a stored Light with dark mode now on reloads the home page so
                    // it picks up the new theme. This must run before the assignment below
                    // overwrites the stored value.
                    if (Helper.CurrentTheme == CurrentOsTheme.Dark && !Helper.IsInDarkMode ||
                        Helper.CurrentTheme == CurrentOsTheme.Light && Helper.IsInDarkMode)
                    {
                        logicBrowse.GoHome(true);
                    }
                }
            }
            // Records the current theme so that later passes compare against it.
            Helper.CurrentTheme = Helper.IsInDarkMode ? CurrentOsTheme.Dark : CurrentOsTheme.Light;
            if (!boxBroadcast.Hidden)
            {
                if (Helper.CurrentTheme == CurrentOsTheme.Dark && !Helper.IsInDarkMode ||
                    Helper.CurrentTheme == CurrentOsTheme.Light && Helper.IsInDarkMode)
                {
                    ToggleBroadcast(true, currentBroadcastMessage);
                }
            }
            // The rest of this method reads dark mode from the view itself, while the tab
            // highlight further down uses Helper.IsInDarkMode.
            var isDarkMode = View.IsViewInDarkMode();
            imgDownloadExpandedPlaylistIcon.Image = isDarkMode ? NSImage.ImageNamed("playlist-white") : NSImage.ImageNamed("playlist-grey");
            // The list needs a backing layer before its layer background and border can be set;
            // without WantsLayer, Layer would not exist for these assignments.
            SearchSitesList.WantsLayer = true;
            SearchSitesList.Layer.BackgroundColor = isDarkMode ? NSColor.FromRgb(0.1568627450980392f, 0.1568627450980392f, 0.1568627450980392f).CGColor : NSColor.White.CGColor;
            SearchSitesList.Layer.BorderWidth = 1;
            SearchSitesList.Layer.BorderColor = isDarkMode ? NSColor.FromRgb(0.21176470588235294f, 0.21176470588235294f, 0.21176470588235294f).CGColor :
                NSColor.FromRgb(0.7725490196078432f, 0.7725490196078432f, 0.7725490196078432f).CGColor;

            boxSearchSites.FillColor = isDarkMode ? NSColor.FromRgb(0.18823529411764706f, 0.18823529411764706f, 0.18823529411764706f) :
                NSColor.FromRgb(0.9411764705882353f, 0.9411764705882353f, 0.9411764705882353f);

            boxSearchSites.BorderColor = isDarkMode ? NSColor.FromRgb(0.34901960784313724f, 0.34901960784313724f, 0.34901960784313724f) :
                NSColor.FromRgb(0.7411764705882353f, 0.7411764705882353f, 0.7411764705882353f);

            boxSearchSitesContainer.FillColor = isDarkMode ? NSColor.FromRgb(0.21176470588235294f, 0.21176470588235294f, 0.21176470588235294f) :
                NSColor.FromRgb(0.9058823529411765f, 0.8980392156862745f, 0.9019607843137255f);
            boxSearchSitesContainer.BorderColor = isDarkMode ? NSColor.FromRgb(0.27058823529411763f, 0.27058823529411763f, 0.27058823529411763f) :
                NSColor.FromRgb(0.7725490196078432f, 0.7725490196078432f, 0.7725490196078432f);
            // The container shows a one-point border only in dark mode; in light mode it relies on
            // its fill color alone.
            boxSearchSitesContainer.BorderWidth = isDarkMode ? 1 : 0;

            // Segment icons depend on both theme and selection, so they are rebuilt on each pass
            // together with the other images.
            RedrawViewSegments();

            var tempStatusImg = !isDarkMode ? NSImage.ImageNamed("a_settings") : NSImage.ImageNamed("a_settings_white");
            // One settings image is shared by every tab's status action through a chained
            // assignment.
            StatusActionSettings_History.Image = StatusActionSettings_Search.Image = StatusActionSettings_Feeds.Image =
                StatusActionSettings_Convert.Image = StatusActionSettings_Clipboard.Image = StatusActionSettings_Browse.Image =
                    StatusActionSettings.Image = tempStatusImg;

            // Chained assignments give every tab's back button the same theme image; forward,
            // home, reload, download, play and flash buttons follow the same pattern below.
            btnFeedsGoBack.Image = btnClipsGoBack.Image = btnBarHistoryGoBack.Image = btnGoBackConvert.Image =
                btnSearchGoBack.Image = btnBrowseGoBack.Image =
                    btnBarDownloadBack.Image = isDarkMode ? NSImage.ImageNamed("tbar_back_dark") : NSImage.ImageNamed("tbar_back_light");

            btnFeedsGoForward.Image = btnClipsGoForward.Image = btnBarHistoryGoForward.Image = btnGoForwardConvert.Image =
               btnSearchGoForward.Image = btnBrowseGoForward.Image =
                    btnBarDownloadForward.Image = isDarkMode ? NSImage.ImageNamed("tbar_forward_dark") : NSImage.ImageNamed("tbar_forward_light");

            btnBarFeedsHome.Image = btnBarClipboardHome.Image = btnBarHistoryHome.Image = btnBarConvertHome.Image =
                btnBarSearchHome.Image = btnBrowseGoHome.Image = btnBarDownloadHome.Image =
                isDarkMode ? NSImage.ImageNamed("tbar_home_dark") : NSImage.ImageNamed("tbar_home_light");

            btnFeedsReload.Image = btnBarClipboardReload.Image = btnBarHistoryReload.Image = btnRefreshConvert.Image =
                btnBarSearchReload.Image = btnBrowseReload.Image = btnBarDownloadReload.Image =
                    isDarkMode ? NSImage.ImageNamed("tbar_reload_dark") : NSImage.ImageNamed("tbar_reload_light");

            btnBarBrowseDownload.Image = btnBarSearchDownload.Image =
                btnBarDownloadDownload.Image = btnBarHistoryDownload.Image = btnBarFeedsDownload.Image = btnBarClipboardDownload.Image =
                    isDarkMode ? NSImage.ImageNamed("tbar_download_dark") : NSImage.ImageNamed("tbar_download_light");

            // The browse and feeds play buttons use the flash image set, not a separate play
            // image.
            btnBarBrowsePlay.Image = btnBarFeedsPlay.Image =
                    isDarkMode ? NSImage.ImageNamed("tbar_flash_dark") : NSImage.ImageNamed("tbar_flash_light");

            btnBarConvertConvert.Image =
                isDarkMode ? NSImage.ImageNamed("tbar_convert_dark") : NSImage.ImageNamed("tbar_convert_light");
            btnBarConvertFlash.Image = btnBarHistoryFlash.Image = btnBarDownloadFlash.Image = btnBarSearchFlash.Image =
            btnBarClipboardFlash.Image = btnBarClipboardFlash.Image =
             isDarkMode ? NSImage.ImageNamed("tbar_flash_dark") : NSImage.ImageNamed("tbar_flash_light");


            // Each tab icon has its own light and dark asset, chosen by the same dark-mode flag.
            imgTabBrowse.Image = isDarkMode ? NSImage.ImageNamed("bw_browse_dark") : NSImage.ImageNamed("bw_browse_light");
            imgTabSearch.Image = isDarkMode ? NSImage.ImageNamed("bw_search_dark") : NSImage.ImageNamed("bw_search_light");
            imgTabClipboard.Image = isDarkMode ? NSImage.ImageNamed("bw_clipboard_dark") : NSImage.ImageNamed("bw_clipboard_light");
            imgTabDownload.Image = isDarkMode ? NSImage.ImageNamed("bw_download_dark") : NSImage.ImageNamed("bw_download_light");
            imgTabFeeds.Image = isDarkMode ? NSImage.ImageNamed("bw_follow_dark") : NSImage.ImageNamed("bw_follow_light");
            imgTabConvert.Image = isDarkMode ? NSImage.ImageNamed("bw_convert_dark") : NSImage.ImageNamed("bw_convert_light");
            imgTabHistory.Image = isDarkMode ? NSImage.ImageNamed("bw_history_dark") : NSImage.ImageNamed("bw_history_light");

            // Each tab's sort combo is passed in turn, so all five get redrawn on every layout
            // pass.
            RedrawOutputProfileCombo(cmbSortSearch);
            RedrawOutputProfileCombo(cmbSortHistory);
            RedrawOutputProfileCombo(cmbSortDownloads);
            RedrawOutputProfileCombo(cmbSortOptionsClipboard);
            RedrawOutputProfileCombo(cmbSortFeeds);
            TopTabBar.FillColor = NSColor.Clear;
            // These assignments replace the border and fill set on boxSearchSites earlier in this
            // method, so the values here are the ones that end up on screen.
            boxSearchSites.BorderColor = isDarkMode ?
                NSColor.FromRgb(68, 68, 68) : NSColor.FromRgb(218, 218, 218);
            boxSearchSites.FillColor = NSColor.WindowBackground;
            // Tab labels and the browse URL field share one text color: white or black at 0.72
            // alpha depending on the theme.
            txtTabDownload1.TextColor = txtTabSearch1.TextColor = txtBrowseUrl.TextColor = txtTabFeeds.TextColor = txtTabConvert.TextColor = txtTabHistory.TextColor = txtTabClipboard.TextColor = isDarkMode ? NSColor.FromRgba(255, 255, 255, 0.72f) : NSColor.FromRgba(0, 0, 0, 0.72f);

            var colorEmpty = isDarkMode ?
        NSColor.FromRgba(255, 255, 255, 0.72f) : NSColor.FromRgba(0, 0, 0, 0.72f);

            EmptyMessage.TextColor = EmptyMessageFeeds.TextColor = EmptyMessageConvert.TextColor = EmptyMessageHistory.TextColor = EmptyMessageDownload.TextColor = FeedsEmptyMessage.TextColor = ConvertEmptyMessage.TextColor = HistoryEmptyMessage.TextColor = EmptyMessageClipboard.TextColor = colorEmpty;

            lblConvertSelectedFileSize.TextColor = lblConvertSelectedFileCreatedLabel.TextColor = lblConvertSelectedFileModifiedLabel.TextColor =
                isDarkMode ? NSColor.FromRgba(255, 255, 255, 0.72f) : NSColor.FromRgba(0, 0, 0, 0.72f);

            // Every tab container is reset first so that exactly one is highlighted by the switch
            // below.
            ClearTabsSelection();
            // Worked case: SelectedTabIndex 3 tints TabContainerFollow with a 10% white overlay in
            // dark mode or a 10% black overlay in light mode. Any value outside 0 to 6 highlights
            // the Download tab.
            switch (SelectedTabIndex)
            {
                case 0:
                    TabContainerDownload.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                case 1:
                    TabContainerSearch.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                case 2:
                    TabContainerBrowse.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                case 3:
                    TabContainerFollow.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                case 4:
                    TabContainerConvert.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                case 5:
                    TabContainerHistory.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                case 6:
                    TabContainerClipboard.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;
                default:
                    TabContainerDownload.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1f) : NSColor.Black.ColorWithAlphaComponent(0.1f);
                    break;


            }

            // Each sidebar image is null-checked so a view that is not connected is skipped rather
            // than faulting the whole layout pass.
            if (SideBarDiskImage != null)
            {
                SideBarDiskImage.Image = isDarkMode ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
            }
            if (SideBarHomeImage != null)
            {
                SideBarHomeImage.Image = isDarkMode ? NSImage.ImageNamed("sidebar_home_white") : NSImage.ImageNamed("sidebar_home");
            }
            if (SideBarFolderImage != null)
            {
                SideBarFolderImage.Image = isDarkMode ? NSImage.ImageNamed("sidebar_folder_white") : NSImage.ImageNamed("sidebar_folder");
            }
            if (SideBarDesktopImage != null)
            {
                SideBarDesktopImage.Image = isDarkMode ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
            }
            if (SideBarDownloadsImage != null)
            {
                SideBarDownloadsImage.Image = isDarkMode ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
            }

            // The format combo in the convert tab is redrawn last, after all colors above are in
            // place.
            cmbFormatsConvert.RedrawOnThemeChange(null);
        }

        /// <summary>
        /// For each view-choice control, both segments first get the plain theme images, then the
        /// selected segment gets the opposite variant. In light mode with segment 1 selected,
        /// segment 0 shows a_cards and segment 1 shows a_details_white. When no segment is
        /// selected, both keep the plain images.
        /// </summary>
        private void RedrawViewSegments()
        {
            var isDarkMode = View.IsViewInDarkMode();
            var imgCards = isDarkMode ? NSImage.ImageNamed("a_cards_white") : NSImage.ImageNamed("a_cards");
            // The selected variants are the inverse of the plain ones: white assets in light mode,
            // dark assets in dark mode.
            var imgCardsSelected = !isDarkMode ? NSImage.ImageNamed("a_cards_white") : NSImage.ImageNamed("a_cards");
            var imgDetails = isDarkMode ? NSImage.ImageNamed("a_details_white") : NSImage.ImageNamed("a_details");
            var imgDetailsSelected = !isDarkMode ? NSImage.ImageNamed("a_details_white") : NSImage.ImageNamed("a_details");

            // The plain images are set before the selection check so that a segment losing its
            // selection goes back to its plain icon.
            viewChoiceSearch.SetImage(imgCards, 0);
            viewChoiceSearch.SetImage(imgDetails, 1);
            if (viewChoiceSearch.SelectedSegment == 0)
            {
                viewChoiceSearch.SetImage(imgCardsSelected, 0);
            }
            else if (viewChoiceSearch.SelectedSegment == 1)
            {
                viewChoiceSearch.SetImage(imgDetailsSelected, 1);
            }


            viewChoiceFeeds.SetImage(imgCards, 0);
            viewChoiceFeeds.SetImage(imgDetails, 1);
            if (viewChoiceFeeds.SelectedSegment == 0)
            {
                viewChoiceFeeds.SetImage(imgCardsSelected, 0);
            }
            else if (viewChoiceFeeds.SelectedSegment == 1)
            {
                viewChoiceFeeds.SetImage(imgDetailsSelected, 1);
            }

            viewChoiceDownload.SetImage(imgCards, 0);
            viewChoiceDownload.SetImage(imgDetails, 1);
            if (viewChoiceDownload.SelectedSegment == 0)
            {
                viewChoiceDownload.SetImage(imgCardsSelected, 0);
            }
            else if (viewChoiceDownload.SelectedSegment == 1)
            {
                viewChoiceDownload.SetImage(imgDetailsSelected, 1);
            }


            viewChoiceConvert.SetImage(imgCards, 0);
            viewChoiceConvert.SetImage(imgDetails, 1);
            if (viewChoiceConvert.SelectedSegment == 0)
            {
                viewChoiceConvert.SetImage(imgCardsSelected, 0);
            }
            else if (viewChoiceConvert.SelectedSegment == 1)
            {
                viewChoiceConvert.SetImage(imgDetailsSelected, 1);
            }

            viewChoiceHistory.SetImage(imgCards, 0);
            viewChoiceHistory.SetImage(imgDetails, 1);
            if (viewChoiceHistory.SelectedSegment == 0)
            {
                viewChoiceHistory.SetImage(imgCardsSelected, 0);
            }
            else if (viewChoiceHistory.SelectedSegment == 1)
            {
                viewChoiceHistory.SetImage(imgDetailsSelected, 1);
            }

            viewChoiceClipboard.SetImage(imgCards, 0);
            viewChoiceClipboard.SetImage(imgDetails, 1);
            if (viewChoiceClipboard.SelectedSegment == 0)
            {
                viewChoiceClipboard.SetImage(imgCardsSelected, 0);
            }
            else if (viewChoiceClipboard.SelectedSegment == 1)
            {
                viewChoiceClipboard.SetImage(imgDetailsSelected, 1);
            }
        }
    }
}
