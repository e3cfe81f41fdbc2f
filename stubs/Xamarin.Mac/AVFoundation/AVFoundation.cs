// Stand-in for Xamarin.Mac (AVFoundation): assets and players with no media engine. An asset's duration is
// unknown (zero); a player keeps its item, position and play/pause state and shows and plays nothing.
using System;
using CoreMedia;
using Foundation;

namespace AVFoundation
{
	public enum AVLayerVideoGravity
	{
		ResizeAspect,
		ResizeAspectFill,
		Resize,
	}

	public enum AVPlayerTimeControlStatus : long
	{
		Paused,
		WaitingToPlayAtSpecifiedRate,
		Playing,
	}

	public class AVAsset : NSObject
	{
		/// <summary>There is no decoder: the duration is zero.</summary>
		public virtual CMTime Duration => CMTime.Zero;

		public static AVAsset FromUrl (NSUrl url) => new AVUrlAsset (url);
	}

	public class AVUrlAsset : AVAsset
	{
		public AVUrlAsset (NSUrl url)
		{
			Url = url;
		}

		public NSUrl Url { get; }
	}

	public class AVPlayerItem : NSObject
	{
		public static NSString DidPlayToEndTimeNotification { get; } = new NSString ("AVPlayerItemDidPlayToEndTimeNotification");

		public AVPlayerItem (AVAsset asset)
		{
			Asset = asset;
		}

		public AVAsset Asset { get; }
		public CMTime ForwardPlaybackEndTime { get; set; } = CMTime.Zero;
		public CMTime ReversePlaybackEndTime { get; set; } = CMTime.Zero;
	}

	public class AVPlayer : NSObject
	{
		public AVPlayer ()
		{
		}

		public AVPlayer (NSUrl url) : this (new AVPlayerItem (AVAsset.FromUrl (url)))
		{
		}

		public AVPlayer (AVPlayerItem item)
		{
			CurrentItem = item;
		}

		public AVPlayerItem CurrentItem { get; private set; }
		public CMTime CurrentTime { get; private set; } = CMTime.Zero;
		public AVLayerVideoGravity ExternalPlaybackVideoGravity { get; set; }
		public AVPlayerTimeControlStatus TimeControlStatus { get; private set; }

		public void Play ()
		{
			TimeControlStatus = AVPlayerTimeControlStatus.Playing;
		}

		public void Pause ()
		{
			TimeControlStatus = AVPlayerTimeControlStatus.Paused;
		}

		public void Seek (CMTime time)
		{
			CurrentTime = time;
		}
	}
}
