// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace VD.Mac
{
	[Register ("SettingsIntegrationController")]
	partial class SettingsIntegrationController
	{
		[Outlet]
		AppKit.NSBox boxContent { get; set; }

		[Outlet]
		AppKit.NSBox boxFacebook { get; set; }

		[Outlet]
		AppKit.NSBox boxTop { get; set; }

		[Outlet]
		AppKit.NSBox boxTwitter { get; set; }

		[Outlet]
		AppKit.NSBox boxYouTube { get; set; }

		[Outlet]
		AppKit.NSButton btnFacebookConnect { get; set; }

		[Outlet]
		AppKit.NSButton btnFacebookDisconnect { get; set; }

		[Outlet]
		AppKit.NSButton btnTwitterConnect { get; set; }

		[Outlet]
		AppKit.NSButton btnTwitterDisconnect { get; set; }

		[Outlet]
		AppKit.NSButton btnYouTubeConnect { get; set; }

		[Outlet]
		AppKit.NSButton btnYouTubeDisconnect { get; set; }

		[Outlet]
		AppKit.NSButton btnYouTubeImport { get; set; }

		[Outlet]
		AppKit.NSButton chkFacebookPublish { get; set; }

		[Outlet]
		AppKit.NSButton chkTwitterPublish { get; set; }

		[Outlet]
		AppKit.NSButton chkYouTubeFavorites { get; set; }

		[Outlet]
		AppKit.NSButton chkYouTubeLikes { get; set; }

		[Outlet]
		AppKit.NSButton chkYouTubeSubscriptions { get; set; }

		[Outlet]
		AppKit.NSButton chkYouTubeUploads { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbAccountType { get; set; }

		[Outlet]
		AppKit.NSTextField lblAccountType { get; set; }

		[Outlet]
		AppKit.NSTextField lblFacebookConnected { get; set; }

		[Outlet]
		AppKit.NSTextField lblFacebookInfo { get; set; }

		[Outlet]
		AppKit.NSTextField lblHeader { get; set; }

		[Outlet]
		AppKit.NSTextField lblImporting { get; set; }

		[Outlet]
		AppKit.NSTextField lblTwitterConnected { get; set; }

		[Outlet]
		AppKit.NSTextField lblTwitterInfo { get; set; }

		[Outlet]
		AppKit.NSTextField lblYouTubeConnected { get; set; }

		[Outlet]
		AppKit.NSTextField lblYouTubeImport { get; set; }

		[Outlet]
		AppKit.NSTextField lblYouTubeInfo { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progressImport { get; set; }

		[Action ("CloseWindowCommand:")]
		partial void CloseWindowCommand (Foundation.NSObject sender);

		[Action ("FacebookConnectCommand:")]
		partial void FacebookConnectCommand (Foundation.NSObject sender);

		[Action ("FacebookDisconnectCommand:")]
		partial void FacebookDisconnectCommand (Foundation.NSObject sender);

		[Action ("GoBackCommand:")]
		partial void GoBackCommand (Foundation.NSObject sender);

		[Action ("ImportYouTubeCommand:")]
		partial void ImportYouTubeCommand (Foundation.NSObject sender);

		[Action ("TwitterConnectCommand:")]
		partial void TwitterConnectCommand (Foundation.NSObject sender);

		[Action ("TwitterDisconnectCommand:")]
		partial void TwitterDisconnectCommand (Foundation.NSObject sender);

		[Action ("YouTubeConnectCommand:")]
		partial void YouTubeConnectCommand (Foundation.NSObject sender);

		[Action ("YouTubeDisconnectCommand:")]
		partial void YouTubeDisconnectCommand (Foundation.NSObject sender);
		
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

			if (boxFacebook != null) {
				boxFacebook.Dispose ();
				boxFacebook = null;
			}

			if (boxTwitter != null) {
				boxTwitter.Dispose ();
				boxTwitter = null;
			}

			if (boxYouTube != null) {
				boxYouTube.Dispose ();
				boxYouTube = null;
			}

			if (btnFacebookConnect != null) {
				btnFacebookConnect.Dispose ();
				btnFacebookConnect = null;
			}

			if (btnFacebookDisconnect != null) {
				btnFacebookDisconnect.Dispose ();
				btnFacebookDisconnect = null;
			}

			if (btnTwitterConnect != null) {
				btnTwitterConnect.Dispose ();
				btnTwitterConnect = null;
			}

			if (btnTwitterDisconnect != null) {
				btnTwitterDisconnect.Dispose ();
				btnTwitterDisconnect = null;
			}

			if (btnYouTubeConnect != null) {
				btnYouTubeConnect.Dispose ();
				btnYouTubeConnect = null;
			}

			if (btnYouTubeDisconnect != null) {
				btnYouTubeDisconnect.Dispose ();
				btnYouTubeDisconnect = null;
			}

			if (btnYouTubeImport != null) {
				btnYouTubeImport.Dispose ();
				btnYouTubeImport = null;
			}

			if (chkFacebookPublish != null) {
				chkFacebookPublish.Dispose ();
				chkFacebookPublish = null;
			}

			if (chkTwitterPublish != null) {
				chkTwitterPublish.Dispose ();
				chkTwitterPublish = null;
			}

			if (chkYouTubeFavorites != null) {
				chkYouTubeFavorites.Dispose ();
				chkYouTubeFavorites = null;
			}

			if (chkYouTubeLikes != null) {
				chkYouTubeLikes.Dispose ();
				chkYouTubeLikes = null;
			}

			if (chkYouTubeSubscriptions != null) {
				chkYouTubeSubscriptions.Dispose ();
				chkYouTubeSubscriptions = null;
			}

			if (chkYouTubeUploads != null) {
				chkYouTubeUploads.Dispose ();
				chkYouTubeUploads = null;
			}

			if (cmbAccountType != null) {
				cmbAccountType.Dispose ();
				cmbAccountType = null;
			}

			if (lblAccountType != null) {
				lblAccountType.Dispose ();
				lblAccountType = null;
			}

			if (lblFacebookConnected != null) {
				lblFacebookConnected.Dispose ();
				lblFacebookConnected = null;
			}

			if (lblFacebookInfo != null) {
				lblFacebookInfo.Dispose ();
				lblFacebookInfo = null;
			}

			if (lblHeader != null) {
				lblHeader.Dispose ();
				lblHeader = null;
			}

			if (lblImporting != null) {
				lblImporting.Dispose ();
				lblImporting = null;
			}

			if (lblTwitterConnected != null) {
				lblTwitterConnected.Dispose ();
				lblTwitterConnected = null;
			}

			if (lblTwitterInfo != null) {
				lblTwitterInfo.Dispose ();
				lblTwitterInfo = null;
			}

			if (lblYouTubeConnected != null) {
				lblYouTubeConnected.Dispose ();
				lblYouTubeConnected = null;
			}

			if (lblYouTubeImport != null) {
				lblYouTubeImport.Dispose ();
				lblYouTubeImport = null;
			}

			if (lblYouTubeInfo != null) {
				lblYouTubeInfo.Dispose ();
				lblYouTubeInfo = null;
			}

			if (progressImport != null) {
				progressImport.Dispose ();
				progressImport = null;
			}
		}
	}
}
