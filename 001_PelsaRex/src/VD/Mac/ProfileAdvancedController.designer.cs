// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace VD.Mac
{
	[Register ("ProfileAdvancedController")]
	partial class ProfileAdvancedController
	{
		[Outlet]
		AppKit.NSButton btnDone { get; set; }

		[Outlet]
		AppKit.NSButton chkAdjustVolume { get; set; }

		[Outlet]
		AppKit.NSButton chkAudioNormalize { get; set; }

		[Outlet]
		AppKit.NSButton chkCropping { get; set; }

		[Outlet]
		AppKit.NSButton chkIgnoreAspectRatio { get; set; }

		[Outlet]
		AppKit.NSButton chkVideo2Pass { get; set; }

		[Outlet]
		AppKit.NSButton chkVideoDeinterlace { get; set; }

		[Outlet]
		AppKit.NSButton chkVideoMotionEstimation { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbAudioBitrate { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbAudioCodec { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbAudioSamplingRate { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbCroppingOptions { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbVideoAspectRatio { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbVideoBitrate { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmbVideoCodec { get; set; }

		[Outlet]
		AppKit.NSImageView imgVolumeHigh { get; set; }

		[Outlet]
		AppKit.NSImageView imgVolumeLow { get; set; }

		[Outlet]
		AppKit.NSTextField lblAudioBitrate { get; set; }

		[Outlet]
		AppKit.NSTextField lblAudioCodec { get; set; }

		[Outlet]
		AppKit.NSTextField lblAudioSamplingRate { get; set; }

		[Outlet]
		AppKit.NSTextField lblVideoAspectRatio { get; set; }

		[Outlet]
		AppKit.NSTextField lblVideoBitrate { get; set; }

		[Outlet]
		AppKit.NSTextField lblVideoCodec { get; set; }

		[Outlet]
		AppKit.NSTextField lblVideoSize { get; set; }

		[Outlet]
		AppKit.NSSlider sliderVolume { get; set; }

		[Outlet]
		AppKit.NSTabViewItem tabAudio { get; set; }

		[Outlet]
		AppKit.NSTabViewItem tabVideo { get; set; }

		[Outlet]
		AppKit.NSTabView tabView { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtCroppingBottom { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtCroppingLeft { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtCroppingRight { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtCroppingtop { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtVideoHeight { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtVideoWidth { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (tabView != null) {
				tabView.Dispose ();
				tabView = null;
			}

			if (tabVideo != null) {
				tabVideo.Dispose ();
				tabVideo = null;
			}

			if (tabAudio != null) {
				tabAudio.Dispose ();
				tabAudio = null;
			}

			if (lblVideoSize != null) {
				lblVideoSize.Dispose ();
				lblVideoSize = null;
			}

			if (txtVideoWidth != null) {
				txtVideoWidth.Dispose ();
				txtVideoWidth = null;
			}

			if (txtVideoHeight != null) {
				txtVideoHeight.Dispose ();
				txtVideoHeight = null;
			}

			if (chkIgnoreAspectRatio != null) {
				chkIgnoreAspectRatio.Dispose ();
				chkIgnoreAspectRatio = null;
			}

			if (btnDone != null) {
				btnDone.Dispose ();
				btnDone = null;
			}

			if (lblVideoAspectRatio != null) {
				lblVideoAspectRatio.Dispose ();
				lblVideoAspectRatio = null;
			}

			if (lblVideoCodec != null) {
				lblVideoCodec.Dispose ();
				lblVideoCodec = null;
			}

			if (lblVideoBitrate != null) {
				lblVideoBitrate.Dispose ();
				lblVideoBitrate = null;
			}

			if (cmbVideoAspectRatio != null) {
				cmbVideoAspectRatio.Dispose ();
				cmbVideoAspectRatio = null;
			}

			if (cmbVideoCodec != null) {
				cmbVideoCodec.Dispose ();
				cmbVideoCodec = null;
			}

			if (cmbVideoBitrate != null) {
				cmbVideoBitrate.Dispose ();
				cmbVideoBitrate = null;
			}

			if (chkVideo2Pass != null) {
				chkVideo2Pass.Dispose ();
				chkVideo2Pass = null;
			}

			if (chkVideoDeinterlace != null) {
				chkVideoDeinterlace.Dispose ();
				chkVideoDeinterlace = null;
			}

			if (chkVideoMotionEstimation != null) {
				chkVideoMotionEstimation.Dispose ();
				chkVideoMotionEstimation = null;
			}

			if (chkCropping != null) {
				chkCropping.Dispose ();
				chkCropping = null;
			}

			if (cmbCroppingOptions != null) {
				cmbCroppingOptions.Dispose ();
				cmbCroppingOptions = null;
			}

			if (txtCroppingLeft != null) {
				txtCroppingLeft.Dispose ();
				txtCroppingLeft = null;
			}

			if (txtCroppingRight != null) {
				txtCroppingRight.Dispose ();
				txtCroppingRight = null;
			}

			if (txtCroppingtop != null) {
				txtCroppingtop.Dispose ();
				txtCroppingtop = null;
			}

			if (txtCroppingBottom != null) {
				txtCroppingBottom.Dispose ();
				txtCroppingBottom = null;
			}

			if (lblAudioCodec != null) {
				lblAudioCodec.Dispose ();
				lblAudioCodec = null;
			}

			if (lblAudioBitrate != null) {
				lblAudioBitrate.Dispose ();
				lblAudioBitrate = null;
			}

			if (lblAudioSamplingRate != null) {
				lblAudioSamplingRate.Dispose ();
				lblAudioSamplingRate = null;
			}

			if (cmbAudioCodec != null) {
				cmbAudioCodec.Dispose ();
				cmbAudioCodec = null;
			}

			if (cmbAudioBitrate != null) {
				cmbAudioBitrate.Dispose ();
				cmbAudioBitrate = null;
			}

			if (cmbAudioSamplingRate != null) {
				cmbAudioSamplingRate.Dispose ();
				cmbAudioSamplingRate = null;
			}

			if (chkAudioNormalize != null) {
				chkAudioNormalize.Dispose ();
				chkAudioNormalize = null;
			}

			if (chkAdjustVolume != null) {
				chkAdjustVolume.Dispose ();
				chkAdjustVolume = null;
			}

			if (imgVolumeLow != null) {
				imgVolumeLow.Dispose ();
				imgVolumeLow = null;
			}

			if (imgVolumeHigh != null) {
				imgVolumeHigh.Dispose ();
				imgVolumeHigh = null;
			}

			if (sliderVolume != null) {
				sliderVolume.Dispose ();
				sliderVolume = null;
			}
		}
	}
}
