using Foundation;

namespace TelmeLin.ViewControllers.Download
{
    partial class DownloadItemController
    {
        [Outlet]
        AppKit.NSBox ActionsContainer { get; set; }

        [Outlet]
        AppKit.NSBox Background { get; set; }

        [Outlet]
        AppKit.NSBox boxDuration { get; set; }

        [Outlet]
        AppKit.NSBox boxPlay { get; set; }

        [Outlet]
        AppKit.NSBox boxPlaylistInfo { get; set; }

        [Outlet]
        AppKit.NSButton btnPlay { get; set; }

        [Outlet]
        AppKit.NSImageView imgPlaylistIcon { get; set; }

        [Outlet]
        AppKit.NSImageView imgSource { get; set; }

        [Outlet]
        AppKit.NSImageView imgThumbnail { get; set; }

        [Outlet]
        AppKit.NSTextField lblDuration { get; set; }

        [Outlet]
        AppKit.NSTextField lblPlaylistItemsNumber { get; set; }

        [Outlet]
        AppKit.NSButton PlayPauseButton { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator Progress { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator ProgressSelected { get; set; }

        [Outlet]
        AppKit.NSButton RemoveButton { get; set; }

        [Outlet]
        AppKit.NSTextField Status { get; set; }

        [Outlet]
        AppKit.NSTextField VideoTitle { get; set; }

        [Action("Play_Command:")]
        partial void Play_Command(Foundation.NSObject sender);

        [Action("PlayPauseClicked:")]
        partial void PlayPauseClicked(Foundation.NSObject sender);

        [Action("RemoveClicked:")]
        partial void RemoveClicked(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (boxPlaylistInfo != null)
            {
                boxPlaylistInfo.Dispose();
                boxPlaylistInfo = null;
            }

            if (lblPlaylistItemsNumber != null)
            {
                lblPlaylistItemsNumber.Dispose();
                lblPlaylistItemsNumber = null;
            }

            if (imgPlaylistIcon != null)
            {
                imgPlaylistIcon.Dispose();
                imgPlaylistIcon = null;
            }

            if (ActionsContainer != null)
            {
                ActionsContainer.Dispose();
                ActionsContainer = null;
            }

            if (Background != null)
            {
                Background.Dispose();
                Background = null;
            }

            if (boxDuration != null)
            {
                boxDuration.Dispose();
                boxDuration = null;
            }

            if (boxPlay != null)
            {
                boxPlay.Dispose();
                boxPlay = null;
            }

            if (btnPlay != null)
            {
                btnPlay.Dispose();
                btnPlay = null;
            }

            if (imgSource != null)
            {
                imgSource.Dispose();
                imgSource = null;
            }

            if (imgThumbnail != null)
            {
                imgThumbnail.Dispose();
                imgThumbnail = null;
            }

            if (lblDuration != null)
            {
                lblDuration.Dispose();
                lblDuration = null;
            }

            if (PlayPauseButton != null)
            {
                PlayPauseButton.Dispose();
                PlayPauseButton = null;
            }

            if (Progress != null)
            {
                Progress.Dispose();
                Progress = null;
            }

            if (ProgressSelected != null)
            {
                ProgressSelected.Dispose();
                ProgressSelected = null;
            }

            if (RemoveButton != null)
            {
                RemoveButton.Dispose();
                RemoveButton = null;
            }

            if (Status != null)
            {
                Status.Dispose();
                Status = null;
            }

            if (VideoTitle != null)
            {
                VideoTitle.Dispose();
                VideoTitle = null;
            }
        }
    }
}
