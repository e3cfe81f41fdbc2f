/*
 * Holds the view-side state of a tabbed main window as Key-Value-Observing properties and passes
 * user actions on to per-tab logic objects. Each exported property keeps its value in a private
 * field or reads it straight from an outlet. Every write is wrapped in WillChangeValue and
 * DidChangeValue so that storyboard bindings on the same key redraw, and derived keys such as
 * count representations and group size titles are announced from the setter of the value they
 * depend on. Selection callbacks from the tab logic objects decide which toolbar buttons are
 * enabled, and the filter and sort getters turn widget state into values those objects can query.
 * Playlist downloads extract videos on a background task, then return to the main thread to queue
 * them or open a save dialog.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using CoreAnimation;
using TelmeLin.Common;
using TelmeLin.Resources;
using VD.Mac.Common;
using VD.Core.ErrorManagement;
using System.Threading.Tasks;
using System.Collections.Generic;
using VD.Core.Tasks;
using VD.Core.Settings;
using VD.Core;
using System.Text;
using VD.Core.Models;
using VD.Core.Enums;
using TelmeLin.TabControllers;
using VD.Core.Broadcasts;
using VD.Core.Localization;

namespace TelmeLin
{
    public partial class VDMainController : NSViewController
    {
        #region Private Fields
        private bool internetUnavailableMessageShown = false;
        private CAGradientLayer topBarGradient = null;

        private bool viewLoaded = false, viewAppeared = false;
        private bool tabsLoaded = false;

        //Main status bar
        string statusDownload = StringResources.ControllerStatusActive;
        /// <summary>
        /// The status strings back the Status* bound properties below. Download starts as active
        /// and every other tab starts as waiting, until the matching property setter replaces the
        /// text.
        /// </summary>
        string statusSearch = StringResources.ControllerStatusWaiting;
        string statusBrowse = StringResources.ControllerStatusWaiting;
        string statusFeeds = StringResources.ControllerStatusWaiting;
        string statusHistory = StringResources.ControllerStatusWaiting;
        string statusConvert = StringResources.ControllerStatusWaiting;
        string statusClipboard = StringResources.ControllerStatusWaiting;

        /// <summary>
        /// Title, date and size of the currently expanded search group. They back
        /// ExpandedSearchGroupTitle, ExpandedSearchGroupDateAdd and the size title, and hold
        /// nothing until a setter runs.
        /// </summary>
        private string expandedSearchGroupTitle, expandedSearchGroupDateAdd;
        private int expandedSearchGroupSize = 0;

        /// <summary>
        /// Clipboard counterparts of the expanded group fields. They are read through
        /// ClipboardGroupTitle, ClipboardGroupDateAdd and ClipboardGroupSizeTitle.
        /// </summary>
        private string expandedClipsGroupTitle, expandedClipsDateAdd;
        private int expandedClipsGroupSize = 0;

        private string expandedFeedGroupTitle, expandedFeedGroupDateAdd;
        private int expandedFeedGroupSize = 0;

        /// <summary>
        /// History keeps only a title and a size. No date field exists for it, unlike the search,
        /// clipboard and feed groups.
        /// </summary>
        private string expandedHistoryGroupTitle;
        private int expandedHistoryGroupSize = 0;

        //Convert
        NSImage selectedFileImageConvert;
        /// <summary>
        /// Text details of the file selected in the convert tab. Each one is exposed through its
        /// own bound SelectedFile*Convert property.
        /// </summary>
        string selectedFileNameConvert, selectedFileModifiedConvert, selectedFileCreatedConvert, selectedFileSizeConvert;
        bool selectedFileNotSupportedConvert = false;
        /// <summary>
        /// Navigation flags for the convert tab's folder browser. Forward starts enabled and back
        /// starts disabled until ConvertCanGoForward and ConvertCanGoBack are set.
        /// </summary>
        bool convertCanGoBack = false;
        bool convertCanGoForward = true;
        string convertCurrentFolder;

        //Sidebar counters
        int newFeedItemsCount = 0;
        /// <summary>
        /// Raw sidebar badge counters. They are read and written through NewFeedItemsCount and
        /// NewDownloadItemsCount so that the derived keys get announced.
        /// </summary>
        int newDownloadItemsCount = 0;
        #endregion

        #region Profile
        bool overrideFormatSelection = false;
        private NSMenuItem previouslySelectedFormatItem;
        #endregion

        private UrlHistoryWatcher historyWatcher;

        NotificationMessageHandler _notificationBackMessageHandler;

		bool historyPremiumWarningShown = false;

        #region Tab Controllers
        /// <summary>
        /// Per-tab logic objects. Several members below dereference them without a null check, so
        /// they must be assigned before the matching selection callbacks or getters run.
        /// </summary>
        private VDDownloadTabLogic logicDownload;
        private VDSearchTabLogic logicSearch;
        private VDBrowseTabLogic logicBrowse;
        private VDFeedsTabLogic logicFeeds;
        private VDHistoryTabLogic logicHistory;
        private VDConvertTabLogic logicConvert;
        private VDClipboardTabLogic logicClipboard;
        #endregion

        #region Sidebar
        public NSImageView SideBarDesktopImage { get; set; }
        public NSImageView SideBarDiskImage { get; set; }
        public NSImageView SideBarDownloadsImage { get; set; }
        public NSImageView SideBarHomeImage { get; set; }
        public NSImageView SideBarFolderImage { get; set; }
        #endregion

        /// <summary>
        /// Hands the search straight to the search tab logic. That logic must already be assigned
        /// when this is called.
        /// </summary>
        public void StartSearchInSearchTab()
        {
            logicSearch.StartSearch();
        }

        #region Download Tab
        /// <summary>
        /// Switches the downloads area between the detailed layout and the simple layout. Within
        /// each layout, the stored ViewModeDownload picks tiles for Tiny or a table for List. For
        /// example, showSimple false with List shows containerTableDownload and the clear button
        /// and hides both simple containers. With a mode that is neither Tiny nor List, both
        /// containers of the chosen layout stay hidden.
        /// </summary>
        public void ToggleDownloadSimpleView(bool showSimple)
        {
            if(!showSimple)
            {
                // Hides the whole simple layout first, so that only the detailed container
                // matching the mode can become visible below.
                containerSimpleDownloadsTable.Hidden = ContainerSimpleDownloads.Hidden = boxDownloadsHeader.Hidden = true;
                btnClearDownloads.Hidden = false;
                containerTilesDownload.Hidden = ApplicationSettings.Instance.ViewModeDownload == ExplorerMode.Tiny ? false : true;
                containerTableDownload.Hidden = ApplicationSettings.Instance.ViewModeDownload == ExplorerMode.List ? false : true;
            }
            else
            {
                // Mirror case: both detailed containers are hidden. The clear button is also
                // hidden in the simple layout, while the header box is shown.
                containerTableDownload.Hidden = containerTilesDownload.Hidden = true;
                boxDownloadsHeader.Hidden = false;
                btnClearDownloads.Hidden = true;
                ContainerSimpleDownloads.Hidden = ApplicationSettings.Instance.ViewModeDownload == ExplorerMode.Tiny ? false : true;
                containerSimpleDownloadsTable.Hidden = ApplicationSettings.Instance.ViewModeDownload == ExplorerMode.List ? false : true;
            }
        }
        #endregion

        #region Search Tab 

        /// <summary>
        /// Exported so that bindings can observe this key. The value lives only in the box's Hidden
        /// flag, with no separate field.
        /// </summary>
        [Export("HideSearchSitesSelection")]
        public bool HideSearchSitesSelection
        {
            get
            {
                return boxSearchSites.Hidden;
            }
            set
            {
                WillChangeValue ("HideSearchSitesSelection");
                boxSearchSites.Hidden = value;
                // Keeps the expand button in step with the box: hidden sites give Off, and shown
                // sites give On.
                btnSearchExpandSites.State = value ? NSCellStateValue.Off : NSCellStateValue.On;
                DidChangeValue ("HideSearchSitesSelection");
            }
        }

        #endregion

        #region Convert
        /// <summary>
        /// Read-only and computed from the convert logic. It is false while the logic is unassigned
        /// or no file is selected. Since it has no setter, DiskFileSelectionChanged raises the
        /// change notification for it by hand.
        /// </summary>
        [Export("DiskFileSelected")]
        public bool DiskFileSelected
        {
            get
            {
                return logicConvert != null && logicConvert.FileSelected != null;
            }
        }
        #endregion

        #region Sidebar Counters
        /// <summary>
        /// Setting the feed count also announces NewFeedItemsCountRepresentation and
        /// NoNewFeedItems, because both are computed from it. Without these calls, bound badge
        /// labels would keep their old text.
        /// </summary>
        [Export("NewFeedItemsCount")]
        public int NewFeedItemsCount
        {
            get
            {
                return newFeedItemsCount;
            }
            set
            {
                WillChangeValue("NewFeedItemsCount");
                WillChangeValue("NewFeedItemsCountRepresentation");
                WillChangeValue("NoNewFeedItems");

                newFeedItemsCount = value;

                DidChangeValue("NewFeedItemsCount");
                DidChangeValue("NewFeedItemsCountRepresentation");
                DidChangeValue("NoNewFeedItems");
            }
        }

        /// <summary>
        /// Caps the badge text at four characters: 999 gives "999" and 1000 gives "999+". A
        /// negative count would print as its plain number.
        /// </summary>
        [Export("NewFeedItemsCountRepresentation")]
        public string NewFeedItemsCountRepresentation
        {
            get
            {
                if (NewFeedItemsCount <= 999)
                    return NewFeedItemsCount.ToString();
                else
                    return "999+";
            }
        }

        /// <summary>
        /// Exported under the key NoNewFeedItems, which is the name the feed count setter
        /// announces; the C# property name differs. It is true for zero or any negative count.
        /// </summary>
        [Export("NoNewFeedItems")]
        public bool NoNewFeedsItems
        {
            get
            {
                return NewFeedItemsCount < 1;
            }
        }

        /// <summary>
        /// Same three-key notification pattern as the feed count. It also updates the application's
        /// dock tile badge.
        /// </summary>
        [Export("NewDownloadItemsCount")]
        public int NewDownloadItemsCount
        {
            get
            {
                return newDownloadItemsCount;
            }
            set
            {
                WillChangeValue("NewDownloadItemsCount");
                WillChangeValue("NewDownloadItemsCountRepresentation");
                WillChangeValue("NoNewDownloadItems");

                newDownloadItemsCount = value;

                //In this case we'll used the system badge rather than our custom badge
                NSApplication.SharedApplication.DockTile.BadgeLabel = value > 0 ? value.ToString() : string.Empty;

                DidChangeValue("NewDownloadItemsCount");
                DidChangeValue("NewDownloadItemsCountRepresentation");
                DidChangeValue("NoNewDownloadItems");
            }
        }

        /// <summary>
        /// Reads the backing field directly, unlike the feed version, which goes through the
        /// property. Capping works the same way: 1500 gives "999+".
        /// </summary>
        [Export("NewDownloadItemsCountRepresentation")]
        public string NewDownloadItemsCountRepresentation
        {
            get
            {
                if (newDownloadItemsCount <= 999)
                    return newDownloadItemsCount.ToString();
                else
                    return "999+";
            }
        }

        /// <summary>
        /// True when the download counter is below 1. It is announced whenever
        /// NewDownloadItemsCount is set.
        /// </summary>
        [Export("NoNewDownloadItems")]
        public bool NoNewDownloadItems
        {
            get
            {
                return newDownloadItemsCount < 1;
            }
        }
        #endregion

        #region Clipboard

        /// <summary>
        /// The setter announces only ClipboardGroupSizeTitle, the key that bound labels display.
        /// Observers of ClipboardGroupSize itself receive no change notification from this setter.
        /// </summary>
        [Export("ClipboardGroupSize")]
        public int ClipboardGroupSize
        {
            get
            {
                return expandedClipsGroupSize;
            }
            set
            {
                WillChangeValue("ClipboardGroupSizeTitle");

                expandedClipsGroupSize = value;

                DidChangeValue("ClipboardGroupSizeTitle");
            }
        }


        #endregion

        #region Profile
        /// <summary>
        /// Backing field for ProfileOpenerState. It starts at the enum's default value until the
        /// setter runs.
        /// </summary>
        NSCellStateValue profileChooserButtonState;

        [Export("ProfileOpenerState")]
        public NSCellStateValue ProfileOpenerState
        {
            get
            {
                return profileChooserButtonState;
            }
            set
            {
                WillChangeValue("ProfileOpenerState");

                profileChooserButtonState = value;

                DidChangeValue("ProfileOpenerState");
            }
        }

        /// <summary>
        /// Exposes the field currentConversionProfile for binding. Assigning it only stores the
        /// string and notifies.
        /// </summary>
        [Export("CurrentConversionProfile")]
        public string CurrentConversionProfile
        {
            get
            {
                return currentConversionProfile;
            }
            set
            {
                WillChangeValue("CurrentConversionProfile");

                currentConversionProfile = value;

                DidChangeValue("CurrentConversionProfile");
            }
        }
        #endregion

        /// <summary>
        /// Bound flag for the convert tab's back navigation. Observers see the change through the
        /// will/did pair.
        /// </summary>
        [Export("ConvertCanGoBack")]
        public bool ConvertCanGoBack
        {
            get
            {
                return convertCanGoBack;
            }
            set
            {
                WillChangeValue("ConvertCanGoBack");

                convertCanGoBack = value;

                DidChangeValue("ConvertCanGoBack");
            }
        }

        /// <summary>
        /// Folder path shown in the convert tab. It is stored only here and raises notifications
        /// for the CurrentFolderConvert key.
        /// </summary>
        [Export("CurrentFolderConvert")]
        public string CurrentFolderConvert
        {
            get
            {
                return convertCurrentFolder;
            }
            set
            {
                WillChangeValue("CurrentFolderConvert");

                convertCurrentFolder = value;

                DidChangeValue("CurrentFolderConvert");
            }
        }

        [Export("ConvertCanGoForward")]
        public bool ConvertCanGoForward
        {
            get
            {
                return convertCanGoForward;
            }
            set
            {
                WillChangeValue("ConvertCanGoForward");

                convertCanGoForward = value;

                DidChangeValue("ConvertCanGoForward");
            }
        }

        /// <summary>
        /// Bound flag set by code outside this file. The convert buttons themselves are enabled
        /// from FileSelected.IsSupported in DiskFileSelectionChanged, not from this value.
        /// </summary>
        [Export("SelectedFileNotSupportedConvert")]
        public bool SelectedFileNotSupportedConvert
        {
            get
            {
                return selectedFileNotSupportedConvert;
            }
            set
            {
                WillChangeValue("SelectedFileNotSupportedConvert");

                selectedFileNotSupportedConvert = value;

                DidChangeValue("SelectedFileNotSupportedConvert");
            }
        }

        /// <summary>
        /// Besides storing the image, the setter picks which of two image views is visible. It
        /// reads logicConvert without a null check, so the convert logic must exist before this is
        /// assigned.
        /// </summary>
        [Export("SelectedFileImageConvert")]
        public NSImage SelectedFileImageConvert 
        {
            get 
            {
                return selectedFileImageConvert;
            }
            set 
            {
                WillChangeValue("SelectedFileImageConvert");

                if (logicConvert.FileSelected != null)
                {
                    // Thumbnails go to the preview view and other images go to the icon view, so
                    // exactly one of the two stays visible. For example, ImageIsThumbnail true
                    // hides the icon and shows the preview. With no file selected, the views keep
                    // their previous visibility.
                    imgConvertExpandedIcon.Hidden = logicConvert.FileSelected.ImageIsThumbnail;
                    imgConvertExpandedPreivew.Hidden = !imgConvertExpandedIcon.Hidden;
                }

                selectedFileImageConvert = value;
                DidChangeValue("SelectedFileImageConvert");
            }
        }

        /// <summary>
        /// The following SelectedFile* properties are plain bound strings that store the value and
        /// notify under their own key.
        /// </summary>
        [Export("SelectedFileNameConvert")]
        public string SelectedFileNameConvert 
        {
            get 
            {
                return selectedFileNameConvert;
            }
            set 
            {
                WillChangeValue("SelectedFileNameConvert");

                selectedFileNameConvert = value;

                DidChangeValue("SelectedFileNameConvert");
            }
        }

        [Export("SelectedFileCreatedConvert")]
        public string SelectedFileCreatedConvert 
        {
            get 
            {
                return selectedFileCreatedConvert;
            }
            set 
            {
                WillChangeValue("SelectedFileCreatedConvert");

                selectedFileCreatedConvert = value;

                DidChangeValue("SelectedFileCreatedConvert");
            }
        }

        [Export("SelectedFileModifiedConvert")]
        public string SelectedFileModifiedConvert 
        {
            get 
            {
                return selectedFileModifiedConvert;
            }
            set 
            {
                WillChangeValue("SelectedFileModifiedConvert");

                selectedFileModifiedConvert = value;

                DidChangeValue("SelectedFileModifiedConvert");
            }
        }

        [Export("SelectedFileSizeConvert")]
        public string SelectedFileSizeConvert 
        {
            get 
            {
                return selectedFileSizeConvert;
            }
            set 
            {
                WillChangeValue("SelectedFileSizeConvert");

                selectedFileSizeConvert = value;

                DidChangeValue("SelectedFileSizeConvert");
            }
        }

        /// <summary>
        /// Title of the expanded clipboard group for bound labels. It is paired with
        /// ClipboardGroupDateAdd and the size title.
        /// </summary>
        [Export("ClipboardGroupTitle")]
        public string ClipboardGroupTitle
        {
            get
            {
                return expandedClipsGroupTitle;
            }
            set
            {
                WillChangeValue("ClipboardGroupTitle");

                expandedClipsGroupTitle = value;

                DidChangeValue("ClipboardGroupTitle");
            }
        }

        [Export("ExpandedHistoryGroupTitle")]
        public string ExpandedHistoryGroupTitle
        {
            get
            {
                return expandedHistoryGroupTitle;
            }
            set
            {
                WillChangeValue("ExpandedHistoryGroupTitle");

                expandedHistoryGroupTitle = value;

                DidChangeValue("ExpandedHistoryGroupTitle");
            }
        }

        /// <summary>
        /// Computed from the history group size. A localized prefix is joined to the number with
        /// one space, so a size of 12 gives "&lt;localized GroupVideos text&gt; 12".
        /// </summary>
        [Export("ExpandedHistoryGroupSizeTitle")]
        public string ExpandedHistoryGroupSizeTitle
        {
            get
            {
                return LocExtension.GetString("GroupVideos") + " " + expandedHistoryGroupSize.ToString();
            }
        }

        /// <summary>
        /// Not exported, so it is reachable only from C#. Its setter announces the derived size
        /// title instead of this key.
        /// </summary>
        public int ExpandedHistoryGroupSize
        {
            get
            {
                return expandedHistoryGroupSize;
            }
            set
            {
                WillChangeValue("ExpandedHistoryGroupSizeTitle");

                expandedHistoryGroupSize = value;

                DidChangeValue("ExpandedHistoryGroupSizeTitle");
            }
        }

        [Export("ExpandedSearchGroupTitle")]
        public string ExpandedSearchGroupTitle
        {
            get
            {
                return expandedSearchGroupTitle;
            }
            set
            {
                WillChangeValue("ExpandedSearchGroupTitle");

                expandedSearchGroupTitle = value;

                DidChangeValue("ExpandedSearchGroupTitle");
            }
        }

        [Export("ClipboardGroupDateAdd")]
        public string ClipboardGroupDateAdd
        {
            get
            {
                return expandedClipsDateAdd;
            }
            set
            {
                WillChangeValue("ClipboardGroupDateAdd");

                expandedClipsDateAdd = value;

                DidChangeValue("ClipboardGroupDateAdd");
            }
        }

        [Export("ExpandedSearchGroupDateAdd")]
        public string ExpandedSearchGroupDateAdd
        {
            get
            {
                return expandedSearchGroupDateAdd;
            }
            set
            {
                WillChangeValue("ExpandedSearchGroupDateAdd");

                expandedSearchGroupDateAdd = value;

                DidChangeValue("ExpandedSearchGroupDateAdd");
            }
        }

        /// <summary>
        /// Built the same way as the history title, from expandedClipsGroupSize. It is refreshed
        /// through the ClipboardGroupSize setter.
        /// </summary>
        [Export("ClipboardGroupSizeTitle")]
        public string ClipboardGroupSizeTitle
        {
            get
            {
                return LocExtension.GetString("GroupVideos") + " " + expandedClipsGroupSize.ToString();
            }
        }

        /// <summary>
        /// Exported, but it notifies only ExpandedFeedGroupSizeTitle, the key the size label
        /// displays.
        /// </summary>
        [Export("ExpandedFeedGroupSize")]
        public int ExpandedFeedGroupSize
        {
            get
            {
                return expandedFeedGroupSize;
            }
            set
            {
                WillChangeValue("ExpandedFeedGroupSizeTitle");

                expandedFeedGroupSize = value;

                DidChangeValue("ExpandedFeedGroupSizeTitle");
            }
        }

        [Export("ExpandedFeedGroupSizeTitle")]
        public string ExpandedFeedGroupSizeTitle
        {
            get
            {
                return LocExtension.GetString("GroupVideos") + " " + expandedFeedGroupSize.ToString();
            }
        }

        /// <summary>
        /// Derived from expandedSearchGroupSize. It is announced when ExpandedSearchGroupSize is
        /// set.
        /// </summary>
        [Export("ExpandedSearchGroupSizeTitle")]
        public string ExpandedSearchGroupSizeTitle
        {
            get
            {
                return LocExtension.GetString("GroupVideos") + " " + expandedSearchGroupSize.ToString();
            }
        }

        /// <summary>
        /// C#-only setter, like the history size. Bindings observe only the title key.
        /// </summary>
        public int ExpandedSearchGroupSize
        {
            get
            {
                return expandedSearchGroupSize;
            }
            set
            {
                WillChangeValue("ExpandedSearchGroupSizeTitle");

                expandedSearchGroupSize = value;

                DidChangeValue("ExpandedSearchGroupSizeTitle");
            }
        }

        //Browser binding
        [Export("CurrentBrowserUrl")]
        public string CurrentBrowserUrl
        {
            get
            {
                return txtBrowseUrl.StringValue;
            }

            set
            {
                WillChangeValue("CurrentBrowserUrl");

                txtBrowseUrl.StringValue = value;

                DidChangeValue("CurrentBrowserUrl");
            }
        }

        /// <summary>
        /// Feed group title and date follow the same store-and-notify pattern as the search and
        /// clipboard groups.
        /// </summary>
        [Export("ExpandedFeedGroupTitle")]
        public string ExpandedFeedGroupTitle
        {
            get
            {
                return expandedFeedGroupTitle;
            }
            set
            {
                WillChangeValue("ExpandedFeedGroupTitle");

                expandedFeedGroupTitle = value;

                DidChangeValue("ExpandedFeedGroupTitle");
            }
        }

        [Export("ExpandedFeedGroupDateAdd")]
        public string ExpandedFeedGroupDateAdd
        {
            get
            {
                return expandedFeedGroupDateAdd;
            }
            set
            {
                WillChangeValue("ExpandedFeedGroupDateAdd");

                expandedFeedGroupDateAdd = value;

                DidChangeValue("ExpandedFeedGroupDateAdd");
            }
        }

        #region Status texts
        /// <summary>
        /// Each Status* property holds one tab's status line for the main status bar. The initial
        /// values come from the fields declared at the top.
        /// </summary>
        [Export("StatusDownload")]
        public string StatusDownload
        {
            get
            {
                return statusDownload;
            }
            set
            {
                WillChangeValue("StatusDownload");

                statusDownload = value;

                DidChangeValue("StatusDownload");
            }
        }


        [Export("StatusSearch")]
        public string StatusSearch
        {
            get
            {
                return statusSearch;
            }
            set
            {
                WillChangeValue("StatusSearch");

                statusSearch = value;

                DidChangeValue("StatusSearch");
            }
        }

        [Export("StatusBrowse")]
        public string StatusBrowse
        {
            get
            {
                return statusBrowse;
            }
            set
            {
                WillChangeValue("StatusBrowse");

                statusBrowse = value;

                DidChangeValue("StatusBrowse");
            }
        }

        [Export("StatusFeeds")]
        public string StatusFeeds
        {
            get
            {
                return statusFeeds;
            }
            set
            {
                WillChangeValue("StatusFeeds");

                statusFeeds = value;

                DidChangeValue("StatusFeeds");
            }
        }

        [Export("StatusHistory")]
        public string StatusHistory
        {
            get
            {
                return statusHistory;
            }
            set
            {
                WillChangeValue("StatusHistory");

                statusHistory = value;

                DidChangeValue("StatusHistory");
            }
        }

        [Export("StatusConvert")]
        public string StatusConvert
        {
            get
            {
                return statusConvert;
            }
            set
            {
                WillChangeValue("StatusConvert");

                statusConvert = value;

                DidChangeValue("StatusConvert");
            }
        }

        [Export("StatusClipboard")]
        public string StatusClipboard
        {
            get
            {
                return statusClipboard;
            }
            set
            {
                WillChangeValue("StatusClipboard");

                statusClipboard = value;

                DidChangeValue("StatusClipboard");
            }
        }
    #endregion

        /// <summary>
        /// Read-only accessors that hand the expanded download widgets to code outside the
        /// controller. Callers change the returned controls directly.
        /// </summary>
        public NSImageView ExpandedDownloadThumbnail
        {
            get
            {
                return imgDownloadExpanded;
            }
        }

        public NSTextField ExpandedDownloadTitle
        {
            get
            {
                return lblDownloadExpandedTitle;
            }
        }

        public NSTextField ExpandedDownloadStatus
        {
            get
            {
                return lblDownloadExpandedStatus;
            }
        }

        public NSTextField ExpandedDownloadSize
        {
            get
            {
                return lblDownloadExpandedNumber;
            }
        }

        public NSProgressIndicator ExpandedDownloadProgress
        {
            get
            {
                return progressBarDownloadExpanded;
            }
        }

        /// <summary>
        /// Enables download and flash when the selection is a single non-channel result, or when
        /// the expanded group is a playlist. Because &amp;&amp; binds tighter than ||, a selected
        /// channel inside an expanded playlist group still enables both buttons. No selection and
        /// no group disables them.
        /// </summary>
        public void OnSearchSelectionChange()
        {
            btnBarSearchDownload.Enabled = btnBarSearchFlash.Enabled = logicSearch.SearchResultSelected != null && !logicSearch.SearchResultSelected.IsChannel || logicSearch.ExpandedGroup != null && logicSearch.ExpandedGroup.IsPlaylist;
        }

        /// <summary>
        /// Same rule for feeds, applied to the download and play buttons.
        /// </summary>
        public void OnFeedsSelectionChange()
        {
            btnBarFeedsDownload.Enabled = btnBarFeedsPlay.Enabled = logicFeeds.FeedSelected != null && !logicFeeds.FeedSelected.IsChannel || logicFeeds.ExpandedGroup != null && logicFeeds.ExpandedGroup.IsPlaylist;
        }

        /// <summary>
        /// While the clipboard tab's progress indicator is visible, the method returns early and
        /// the buttons keep whatever state they had. The rule is applied again on the next callback
        /// after the indicator hides.
        /// </summary>
        public void OnClipboardSelectionChange()
        {
            if (!progressTabClipboard.Hidden)
                return;

            btnBarClipboardDownload.Enabled = btnBarClipboardFlash.Enabled = logicClipboard.ClipSelected != null && !logicClipboard.ClipSelected.IsChannel || logicClipboard.ExpandedGroup != null && logicClipboard.ExpandedGroup.IsPlaylist;
        }

        /// <summary>
        /// History version with the same busy guard. It uses HistoryItemSelected together with the
        /// expanded group's IsPlaylist flag.
        /// </summary>
        public void OnHistorySelectionChange()
        {
            if (!progressTabHistory.Hidden)
                return;

            btnBarHistoryDownload.Enabled = btnBarHistoryFlash.Enabled = logicHistory.HistoryItemSelected != null && !logicHistory.HistoryItemSelected.IsChannel || logicHistory.ExpandedGroup != null && logicHistory.ExpandedGroup.IsPlaylist;
        }

        /// <summary>
        /// Raises the change for the computed DiskFileSelected key with no stored value, forcing
        /// bindings to re-read the getter. Convert and flash are enabled only for a selected file
        /// whose IsSupported flag is true; an unsupported or absent file disables both.
        /// </summary>
        public void DiskFileSelectionChanged()
        {
            WillChangeValue("DiskFileSelected");
            DidChangeValue("DiskFileSelected");

            btnBarConvertConvert.Enabled = btnBarConvertFlash.Enabled = logicConvert != null && logicConvert.FileSelected != null && logicConvert.FileSelected.IsSupported;
        }

        /// <summary>
        /// The following properties expose the disk panel layout constraints and the convert split
        /// view, so that the convert logic can adjust the layout.
        /// </summary>
        public NSLayoutConstraint DiskRightPanelConstraint
        {
            get
            {
                return constraintDiskRightPanel;
            }
        }

        public NSLayoutConstraint DiskLeftPanelConstraintMorOrEqual
        {
            get
            {
                return constraintDiskLeftPanelMoreOrEqual;
            }
        }

        public NSLayoutConstraint DiskLeftPanelConstraintEqual
        {
            get
            {
                return constraintDiskPanelEqual;
            }
        }

        /// <summary>
        /// Lets a dialog report its outcome back to this controller. Nothing in this class reads
        /// it.
        /// </summary>
        public bool SharedDialogResult { get; set; }

        /// <summary>
        /// Tracks only the simple Tiny container. In simple view with List mode, the simple table
        /// is the visible part, yet this still returns false.
        /// </summary>
        public bool DownloadExpanded
        {
            get
            {
                return !ContainerSimpleDownloads.Hidden;
            }
        }

        public NSSplitView ConvertSplitView
        {
            get
            {
                return splitviewConvert;
            }
        }

        /// <summary>
        /// Empty-state labels per tab, exposed so that each tab logic can show or hide its own
        /// message.
        /// </summary>
        public NSTextField EmptyMessage
        {
            get
            {
                return EmptyMessageDownload;
            }
        }
        public NSTextField FeedsEmptyMessage
        {
            get 
            {
                return EmptyMessageFeeds;
            }
        }

        public NSTextField ConvertEmptyMessage
        {
            get
            {
                return EmptyMessageConvert;
            }
        }

        public NSTextField HistoryEmptyMessage
        {
            get
            {
                return EmptyMessageHistory;
            }
        }

        public NSTextField ClipboardEmptyMessage
        {
            get
            {
                return EmptyMessageClipboard;
            }
        }

        public NSCollectionView SearchSitesCollectionView
        {
            get
            {
                return SearchSitesList;
            }
        }

        /// <summary>
        /// Reading and writing go to different places. The getter always asks Helper for the silent
        /// conversion profile, while the setter pushes a non-null value into the formats popup.
        /// Assigning a value therefore does not guarantee that the next read returns it, and a null
        /// assignment is ignored.
        /// </summary>
        public VideoConversionProfile ConversionProfile
        {
            get
            {
                return Helper.GetSilentConversionProfile();
            }
            set
            {
                if (value != null)
                    cmbFormatsConvert.ConversionProfile = value;
            }
        }

        public NSButton DisclosureButtonLogList
        {
            get
            {
                return StatusActionShowLog;
            }
        }

        public NSMenu FeedsOutputFormatMenu 
        {
            get
            {
                return MenuOutputFormatFeeds;
            }
        }

        public WebKit.WKWebView WebBrowser
        {
            get
            {
                return webviewBrowser;
            }
        }

        #region Private Fields
        private VD.Core.Broadcasts.Broadcast currentBroadcastMessage = null;
        #endregion

        #region Methods
        /// <summary>
        /// The feeds tab counts as busy while its progress indicator is showing.
        /// </summary>
        public bool FeedsBusy
        {
            get
            {
                return !progressTabFeeds.Hidden;
            }
        }

        /// <summary>
        /// The *Keywords properties pass text straight through to each tab's search field. They
        /// raise no change notifications.
        /// </summary>
        public string FeedsKeywords
        {
            get
            {
                return txtTabFeeds.StringValue;
            }
            set
            {
                txtTabFeeds.StringValue = value;
            }
        }

        public string ConvertKeywords
        {
            get
            {
                return txtTabConvert.StringValue;
            }
            set
            {
                txtTabConvert.StringValue = value;
            }
        }

        public string HistoryKeywords 
        {
            get
            {
                return txtTabHistory.StringValue;
            }
            set
            {
                txtTabHistory.StringValue = value;
            }
        }

        public string SearchTabKeywords
        {
            get
            {
                return txtTabSearch1.StringValue;
            }
            set
            {
                txtTabSearch1.StringValue = value;
            }
        }

        public string ClipboardKeywords
        {
            get
            {
                return txtTabClipboard.StringValue;
            }
            set 
            {
                txtTabClipboard.StringValue = value;
            }
        }
        #endregion

        #region Search filters actions
        /// <summary>
        /// Each filter's on or off state lives only in the fill colour of its box. A filter counts
        /// as on when that colour equals filterHighlightColor, so code that toggles a filter must
        /// paint exactly that colour for these getters to see it.
        /// </summary>
        public bool SearchVideos
        {
            get
            {
                return boxFilterSearchVideos.FillColor == filterHighlightColor;
            }
        }

        public bool SearchPlaylists
        {
            get
            {
                return boxFilterSearchPlaylists.FillColor == filterHighlightColor;
            }
        }

        public bool SearchChannels
        {
            get
            {
                return boxFilterSearchChannels.FillColor == filterHighlightColor;
            }
        }

        public bool SearchAll
        {
            get
            {
                return boxFilterSearchAll.FillColor == filterHighlightColor;
            }
        }
        #endregion

        #region Download Filters

        /// <summary>
        /// Download filters use the same colour test. Several can report true at once, since each
        /// box is checked on its own.
        /// </summary>
        public bool IncludeAllDownloads
        {
            get
            {
                return boxFilterDownloadsAll.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeActiveInDownloads
        {
            get
            {
                return boxFilterDownloadsActive.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeCompletedInDownloads
        {
            get
            {
                return boxFilterDownloadsCompleted.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeCanceledInDownloads
        {
            get
            {
                return boxFilterDownloadsCanceled.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeFailedInDownloads
        {
            get
            {
                return boxFilterDownloadsFailed.FillColor == filterHighlightColor;
            }
        }
        #endregion

        #region Feeds Filters

        public bool IncludeAllInFeeds
        {
            get
            {
                return boxFilterFeedsAll.FillColor == filterHighlightColor;
            }
        }

        public bool IncludePlaylistsInFeeds
        {
            get
            {
                return boxFilterFeedsPlaylists.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeChannelsInFeeds
        {
            get
            {
                return boxFilterFeedsChannels.FillColor == filterHighlightColor;
            }
        }

        #endregion

        #region Clips filters

        public bool IncludeAllInClips
        {
            get
            {
                return boxFilterClipboardAll.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeVideosInClips
        {
            get
            {
                return boxFilterClipboardVideos.FillColor == filterHighlightColor;
            }
        }

        public bool IncludePlaylistsInClips
        {
            get
            {
                return boxFilterClipboardPlaylists.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeChannelsInClips
        {
            get
            {
                return boxFilterClipboardChannels.FillColor == filterHighlightColor;
            }
        }

        #endregion

        #region History Filters
        public bool IncludeAllInHistory
        {
            get
            {
                return boxFilterHistoryAll.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeVideoInHistory
        {
            get
            {
                return boxFilterHistoryVideos.FillColor == filterHighlightColor;
            }
        }

        public bool IncludePlaylistsInHistory
        {
            get
            {
                return boxFilterHistoryPlaylists.FillColor == filterHighlightColor;
            }
        }

        public bool IncludeChannelsInHistory
        {
            get
            {
                return boxFilterHistoryChannels.FillColor == filterHighlightColor;
            }
        }
        #endregion

        #region Sort Options

        /// <summary>
        /// Maps the represented object of the selected sort item to a SortOption. For example,
        /// "dateasc" gives DateAsc. The string match is exact and case-sensitive, and any other
        /// string falls back to DateDesc. The popup needs a selected item, because its
        /// RepresentedObject is read unconditionally.
        /// </summary>
        public SortOption DownloadsSortOption
        {
            get
            {
                switch (cmbSortDownloads.SelectedItem.RepresentedObject.ToString())
                {
                    case "titleasc":
                        return SortOption.TitleAsc;

                    case "titledesc":
                        return SortOption.TitleDesc;

                    case "dateasc":
                        return SortOption.DateAsc;

                    case "datedesc":
                        return SortOption.DateDesc;

                    default:
                        return SortOption.DateDesc;
                }
            }
        }

        /// <summary>
        /// Same mapping as downloads, except an unrecognised value yields SortOption.None instead
        /// of DateDesc.
        /// </summary>
        public SortOption SearchSortOption
        {
            get
            {
                switch (cmbSortSearch.SelectedItem.RepresentedObject.ToString())
                {
                    case "titleasc":
                        return SortOption.TitleAsc;

                    case "titledesc":
                        return SortOption.TitleDesc;

                    case "dateasc":
                        return SortOption.DateAsc;

                    case "datedesc":
                        return SortOption.DateDesc;

                    default:
                        return SortOption.None;
                }
            }
        }

        /// <summary>
        /// Clipboard sort uses the downloads mapping, with DateDesc as the fallback.
        /// </summary>
        public SortOption ClipboardSortOption
        {
            get
            {
                switch (cmbSortOptionsClipboard.SelectedItem.RepresentedObject.ToString())
                {
                    case "titleasc":
                        return SortOption.TitleAsc;

                    case "titledesc":
                        return SortOption.TitleDesc;

                    case "dateasc":
                        return SortOption.DateAsc;

                    case "datedesc":
                        return SortOption.DateDesc;

                    default:
                        return SortOption.DateDesc;
                }
            }
        }

        /// <summary>
        /// History sort also falls back to DateDesc for unknown keys.
        /// </summary>
        public SortOption HistorySortOption
        {
            get
            {
                switch (cmbSortHistory.SelectedItem.RepresentedObject.ToString())
                {
                    case "titleasc":
                        return SortOption.TitleAsc;

                    case "titledesc":
                        return SortOption.TitleDesc;

                    case "dateasc":
                        return SortOption.DateAsc;

                    case "datedesc":
                        return SortOption.DateDesc;

                    default:
                        return SortOption.DateDesc;
                }
            }
        }
        #endregion

        #region Download playlist
        /// <summary>
        /// Starts a playlist download without blocking the UI. The function availability check runs
        /// first; when it fails, a plus-features prompt is shown and nothing else happens.
        /// Otherwise the method logs and posts a notice, extracts the videos on a background task,
        /// and then returns to the main thread. With flash true it queues every video at once;
        /// otherwise it opens the save-as dialog with the extracted list and the playlist name.
        /// </summary>
        public void DownloadPlaylist(string playlistUrl, string playlistName = "", bool flash = false)
        {
            if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.PlaylistDownload))
            {
                Helper.ShowPlusFeaturesRequired(Storyboard, PlusFeatureWarnings.PlaylistDownload);
                return;
            }

            var conversionProfile = Helper.GetSilentConversionProfile();

            // Evaluates the task manager singleton only for the side effect of reading it; the
            // result is discarded.
            _ = TaskManager.Instance;

            // Logged before the background work starts, so the log shows progress while extraction
            // runs.
            LogManager.Instance.Add(new LogItem()
            {
                Type = LogItemType.FYI,
                Occured = DateTime.Now,
                TaskEventType = TaskEventType.OperationInProgress,
                Description = "Extracting playlist videos. Please, wait..."
            });

            Helper.PostNotification("Extracting playlist videos", "You may continue using the application.");

            // Extraction runs off the main thread. Any exception it throws stays inside the task
            // and never reaches this method's caller.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var videos = ExtractPlaylistVideos(playlistUrl);

                // Both branches touch UI or storyboard objects, so they are marshalled back to the
                // main thread.
                BeginInvokeOnMainThread(() =>
                {
                    if (flash)
                    {
                        Helper.AddMultipleDownloads(videos, playlistName);
                    }
                    else
                    {
                        Helper.LaunchSaveAsDialog(Storyboard, string.Empty, this, false, videos, playlistName);
                    }
                });
            });
        }
        #endregion

        #region Actions completed
        public void NotifySaveAsResult()
        {

        }

        /// <summary>
        /// Enables the clear button for any positive item count. Zero or a negative count disables
        /// it.
        /// </summary>
        public void NotifyClipboardItems(int itemsCount)
        {
            btnClearClipboard.Enabled = itemsCount > 0;
        }
        #endregion

    }
}
