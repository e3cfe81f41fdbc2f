using Foundation;

namespace TelmeLin.ViewControllers.Search
{
	partial class SearchItemController
	{
		[Outlet]
		AppKit.NSTextField AddedChannelLabel { get; set; }

		[Outlet]
		AppKit.NSTextField AddedPlaylistLabel { get; set; }

		[Outlet]
		AppKit.NSTextField AddedVideoLabel { get; set; }

		[Outlet]
		AppKit.NSBox Background { get; set; }

		[Outlet]
		AppKit.NSBox BackgroundChannel { get; set; }

		[Outlet]
		AppKit.NSBox BackgroundPlaylist { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxChannelsHover { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxChannelsNormal { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxHover { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxNormal { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxPlaylistsHover { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxPlaylistsNormal { get; set; }

		[Outlet]
		AppKit.NSBox bottomBoxSelected { get; set; }

		[Outlet]
		AppKit.NSBox boxChannelAction { get; set; }

		[Outlet]
		AppKit.NSBox boxChannelSelected { get; set; }

		[Outlet]
		AppKit.NSBox boxContainer { get; set; }

		[Outlet]
		AppKit.NSBox boxContainerChannels { get; set; }

		[Outlet]
		AppKit.NSBox boxContainerPlaylist { get; set; }

		[Outlet]
		AppKit.NSBox boxDuration { get; set; }

		[Outlet]
		AppKit.NSBox boxPlay { get; set; }

		[Outlet]
		AppKit.NSBox boxPlaylistInfo { get; set; }

		[Outlet]
		AppKit.NSBox boxPlayPlaylist { get; set; }

		[Outlet]
		AppKit.NSButton btnChannelAction { get; set; }

		[Outlet]
		AppKit.NSButton btnDownload { get; set; }

		[Outlet]
		AppKit.NSButton btnDownloadPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnFlashDownload { get; set; }

		[Outlet]
		AppKit.NSButton btnFlashDownloadPlaylists { get; set; }

		[Outlet]
		AppKit.NSButton btnFollowChannels { get; set; }

		[Outlet]
		AppKit.NSButton btnPlay { get; set; }

		[Outlet]
		VDButtonCursor btnPlayPlaylist { get; set; }

		[Outlet]
		AppKit.NSButton ButtonDownloadItem { get; set; }

		[Outlet]
		AppKit.NSButton ButtonDownloadPlaylist { get; set; }

		[Outlet]
		AppKit.NSButton ButtonFlashDownloadItem { get; set; }

		[Outlet]
		AppKit.NSButton ButtonFollowChannel { get; set; }

		[Outlet]
		AppKit.NSButton ButtonFollowPlaylist { get; set; }

		[Outlet]
		AppKit.NSImageView ChannelThumbnail { get; set; }

		[Outlet]
		AppKit.NSImageView imgHD { get; set; }

		[Outlet]
		AppKit.NSImageView imgPlaylistIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgSource { get; set; }

		[Outlet]
		AppKit.NSImageView imgSourcePlaylist { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnail { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnailChannels { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnailPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField lblChannelAction { get; set; }

		[Outlet]
		AppKit.NSTextField lblDuration { get; set; }

		[Outlet]
		AppKit.NSTextField lblPlaylistItemsNumber { get; set; }

		[Outlet]
		AppKit.NSImageView ThumbnailContainer { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAddChannels { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAdded { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAddedPlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		[Outlet]
		AppKit.NSTextField txtSourceChannels { get; set; }

		[Outlet]
		AppKit.NSTextField txtSourcePlaylists { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitle { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitleChannels { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitlePlaylists { get; set; }

		[Action("FollowChannelClicked:")]
		partial void FollowChannelClicked(NSObject sender);

		[Action("Play_Command:")]
		partial void Play_Command(NSObject sender);

		[Action("PlayPlaylist_Command:")]
		partial void PlayPlaylist_Command(NSObject sender);

		void ReleaseDesignerOutlets()
		{
			if (AddedChannelLabel != null)
			{
				AddedChannelLabel.Dispose();
				AddedChannelLabel = null;
			}

			if (AddedPlaylistLabel != null)
			{
				AddedPlaylistLabel.Dispose();
				AddedPlaylistLabel = null;
			}

			if (AddedVideoLabel != null)
			{
				AddedVideoLabel.Dispose();
				AddedVideoLabel = null;
			}

			if (Background != null)
			{
				Background.Dispose();
				Background = null;
			}

			if (BackgroundChannel != null)
			{
				BackgroundChannel.Dispose();
				BackgroundChannel = null;
			}

			if (BackgroundPlaylist != null)
			{
				BackgroundPlaylist.Dispose();
				BackgroundPlaylist = null;
			}

			if (bottomBoxChannelsHover != null)
			{
				bottomBoxChannelsHover.Dispose();
				bottomBoxChannelsHover = null;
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

			if (bottomBoxSelected != null)
			{
				bottomBoxSelected.Dispose();
				bottomBoxSelected = null;
			}

			if (boxChannelAction != null)
			{
				boxChannelAction.Dispose();
				boxChannelAction = null;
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

			if (boxContainerChannels != null)
			{
				boxContainerChannels.Dispose();
				boxContainerChannels = null;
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

			if (boxPlay != null)
			{
				boxPlay.Dispose();
				boxPlay = null;
			}

			if (boxPlaylistInfo != null)
			{
				boxPlaylistInfo.Dispose();
				boxPlaylistInfo = null;
			}

			if (boxPlayPlaylist != null)
			{
				boxPlayPlaylist.Dispose();
				boxPlayPlaylist = null;
			}

			if (btnChannelAction != null)
			{
				btnChannelAction.Dispose();
				btnChannelAction = null;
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

			if (ButtonDownloadItem != null)
			{
				ButtonDownloadItem.Dispose();
				ButtonDownloadItem = null;
			}

			if (ButtonDownloadPlaylist != null)
			{
				ButtonDownloadPlaylist.Dispose();
				ButtonDownloadPlaylist = null;
			}

			if (ButtonFlashDownloadItem != null)
			{
				ButtonFlashDownloadItem.Dispose();
				ButtonFlashDownloadItem = null;
			}

			if (ButtonFollowChannel != null)
			{
				ButtonFollowChannel.Dispose();
				ButtonFollowChannel = null;
			}

			if (ButtonFollowPlaylist != null)
			{
				ButtonFollowPlaylist.Dispose();
				ButtonFollowPlaylist = null;
			}

			if (ChannelThumbnail != null)
			{
				ChannelThumbnail.Dispose();
				ChannelThumbnail = null;
			}

			if (imgHD != null)
			{
				imgHD.Dispose();
				imgHD = null;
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

			if (imgThumbnail != null)
			{
				imgThumbnail.Dispose();
				imgThumbnail = null;
			}

			if (imgThumbnailChannels != null)
			{
				imgThumbnailChannels.Dispose();
				imgThumbnailChannels = null;
			}

			if (imgThumbnailPlaylists != null)
			{
				imgThumbnailPlaylists.Dispose();
				imgThumbnailPlaylists = null;
			}

			if (lblChannelAction != null)
			{
				lblChannelAction.Dispose();
				lblChannelAction = null;
			}

			if (lblDuration != null)
			{
				lblDuration.Dispose();
				lblDuration = null;
			}

			if (lblPlaylistItemsNumber != null)
			{
				lblPlaylistItemsNumber.Dispose();
				lblPlaylistItemsNumber = null;
			}

			if (ThumbnailContainer != null)
			{
				ThumbnailContainer.Dispose();
				ThumbnailContainer = null;
			}

			if (txtDateAddChannels != null)
			{
				txtDateAddChannels.Dispose();
				txtDateAddChannels = null;
			}

			if (txtDateAdded != null)
			{
				txtDateAdded.Dispose();
				txtDateAdded = null;
			}

			if (txtDateAddedPlaylists != null)
			{
				txtDateAddedPlaylists.Dispose();
				txtDateAddedPlaylists = null;
			}

			if (txtSource != null)
			{
				txtSource.Dispose();
				txtSource = null;
			}

			if (txtSourceChannels != null)
			{
				txtSourceChannels.Dispose();
				txtSourceChannels = null;
			}

			if (txtSourcePlaylists != null)
			{
				txtSourcePlaylists.Dispose();
				txtSourcePlaylists = null;
			}

			if (txtTitle != null)
			{
				txtTitle.Dispose();
				txtTitle = null;
			}

			if (txtTitleChannels != null)
			{
				txtTitleChannels.Dispose();
				txtTitleChannels = null;
			}

			if (txtTitlePlaylists != null)
			{
				txtTitlePlaylists.Dispose();
				txtTitlePlaylists = null;
			}
		}
	}
}
