// Stand-in for Xamarin.Mac (AVKit): the player view shows nothing; trimming cannot begin.
using System;
using AppKit;
using AVFoundation;
using CoreGraphics;

namespace AVKit
{
	public enum AVPlayerViewControlsStyle : long
	{
		None,
		Inline,
		Floating,
		Minimal,
		Default = Inline,
	}

	public enum AVPlayerViewTrimResult : long
	{
		OKButton,
		CancelButton,
	}

	public class AVPlayerView : NSView
	{
		public AVPlayerView ()
		{
		}

		public AVPlayerView (IntPtr handle) : base (handle)
		{
		}

		public AVPlayerView (CGRect frameRect) : base (frameRect)
		{
		}

		public AVPlayer Player { get; set; }
		public AVPlayerViewControlsStyle ControlsStyle { get; set; }
		public bool ShowsFullScreenToggleButton { get; set; }
		public string VideoGravity { get; set; }

		/// <summary>There is no trimming interface here, so trimming never can begin.</summary>
		public bool CanBeginTrimming => false;

		/// <summary>Ends at once as cancelled: there is no trimming interface.</summary>
		public void BeginTrimming (Action<AVPlayerViewTrimResult> handler)
		{
			handler?.Invoke (AVPlayerViewTrimResult.CancelButton);
		}
	}
}
