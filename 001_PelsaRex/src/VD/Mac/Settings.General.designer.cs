namespace VD.Mac{
	using Foundation;

	partial class VDSettingsGeneralController
	{
		[Outlet]
		AppKit.NSBox boxContent { get; set; }

		[Outlet]
		AppKit.NSBox boxTop { get; set; }

		[Outlet]
		AppKit.NSButton chkAnonymousInfo { get; set; }

		[Outlet]
		AppKit.NSButton chkCheckForUpdates { get; set; }

		[Outlet]
		AppKit.NSButton chkClearDownloads { get; set; }

		[Outlet]
		AppKit.NSButton chkConfirmDeletion { get; set; }

		[Outlet]
		AppKit.NSButton chkHardwareAcceleration { get; set; }

		[Outlet]
		AppKit.NSButton chkKeepClipboard { get; set; }

		[Outlet]
		AppKit.NSButton chkKeepHistory { get; set; }

		[Outlet]
		AppKit.NSButton chkLaunchOnStartup { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbCloseAction { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbFeedsCheck { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbLanguages { get; set; }

		[Outlet]
		AppKit.NSTextField lblCheckFeeds { get; set; }

		[Outlet]
		AppKit.NSTextField lblCloseAction { get; set; }

		[Outlet]
		AppKit.NSTextField lblHeader { get; set; }

		[Outlet]
		AppKit.NSTextField lblLanguage { get; set; }

		[Action ("CloseWindowCommand:")]
		partial void CloseWindowCommand (Foundation.NSObject sender);

		[Action ("GoBackCommand:")]
		partial void GoBackCommand (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (boxTop != null) {
				boxTop.Dispose ();
				boxTop = null;
			}

			if (boxContent != null) {
				boxContent.Dispose ();
				boxContent = null;
			}

			if (chkAnonymousInfo != null) {
				chkAnonymousInfo.Dispose ();
				chkAnonymousInfo = null;
			}

			if (chkCheckForUpdates != null) {
				chkCheckForUpdates.Dispose ();
				chkCheckForUpdates = null;
			}

			if (chkClearDownloads != null) {
				chkClearDownloads.Dispose ();
				chkClearDownloads = null;
			}

			if (chkConfirmDeletion != null) {
				chkConfirmDeletion.Dispose ();
				chkConfirmDeletion = null;
			}

			if (chkHardwareAcceleration != null) {
				chkHardwareAcceleration.Dispose ();
				chkHardwareAcceleration = null;
			}

			if (chkKeepClipboard != null) {
				chkKeepClipboard.Dispose ();
				chkKeepClipboard = null;
			}

			if (chkKeepHistory != null) {
				chkKeepHistory.Dispose ();
				chkKeepHistory = null;
			}

			if (chkLaunchOnStartup != null) {
				chkLaunchOnStartup.Dispose ();
				chkLaunchOnStartup = null;
			}

			if (cmbCloseAction != null) {
				cmbCloseAction.Dispose ();
				cmbCloseAction = null;
			}

			if (cmbFeedsCheck != null) {
				cmbFeedsCheck.Dispose ();
				cmbFeedsCheck = null;
			}

			if (cmbLanguages != null) {
				cmbLanguages.Dispose ();
				cmbLanguages = null;
			}

			if (lblCheckFeeds != null) {
				lblCheckFeeds.Dispose ();
				lblCheckFeeds = null;
			}

			if (lblCloseAction != null) {
				lblCloseAction.Dispose ();
				lblCloseAction = null;
			}

			if (lblHeader != null) {
				lblHeader.Dispose ();
				lblHeader = null;
			}

			if (lblLanguage != null) {
				lblLanguage.Dispose ();
				lblLanguage = null;
			}
		}
	}
}
