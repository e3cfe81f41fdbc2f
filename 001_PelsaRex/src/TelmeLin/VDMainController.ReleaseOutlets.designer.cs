// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;
namespace TelmeLin {
	partial class VDMainController {
		
		void ReleaseDesignerOutlets ()
		{
			if (this.evBroadcast != null) {
				this.evBroadcast.Dispose ();
				this.evBroadcast = null;
			}

			if (this.boxBroadcast != null) {
				this.boxBroadcast.Dispose ();
				this.boxBroadcast = null;
			}

			if (boxDownloadsHeader != null) {
				boxDownloadsHeader.Dispose ();
				boxDownloadsHeader = null;
			}

			if (boxFeedsOptions != null) {
				boxFeedsOptions.Dispose ();
				boxFeedsOptions = null;
			}

			if (boxFilterClipboardAll != null) {
				boxFilterClipboardAll.Dispose ();
				boxFilterClipboardAll = null;
			}

			if (boxFilterClipboardChannels != null) {
				boxFilterClipboardChannels.Dispose ();
				boxFilterClipboardChannels = null;
			}

			if (boxFilterClipboardPlaylists != null) {
				boxFilterClipboardPlaylists.Dispose ();
				boxFilterClipboardPlaylists = null;
			}

			if (boxFilterClipboardVideos != null) {
				boxFilterClipboardVideos.Dispose ();
				boxFilterClipboardVideos = null;
			}

			if (boxFilterContainerClipboard != null) {
				boxFilterContainerClipboard.Dispose ();
				boxFilterContainerClipboard = null;
			}

			if (boxFilterContainerDownload != null) {
				boxFilterContainerDownload.Dispose ();
				boxFilterContainerDownload = null;
			}

			if (boxFilterContainerFeeds != null) {
				boxFilterContainerFeeds.Dispose ();
				boxFilterContainerFeeds = null;
			}

			if (boxFilterContainerHistory != null) {
				boxFilterContainerHistory.Dispose ();
				boxFilterContainerHistory = null;
			}

			if (boxFilterContainerSearch != null) {
				boxFilterContainerSearch.Dispose ();
				boxFilterContainerSearch = null;
			}

			if (boxFilterDownloadsActive != null) {
				boxFilterDownloadsActive.Dispose ();
				boxFilterDownloadsActive = null;
			}

			if (boxFilterDownloadsAll != null) {
				boxFilterDownloadsAll.Dispose ();
				boxFilterDownloadsAll = null;
			}

			if (boxFilterDownloadsCanceled != null) {
				boxFilterDownloadsCanceled.Dispose ();
				boxFilterDownloadsCanceled = null;
			}

			if (boxFilterDownloadsCompleted != null) {
				boxFilterDownloadsCompleted.Dispose ();
				boxFilterDownloadsCompleted = null;
			}

			if (boxFilterDownloadsFailed != null) {
				boxFilterDownloadsFailed.Dispose ();
				boxFilterDownloadsFailed = null;
			}

			if (boxFilterFeedsAll != null) {
				boxFilterFeedsAll.Dispose ();
				boxFilterFeedsAll = null;
			}

			if (boxFilterFeedsChannels != null) {
				boxFilterFeedsChannels.Dispose ();
				boxFilterFeedsChannels = null;
			}

			if (boxFilterFeedsPlaylists != null) {
				boxFilterFeedsPlaylists.Dispose ();
				boxFilterFeedsPlaylists = null;
			}

			if (boxFilterHistoryAll != null) {
				boxFilterHistoryAll.Dispose ();
				boxFilterHistoryAll = null;
			}

			if (boxFilterHistoryChannels != null) {
				boxFilterHistoryChannels.Dispose ();
				boxFilterHistoryChannels = null;
			}

			if (boxFilterHistoryPlaylists != null) {
				boxFilterHistoryPlaylists.Dispose ();
				boxFilterHistoryPlaylists = null;
			}

			if (boxFilterHistoryVideos != null) {
				boxFilterHistoryVideos.Dispose ();
				boxFilterHistoryVideos = null;
			}

			if (boxFilterSearchAll != null) {
				boxFilterSearchAll.Dispose ();
				boxFilterSearchAll = null;
			}

			if (StatusActionSettings_Clipboard != null) {
				StatusActionSettings_Clipboard.Dispose ();
				StatusActionSettings_Clipboard = null;
			}

			if (boxFilterSearchChannels != null) {
				boxFilterSearchChannels.Dispose ();
				boxFilterSearchChannels = null;
			}

			if (StatusActionSettings_Search != null) {
				StatusActionSettings_Search.Dispose ();
				StatusActionSettings_Search = null;
			}

			if (StatusActionSettings_Browse != null) {
				StatusActionSettings_Browse.Dispose ();
				StatusActionSettings_Browse = null;
			}

			if (StatusActionSettings_Feeds != null) {
				StatusActionSettings_Feeds.Dispose ();
				StatusActionSettings_Feeds = null;
			}

			if (StatusActionSettings_Convert != null) {
				StatusActionSettings_Convert.Dispose ();
				StatusActionSettings_Convert = null;
			}

			if (StatusActionSettings_History != null) {
				StatusActionSettings_History.Dispose ();
				StatusActionSettings_History = null;
			}

			if (boxFilterSearchPlaylists != null) {
				boxFilterSearchPlaylists.Dispose ();
				boxFilterSearchPlaylists = null;
			}

			if (boxFilterSearchVideos != null) {
				boxFilterSearchVideos.Dispose ();
				boxFilterSearchVideos = null;
			}

			if (boxNewDownloadItems != null) {
				boxNewDownloadItems.Dispose ();
				boxNewDownloadItems = null;
			}

			if (boxNewFeedItems != null) {
				boxNewFeedItems.Dispose ();
				boxNewFeedItems = null;
			}

			if (boxSearchSites != null) {
				boxSearchSites.Dispose ();
				boxSearchSites = null;
			}

			if (boxSearchSitesContainer != null) {
				boxSearchSitesContainer.Dispose ();
				boxSearchSitesContainer = null;
			}

			if (btnBarBrowseDownload != null) {
				btnBarBrowseDownload.Dispose ();
				btnBarBrowseDownload = null;
			}

			if (btnBarBrowsePlay != null) {
				btnBarBrowsePlay.Dispose ();
				btnBarBrowsePlay = null;
			}

			if (btnBarClipboardDownload != null) {
				btnBarClipboardDownload.Dispose ();
				btnBarClipboardDownload = null;
			}

			if (btnBarClipboardFlash != null) {
				btnBarClipboardFlash.Dispose ();
				btnBarClipboardFlash = null;
			}

			if (btnBarClipboardHome != null) {
				btnBarClipboardHome.Dispose ();
				btnBarClipboardHome = null;
			}

			if (btnBarClipboardReload != null) {
				btnBarClipboardReload.Dispose ();
				btnBarClipboardReload = null;
			}

			if (btnBarConvertConvert != null) {
				btnBarConvertConvert.Dispose ();
				btnBarConvertConvert = null;
			}

			if (btnBarConvertFlash != null) {
				btnBarConvertFlash.Dispose ();
				btnBarConvertFlash = null;
			}

			if (btnBarConvertHome != null) {
				btnBarConvertHome.Dispose ();
				btnBarConvertHome = null;
			}

			if (btnBarDownloadBack != null) {
				btnBarDownloadBack.Dispose ();
				btnBarDownloadBack = null;
			}

			if (btnBarDownloadDownload != null) {
				btnBarDownloadDownload.Dispose ();
				btnBarDownloadDownload = null;
			}

			if (btnBarDownloadFlash != null) {
				btnBarDownloadFlash.Dispose ();
				btnBarDownloadFlash = null;
			}

			if (btnBarDownloadForward != null) {
				btnBarDownloadForward.Dispose ();
				btnBarDownloadForward = null;
			}

			if (btnBarDownloadHome != null) {
				btnBarDownloadHome.Dispose ();
				btnBarDownloadHome = null;
			}

			if (btnBarDownloadReload != null) {
				btnBarDownloadReload.Dispose ();
				btnBarDownloadReload = null;
			}

			if (btnBarFeedsDownload != null) {
				btnBarFeedsDownload.Dispose ();
				btnBarFeedsDownload = null;
			}

			if (btnBarFeedsFollow != null) {
				btnBarFeedsFollow.Dispose ();
				btnBarFeedsFollow = null;
			}

			if (btnBarFeedsHome != null) {
				btnBarFeedsHome.Dispose ();
				btnBarFeedsHome = null;
			}

			if (btnBarFeedsPlay != null) {
				btnBarFeedsPlay.Dispose ();
				btnBarFeedsPlay = null;
			}

			if (btnBarHistoryDownload != null) {
				btnBarHistoryDownload.Dispose ();
				btnBarHistoryDownload = null;
			}

			if (btnBarHistoryFlash != null) {
				btnBarHistoryFlash.Dispose ();
				btnBarHistoryFlash = null;
			}

			if (btnBarHistoryGoBack != null) {
				btnBarHistoryGoBack.Dispose ();
				btnBarHistoryGoBack = null;
			}

			if (btnBarHistoryGoForward != null) {
				btnBarHistoryGoForward.Dispose ();
				btnBarHistoryGoForward = null;
			}

			if (btnBarHistoryHome != null) {
				btnBarHistoryHome.Dispose ();
				btnBarHistoryHome = null;
			}

			if (btnBarHistoryReload != null) {
				btnBarHistoryReload.Dispose ();
				btnBarHistoryReload = null;
			}

			if (btnBarSearchDownload != null) {
				btnBarSearchDownload.Dispose ();
				btnBarSearchDownload = null;
			}

			if (btnBarSearchFlash != null) {
				btnBarSearchFlash.Dispose ();
				btnBarSearchFlash = null;
			}

			if (btnBarSearchHome != null) {
				btnBarSearchHome.Dispose ();
				btnBarSearchHome = null;
			}

			if (btnBarSearchReload != null) {
				btnBarSearchReload.Dispose ();
				btnBarSearchReload = null;
			}

			if (btnBroadcastAction != null) {
				btnBroadcastAction.Dispose ();
				btnBroadcastAction = null;
			}

			if (btnBroadcastClose != null) {
				btnBroadcastClose.Dispose ();
				btnBroadcastClose = null;
			}

			if (btnBroadcastsExpand != null) {
				btnBroadcastsExpand.Dispose ();
				btnBroadcastsExpand = null;
			}

			if (btnBrowseGoBack != null) {
				btnBrowseGoBack.Dispose ();
				btnBrowseGoBack = null;
			}

			if (btnBrowseGoForward != null) {
				btnBrowseGoForward.Dispose ();
				btnBrowseGoForward = null;
			}

			if (btnBrowseGoHome != null) {
				btnBrowseGoHome.Dispose ();
				btnBrowseGoHome = null;
			}

			if (btnBrowseReload != null) {
				btnBrowseReload.Dispose ();
				btnBrowseReload = null;
			}

			if (btnClearClipboard != null) {
				btnClearClipboard.Dispose ();
				btnClearClipboard = null;
			}

			if (btnClearDownloads != null) {
				btnClearDownloads.Dispose ();
				btnClearDownloads = null;
			}

			if (btnClearFeeds != null) {
				btnClearFeeds.Dispose ();
				btnClearFeeds = null;
			}

			if (btnClearHistory != null) {
				btnClearHistory.Dispose ();
				btnClearHistory = null;
			}

			if (btnClearSearchRoot != null) {
				btnClearSearchRoot.Dispose ();
				btnClearSearchRoot = null;
			}

			if (btnClipsGoBack != null) {
				btnClipsGoBack.Dispose ();
				btnClipsGoBack = null;
			}

			if (btnClipsGoForward != null) {
				btnClipsGoForward.Dispose ();
				btnClipsGoForward = null;
			}

			if (btnConvertFileExpandedConvert != null) {
				btnConvertFileExpandedConvert.Dispose ();
				btnConvertFileExpandedConvert = null;
			}

			if (btnConvertSelectedFileConvert != null) {
				btnConvertSelectedFileConvert.Dispose ();
				btnConvertSelectedFileConvert = null;
			}

			if (btnDownload != null) {
				btnDownload.Dispose ();
				btnDownload = null;
			}

			if (btnFeedsExpandedAction != null) {
				btnFeedsExpandedAction.Dispose ();
				btnFeedsExpandedAction = null;
			}

			if (btnFeedsGoBack != null) {
				btnFeedsGoBack.Dispose ();
				btnFeedsGoBack = null;
			}

			if (btnFeedsGoForward != null) {
				btnFeedsGoForward.Dispose ();
				btnFeedsGoForward = null;
			}

			if (btnFeedsReload != null) {
				btnFeedsReload.Dispose ();
				btnFeedsReload = null;
			}

			if (btnFilterClipboardAll != null) {
				btnFilterClipboardAll.Dispose ();
				btnFilterClipboardAll = null;
			}

			if (btnFilterClipboardChannels != null) {
				btnFilterClipboardChannels.Dispose ();
				btnFilterClipboardChannels = null;
			}

			if (btnFilterClipboardPlaylists != null) {
				btnFilterClipboardPlaylists.Dispose ();
				btnFilterClipboardPlaylists = null;
			}

			if (btnFilterClipboardVideos != null) {
				btnFilterClipboardVideos.Dispose ();
				btnFilterClipboardVideos = null;
			}

			if (btnFilterDownloadsActive != null) {
				btnFilterDownloadsActive.Dispose ();
				btnFilterDownloadsActive = null;
			}

			if (btnFilterDownloadsAll != null) {
				btnFilterDownloadsAll.Dispose ();
				btnFilterDownloadsAll = null;
			}

			if (btnFilterDownloadsCanceled != null) {
				btnFilterDownloadsCanceled.Dispose ();
				btnFilterDownloadsCanceled = null;
			}

			if (btnFilterDownloadsCompleted != null) {
				btnFilterDownloadsCompleted.Dispose ();
				btnFilterDownloadsCompleted = null;
			}

			if (btnFilterDownloadsFailed != null) {
				btnFilterDownloadsFailed.Dispose ();
				btnFilterDownloadsFailed = null;
			}

			if (btnFilterFeedsAll != null) {
				btnFilterFeedsAll.Dispose ();
				btnFilterFeedsAll = null;
			}

			if (btnFilterFeedsChannels != null) {
				btnFilterFeedsChannels.Dispose ();
				btnFilterFeedsChannels = null;
			}

			if (btnFilterFeedsPlaylists != null) {
				btnFilterFeedsPlaylists.Dispose ();
				btnFilterFeedsPlaylists = null;
			}

			if (btnFilterHistoryAll != null) {
				btnFilterHistoryAll.Dispose ();
				btnFilterHistoryAll = null;
			}

			if (btnFilterHistoryChannels != null) {
				btnFilterHistoryChannels.Dispose ();
				btnFilterHistoryChannels = null;
			}

			if (btnFilterHistoryPlaylists != null) {
				btnFilterHistoryPlaylists.Dispose ();
				btnFilterHistoryPlaylists = null;
			}

			if (btnFilterHistoryVideos != null) {
				btnFilterHistoryVideos.Dispose ();
				btnFilterHistoryVideos = null;
			}

			if (btnFilterSearchAll != null) {
				btnFilterSearchAll.Dispose ();
				btnFilterSearchAll = null;
			}

			if (btnFilterSearchChannels != null) {
				btnFilterSearchChannels.Dispose ();
				btnFilterSearchChannels = null;
			}

			if (btnFilterSearchPlaylists != null) {
				btnFilterSearchPlaylists.Dispose ();
				btnFilterSearchPlaylists = null;
			}

			if (btnFilterSearchVideos != null) {
				btnFilterSearchVideos.Dispose ();
				btnFilterSearchVideos = null;
			}

			if (btnFollowExpandedGroupClipboard != null) {
				btnFollowExpandedGroupClipboard.Dispose ();
				btnFollowExpandedGroupClipboard = null;
			}

			if (btnFollowExpandedGroupHistory != null) {
				btnFollowExpandedGroupHistory.Dispose ();
				btnFollowExpandedGroupHistory = null;
			}

			if (btnFollowExpandedGroupSearch != null) {
				btnFollowExpandedGroupSearch.Dispose ();
				btnFollowExpandedGroupSearch = null;
			}

			if (btnGoBackConvert != null) {
				btnGoBackConvert.Dispose ();
				btnGoBackConvert = null;
			}

			if (btnGoForwardConvert != null) {
				btnGoForwardConvert.Dispose ();
				btnGoForwardConvert = null;
			}

			if (btnRefreshConvert != null) {
				btnRefreshConvert.Dispose ();
				btnRefreshConvert = null;
			}

			if (btnSearchActionGroup != null) {
				btnSearchActionGroup.Dispose ();
				btnSearchActionGroup = null;
			}

			if (btnSearchBoxCancel != null) {
				btnSearchBoxCancel.Dispose ();
				btnSearchBoxCancel = null;
			}

			if (btnSearchBoxGo != null) {
				btnSearchBoxGo.Dispose ();
				btnSearchBoxGo = null;
			}

			if (btnSearchExpandSites != null) {
				btnSearchExpandSites.Dispose ();
				btnSearchExpandSites = null;
			}

			if (btnSearchFilterChannels != null) {
				btnSearchFilterChannels.Dispose ();
				btnSearchFilterChannels = null;
			}

			if (btnSearchFilterPlaylists != null) {
				btnSearchFilterPlaylists.Dispose ();
				btnSearchFilterPlaylists = null;
			}

			if (btnSearchFilterVideos != null) {
				btnSearchFilterVideos.Dispose ();
				btnSearchFilterVideos = null;
			}

			if (btnSearchGoBack != null) {
				btnSearchGoBack.Dispose ();
				btnSearchGoBack = null;
			}

			if (btnSearchGoForward != null) {
				btnSearchGoForward.Dispose ();
				btnSearchGoForward = null;
			}

			if (btnShowLogBrowse != null) {
				btnShowLogBrowse.Dispose ();
				btnShowLogBrowse = null;
			}

			if (btnShowLogBrowser != null) {
				btnShowLogBrowser.Dispose ();
				btnShowLogBrowser = null;
			}

			if (btnShowLogClipboard != null) {
				btnShowLogClipboard.Dispose ();
				btnShowLogClipboard = null;
			}

			if (btnShowLogClips != null) {
				btnShowLogClips.Dispose ();
				btnShowLogClips = null;
			}

			if (btnShowLogConvert != null) {
				btnShowLogConvert.Dispose ();
				btnShowLogConvert = null;
			}

			if (btnShowLogFeeds != null) {
				btnShowLogFeeds.Dispose ();
				btnShowLogFeeds = null;
			}

			if (btnShowLogHistory != null) {
				btnShowLogHistory.Dispose ();
				btnShowLogHistory = null;
			}

			if (btnShowLogSearchTab != null) {
				btnShowLogSearchTab.Dispose ();
				btnShowLogSearchTab = null;
			}

			if (btnSwitchToClipboard != null) {
				btnSwitchToClipboard.Dispose ();
				btnSwitchToClipboard = null;
			}

			if (btnSwitchToConvert != null) {
				btnSwitchToConvert.Dispose ();
				btnSwitchToConvert = null;
			}

			if (btnSwitchToDownload != null) {
				btnSwitchToDownload.Dispose ();
				btnSwitchToDownload = null;
			}

			if (btnSwitchToFeeds != null) {
				btnSwitchToFeeds.Dispose ();
				btnSwitchToFeeds = null;
			}

			if (btnSwitchToHistory != null) {
				btnSwitchToHistory.Dispose ();
				btnSwitchToHistory = null;
			}

			if (btnSwitchToSearch != null) {
				btnSwitchToSearch.Dispose ();
				btnSwitchToSearch = null;
			}

			if (ClipsList != null) {
				ClipsList.Dispose ();
				ClipsList = null;
			}

			if (ClipsListTable != null) {
				ClipsListTable.Dispose ();
				ClipsListTable = null;
			}

			if (cmbFeedsExpandedFollowOptions != null) {
				cmbFeedsExpandedFollowOptions.Dispose ();
				cmbFeedsExpandedFollowOptions = null;
			}

			if (cmbFormatsConvert != null) {
				cmbFormatsConvert.Dispose ();
				cmbFormatsConvert = null;
			}

			if (cmbSortDownloads != null) {
				cmbSortDownloads.Dispose ();
				cmbSortDownloads = null;
			}

			if (cmbSortFeeds != null) {
				cmbSortFeeds.Dispose ();
				cmbSortFeeds = null;
			}

			if (cmbSortHistory != null) {
				cmbSortHistory.Dispose ();
				cmbSortHistory = null;
			}

			if (cmbSortOptionsClipboard != null) {
				cmbSortOptionsClipboard.Dispose ();
				cmbSortOptionsClipboard = null;
			}

			if (cmbSortSearch != null) {
				cmbSortSearch.Dispose ();
				cmbSortSearch = null;
			}

			if (constraintBroadcastBottom != null) {
				constraintBroadcastBottom.Dispose ();
				constraintBroadcastBottom = null;
			}

			if (constraintBroadcastHeight != null) {
				constraintBroadcastHeight.Dispose ();
				constraintBroadcastHeight = null;
			}

			if (constraintClipsActionsHeight != null) {
				constraintClipsActionsHeight.Dispose ();
				constraintClipsActionsHeight = null;
			}

			if (constraintClipsHeaderHeight != null) {
				constraintClipsHeaderHeight.Dispose ();
				constraintClipsHeaderHeight = null;
			}

			if (constraintDiskLeftPanelMoreOrEqual != null) {
				constraintDiskLeftPanelMoreOrEqual.Dispose ();
				constraintDiskLeftPanelMoreOrEqual = null;
			}

			if (constraintDiskPanelEqual != null) {
				constraintDiskPanelEqual.Dispose ();
				constraintDiskPanelEqual = null;
			}

			if (constraintDiskRightPanel != null) {
				constraintDiskRightPanel.Dispose ();
				constraintDiskRightPanel = null;
			}

			if (ConstraintFilePaneConvert != null) {
				ConstraintFilePaneConvert.Dispose ();
				ConstraintFilePaneConvert = null;
			}

			if (constraintHeaderHeightSearch != null) {
				constraintHeaderHeightSearch.Dispose ();
				constraintHeaderHeightSearch = null;
			}

			if (constraintHistoryHeaderHeight != null) {
				constraintHistoryHeaderHeight.Dispose ();
				constraintHistoryHeaderHeight = null;
			}

			if (constraintOptionsHeightSearch != null) {
				constraintOptionsHeightSearch.Dispose ();
				constraintOptionsHeightSearch = null;
			}

			if (constraintTilesTop != null) {
				constraintTilesTop.Dispose ();
				constraintTilesTop = null;
			}

			if (containerSearchSites != null) {
				containerSearchSites.Dispose ();
				containerSearchSites = null;
			}

			if (ContainerSimpleDownloads != null) {
				ContainerSimpleDownloads.Dispose ();
				ContainerSimpleDownloads = null;
			}

			if (containerSimpleDownloadsTable != null) {
				containerSimpleDownloadsTable.Dispose ();
				containerSimpleDownloadsTable = null;
			}

			if (containerTableClipboard != null) {
				containerTableClipboard.Dispose ();
				containerTableClipboard = null;
			}

			if (containerTableConvert != null) {
				containerTableConvert.Dispose ();
				containerTableConvert = null;
			}

			if (containerTableDownload != null) {
				containerTableDownload.Dispose ();
				containerTableDownload = null;
			}

			if (containerTableFeeds != null) {
				containerTableFeeds.Dispose ();
				containerTableFeeds = null;
			}

			if (containerTableHistory != null) {
				containerTableHistory.Dispose ();
				containerTableHistory = null;
			}

			if (containerTableSearch != null) {
				containerTableSearch.Dispose ();
				containerTableSearch = null;
			}

			if (containerTilesClipboard != null) {
				containerTilesClipboard.Dispose ();
				containerTilesClipboard = null;
			}

			if (containerTilesConvert != null) {
				containerTilesConvert.Dispose ();
				containerTilesConvert = null;
			}

			if (containerTilesDownload != null) {
				containerTilesDownload.Dispose ();
				containerTilesDownload = null;
			}

			if (containerTilesFeeds != null) {
				containerTilesFeeds.Dispose ();
				containerTilesFeeds = null;
			}

			if (containerTilesHistory != null) {
				containerTilesHistory.Dispose ();
				containerTilesHistory = null;
			}

			if (containerTilesSearch != null) {
				containerTilesSearch.Dispose ();
				containerTilesSearch = null;
			}

			if (EmptyMessageClipboard != null) {
				EmptyMessageClipboard.Dispose ();
				EmptyMessageClipboard = null;
			}

			if (EmptyMessageConvert != null) {
				EmptyMessageConvert.Dispose ();
				EmptyMessageConvert = null;
			}

			if (EmptyMessageDownload != null) {
				EmptyMessageDownload.Dispose ();
				EmptyMessageDownload = null;
			}

			if (EmptyMessageFeeds != null) {
				EmptyMessageFeeds.Dispose ();
				EmptyMessageFeeds = null;
			}

			if (EmptyMessageHistory != null) {
				EmptyMessageHistory.Dispose ();
				EmptyMessageHistory = null;
			}

			if (FeedsExpandedActionsHeight != null) {
				FeedsExpandedActionsHeight.Dispose ();
				FeedsExpandedActionsHeight = null;
			}

			if (FeedsExpandedBoxHeight != null) {
				FeedsExpandedBoxHeight.Dispose ();
				FeedsExpandedBoxHeight = null;
			}

			if (feedsTableList != null) {
				feedsTableList.Dispose ();
				feedsTableList = null;
			}

			if (feedsTilesList != null) {
				feedsTilesList.Dispose ();
				feedsTilesList = null;
			}

			if (FilesListConvert != null) {
				FilesListConvert.Dispose ();
				FilesListConvert = null;
			}

			if (folderListContainer != null) {
				folderListContainer.Dispose ();
				folderListContainer = null;
			}

			if (foldersTableConvert != null) {
				foldersTableConvert.Dispose ();
				foldersTableConvert = null;
			}

			if (HistoryList != null) {
				HistoryList.Dispose ();
				HistoryList = null;
			}

			if (HistoryListTable != null) {
				HistoryListTable.Dispose ();
				HistoryListTable = null;
			}

			if (imgClipboardGroup != null) {
				imgClipboardGroup.Dispose ();
				imgClipboardGroup = null;
			}

			if (imgConvertExpandedIcon != null) {
				imgConvertExpandedIcon.Dispose ();
				imgConvertExpandedIcon = null;
			}

			if (imgConvertExpandedPreivew != null) {
				imgConvertExpandedPreivew.Dispose ();
				imgConvertExpandedPreivew = null;
			}

			if (imgConvertSelectedFile != null) {
				imgConvertSelectedFile.Dispose ();
				imgConvertSelectedFile = null;
			}

			if (imgDownloadExpanded != null) {
				imgDownloadExpanded.Dispose ();
				imgDownloadExpanded = null;
			}

			if (imgDownloadExpandedPlaylistIcon != null) {
				imgDownloadExpandedPlaylistIcon.Dispose ();
				imgDownloadExpandedPlaylistIcon = null;
			}

			if (imgGroupFeeds != null) {
				imgGroupFeeds.Dispose ();
				imgGroupFeeds = null;
			}

			if (imgHistoryGroup != null) {
				imgHistoryGroup.Dispose ();
				imgHistoryGroup = null;
			}

			if (imgSearchGroup != null) {
				imgSearchGroup.Dispose ();
				imgSearchGroup = null;
			}

			if (imgTabBrowse != null) {
				imgTabBrowse.Dispose ();
				imgTabBrowse = null;
			}

			if (imgTabClipboard != null) {
				imgTabClipboard.Dispose ();
				imgTabClipboard = null;
			}

			if (imgTabConvert != null) {
				imgTabConvert.Dispose ();
				imgTabConvert = null;
			}

			if (imgTabDownload != null) {
				imgTabDownload.Dispose ();
				imgTabDownload = null;
			}

			if (imgTabFeeds != null) {
				imgTabFeeds.Dispose ();
				imgTabFeeds = null;
			}

			if (imgTabHistory != null) {
				imgTabHistory.Dispose ();
				imgTabHistory = null;
			}

			if (imgTabSearch != null) {
				imgTabSearch.Dispose ();
				imgTabSearch = null;
			}

			if (lblBetaVersion != null) {
				lblBetaVersion.Dispose ();
				lblBetaVersion = null;
			}

			if (lblBroadcastSubtitle != null) {
				lblBroadcastSubtitle.Dispose ();
				lblBroadcastSubtitle = null;
			}

			if (lblBroadcastTitle != null) {
				lblBroadcastTitle.Dispose ();
				lblBroadcastTitle = null;
			}

			if (lblContentClearedInSearch != null) {
				lblContentClearedInSearch.Dispose ();
				lblContentClearedInSearch = null;
			}

			if (lblConvertAction != null) {
				lblConvertAction.Dispose ();
				lblConvertAction = null;
			}

			if (lblConvertCurrentFolder != null) {
				lblConvertCurrentFolder.Dispose ();
				lblConvertCurrentFolder = null;
			}

			if (lblConvertSelectedFile != null) {
				lblConvertSelectedFile.Dispose ();
				lblConvertSelectedFile = null;
			}

			if (lblConvertSelectedFileCreated != null) {
				lblConvertSelectedFileCreated.Dispose ();
				lblConvertSelectedFileCreated = null;
			}

			if (lblConvertSelectedFileCreatedLabel != null) {
				lblConvertSelectedFileCreatedLabel.Dispose ();
				lblConvertSelectedFileCreatedLabel = null;
			}

			if (lblConvertSelectedFileModified != null) {
				lblConvertSelectedFileModified.Dispose ();
				lblConvertSelectedFileModified = null;
			}

			if (lblConvertSelectedFileModifiedLabel != null) {
				lblConvertSelectedFileModifiedLabel.Dispose ();
				lblConvertSelectedFileModifiedLabel = null;
			}

			if (lblConvertSelectedFileSize != null) {
				lblConvertSelectedFileSize.Dispose ();
				lblConvertSelectedFileSize = null;
			}

			if (lblDownloadExpandedNumber != null) {
				lblDownloadExpandedNumber.Dispose ();
				lblDownloadExpandedNumber = null;
			}

			if (lblDownloadExpandedStatus != null) {
				lblDownloadExpandedStatus.Dispose ();
				lblDownloadExpandedStatus = null;
			}

			if (lblDownloadExpandedTitle != null) {
				lblDownloadExpandedTitle.Dispose ();
				lblDownloadExpandedTitle = null;
			}

			if (lblFilterClipboardAll != null) {
				lblFilterClipboardAll.Dispose ();
				lblFilterClipboardAll = null;
			}

			if (lblFilterClipboardChannels != null) {
				lblFilterClipboardChannels.Dispose ();
				lblFilterClipboardChannels = null;
			}

			if (lblFilterClipboardPlaylists != null) {
				lblFilterClipboardPlaylists.Dispose ();
				lblFilterClipboardPlaylists = null;
			}

			if (lblFilterClipboardVideos != null) {
				lblFilterClipboardVideos.Dispose ();
				lblFilterClipboardVideos = null;
			}

			if (lblFilterDownloadsActive != null) {
				lblFilterDownloadsActive.Dispose ();
				lblFilterDownloadsActive = null;
			}

			if (lblFilterDownloadsAll != null) {
				lblFilterDownloadsAll.Dispose ();
				lblFilterDownloadsAll = null;
			}

			if (lblFilterDownloadsCanceled != null) {
				lblFilterDownloadsCanceled.Dispose ();
				lblFilterDownloadsCanceled = null;
			}

			if (lblFilterDownloadsCompleted != null) {
				lblFilterDownloadsCompleted.Dispose ();
				lblFilterDownloadsCompleted = null;
			}

			if (lblFilterDownloadsFailed != null) {
				lblFilterDownloadsFailed.Dispose ();
				lblFilterDownloadsFailed = null;
			}

			if (lblFilterFeedsAll != null) {
				lblFilterFeedsAll.Dispose ();
				lblFilterFeedsAll = null;
			}

			if (lblFilterFeedsChannels != null) {
				lblFilterFeedsChannels.Dispose ();
				lblFilterFeedsChannels = null;
			}

			if (lblFilterFeedsPlaylists != null) {
				lblFilterFeedsPlaylists.Dispose ();
				lblFilterFeedsPlaylists = null;
			}

			if (lblFilterHistoryAll != null) {
				lblFilterHistoryAll.Dispose ();
				lblFilterHistoryAll = null;
			}

			if (lblFilterHistoryChannels != null) {
				lblFilterHistoryChannels.Dispose ();
				lblFilterHistoryChannels = null;
			}

			if (lblFilterHistoryPlaylists != null) {
				lblFilterHistoryPlaylists.Dispose ();
				lblFilterHistoryPlaylists = null;
			}

			if (lblFilterHistoryVideos != null) {
				lblFilterHistoryVideos.Dispose ();
				lblFilterHistoryVideos = null;
			}

			if (lblFilterSearchAll != null) {
				lblFilterSearchAll.Dispose ();
				lblFilterSearchAll = null;
			}

			if (lblFilterSearchChannels != null) {
				lblFilterSearchChannels.Dispose ();
				lblFilterSearchChannels = null;
			}

			if (lblFilterSearchPlaylists != null) {
				lblFilterSearchPlaylists.Dispose ();
				lblFilterSearchPlaylists = null;
			}

			if (lblFilterSearchVideos != null) {
				lblFilterSearchVideos.Dispose ();
				lblFilterSearchVideos = null;
			}

			if (lblNoSelectionDisk != null) {
				lblNoSelectionDisk.Dispose ();
				lblNoSelectionDisk = null;
			}

			if (lblSelectSearchSite != null) {
				lblSelectSearchSite.Dispose ();
				lblSelectSearchSite = null;
			}

			if (lblTabHeaderBrowse != null) {
				lblTabHeaderBrowse.Dispose ();
				lblTabHeaderBrowse = null;
			}

			if (lblTabHeaderClipboard != null) {
				lblTabHeaderClipboard.Dispose ();
				lblTabHeaderClipboard = null;
			}

			if (lblTabHeaderConvert != null) {
				lblTabHeaderConvert.Dispose ();
				lblTabHeaderConvert = null;
			}

			if (lblTabHeaderDownload != null) {
				lblTabHeaderDownload.Dispose ();
				lblTabHeaderDownload = null;
			}

			if (lblTabHeaderFollow != null) {
				lblTabHeaderFollow.Dispose ();
				lblTabHeaderFollow = null;
			}

			if (lblTabHeaderHistory != null) {
				lblTabHeaderHistory.Dispose ();
				lblTabHeaderHistory = null;
			}

			if (lblTabHeaderSearch != null) {
				lblTabHeaderSearch.Dispose ();
				lblTabHeaderSearch = null;
			}

			if (MainTabView != null) {
				MainTabView.Dispose ();
				MainTabView = null;
			}

			if (MainView != null) {
				MainView.Dispose ();
				MainView = null;
			}

			if (MenuConvert != null) {
				MenuConvert.Dispose ();
				MenuConvert = null;
			}

			if (menuDownload != null) {
				menuDownload.Dispose ();
				menuDownload = null;
			}

			if (MenuFeeds != null) {
				MenuFeeds.Dispose ();
				MenuFeeds = null;
			}

			if (menuFeedsFileBrowse != null) {
				menuFeedsFileBrowse.Dispose ();
				menuFeedsFileBrowse = null;
			}

			if (MenuHistory != null) {
				MenuHistory.Dispose ();
				MenuHistory = null;
			}

			if (MenuOutputFormatFeeds != null) {
				MenuOutputFormatFeeds.Dispose ();
				MenuOutputFormatFeeds = null;
			}

			if (menuSearch != null) {
				menuSearch.Dispose ();
				menuSearch = null;
			}

			if (NavBarEffect != null) {
				NavBarEffect.Dispose ();
				NavBarEffect = null;
			}

			if (progressBarDownloadExpanded != null) {
				progressBarDownloadExpanded.Dispose ();
				progressBarDownloadExpanded = null;
			}

			if (progressTabBrowse != null) {
				progressTabBrowse.Dispose ();
				progressTabBrowse = null;
			}

			if (progressTabClipboard != null) {
				progressTabClipboard.Dispose ();
				progressTabClipboard = null;
			}

			if (progressTabConvert != null) {
				progressTabConvert.Dispose ();
				progressTabConvert = null;
			}

			if (progressTabDownload != null) {
				progressTabDownload.Dispose ();
				progressTabDownload = null;
			}

			if (progressTabFeeds != null) {
				progressTabFeeds.Dispose ();
				progressTabFeeds = null;
			}

			if (progressTabHistory != null) {
				progressTabHistory.Dispose ();
				progressTabHistory = null;
			}

			if (progressTabSearch != null) {
				progressTabSearch.Dispose ();
				progressTabSearch = null;
			}

			if (SearchListTable != null) {
				SearchListTable.Dispose ();
				SearchListTable = null;
			}

			if (SearchSitesList != null) {
				SearchSitesList.Dispose ();
				SearchSitesList = null;
			}

			if (simpleDownloadList != null) {
				simpleDownloadList.Dispose ();
				simpleDownloadList = null;
			}

			if (simpleDownloadsTable != null) {
				simpleDownloadsTable.Dispose ();
				simpleDownloadsTable = null;
			}

			if (splitviewConvert != null) {
				splitviewConvert.Dispose ();
				splitviewConvert = null;
			}

			if (StatusActionCards != null) {
				StatusActionCards.Dispose ();
				StatusActionCards = null;
			}

			if (StatusActionDetails != null) {
				StatusActionDetails.Dispose ();
				StatusActionDetails = null;
			}

			if (StatusActionSettings != null) {
				StatusActionSettings.Dispose ();
				StatusActionSettings = null;
			}

			if (StatusActionShowLog != null) {
				StatusActionShowLog.Dispose ();
				StatusActionShowLog = null;
			}

			if (StatusLabel != null) {
				StatusLabel.Dispose ();
				StatusLabel = null;
			}

			if (TabBrowse != null) {
				TabBrowse.Dispose ();
				TabBrowse = null;
			}

			if (TabClipboard != null) {
				TabClipboard.Dispose ();
				TabClipboard = null;
			}

			if (TabContainerBrowse != null) {
				TabContainerBrowse.Dispose ();
				TabContainerBrowse = null;
			}

			if (TabContainerClipboard != null) {
				TabContainerClipboard.Dispose ();
				TabContainerClipboard = null;
			}

			if (TabContainerConvert != null) {
				TabContainerConvert.Dispose ();
				TabContainerConvert = null;
			}

			if (TabContainerDownload != null) {
				TabContainerDownload.Dispose ();
				TabContainerDownload = null;
			}

			if (TabContainerFollow != null) {
				TabContainerFollow.Dispose ();
				TabContainerFollow = null;
			}

			if (TabContainerHistory != null) {
				TabContainerHistory.Dispose ();
				TabContainerHistory = null;
			}

			if (TabContainerSearch != null) {
				TabContainerSearch.Dispose ();
				TabContainerSearch = null;
			}

			if (TabConvert != null) {
				TabConvert.Dispose ();
				TabConvert = null;
			}

			if (TabDownload != null) {
				TabDownload.Dispose ();
				TabDownload = null;
			}

			if (TabFollow != null) {
				TabFollow.Dispose ();
				TabFollow = null;
			}

			if (TabHistory != null) {
				TabHistory.Dispose ();
				TabHistory = null;
			}

			if (tableDownloads != null) {
				tableDownloads.Dispose ();
				tableDownloads = null;
			}

			if (tableViewConvert != null) {
				tableViewConvert.Dispose ();
				tableViewConvert = null;
			}

			if (TabSearch != null) {
				TabSearch.Dispose ();
				TabSearch = null;
			}

			if (TabSearchMainBox != null) {
				TabSearchMainBox.Dispose ();
				TabSearchMainBox = null;
			}

			if (tilesDownloads != null) {
				tilesDownloads.Dispose ();
				tilesDownloads = null;
			}

			if (tilesSearch != null) {
				tilesSearch.Dispose ();
				tilesSearch = null;
			}

			if (TopBarEffect != null) {
				TopBarEffect.Dispose ();
				TopBarEffect = null;
			}

			if (TopBarEffectSublayer != null) {
				TopBarEffectSublayer.Dispose ();
				TopBarEffectSublayer = null;
			}

			if (TopTabBar != null) {
				TopTabBar.Dispose ();
				TopTabBar = null;
			}

			if (TopTabsContainer != null) {
				TopTabsContainer.Dispose ();
				TopTabsContainer = null;
			}

			if (txtBrowseUrl != null) {
				txtBrowseUrl.Dispose ();
				txtBrowseUrl = null;
			}

			if (txtClipboardGroupSize != null) {
				txtClipboardGroupSize.Dispose ();
				txtClipboardGroupSize = null;
			}

			if (txtFeedsGroupSize != null) {
				txtFeedsGroupSize.Dispose ();
				txtFeedsGroupSize = null;
			}

			if (txtNewFeedItems != null) {
				txtNewFeedItems.Dispose ();
				txtNewFeedItems = null;
			}

			if (txtSearchDateAddGroup != null) {
				txtSearchDateAddGroup.Dispose ();
				txtSearchDateAddGroup = null;
			}

			if (txtSearchGroupSize != null) {
				txtSearchGroupSize.Dispose ();
				txtSearchGroupSize = null;
			}

			if (txtTabClipboard != null) {
				txtTabClipboard.Dispose ();
				txtTabClipboard = null;
			}

			if (txtTabConvert != null) {
				txtTabConvert.Dispose ();
				txtTabConvert = null;
			}

			if (txtTabDownload != null) {
				txtTabDownload.Dispose ();
				txtTabDownload = null;
			}

			if (txtTabDownload1 != null) {
				txtTabDownload1.Dispose ();
				txtTabDownload1 = null;
			}

			if (txtTabFeeds != null) {
				txtTabFeeds.Dispose ();
				txtTabFeeds = null;
			}

			if (txtTabHistory != null) {
				txtTabHistory.Dispose ();
				txtTabHistory = null;
			}

			if (txtTabSearch != null) {
				txtTabSearch.Dispose ();
				txtTabSearch = null;
			}

			if (txtTabSearch1 != null) {
				txtTabSearch1.Dispose ();
				txtTabSearch1 = null;
			}

			if (txtTitleGroup != null) {
				txtTitleGroup.Dispose ();
				txtTitleGroup = null;
			}

			if (txtTitleGroupClipboard != null) {
				txtTitleGroupClipboard.Dispose ();
				txtTitleGroupClipboard = null;
			}

			if (txtTitleGroupFeeds != null) {
				txtTitleGroupFeeds.Dispose ();
				txtTitleGroupFeeds = null;
			}

			if (viewChoiceClipboard != null) {
				viewChoiceClipboard.Dispose ();
				viewChoiceClipboard = null;
			}

			if (viewChoiceConvert != null) {
				viewChoiceConvert.Dispose ();
				viewChoiceConvert = null;
			}

			if (viewChoiceDownload != null) {
				viewChoiceDownload.Dispose ();
				viewChoiceDownload = null;
			}

			if (viewChoiceFeeds != null) {
				viewChoiceFeeds.Dispose ();
				viewChoiceFeeds = null;
			}

			if (viewChoiceHistory != null) {
				viewChoiceHistory.Dispose ();
				viewChoiceHistory = null;
			}

			if (viewChoiceSearch != null) {
				viewChoiceSearch.Dispose ();
				viewChoiceSearch = null;
			}

			if (webviewBrowser != null) {
				webviewBrowser.Dispose ();
				webviewBrowser = null;
			}
		}
	}
}
