using AppKit;
using Foundation;

namespace TelmeLin.ViewControllers.Feeds
{
    partial class FeedItemController
    {
        [Outlet]
        NSBox bottomBoxChannelsHover { get; set; }

        [Outlet]
        NSBox bottomBoxChannelsNormal { get; set; }

        [Outlet]
        NSBox bottomBoxHover { get; set; }

        [Outlet]
        NSBox bottomBoxNormal { get; set; }

        [Outlet]
        NSBox bottomBoxPlaylistsHover { get; set; }

        [Outlet]
        NSBox bottomBoxPlaylistsNormal { get; set; }

        [Outlet]
        NSBox boxChannelSelected { get; set; }

        [Outlet]
        NSBox boxContainer { get; set; }

        [Outlet]
        NSBox boxContainerChannel { get; set; }

        [Outlet]
        NSBox boxContainerPlaylist { get; set; }

        [Outlet]
        NSBox boxDuration { get; set; }

        [Outlet]
        NSBox boxLoading { get; set; }

        [Outlet]
        NSBox boxPlay { get; set; }

        [Outlet]
        NSBox boxPlaylistInfo { get; set; }

        [Outlet]
        NSBox boxPlayPlaylist { get; set; }

        [Outlet]
        NSButton btnDownload { get; set; }

        [Outlet]
        NSButton btnDownloadPlaylists { get; set; }

        [Outlet]
        NSButton btnFlashDownload { get; set; }

        [Outlet]
        NSButton btnFlashDownloadPlaylists { get; set; }

        [Outlet]
        NSButton btnFollowChannels { get; set; }

        [Outlet]
        VDButtonCursor btnPlay { get; set; }

        [Outlet]
        VDButtonCursor btnPlayPlaylist { get; set; }

        [Outlet]
        NSImageView imgPlaylistIcon { get; set; }

        [Outlet]
        NSImageView imgSource { get; set; }

        [Outlet]
        NSImageView imgSourcePlaylist { get; set; }

        [Outlet]
        NSImageView imgThumbChannel { get; set; }

        [Outlet]
        NSImageView imgThumbPlaylist { get; set; }

        [Outlet]
        NSImageView imgThumbVideo { get; set; }

        [Outlet]
        NSTextField lblDuration { get; set; }

        [Outlet]
        NSTextField lblLoadingFeed { get; set; }

        [Outlet]
        NSTextField lblPlaylistVideosNumber { get; set; }

        [Outlet]
        NSProgressIndicator progressLoading { get; set; }

        [Outlet]
        NSTextField txtDateAdd { get; set; }

        [Outlet]
        NSTextField txtDateAddChannel { get; set; }

        [Outlet]
        NSTextField txtDateAddPlaylist { get; set; }

        [Outlet]
        NSTextField txtSource { get; set; }

        [Outlet]
        NSTextField txtSourceChannel { get; set; }

        [Outlet]
        NSTextField txtSourcePlaylist { get; set; }

        [Outlet]
        NSTextField txtTitle { get; set; }

        [Outlet]
        NSTextField txtTitleChannel { get; set; }

        [Outlet]
        NSTextField txtTitlePlaylist { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (bottomBoxChannelsHover != null)
            {
                bottomBoxChannelsHover.Dispose();
                bottomBoxChannelsHover = null;
            }

            if (boxPlaylistInfo != null)
            {
                boxPlaylistInfo.Dispose();
                boxPlaylistInfo = null;
            }

            if (bottomBoxChannelsNormal != null)
            {
                bottomBoxChannelsNormal.Dispose();
                bottomBoxChannelsNormal = null;
            }

            if (bottomBoxHover != null)
            {
                bottomBoxHover.Dispose();
                bottomBoxHover = null;
            }

            if (bottomBoxNormal != null)
            {
                bottomBoxNormal.Dispose();
                bottomBoxNormal = null;
            }

            if (bottomBoxPlaylistsHover != null)
            {
                bottomBoxPlaylistsHover.Dispose();
                bottomBoxPlaylistsHover = null;
            }

            if (bottomBoxPlaylistsNormal != null)
            {
                bottomBoxPlaylistsNormal.Dispose();
                bottomBoxPlaylistsNormal = null;
            }

            if (boxChannelSelected != null)
            {
                boxChannelSelected.Dispose();
                boxChannelSelected = null;
            }

            if (boxContainer != null)
            {
                boxContainer.Dispose();
                boxContainer = null;
            }

            if (boxContainerChannel != null)
            {
                boxContainerChannel.Dispose();
                boxContainerChannel = null;
            }

            if (boxContainerPlaylist != null)
            {
                boxContainerPlaylist.Dispose();
                boxContainerPlaylist = null;
            }

            if (boxDuration != null)
            {
                boxDuration.Dispose();
                boxDuration = null;
            }

            if (boxLoading != null)
            {
                boxLoading.Dispose();
                boxLoading = null;
            }

            if (boxPlay != null)
            {
                boxPlay.Dispose();
                boxPlay = null;
            }

            if (boxPlayPlaylist != null)
            {
                boxPlayPlaylist.Dispose();
                boxPlayPlaylist = null;
            }

            if (btnDownload != null)
            {
                btnDownload.Dispose();
                btnDownload = null;
            }

            if (btnDownloadPlaylists != null)
            {
                btnDownloadPlaylists.Dispose();
                btnDownloadPlaylists = null;
            }

            if (btnFlashDownload != null)
            {
                btnFlashDownload.Dispose();
                btnFlashDownload = null;
            }

            if (btnFlashDownloadPlaylists != null)
            {
                btnFlashDownloadPlaylists.Dispose();
                btnFlashDownloadPlaylists = null;
            }

            if (btnFollowChannels != null)
            {
                btnFollowChannels.Dispose();
                btnFollowChannels = null;
            }

            if (btnPlay != null)
            {
                btnPlay.Dispose();
                btnPlay = null;
            }

            if (btnPlayPlaylist != null)
            {
                btnPlayPlaylist.Dispose();
                btnPlayPlaylist = null;
            }

            if (imgPlaylistIcon != null)
            {
                imgPlaylistIcon.Dispose();
                imgPlaylistIcon = null;
            }

            if (imgSource != null)
            {
                imgSource.Dispose();
                imgSource = null;
            }

            if (imgSourcePlaylist != null)
            {
                imgSourcePlaylist.Dispose();
                imgSourcePlaylist = null;
            }

            if (imgThumbChannel != null)
            {
                imgThumbChannel.Dispose();
                imgThumbChannel = null;
            }

            if (imgThumbPlaylist != null)
            {
                imgThumbPlaylist.Dispose();
                imgThumbPlaylist = null;
            }

            if (imgThumbVideo != null)
            {
                imgThumbVideo.Dispose();
                imgThumbVideo = null;
            }

            if (lblDuration != null)
            {
                lblDuration.Dispose();
                lblDuration = null;
            }

            if (lblLoadingFeed != null)
            {
                lblLoadingFeed.Dispose();
                lblLoadingFeed = null;
            }

            if (lblPlaylistVideosNumber != null)
            {
                lblPlaylistVideosNumber.Dispose();
                lblPlaylistVideosNumber = null;
            }

            if (progressLoading != null)
            {
                progressLoading.Dispose();
                progressLoading = null;
            }

            if (txtDateAdd != null)
            {
                txtDateAdd.Dispose();
                txtDateAdd = null;
            }

            if (txtDateAddChannel != null)
            {
                txtDateAddChannel.Dispose();
                txtDateAddChannel = null;
            }

            if (txtDateAddPlaylist != null)
            {
                txtDateAddPlaylist.Dispose();
                txtDateAddPlaylist = null;
            }

            if (txtSource != null)
            {
                txtSource.Dispose();
                txtSource = null;
            }

            if (txtSourceChannel != null)
            {
                txtSourceChannel.Dispose();
                txtSourceChannel = null;
            }

            if (txtSourcePlaylist != null)
            {
                txtSourcePlaylist.Dispose();
                txtSourcePlaylist = null;
            }

            if (txtTitle != null)
            {
                txtTitle.Dispose();
                txtTitle = null;
            }

            if (txtTitleChannel != null)
            {
                txtTitleChannel.Dispose();
                txtTitleChannel = null;
            }

            if (txtTitlePlaylist != null)
            {
                txtTitlePlaylist.Dispose();
                txtTitlePlaylist = null;
            }
        }
    }
}
