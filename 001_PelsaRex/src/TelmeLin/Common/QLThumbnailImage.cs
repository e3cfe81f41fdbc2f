using System;
using System.Drawing;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;

namespace TelmeLin.Common
{
	/// <summary>
	/// A preview picture of a local video file, as Quick Look gives one: a frame taken from the
	/// middle of the video with ffmpeg, scaled to the asked size.
	/// </summary>
	public static class QLThumbnailImage
	{
		/// <summary>
		/// The picture, named by the PNG file it was written to; null when the file is not a video
		/// that ffmpeg can read.
		/// </summary>
		public static NSImage Create (NSUrl fileUrl, CGSize size)
		{
			var path = fileUrl?.Path;
			if (string.IsNullOrEmpty (path) || !File.Exists (path))
				return null;
			string thumbnail;
			using (var converter = new VideoConverter ())
				thumbnail = converter.CreateThumbnail (path, new Size ((int)size.Width, (int)size.Height));
			if (string.IsNullOrEmpty (thumbnail) || !File.Exists (thumbnail))
				return null;
			var image = new NSImage (NSUrl.FromFilename (thumbnail));
			image.Size = size;
			return image;
		}
	}
}
