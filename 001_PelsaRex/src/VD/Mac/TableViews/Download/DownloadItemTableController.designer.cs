// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;
using System.Timers;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Tasks;
using TelmeLin.Common;

namespace VD.Mac.TableViews.Download
{
	[Register ("DownloadItemTableController")]
	partial class DownloadItemTableController
	{
		[Outlet]
		AppKit.NSImageView imgPlayVideo { get; set; }

		[Outlet]
		AppKit.NSBox boxGroupInfo { get; set; }

		[Outlet]
		AppKit.NSImageView imgGroup { get; set; }

		[Outlet]
		AppKit.NSBox boxContainer { get; set; }

		[Outlet]
		AppKit.NSBox boxHover { get; set; }

		[Outlet]
		AppKit.NSBox boxNormal { get; set; }

		[Outlet]
		AppKit.NSBox boxPlay { get; set; }

		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnPlay { get; set; }

		[Outlet]
		AppKit.NSButton btnRunPause { get; set; }

		[Outlet]
		AppKit.NSImageView imgThumbnail { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator Progress { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator ProgressSelected { get; set; }

		[Outlet]
		AppKit.NSTextField txtDuration { get; set; }

		[Outlet]
		AppKit.NSTextField txtFileSize { get; set; }

		[Outlet]
		AppKit.NSTextField txtStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitle { get; set; }

		[Action ("CancelCommand:")]
		partial void CancelCommand (Foundation.NSObject sender);

		[Action ("Play_Command:")]
		partial void Play_Command (Foundation.NSObject sender);

		[Action ("RunPauseCommand:")]
		partial void RunPauseCommand (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (imgPlayVideo != null) {
				imgPlayVideo.Dispose ();
				imgPlayVideo = null;
			}

			if (boxGroupInfo != null) {
				boxGroupInfo.Dispose ();
				boxGroupInfo = null;
			}

			if (imgGroup != null) {
				imgGroup.Dispose ();
				imgGroup = null;
			}

			if (boxContainer != null) {
				boxContainer.Dispose ();
				boxContainer = null;
			}

			if (boxHover != null) {
				boxHover.Dispose ();
				boxHover = null;
			}

			if (boxNormal != null) {
				boxNormal.Dispose ();
				boxNormal = null;
			}

			if (boxPlay != null) {
				boxPlay.Dispose ();
				boxPlay = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnPlay != null) {
				btnPlay.Dispose ();
				btnPlay = null;
			}

			if (btnRunPause != null) {
				btnRunPause.Dispose ();
				btnRunPause = null;
			}

			if (imgThumbnail != null) {
				imgThumbnail.Dispose ();
				imgThumbnail = null;
			}

			if (Progress != null) {
				Progress.Dispose ();
				Progress = null;
			}

			if (ProgressSelected != null) {
				ProgressSelected.Dispose ();
				ProgressSelected = null;
			}

			if (txtDuration != null) {
				txtDuration.Dispose ();
				txtDuration = null;
			}

			if (txtFileSize != null) {
				txtFileSize.Dispose ();
				txtFileSize = null;
			}

			if (txtStatus != null) {
				txtStatus.Dispose ();
				txtStatus = null;
			}

			if (txtTitle != null) {
				txtTitle.Dispose ();
				txtTitle = null;
			}
		}
	}
}
