using Foundation;

namespace VD.Mac
{
	[Register ("SettingsDownloadsController")]
	partial class SettingsDownloadsController
	{
		[Outlet]
		AppKit.NSBox boxContent { get; set; }

		[Outlet]
		AppKit.NSBox boxFormat { get; set; }

		[Outlet]
		AppKit.NSBox boxTop { get; set; }

		[Outlet]
		AppKit.NSButton btnClearCache { get; set; }

		[Outlet]
		AppKit.NSButton btnCloseFormatBox { get; set; }

		[Outlet]
		AppKit.NSButton chkDownloadImmediately { get; set; }

		[Outlet]
		AppKit.NSButton chkDownloadPrivateVideos { get; set; }

		[Outlet]
		AppKit.NSButton chkShowSaveDialog { get; set; }

		[Outlet]
		AppKit.NSButton chkUnlimitedDownloads { get; set; }

		[Outlet]
		AppKit.NSButton chkUnlimitedDownloadSpeed { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbAudioFiles { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbConversionsNumber { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbDownloadsNumber { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbFileFormat { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbFlashFiles { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbVideoFiles { get; set; }

		[Outlet]
		AppKit.NSTextField lblCacheSize { get; set; }

		[Outlet]
		AppKit.NSTextField lblDownloadSpeed { get; set; }

		[Outlet]
		AppKit.NSTextField lblFileFormat { get; set; }

		[Outlet]
		AppKit.NSTextField lblFileFormatExample { get; set; }

		[Outlet]
		AppKit.NSTextField lblFolderAudio { get; set; }

		[Outlet]
		AppKit.NSTextField lblFolderFlash { get; set; }

		[Outlet]
		AppKit.NSTextField lblFolderVideo { get; set; }

		[Outlet]
		AppKit.NSTextField lblHeader { get; set; }

		[Outlet]
		AppKit.NSTextField lblSimultaneousConversions { get; set; }

		[Outlet]
		AppKit.NSTextField lblSimultaneousDownloads { get; set; }

		[Outlet]
		AppKit.NSTextField txtCacheFolderSize { get; set; }

		[Outlet]
		TelmeLin.EventedTextField txtFileFormat { get; set; }

		[Outlet]
		AppKit.NSTextField txtMaxDownloadsNumber { get; set; }

		[Outlet]
		AppKit.NSTextField txtMaxSpeed { get; set; }

		[Action ("BrowseForAudioFolderCommand:")]
		partial void BrowseForAudioFolderCommand (Foundation.NSObject sender);

		[Action ("BrowseForFlashFolderCommand:")]
		partial void BrowseForFlashFolderCommand (Foundation.NSObject sender);

		[Action ("BrowseForVideoFolderCommand:")]
		partial void BrowseForVideoFolderCommand (Foundation.NSObject sender);

		[Action ("CloseWindowCommand:")]
		partial void CloseWindowCommand (Foundation.NSObject sender);

		[Action ("FolderSelectedInCombo_Command:")]
		partial void FolderSelectedInCombo_Command (Foundation.NSObject sender);

		[Action ("GoBackCommand:")]
		partial void GoBackCommand (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (boxContent != null) {
				boxContent.Dispose ();
				boxContent = null;
			}

			if (boxFormat != null) {
				boxFormat.Dispose ();
				boxFormat = null;
			}

			if (boxTop != null) {
				boxTop.Dispose ();
				boxTop = null;
			}

			if (btnClearCache != null) {
				btnClearCache.Dispose ();
				btnClearCache = null;
			}

			if (btnCloseFormatBox != null) {
				btnCloseFormatBox.Dispose ();
				btnCloseFormatBox = null;
			}

			if (chkDownloadImmediately != null) {
				chkDownloadImmediately.Dispose ();
				chkDownloadImmediately = null;
			}

			if (chkDownloadPrivateVideos != null) {
				chkDownloadPrivateVideos.Dispose ();
				chkDownloadPrivateVideos = null;
			}

			if (cmbDownloadsNumber != null) {
				cmbDownloadsNumber.Dispose ();
				cmbDownloadsNumber = null;
			}

			if (chkShowSaveDialog != null) {
				chkShowSaveDialog.Dispose ();
				chkShowSaveDialog = null;
			}

			if (chkUnlimitedDownloads != null) {
				chkUnlimitedDownloads.Dispose ();
				chkUnlimitedDownloads = null;
			}

			if (chkUnlimitedDownloadSpeed != null) {
				chkUnlimitedDownloadSpeed.Dispose ();
				chkUnlimitedDownloadSpeed = null;
			}

			if (cmbAudioFiles != null) {
				cmbAudioFiles.Dispose ();
				cmbAudioFiles = null;
			}

			if (cmbConversionsNumber != null) {
				cmbConversionsNumber.Dispose ();
				cmbConversionsNumber = null;
			}

			if (cmbFileFormat != null) {
				cmbFileFormat.Dispose ();
				cmbFileFormat = null;
			}

			if (cmbFlashFiles != null) {
				cmbFlashFiles.Dispose ();
				cmbFlashFiles = null;
			}

			if (cmbVideoFiles != null) {
				cmbVideoFiles.Dispose ();
				cmbVideoFiles = null;
			}

			if (lblCacheSize != null) {
				lblCacheSize.Dispose ();
				lblCacheSize = null;
			}

			if (lblDownloadSpeed != null) {
				lblDownloadSpeed.Dispose ();
				lblDownloadSpeed = null;
			}

			if (lblFileFormat != null) {
				lblFileFormat.Dispose ();
				lblFileFormat = null;
			}

			if (lblFileFormatExample != null) {
				lblFileFormatExample.Dispose ();
				lblFileFormatExample = null;
			}

			if (lblFolderAudio != null) {
				lblFolderAudio.Dispose ();
				lblFolderAudio = null;
			}

			if (lblFolderFlash != null) {
				lblFolderFlash.Dispose ();
				lblFolderFlash = null;
			}

			if (lblFolderVideo != null) {
				lblFolderVideo.Dispose ();
				lblFolderVideo = null;
			}

			if (lblHeader != null) {
				lblHeader.Dispose ();
				lblHeader = null;
			}

			if (lblSimultaneousConversions != null) {
				lblSimultaneousConversions.Dispose ();
				lblSimultaneousConversions = null;
			}

			if (lblSimultaneousDownloads != null) {
				lblSimultaneousDownloads.Dispose ();
				lblSimultaneousDownloads = null;
			}

			if (txtCacheFolderSize != null) {
				txtCacheFolderSize.Dispose ();
				txtCacheFolderSize = null;
			}

			if (txtFileFormat != null) {
				txtFileFormat.Dispose ();
				txtFileFormat = null;
			}

			if (txtMaxDownloadsNumber != null) {
				txtMaxDownloadsNumber.Dispose ();
				txtMaxDownloadsNumber = null;
			}

			if (txtMaxSpeed != null) {
				txtMaxSpeed.Dispose ();
				txtMaxSpeed = null;
			}
		}
	}
}
