namespace TelmeLin
{
	using System.CodeDom.Compiler;
	using Foundation;
	using System;
	using AppKit;
	using WebKit;
	using VD.Mac; 

	[Register ("VDMainController")]
	public partial class VDMainController : NSViewController
	{
		[Outlet]
		AppKit.NSButton btnClearFeeds { get; set; }

		[Outlet]
		AppKit.NSButton btnClearHistory { get; set; }

		[Outlet]
		AppKit.NSButton btnClearSearchRoot { get; set; }

		[Outlet]
		AppKit.NSButton btnClipsGoBack { get; set; }

		[Outlet]
		AppKit.NSButton btnClipsGoForward { get; set; }

		[Outlet]
		AppKit.NSButton btnConvertFileExpandedConvert { get; set; }

		[Outlet]
		VDBlueButton btnConvertSelectedFileConvert { get; set; }

		[Outlet]
		AppKit.NSButton btnDownload { get; set; }

		[Outlet]
		VDBlueButton btnFeedsExpandedAction { get; set; }

		[Outlet]
		AppKit.NSButton btnFeedsGoBack { get; set; }

		[Outlet]
		AppKit.NSButton btnFeedsGoForward { get; set; }

		[Outlet]
		AppKit.NSButton btnFeedsReload { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterClipboardAll { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterClipboardChannels { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterClipboardPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterClipboardVideos { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterDownloadsActive { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterDownloadsAll { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterDownloadsCanceled { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterDownloadsCompleted { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterDownloadsFailed { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterFeedsAll { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterFeedsChannels { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterFeedsPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterHistoryAll { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterHistoryChannels { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterHistoryPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterHistoryVideos { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterSearchAll { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterSearchChannels { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterSearchPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnFilterSearchVideos { get; set; }

		[Outlet]
		AppKit.NSButton btnFollowExpandedGroupClipboard { get; set; }

		[Outlet]
		AppKit.NSButton btnFollowExpandedGroupHistory { get; set; }

		[Outlet]
		AppKit.NSButton btnFollowExpandedGroupSearch { get; set; }

		[Outlet]
		AppKit.NSButton btnGoBackConvert { get; set; }

		[Outlet]
		AppKit.NSButton btnGoForwardConvert { get; set; }

		[Outlet]
		AppKit.NSButton btnRefreshConvert { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchActionGroup { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchBoxCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchBoxGo { get; set; }

		[Outlet]
		public AppKit.NSButton btnSearchExpandSites { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchFilterChannels { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchFilterPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchFilterVideos { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchGoBack { get; set; }

		[Outlet]
		AppKit.NSButton btnSearchGoForward { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogBrowse { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogBrowser { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogClipboard { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogClips { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogConvert { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogFeeds { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogHistory { get; set; }

		[Outlet]
		AppKit.NSButton btnShowLogSearchTab { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchToClipboard { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchToConvert { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchToDownload { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchToFeeds { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchToHistory { get; set; }

		[Outlet]
		AppKit.NSButton btnSwitchToSearch { get; set; }

		[Outlet]
		AppKit.NSCollectionView ClipsList { get; set; }

		[Outlet]
		AppKit.NSCollectionView ClipsListTable { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbFeedsExpandedFollowOptions { get; set; }

		[Outlet]
		VD.Mac.VDProfilesCombo cmbFormatsConvert { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbSortDownloads { get; set; }

		[Outlet]
		VD.Mac.VDPopupButton cmbSortFeeds { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbSortHistory { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbSortOptionsClipboard { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbSortSearch { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintBroadcastBottom { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintBroadcastHeight { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintClipsActionsHeight { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintClipsHeaderHeight { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintDiskLeftPanelMoreOrEqual { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintDiskPanelEqual { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintDiskRightPanel { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint ConstraintFilePaneConvert { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintHeaderHeightSearch { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintHistoryHeaderHeight { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintOptionsHeightSearch { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint constraintTilesTop { get; set; }

		[Outlet]
		AppKit.NSScrollView containerSearchSites { get; set; }

		[Outlet]
		AppKit.NSScrollView ContainerSimpleDownloads { get; set; }

		[Outlet]
		AppKit.NSScrollView containerSimpleDownloadsTable { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTableClipboard { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTableConvert { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTableDownload { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTableFeeds { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTableHistory { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTableSearch { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTilesClipboard { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTilesConvert { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTilesDownload { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTilesFeeds { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTilesHistory { get; set; }

		[Outlet]
		AppKit.NSScrollView containerTilesSearch { get; set; }

		[Outlet]
		AppKit.NSTextField EmptyMessageClipboard { get; set; }

		[Outlet]
		AppKit.NSTextField EmptyMessageConvert { get; set; }

		[Outlet]
		AppKit.NSTextField EmptyMessageDownload { get; set; }

		[Outlet]
		AppKit.NSTextField EmptyMessageFeeds { get; set; }

		[Outlet]
		AppKit.NSTextField EmptyMessageHistory { get; set; }

		[Outlet]
		AppKit.NSVisualEffectView evBroadcast { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint FeedsExpandedActionsHeight { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint FeedsExpandedBoxHeight { get; set; }

		[Outlet]
		AppKit.NSCollectionView feedsTableList { get; set; }

		[Outlet]
		AppKit.NSCollectionView feedsTilesList { get; set; }

		[Outlet]
		AppKit.NSCollectionView FilesListConvert { get; set; }

		[Outlet]
		AppKit.NSScrollView folderListContainer { get; set; }

		[Outlet]
		AppKit.NSOutlineView foldersTableConvert { get; set; }

		[Outlet]
		AppKit.NSCollectionView HistoryList { get; set; }

		[Outlet]
		AppKit.NSCollectionView HistoryListTable { get; set; }

		[Outlet]
		AppKit.NSImageView imgClipboardGroup { get; set; }

		[Outlet]
		AppKit.NSImageView imgConvertExpandedIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgConvertExpandedPreivew { get; set; }

		[Outlet]
		AppKit.NSImageView imgConvertSelectedFile { get; set; }

		[Outlet]
		AppKit.NSImageView imgDownloadExpanded { get; set; }

		[Outlet]
		AppKit.NSImageView imgDownloadExpandedPlaylistIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgGroupFeeds { get; set; }

		[Outlet]
		VD.Mac.RoundedImageView imgHistoryGroup { get; set; }

		[Outlet]
		AppKit.NSImageView imgSearchGroup { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabBrowse { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabClipboard { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabConvert { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabDownload { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabFeeds { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabHistory { get; set; }

		[Outlet]
		AppKit.NSImageView imgTabSearch { get; set; }

		[Outlet]
		AppKit.NSTextField lblBetaVersion { get; set; }

		[Outlet]
		AppKit.NSTextField lblBroadcastSubtitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblBroadcastTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblContentClearedInSearch { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertAction { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertCurrentFolder { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertSelectedFile { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertSelectedFileCreated { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertSelectedFileCreatedLabel { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertSelectedFileModified { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertSelectedFileModifiedLabel { get; set; }

		[Outlet]
		AppKit.NSTextField lblConvertSelectedFileSize { get; set; }

		[Outlet]
		AppKit.NSTextField lblDownloadExpandedNumber { get; set; }

		[Outlet]
		AppKit.NSTextField lblDownloadExpandedStatus { get; set; }

		[Outlet]
		AppKit.NSTextField lblDownloadExpandedTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterClipboardAll { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterClipboardChannels { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterClipboardPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterClipboardVideos { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterDownloadsActive { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterDownloadsAll { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterDownloadsCanceled { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterDownloadsCompleted { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterDownloadsFailed { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterFeedsAll { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterFeedsChannels { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterFeedsPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterHistoryAll { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterHistoryChannels { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterHistoryPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterHistoryVideos { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterSearchAll { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterSearchChannels { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterSearchPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilterSearchVideos { get; set; }

		[Outlet]
		AppKit.NSTextField lblNoSelectionDisk { get; set; }

		[Outlet]
		AppKit.NSTextField lblSelectSearchSite { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderBrowse { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderClipboard { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderConvert { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderDownload { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderFollow { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderHistory { get; set; }

		[Outlet]
		AppKit.NSTextField lblTabHeaderSearch { get; set; }

		[Outlet]
		AppKit.NSTabView MainTabView { get; set; }

		[Outlet]
		AppKit.NSView MainView { get; set; }

		[Outlet]
		AppKit.NSMenu MenuConvert { get; set; }

		[Outlet]
		AppKit.NSMenu menuDownload { get; set; }

		[Outlet]
		AppKit.NSMenu MenuFeeds { get; set; }

		[Outlet]
		AppKit.NSMenuItem menuFeedsFileBrowse { get; set; }

		[Outlet]
		AppKit.NSMenu MenuHistory { get; set; }

		[Outlet]
		AppKit.NSMenu MenuOutputFormatFeeds { get; set; }

		[Outlet]
		AppKit.NSMenu menuSearch { get; set; }

		[Outlet]
		AppKit.NSVisualEffectView NavBarEffect { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressBarDownloadExpanded { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabBrowse { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabClipboard { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabConvert { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabDownload { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabFeeds { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabHistory { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressTabSearch { get; set; }

		[Outlet]
		AppKit.NSCollectionView SearchListTable { get; set; }

		[Outlet]
		AppKit.NSCollectionView SearchSitesList { get; set; }

		[Outlet]
		AppKit.NSCollectionView simpleDownloadList { get; set; }

		[Outlet]
		AppKit.NSCollectionView simpleDownloadsTable { get; set; }

		[Outlet]
		AppKit.NSSplitView splitviewConvert { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionCards { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionDetails { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings_Browse { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings_Clipboard { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings_Convert { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings_Feeds { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings_History { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionSettings_Search { get; set; }

		[Outlet]
		AppKit.NSButton StatusActionShowLog { get; set; }

		[Outlet]
		AppKit.NSTextField StatusLabel { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabBrowse { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabClipboard { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerBrowse { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerClipboard { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerConvert { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerDownload { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerFollow { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerHistory { get; set; }

		[Outlet]
		AppKit.NSBox TabContainerSearch { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabConvert { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabDownload { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabFollow { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabHistory { get; set; }

		[Outlet]
		AppKit.NSCollectionView tableDownloads { get; set; }

		[Outlet]
		AppKit.NSTableView tableViewConvert { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabSearch { get; set; }

		[Outlet]
		AppKit.NSBox TabSearchMainBox { get; set; }

		[Outlet]
		AppKit.NSCollectionView tilesDownloads { get; set; }

		[Outlet]
		AppKit.NSCollectionView tilesSearch { get; set; }

		[Outlet]
		AppKit.NSVisualEffectView TopBarEffect { get; set; }

		[Outlet]
		AppKit.NSBox TopBarEffectSublayer { get; set; }

		[Outlet]
		AppKit.NSBox TopTabBar { get; set; }

		[Outlet]
		AppKit.NSView TopTabsContainer { get; set; }

		[Outlet]
		VDTextBox txtBrowseUrl { get; set; }

		[Outlet]
		AppKit.NSTextField txtClipboardGroupSize { get; set; }

		[Outlet]
		AppKit.NSTextField txtFeedsGroupSize { get; set; }

		[Outlet]
		AppKit.NSTextField txtNewFeedItems { get; set; }

		[Outlet]
		AppKit.NSTextField txtSearchDateAddGroup { get; set; }

		[Outlet]
		AppKit.NSTextField txtSearchGroupSize { get; set; }

		[Outlet]
		VDSearchBox txtTabClipboard { get; set; }

		[Outlet]
		VDSearchBox txtTabConvert { get; set; }

		[Outlet]
		Foundation.NSObject txtTabDownload { get; set; }

		[Outlet]
		VDTextBox txtTabDownload1 { get; set; }

		[Outlet]
		VDSearchBox txtTabFeeds { get; set; }

		[Outlet]
		VDSearchBox txtTabHistory { get; set; }

		[Outlet]
		Foundation.NSObject txtTabSearch { get; set; }

		[Outlet]
		VDSearchBox txtTabSearch1 { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitleGroup { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitleGroupClipboard { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitleGroupFeeds { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl viewChoiceClipboard { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl viewChoiceConvert { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl viewChoiceDownload { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl viewChoiceFeeds { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl viewChoiceHistory { get; set; }

		[Outlet]
		AppKit.NSSegmentedControl viewChoiceSearch { get; set; }

		[Outlet]
		WebKit.WKWebView webviewBrowser { get; set; }

		[Action ("BrowseGoBackClicked:")]
		void BrowseGoBackClicked (Foundation.NSObject sender)
		{
			if (sender == null)
				return;

			if (WebBrowser.CanGoBack)
				WebBrowser.GoBack ();
		}
	}
}
