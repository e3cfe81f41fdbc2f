using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;

namespace TelmeLin.Common
{
	/// <summary>
	/// The Mac app's converter: it runs ffmpeg (and rtmpdump for RTMP streams) as a process, from
	/// the app bundle's folder or else from the PATH, and reports the progress ffmpeg prints.
	/// </summary>
	public class VideoConverter : IVideoConverter, IDisposable
	{
		const string FfmpegExecutable = "ffmpeg";
		const string RtmpdumpExecutable = "rtmpdump";
		static readonly Regex durationRegex = new Regex (@"Duration:\s*(\d+:\d+:\d+(\.\d+)?)");
		static readonly Regex timeRegex = new Regex (@"time=\s*(\d+:\d+:\d+(\.\d+)?)");
		static readonly Regex sizeRegex = new Regex (@"size=\s*(\d+)\s*[kK]i?B");
		static readonly Regex dimensionsRegex = new Regex (@"Video:.*?\s(\d{2,5})x(\d{2,5})");
		static readonly Regex bitrateRegex = new Regex (@"(\d+)\s*kb/s");
		static readonly Regex sampleRateRegex = new Regex (@"(\d+)\s*Hz");
		static readonly Regex rtmpProgressRegex = new Regex (@"\((\d+(\.\d+)?)%\)");

		Process process;
		bool aborted;

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		public string TempFileName { get; set; }

		public string GetTempFileName ()
		{
			return TempFileName;
		}

		/// <summary>
		/// Converts the file to the profile's format and settings; the output is written to a
		/// temporary file next to the target and moved there once ffmpeg succeeded.
		/// </summary>
		public void ConvertFile (string sourceFile, string targetFile, VideoConversionProfile conversionProfile)
		{
			RunToTarget (ProfileArguments (conversionProfile), sourceFile, targetFile, TaskStatusFor (false), ApplicationSettings.Instance.EnableHardwareAcceleration ? "-hwaccel auto " : string.Empty);
		}

		public void MergeVideoAndAudio (string videoFile, string audioFile, string targetFile)
		{
			RunToTarget ("-i " + Quote (audioFile) + " -map 0:v:0 -map 1:a:0 -c:v copy -c:a copy -strict experimental", videoFile, targetFile, TaskStatusFor (false));
		}

		/// <summary>
		/// Joins the files, listed last part first, into one and deletes them.
		/// </summary>
		public void MergeFiles (List<string> files, string originalFilePath)
		{
			var list = Path.Combine (Path.GetTempPath (), Guid.NewGuid () + ".txt");
			try {
				var lines = new StringBuilder ();
				for (int i = files.Count - 1; i >= 0; i--)
					lines.Append ("file '").Append (files [i].Replace ("'", "'\\''")).Append ("'\n");
				File.WriteAllText (list, lines.ToString ());
				int exitCode = Run (FfmpegExecutable, "-y -f concat -safe 0 -i " + Quote (list) + " -c copy " + Quote (originalFilePath), null);
				if (exitCode != 0)
					throw new Exception (LocExtension.GetString ("MergingFLVFilesFailed"));
			} finally {
				File.Delete (list);
				foreach (var file in files.Where (File.Exists))
					File.Delete (file);
			}
		}

		/// <summary>
		/// Records the RTMP stream with rtmpdump; the progress is the percentage it prints.
		/// </summary>
		public void DumpRTMPStream (string targetFile, RTMPResourceLocation rtmpLocation, DownloadTask downloadTask)
		{
			var arguments = "-r " + Quote (rtmpLocation.URL) + " -o " + Quote (targetFile);
			if (rtmpLocation.PlayerLocation != null && !string.IsNullOrEmpty (rtmpLocation.PlayerLocation.URL))
				arguments += " -W " + Quote (rtmpLocation.PlayerLocation.URL);
			int exitCode = Run (RtmpdumpExecutable, arguments, line => {
				var match = rtmpProgressRegex.Match (line);
				if (match.Success)
					Report ((int)double.Parse (match.Groups [1].Value, CultureInfo.InvariantCulture), VD.Core.Enums.TaskStatus.Downloading);
			});
			if (exitCode != 0 && !aborted)
				throw new Exception (LocExtension.GetString ("RTMPDownloadFailed"));
		}

		/// <summary>
		/// Records an HLS/F4M stream with ffmpeg; the progress is the number of bytes written.
		/// </summary>
		public void DumpF4MStream (string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask, bool isLive = false,
			string user_Agent = null, string header_String = null)
		{
			var url = f4mLocation.M3U8Location != null && !string.IsNullOrEmpty (f4mLocation.M3U8Location.URL) ? f4mLocation.M3U8Location.URL : f4mLocation.URL;
			var input = string.IsNullOrEmpty (user_Agent) || string.IsNullOrEmpty (header_String)
				? string.Empty
				: "-user_agent " + Quote (user_Agent) + " -headers " + Quote (header_String) + " ";
			Dump (input, url, targetFile);
		}

		public void DumpF4MAdobeStream (string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask)
		{
			Dump (string.Empty, f4mLocation.M3U8Location?.URL ?? f4mLocation.URL, targetFile);
		}

		/// <summary>
		/// Stops the running ffmpeg or rtmpdump; what it wrote so far stays.
		/// </summary>
		public void AbortConversion (string targetFile = "", bool isLive = false)
		{
			Report (int.MinValue, VD.Core.Enums.TaskStatus.Canceling);
			aborted = true;
			try {
				if (process != null && !process.HasExited) {
					// "q" asks ffmpeg to finish the file cleanly; a process that does not stop is
					// killed.
					try {
						process.StandardInput.Write ('q');
						process.StandardInput.Flush ();
					} catch (IOException) {
					}
					if (!process.WaitForExit (3000))
						process.Kill (true);
				}
			} catch (InvalidOperationException) {
			}
			Report (int.MinValue, VD.Core.Enums.TaskStatus.Canceled);
		}

		/// <summary>
		/// The length of the video in seconds; 0 when ffmpeg cannot read it.
		/// </summary>
		int IVideoConverter.GetVideoLength (string videoFile)
		{
			return (int)GetInfo (videoFile).Duration.TotalSeconds;
		}

		/// <summary>
		/// The length of the video as "hh:mm:ss.ff"; empty when ffmpeg cannot read it.
		/// </summary>
		public string GetVideoLength (string videoFile)
		{
			var duration = GetInfo (videoFile).Duration;
			return duration.TotalSeconds > 0 ? duration.ToString () : string.Empty;
		}

		public Size CalculateVideoDimensions (string fileName)
		{
			return GetInfo (fileName).Info.Dimensions;
		}

		/// <summary>
		/// Pictures taken at a quarter, a half and three quarters of the video, as PNG files in the
		/// app's data folder; info gets what ffmpeg tells of the file.
		/// </summary>
		public string[] CreateThumbnails (string videoFileName, Size thumbnailSize, out VideoStreamInfo info)
		{
			var read = GetInfo (videoFileName);
			info = read.Info;
			var thumbnails = new List<string> ();
			double seconds = read.Duration.TotalSeconds;
			foreach (double share in new [] { 0.25, 0.5, 0.75 }) {
				var file = Path.Combine (ApplicationSettings.LocalAppData, Guid.NewGuid () + ".png");
				var at = TimeSpan.FromSeconds (seconds * share).ToString (@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
				var arguments = "-y -ss " + at + " -i " + Quote (videoFileName) + " -frames:v 1 -vf scale=" + thumbnailSize.Width + ":" + thumbnailSize.Height + " " + Quote (file);
				if (Run (FfmpegExecutable, arguments, null) == 0 && File.Exists (file))
					thumbnails.Add (file);
			}
			return thumbnails.ToArray ();
		}

		/// <summary>
		/// One picture of the video in the middle of it, as a PNG file; null when none could be made.
		/// </summary>
		public string CreateThumbnail (string videoFileName, Size thumbnailSize)
		{
			var thumbnails = CreateThumbnails (videoFileName, thumbnailSize, out _);
			foreach (var extra in thumbnails.Where ((t, i) => i != thumbnails.Length / 2))
				File.Delete (extra);
			return thumbnails.Length > 0 ? thumbnails [thumbnails.Length / 2] : null;
		}

		public void Dispose ()
		{
			process?.Dispose ();
		}

		void Dump (string inputOptions, string url, string targetFile)
		{
			int exitCode = Run (FfmpegExecutable, "-y " + inputOptions + "-i " + Quote (url) + " -c copy -f mpegts " + Quote (targetFile), line => {
				var size = sizeRegex.Match (line);
				if (size.Success)
					Report ((int)Math.Min (int.MaxValue, long.Parse (size.Groups [1].Value) * 1024), VD.Core.Enums.TaskStatus.Downloading);
			});
			if (exitCode != 0 && !aborted)
				throw new Exception (LocExtension.GetString ("ConversionErrorOccured"));
		}

		/// <summary>
		/// Runs ffmpeg from the source to a temporary file and moves it to the target, reporting the
		/// percentage of the source's length done.
		/// </summary>
		void RunToTarget (string options, string sourceFile, string targetFile, VD.Core.Enums.TaskStatus status, string inputOptions = "")
		{
			var directory = Path.GetDirectoryName (targetFile);
			if (!string.IsNullOrEmpty (directory))
				Directory.CreateDirectory (directory);
			if (string.IsNullOrEmpty (TempFileName))
				TempFileName = Path.Combine (string.IsNullOrEmpty (directory) ? Path.GetTempPath () : directory, Guid.NewGuid () + Path.GetExtension (targetFile));
			double total = 0;
			int exitCode = Run (FfmpegExecutable, "-y " + inputOptions + "-i " + Quote (sourceFile) + " " + options + " " + Quote (TempFileName), line => {
				var duration = durationRegex.Match (line);
				if (duration.Success && total <= 0)
					total = ParseTime (duration.Groups [1].Value).TotalSeconds;
				var time = timeRegex.Match (line);
				if (time.Success && total > 0)
					Report ((int)Math.Min (100, ParseTime (time.Groups [1].Value).TotalSeconds * 100 / total), status);
			});
			if (aborted) {
				File.Delete (TempFileName);
				return;
			}
			if (exitCode != 0 || !File.Exists (TempFileName)) {
				File.Delete (TempFileName);
				throw new Exception (LocExtension.GetString ("ConversionErrorOccured"));
			}
			if (File.Exists (targetFile))
				File.Delete (targetFile);
			File.Move (TempFileName, targetFile);
			TempFileName = null;
		}

		static VD.Core.Enums.TaskStatus TaskStatusFor (bool download) => download ? VD.Core.Enums.TaskStatus.Downloading : VD.Core.Enums.TaskStatus.Converting;

		/// <summary>
		/// The ffmpeg output options of a profile: format, codecs, bit rates, picture, sound and the
		/// part of the video to take.
		/// </summary>
		static string ProfileArguments (VideoConversionProfile profile)
		{
			var args = new List<string> ();
			if (profile == null)
				return "-c copy";
			if (!string.IsNullOrEmpty (profile.InitTimeline))
				args.Add ("-ss " + profile.InitTimeline);
			if (!string.IsNullOrEmpty (profile.DurationTimeline))
				args.Add ("-t " + profile.DurationTimeline);
			if (!string.IsNullOrEmpty (profile.VideoCodec))
				args.Add (profile.VideoCodec == "noVideo" ? "-vn" : "-c:v " + profile.VideoCodec);
			if (!string.IsNullOrEmpty (profile.Preset))
				args.Add ("-preset " + profile.Preset);
			if (!profile.SameQuality && profile.VideoBitrate > 0)
				args.Add ("-b:v " + profile.VideoBitrate + "k");
			var filters = new List<string> ();
			if (profile.Deinterlace)
				filters.Add ("yadif");
			if (profile.Width > 0 && profile.Height > 0)
				filters.Add (profile.IgnoreAspectRatio
					? "scale=" + profile.Width + ":" + profile.Height
					: "scale=" + profile.Width + ":" + profile.Height + ":force_original_aspect_ratio=decrease");
			else if (profile.Height > 0)
				filters.Add ("scale=-1:" + profile.Height);
			if (filters.Count > 0)
				args.Add ("-vf " + Quote (string.Join (",", filters)));
			if (profile.Fps > 0)
				args.Add ("-r " + profile.Fps);
			if (!string.IsNullOrEmpty (profile.AudioCodec))
				args.Add (profile.AudioCodec == "noAudio" ? "-an" : "-c:a " + profile.AudioCodec);
			if (!profile.SameQuality && profile.AudioBitrate > 0)
				args.Add ("-b:a " + profile.AudioBitrate + "k");
			if (profile.AudioSampleRate > 0)
				args.Add ("-ar " + profile.AudioSampleRate);
			if (profile.IsMono)
				args.Add ("-ac 1");
			if (profile.NormalizeAudioVolume)
				args.Add ("-af loudnorm");
			else if (profile.VolumeLevel > 0 && profile.VolumeLevel != 100)
				args.Add ("-af volume=" + (profile.VolumeLevel / 100.0).ToString (CultureInfo.InvariantCulture));
			args.Add ("-strict experimental");
			return string.Join (" ", args);
		}

		(TimeSpan Duration, VideoStreamInfo Info) GetInfo (string file)
		{
			var info = new VideoStreamInfo ();
			var duration = TimeSpan.Zero;
			Run (FfmpegExecutable, "-hide_banner -i " + Quote (file), line => {
				var trimmed = line.TrimStart ();
				var d = durationRegex.Match (trimmed);
				if (d.Success && duration == TimeSpan.Zero) {
					duration = ParseTime (d.Groups [1].Value);
					info.VideoDuration = duration.Ticks;
				}
				if (trimmed.StartsWith ("Stream", StringComparison.Ordinal)) {
					var bitrate = bitrateRegex.Match (trimmed);
					if (trimmed.Contains ("Video:")) {
						var size = dimensionsRegex.Match (trimmed);
						if (size.Success)
							info.Dimensions = new Size (int.Parse (size.Groups [1].Value), int.Parse (size.Groups [2].Value));
						if (bitrate.Success)
							info.VideoBitrate = int.Parse (bitrate.Groups [1].Value);
					} else if (trimmed.Contains ("Audio:")) {
						var rate = sampleRateRegex.Match (trimmed);
						if (rate.Success)
							info.AudioSamplingRate = int.Parse (rate.Groups [1].Value);
						if (bitrate.Success)
							info.AudioBitrate = int.Parse (bitrate.Groups [1].Value);
					}
				}
			});
			return (duration, info);
		}

		/// <summary>
		/// Runs the tool and hands each line it writes to stderr to onLine; the exit code, or -1
		/// when the tool cannot be started.
		/// </summary>
		int Run (string tool, string arguments, Action<string> onLine)
		{
			var psi = new ProcessStartInfo (ToolPath (tool), arguments) {
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
				RedirectStandardInput = true
			};
			try {
				using (process = Process.Start (psi)) {
					process.OutputDataReceived += (sender, e) => { };
					process.BeginOutputReadLine ();
					// ffmpeg ends its statistics lines with a carriage return only.
					var reader = process.StandardError;
					var line = new StringBuilder ();
					int c;
					while ((c = reader.Read ()) >= 0) {
						if (c == '\r' || c == '\n') {
							if (line.Length > 0)
								onLine?.Invoke (line.ToString ());
							line.Clear ();
						} else {
							line.Append ((char)c);
						}
					}
					if (line.Length > 0)
						onLine?.Invoke (line.ToString ());
					process.WaitForExit ();
					return process.ExitCode;
				}
			} catch (System.ComponentModel.Win32Exception) {
				return -1;
			} finally {
				process = null;
			}
		}

		static string ToolPath (string tool)
		{
			var local = Path.Combine (AppContext.BaseDirectory, tool);
			return File.Exists (local) ? local : tool;
		}

		void Report (int value, VD.Core.Enums.TaskStatus status)
		{
			ProgressChanged?.Invoke (this, new ProgressChangedEventArgs (value, status));
		}

		static TimeSpan ParseTime (string text)
		{
			return TimeSpan.TryParse (text, CultureInfo.InvariantCulture, out var value) ? value : TimeSpan.Zero;
		}

		static string Quote (string argument)
		{
			return "\"" + (argument ?? string.Empty).Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"";
		}
	}
}
