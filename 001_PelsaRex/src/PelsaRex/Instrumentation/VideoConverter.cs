/*
 * Runs the ffmpeg and rtmpdump command-line tools to convert, merge and dump media files. Most
 * conversions go through the array overload of ConvertDownloadedFile. It formats each argument
 * template with escaped source and temporary paths, starts ffmpeg, and reads its stderr to raise
 * ProgressChanged. On success it moves the temporary file over the target. The running ffmpeg
 * process is kept in _shellProcess so that AbortConversion can send it a console Ctrl+C;
 * ForcedAbort (set by callers) and _isLive decide whether a nonzero exit code counts as failure.
 * RTMP sources are fetched chunk by chunk with rtmpdump on separate threads and then joined by
 * MergeFiles through ffmpeg's concat demuxer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;
using ResourceLocation = VD.Core.Models.ResourceLocation;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;

namespace PelsaRex.Instrumentation {
	/// <summary>
	/// Instance state is shared between calls: TempFileName is reused by ConvertDownloadedFile
	/// whenever it is non-empty, each Process.Start overwrites _shellProcess, and ForcedAbort is
	/// reset to false only at the normal end of a conversion.
	/// </summary>
	public class VideoConverter : IVideoConverter, IDisposable {
		/// <summary>
		/// Marker a conversion string may contain; ConvertDownloadedFile replaces it with a volume
		/// filter built from the measured maximum volume, or removes it.
		/// </summary>
		public const string NORMALIZE_AUDIO = "[NORMALIZE_AUDIO]";
		//FFMpeg load command for opening M3U8 video files
		private const string FfmpegM3U8Command = "-i \"{0}\" [transpose] \"{1}\"";

		//FFMpeg load command for opening M3U8 video files by using user_agent and header_string
		private const string FfmpegM3U8CommandWithHeader = "-user_agent \"{0}\" -headers \"{1}\" -i \"{2}\" -c copy -f mpegts \"{3}\"";

		//FFMpeg executable file name
		private const string FfmpegExecutable = "ffmpeg";

		//FFMpeg commands to join multiple FLV files into a single video
		private const string FfmpegMergeTemplate = "-f concat -safe 0 -i \"{0}\" -c copy \"{1}\"";
		/// <summary>
		/// Default for ConvertMergeDownloadedFile when it gets no conversion strings; its single -i
		/// is expanded there into two inputs, and -y lets ffmpeg overwrite the output path.
		/// </summary>
		private const string FfmpegMergeStreamsTemplate = "-y -i \"{0}\" -c:v copy -c:a copy -strict experimental \"{1}\"";

		//RTMPDump CLI tool templates
		private const string RtmpdumpCommandAppnameTemplate = " -a \"{0}\"";
		/// <summary>
		/// Each option template starts with a space so it can replace its bracketed marker in
		/// RtmpdumpCommandTemplate directly; when a value is absent the marker is replaced with
		/// nothing.
		/// </summary>
		private const string RtmpdumpCommandFlashversionTemplate = " -f \"{0}\"";
		private const string RtmpdumpCommandHostnameTemplate = " -n \"{0}\"";
		private const string RtmpdumpCommandPagelocationTemplate = " -p \"{0}\"";
		private const string RtmpdumpCommandPlayerlocationTemplate = " -W \"{0}\"";
		private const string RtmpdumpCommandPlaypathTemplate = " -y \"{0}\"";
		private const string RtmpdumpCommandProtocolTemplate = " -l \"{0}\"";

		//Progress reporting string from RTMPDump
		private const string RtmpdumpProgressRegex =
			"(?<downloadedBytes>[0-9]*.?[0-9]*) [a-z]* / (?<downloadTime>[0-9]*.?[0-9]*) [a-z]* \\((?<completness>[0-9]*.?[0-9]*)%\\)";

		//RTMPDump starter command
		private const string RtmpdumpCommandTemplate = "-r \"{0}\"[HOSTNAME][PROTOCOL][APPNAME][FLASHVERSION][PLAYERLOCATION][PAGELOCATION][PLAYPATH] -o \"{1}\"";

		//RTMPDump CLI tool name
		private const string RtmpdumpFile = "rtmpdump";

		/// <summary>
		/// Bound on the attempt counter in SafeDeleteFile: attempts 0 through 4 schedule another
		/// try after an IOException, so at most five retries follow the first.
		/// </summary>
		private const int MaxFileDeleteRetries = 5;

		/// <summary>
		/// The tool process started last by this instance; AbortConversion uses it to reach the
		/// running ffmpeg, and the inner catch of ConvertDownloadedFile sets it to null after
		/// killing the process.
		/// </summary>
		private Process _shellProcess;
		/// <summary>
		/// When true, a nonzero ffmpeg exit is not reported as failure and the temp file is neither
		/// deleted nor moved. DumpF4MStream only keeps or turns it on; AbortConversion can also set
		/// it back to false.
		/// </summary>
		private bool _isLive;
		#region DllImport - Needed for Aborting Conversion Process.

		/// <summary>
		/// Win32 console functions used by AbortConversion to attach to the child's console and
		/// deliver Ctrl+C, which asks the tool to stop instead of terminating it outright.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool AttachConsole(uint dwProcessId);
		[DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
		private static extern bool FreeConsole();
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GenerateConsoleCtrlEvent(CtrlTypes dwCtrlEvent, uint dwProcessGroupId);
		[DllImport("Kernel32", SetLastError = true)]
		private static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);
		/// <summary>
		/// Values follow the Win32 CTRL_* event codes; only CtrlCEvent is sent here.
		/// </summary>
		private enum CtrlTypes {
			CtrlCEvent = 0,
			CtrlBreakEvent,
			CtrlCloseEvent,
			CtrlLogoffEvent = 5,
			CtrlShutdownEvent
		}
		/// <summary>
		/// Passing a null handler to SetConsoleCtrlHandler with add set to true makes this process
		/// ignore Ctrl+C, so the event sent to the shared console does not stop the caller.
		/// </summary>
		private delegate bool HandlerRoutine(CtrlTypes ctrlType);
		#endregion
		/// <summary>
		/// Builds one ffmpeg argument string with the audio path baked in and {0}/{1} left for
		/// ConvertDownloadedFile to fill with the video path and temp output. The audio path goes
		/// through EscapeFormatArgument because braces in it would otherwise be read by
		/// string.Format. Without cutToShortest both streams are copied and the first video and
		/// first audio streams are mapped. With it, the audio is padded by apad and -shortest ends
		/// the output at the video's end. outputExtension becomes the -f container name.
		/// </summary>
		public void MergeAudioAndVideo(string videoFile, string audioFile, string targetFileName, string outputExtension = "mp4", bool cutToShortest = false) {
			if (!cutToShortest)
				ConvertDownloadedFile(new[] { "-i \"{0}\" -i \"" + EscapeFormatArgument(audioFile) + "\" -c:v copy -c:a copy -strict experimental -map 0:v:0 -map 1:a:0 -f " + outputExtension + " \"{1}\"" }, videoFile, targetFileName);
			else
				ConvertDownloadedFile(new[] { "-i \"{0}\" -i \"" + EscapeFormatArgument(audioFile) + "\" -filter_complex \" [1:0] apad \" -shortest -f " + outputExtension + " \"{1}\"" }, videoFile, targetFileName);
		}
		/// <summary>
		/// Three inputs: video as {0}, then audio, then subtitles. It maps the first video stream,
		/// the first audio stream and stream 0 of the subtitle input, converting subtitles to
		/// mov_text tagged with subtitleCode as language; the container is fixed by -f mp4.
		/// </summary>
		public void MergeAudioAndVideoAndSubtitle(string videoFile, string audioFile, string subtitleFile, string targetFileName, string subtitleCode, string outputExtension = "mp4") {
			ConvertDownloadedFile(new[] { "-hide_banner -i \"{0}\" -i \"" + EscapeFormatArgument(audioFile) + "\" -i \"" + EscapeFormatArgument(subtitleFile) + "\" -map 0:v:0 -map 1:a:0 -map 2:0 -c:v copy -c:a copy -c:s mov_text -metadata:s:s:0 language=\"" + EscapeFormatArgument(subtitleCode) + "\" -y -nostdin -f mp4  \"{1}\"" }, videoFile, targetFileName);
		}
		/// <summary>
		/// Looks up the profile's argument strings and hands them to the array overload; if that
		/// lookup returned null or an empty array, the overload would copy the source to the target
		/// and delete the source instead of running ffmpeg.
		/// </summary>
		public void ConvertDownloadedFile(string srcFileName, string targetFileName, VideoConversionProfile conversionProfile) {
			ConvertDownloadedFile(ConversionOptions.GetConversionString(conversionProfile), srcFileName, targetFileName);
		}
		/// <summary>
		/// Two-source variant; ConvertMergeDownloadedFile falls back to its stream-merge template
		/// when the profile yields null.
		/// </summary>
		public void ConvertDownloadedFile(string srcFileName1, string srcFileName2, string targetFileName, VideoConversionProfile conversionProfile) {
			ConvertMergeDownloadedFile(ConversionOptions.GetConversionString(conversionProfile), srcFileName1, srcFileName2, targetFileName);
		}

		/// <summary>
		/// ProgressPercentage carries different things: a 0–100 percentage while converting, a byte
		/// count (kB × 1024) during M3U8 dumps, and int.MinValue when aborting. The TaskStatus
		/// travels as UserState, which is null from ConvertMergeDownloadedFile.
		/// </summary>
		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		/// <summary>
		/// Set from ffmpeg's bitrate= field, in kbits/s, during M3U8 dumps only.
		/// </summary>
		public double BitRate { get; set; }
		/// <summary>
		/// Percent of the source duration reached, computed only during M3U8 dumps; it is 0 when no
		/// duration was read and 100 once the time passes the duration.
		/// </summary>
		public int ProgressCount { get; set; }
		/// <summary>
		/// When true, a nonzero ffmpeg exit does not raise ConversionErrorOccured; in
		/// ConvertDownloadedFile the partial temp file is then moved onto the target as if the run
		/// had succeeded.
		/// </summary>
		public bool ForcedAbort { get; set; } = false;
		/// <summary>
		/// ffmpeg writes here first; ConvertDownloadedFile creates a new GUID name beside the
		/// target only when this is empty, so a caller's value or one left from an earlier call is
		/// reused.
		/// </summary>
		public string TempFileName { get; set; }
		/// <summary>
		/// Runs ffmpeg with only an input, so it prints stream information to stderr and exits, and
		/// takes the Duration that follows the first "Input #0" line. A Duration of 00:05:21.85 is
		/// returned as "00:05:21.8500000"; an empty string means no positive duration was read.
		/// </summary>
		public string GetVideoLength(string filePath) {
			// ffmpeg is looked for next to this assembly; if it is absent, the bare name is used
			// so process start can resolve it from the search path.
			var ffmpegLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var path = Path.Combine(ffmpegLocation, FfmpegExecutable);
			// Check if file exists first
			if (!File.Exists(path)) {
				path = FfmpegExecutable;
			}
			var ffmpegAgruments = "-i \"" + filePath + "\"";
			if (File.Exists(path) || path == FfmpegExecutable) {
				var psi = new ProcessStartInfo(path, ffmpegAgruments) {
					UseShellExecute = false,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					RedirectStandardError = true,
					RedirectStandardOutput = true,
					RedirectStandardInput = true,
					WorkingDirectory = ffmpegLocation
				};
				TimeSpan duration = TimeSpan.Zero;
				using (_shellProcess = Process.Start(psi)) {
					// Only a Duration line after "Input #0" counts, and the flag is cleared after
					// one match, so later Duration lines are ignored until another Input #0 line
					// appears.
					bool lastLinePassed = false;
					var reader = _shellProcess.StandardError;
					do {
						var strLine = reader.ReadLine();
						strLine = strLine.TrimStart();
						if (strLine.StartsWith(@"Input #0"))
							lastLinePassed = true;
						if (strLine.StartsWith("Duration: ") && lastLinePassed) {
							var duration1 = StringHelper.JustAfter(strLine, "Duration: ", ",");
							if (duration1 != null) {
								// A Duration field that is not a time, such as N/A, makes
								// TimeSpan.Parse throw out of this method.
								duration = TimeSpan.Parse(duration1);
							}
							lastLinePassed = false;
						}
					} while (!reader.EndOfStream);
					_shellProcess.WaitForExit();
				}
				return duration.TotalSeconds > 0 ? duration.ToString() : string.Empty;
			} else {
				return string.Empty;
			}
		}
		/// <summary>
		/// With no conversion strings the source is copied to the target and then deleted, with any
		/// failure ignored. Otherwise each string runs through ffmpeg into TempFileName. A zero
		/// exit code, or a forced abort, moves the temp file onto the target. Any other nonzero
		/// exit deletes it and ends in ConversionErrorOccured. In live mode the temp file is left
		/// in place. Any exception is logged and rethrown as a plain Exception with the
		/// FileConversionFailed message.
		/// </summary>
		public void ConvertDownloadedFile(string[] conversionStrings, string srcFileName, string targetFileName, DownloadTask downloadTask = null, bool isM3U8Dump = false, string user_Agent = null, string header_String = null) {
			if (conversionStrings == null || conversionStrings.Length == 0) {
				try {
					File.Copy(srcFileName, targetFileName);
					File.Delete(srcFileName);
				} catch { }
			} else {
				// Starts as failure, so if ffmpeg is never run (not found) the check after the
				// loop still throws unless the run is live or forced.
				var exitCode = 1;
				var directory = Path.GetDirectoryName(targetFileName);
				var command = string.Empty;
				var outputResult = new StringBuilder();
				var errors = new List<string>();
				try {
					var ffmpegLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					// The temp name keeps the target's extension, because ffmpeg infers the output
					// format from it when no -f is given.
					if (string.IsNullOrEmpty(TempFileName))
						TempFileName = Path.Combine(directory, Guid.NewGuid() + Path.GetExtension(targetFileName));
					foreach (var conversionString in conversionStrings) {
						// An empty entry returns at once, skipping the final error check, the
						// palette cleanup and the ForcedAbort reset.
						if (string.IsNullOrEmpty(conversionString))
							return;
						// string.Format ignores surplus arguments, so the two-argument templates
						// also work in the four-argument call's place only if they use {0} and {1}
						// for the user agent and headers; the selection therefore has to match the
						// template chosen by the caller.
						if (!string.IsNullOrEmpty(user_Agent) && !string.IsNullOrEmpty(header_String))
							command = string.Format(conversionString, EscapeArgument(user_Agent), EscapeArgument(header_String), EscapeArgument(srcFileName), EscapeArgument(TempFileName));
						else
							command = string.Format(conversionString, EscapeArgument(srcFileName), EscapeArgument(TempFileName));
						// The marker is replaced with a volume filter only when the measured max
						// volume is positive. Otherwise the marker is removed from the command.
						if (conversionString.Contains(NORMALIZE_AUDIO)) {
							// The maximum volume is turned into text with the current culture, so
							// a comma separator is swapped for a dot: 3,5 becomes -af
							// "volume=3.5dB".
							var util = new FFmpegUtility();
							var maxVolume = util.GetVideoMaxVolume(srcFileName);
							var maxVolumeStr = maxVolume.ToString().Replace(",", ".");
							if (maxVolume > 0)
								command = command.Replace(NORMALIZE_AUDIO, string.Format("-af \"volume={0}dB\"", maxVolumeStr));
							else
								command = command.Replace(NORMALIZE_AUDIO, string.Empty);
						}
						// This branch is taken only for a live task whose URL contains the given
						// host fragment; every other call, including those with no task, turns
						// [transpose] into stream copy to MPEG-TS, and templates without the
						// placeholder are unaffected.
						if (downloadTask != null && downloadTask.IsLive &&
						    downloadTask.ResourceLocation.URL.Contains("periscope.tv/")) {
							// Wait for the thumbnail size from ffmpeg... Max wait is 5 seconds after which we will move on with defaults
							int retry = 0;
							// Polls every 200 ms until ThumbnailSizeObtained is true, giving up
							// after 25 polls (5000 ms); at least one sleep always happens.
							do {
								Thread.Sleep(200);
								retry += 200;
								if (retry >= 5000)//5 seconds has passed
								{
									break;
								}
							} while (!downloadTask.ThumbnailSizeObtained);
							// Need to rotate?
							if (downloadTask.RotationNeeded) {
								// rotate starts at "0", which yields no filter. A camera_rotation
								// above 200 gives "3", exactly 0 gives "none", which defers to
								// width and height, and other values such as 90 keep "0".
								var rotate = "0";
								var httpHelper = new HttpHelper();
								// The page text is searched for HTML-escaped JSON keys (&quot;),
								// each value read by JustAfter up to the next comma.
								var data = httpHelper.GetData(new ResourceLocation(downloadTask.VideoPageUrl), 35000, USERAGENTS.FIREFOX, false);
								var p = StringHelper.JustAfter(data, "camera_rotation&quot;:", ",");
								if (!string.IsNullOrEmpty(p)) {
									var num = 0;
									if (int.TryParse(p, out num)) {
										if (num > 200) //75% of 360 = 270 - Landscape with rotation, device to the left
											rotate = "3";
										else if (num == 0) //No rotation, use width/height
											rotate = "none";
									}
								}
								//Would have thought that DLNA player just reads the rotation instruction
								//But Looks like it don't so lets do the work here.
								if (rotate == "none") {
									// For "none", a portrait frame (height greater than width,
									// such as 720 by 1280) gets the transpose filter; landscape or
									// unparsable sizes get no filter.
									var width = StringHelper.JustAfter(data, "width&quot;:", ",");
									var height = StringHelper.JustAfter(data, "height&quot;:", ",");
									int wd;
									var hd = 0;
									if (int.TryParse(width, out wd) &&
									    int.TryParse(height, out hd)) {
										//Rotation correction
										if (hd > wd)
											command = command.Replace("[transpose]", "-vf transpose=3");
										else
											command = command.Replace("[transpose]", string.Empty);
									} else
										command = command.Replace("[transpose]", string.Empty);
								} else
									command = command.Replace("[transpose]", rotate == "0" ? string.Empty : "-vf transpose=" + rotate);
							} else
								command = command.Replace("[transpose]", string.Empty);
						} else
							command = command.Replace("[transpose]", "-c copy -f mpegts");
						var path = Path.Combine(ffmpegLocation, FfmpegExecutable);
						// Check if file exists first
						if (!File.Exists(path)) {
							path = FfmpegExecutable;
						}
						if (File.Exists(path) || path == FfmpegExecutable) {
							Debug.WriteLine("FFMPEG arguments:\t" + command);
							var psi = new ProcessStartInfo(path, command) {
								UseShellExecute = false,
								CreateNoWindow = true,
								WindowStyle = ProcessWindowStyle.Hidden,
								RedirectStandardError = true,
								RedirectStandardOutput = true,
								RedirectStandardInput = true,
								WorkingDirectory = ffmpegLocation
							};
							using (_shellProcess = Process.Start(psi)) {
								try {
									// Filled from the latest line containing "Duration: " and used
									// as the 100% mark; a later Duration line, for example from a
									// second input, overwrites it.
									var totalSeconds = 0;
									var reader = _shellProcess.StandardError;
									do {
										var strLine = reader.ReadLine();
										Debug.WriteLine(strLine);
										strLine = strLine.TrimStart();
										if (strLine.Contains("Duration: ")) {
											//Input #0, m4a, from '%FOLDER%\15165.m4a':
											//  Metadata:
											//  compatible_brands: M4A isom
											//  major_brand     : M4A
											//  minor_version   : 512
											//  encoder         : Nero AAC@ 1.5.4.3
											//  Duration: 00:05:21.85, start: 0.000000, bitrate: 520 kb/s
											TimeSpan d;
											// An unparsable duration here is skipped silently,
											// leaving totalSeconds at its previous value, unlike
											// GetVideoLength where it throws.
											if (TimeSpan.TryParse(StringHelper.JustAfter(strLine, "Duration: ", ","), out d))
												totalSeconds = (int)d.TotalSeconds;
										} else if (isM3U8Dump && strLine.StartsWith("frame=", StringComparison.InvariantCulture)) {
											//M3U8 output 
											//frame=10722 fps=106 q=-1.0 size=   59132kB time=00:07:09.33 bitrate=1128.7kbits/s

											//We need to kick off when we start, so done some juggling here
											var value = StringHelper.JustAfter(strLine, "size=", "k").Trim();
											// Nothing is reported until the size= field in kB
											// parses as an integer, and lines with an N/A bitrate
											// are skipped. From "size=   59132kB ...
											// bitrate=1128.7kbits/s" this gives k = 59132,
											// reported as 60551168 bytes, and BitRate 1128.7.
											if (!string.IsNullOrEmpty(value)) {
												int k;
												if (int.TryParse(value, out k)) {
													value = StringHelper.JustAfter(strLine, "bitrate=", "sp").Trim();
													if (value.ToLower() != "n/a") {
														BitRate = Convert.ToDouble(StringHelper.JustAfter(strLine, "bitrate=", "k").Trim(), CultureInfo.InvariantCulture);

														TimeSpan ts;
														if (TimeSpan.TryParse(StringHelper.JustAfter(strLine, "time=", "."), out ts)) {
															var currProgress = (int)ts.TotalSeconds;
															// The time is cut at the first "." after time=, so
															// fractions are dropped: 00:07:09 is 429 s, which
															// against a 600 s duration gives 429 × 100 / 600 =
															// 71.
															ProgressCount = ((currProgress <= totalSeconds) ? ((totalSeconds > 0) ? (currProgress * 100 / totalSeconds) : 0) : 100);
														}
														if (ProgressChanged != null) {
															ProgressChanged(this, new ProgressChangedEventArgs(k*1024, VD.Core.Enums.TaskStatus.Downloading));
														}
													}
												}
											}
										} else if (strLine.Contains("size=") && strLine.Contains("time=")) { // This is the ffmpeg statistics "line"
											TimeSpan d;
											if (TimeSpan.TryParse(StringHelper.JustAfter(strLine, "time=", "."), out d)) {
												var currProgress = (int)d.TotalSeconds;
												var progress = ((currProgress <= totalSeconds) ? ((totalSeconds > 0) ? (currProgress * 100 / totalSeconds) : 0) : 100);
												if (ProgressChanged != null) {
													ProgressChanged(this, new ProgressChangedEventArgs(progress, VD.Core.Enums.TaskStatus.Converting));
												}
											}
										}
										outputResult.AppendLine(strLine);
										errors.Add(strLine);
									} while (!reader.EndOfStream);
									// If the field has been cleared, the method returns without
									// checking the exit code, moving the temp file or resetting
									// ForcedAbort.
									if (_shellProcess == null)
										return;
									_shellProcess.WaitForExit();
									exitCode = _shellProcess.ExitCode;
									// If conversion was unsuccessfull, we should stop program
									if (exitCode != 0 && !ForcedAbort && !_isLive) {
										// Remove created not used temporary file. 
										try { File.Delete(TempFileName); } catch (Exception ex) { Debug.WriteLine(ex.Message); }
										// Only logged here; the exception is thrown after the
										// loop, once exitCode is checked again.
										LogManager.Instance.Add(new LogItem {
											Type = LogItemType.Error,
											Description = "Conversion error. Please, try another conversion profile.",
											Occured = DateTime.Now
										});

									} else if (!_isLive) {
										// FFMPEG transcode process finished successfully.
										if (File.Exists(targetFileName)) {
											try {
												// Delete result file if it exists, becuase we cannot rename file to existing file name.
												File.Delete(targetFileName);
											} catch { }
										}

										// Reached on a zero exit and also on a forced abort with a
										// nonzero exit, so whatever ffmpeg wrote before stopping
										// becomes the target; a failing move is turned by the
										// outer catch into FileConversionFailed.
										File.Move(TempFileName, targetFileName);
									}
								} catch (Exception ex) {
									// Stops ffmpeg and clears the field before rethrowing, so
									// AbortConversion no longer finds a process; the outer catch
									// then logs and wraps the error.
									_shellProcess.Kill();
									_shellProcess.Dispose();
									_shellProcess = null;
									throw ex;
								}
							}
						} else {
							LogManager.Instance.Add(new LogItem {
								Type = LogItemType.Error,
								Description = LocExtension.GetString("FFMpegNotFound"),
								Occured = DateTime.Now
							});
						}
					}
				} catch (Exception ex) {
					// Every failure in the loop, including a stderr read error or a failed move,
					// ends here as a logged entry and a new Exception carrying only the message.
					LogManager.Instance.Add(new LogItem {
						Type = LogItemType.Error,
						Exception = ex,
						Description = String.Format(LocExtension.GetString("FileConversionFailed"), ex.Message),
						Occured = DateTime.Now
					});
					throw new Exception(String.Format(LocExtension.GetString("FileConversionFailed"), ex.Message));
				}
				// exitCode holds the result of the last conversion string that ran; earlier ones
				// are not checked again here.
				if (!_isLive && exitCode != 0 && !ForcedAbort) {
					throw new Exception(LocExtension.GetString("ConversionErrorOccured"));
				} else {
					// This cleanup runs only when no exception is thrown, including in live mode
					// and after a forced abort.
					if (File.Exists(TempFileName + "_pal.png")) {
						try {
							File.Delete(TempFileName + "_pal.png");
						} catch { }
					}
				}
				// Reset only on this normal path; an exception or early return leaves ForcedAbort
				// as it was.
				ForcedAbort = false;
			}
		}
		/// <summary>
		/// Writes a concat list next to the assembly with one "file" line per input, runs ffmpeg's
		/// concat demuxer with stream copy into originalFilePath, and deletes the list. The input
		/// files are deleted only when ffmpeg exited with code 0; a nonzero exit or a start failure
		/// throws MergingFLVFilesFailed.
		/// </summary>
		public void MergeFiles(List<String> files, string originalFilePath) {
			var ffmpegLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var tempFilePath = Path.Combine(ffmpegLocation, "tempFile.txt");
			var sw = new StreamWriter(tempFilePath);

			// FFmpeg needs files to process in reverse order!!! Don't know why :(
			for (var i = files.Count - 1; i >= 0; i--) {
				var file = files[i];
				var fileLine = "file ";
				// Inside single quotes a quote cannot be escaped, so each ' becomes '\'' (close,
				// escaped quote, reopen): it's.flv is written as 'it'\''s.flv'.
				fileLine += "'" + file.Replace("'", "'\\''") + "'";
				sw.WriteLine(fileLine);
			}
			sw.Close();

			var path = Path.Combine(ffmpegLocation, FfmpegExecutable);
			// The template's -safe 0 lets the list contain absolute paths.
			var ffmpegAgruments = string.Format(FfmpegMergeTemplate, EscapeArgument(tempFilePath), EscapeArgument(originalFilePath));

			var psi = new ProcessStartInfo(path, ffmpegAgruments) {
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				WorkingDirectory = ffmpegLocation,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			};
			var ffmpeg = new Process { StartInfo = psi };
			var merged = false;
			try {
				ffmpeg.Start();
				// Both streams are read asynchronously with no handlers attached, which keeps
				// ffmpeg from blocking on a full pipe while WaitForExit waits.
				ffmpeg.BeginOutputReadLine();
				ffmpeg.BeginErrorReadLine();
				ffmpeg.WaitForExit();
				merged = ffmpeg.ExitCode == 0;
			} catch (Exception ex) {
				ffmpeg.Kill();
				throw new TelmeLinException(LocExtension.GetString("MergingFLVFilesFailed"), ex);
			} finally {
				if (File.Exists(tempFilePath))
					File.Delete(tempFilePath);
				// The source files are deleted only when the merge worked.
				foreach (var file in files) {
					if (merged && File.Exists(file)) {
						File.Delete(file);

					}
				}
			}
			if (!merged)
				throw new TelmeLinException(LocExtension.GetString("MergingFLVFilesFailed"));
		}

		/// <summary>
		/// Combines one or two sources into one output through ffmpeg. It always makes a fresh
		/// TempFileName and deletes it on any nonzero exit. It catches its own errors, so the only
		/// exception it throws is the generic ConversionErrorOccured, and none is thrown when
		/// ForcedAbort is set.
		/// </summary>
		public void ConvertMergeDownloadedFile(string[] conversionStrings, string srcFileName1, string srcFileName2, string targetFileName) {
			var exitCode = 1;
			var directory = Path.GetDirectoryName(targetFileName);
			var command = string.Empty;
			var outputResult = new StringBuilder();
			try {
				var ffmpegLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				TempFileName = Path.Combine(directory, Guid.NewGuid() + Path.GetExtension(targetFileName));
				if (conversionStrings == null)
					conversionStrings = new[] { FfmpegMergeStreamsTemplate };

				foreach (var conversionString in conversionStrings) {
					if (string.IsNullOrEmpty(conversionString))
						return;
					// Order matters: every {1} is renamed to {2} before the new "{1}" input is
					// inserted, so the default template becomes -y  -i "a" -i "b"  -c:v copy -c:a
					// copy -strict experimental "temp".
					if (srcFileName2 != null)
						command = string.Format(conversionString.Replace("{1}", "{2}").Replace("-i \"{0}\"",
						 " -i \"{0}\" -i \"{1}\" "), EscapeArgument(srcFileName1), EscapeArgument(srcFileName2), EscapeArgument(TempFileName));
					else
						command = string.Format(conversionString, EscapeArgument(srcFileName1), EscapeArgument(TempFileName));
					var path = Path.Combine(ffmpegLocation, FfmpegExecutable);
					// Check if file exists first
					if (!File.Exists(path)) {
						path = FfmpegExecutable;
					}
					if (File.Exists(path) || path == FfmpegExecutable) {
						var psi = new ProcessStartInfo(path, command) {
							UseShellExecute = false,
							CreateNoWindow = true,
							WindowStyle = ProcessWindowStyle.Hidden,
							RedirectStandardError = true,
							RedirectStandardOutput = true,
							WorkingDirectory = ffmpegLocation
						};
						using (_shellProcess = Process.Start(psi)) {
							var lastLinePassed = false;
							var duration = TimeSpan.Zero;
							var reader = _shellProcess.StandardError;
							do {
								var strLine = reader.ReadLine();
								strLine = strLine.TrimStart();

								if (strLine.StartsWith("Input #0")) {
									lastLinePassed = true;
								}
								if (strLine.StartsWith("Duration: ") && lastLinePassed) {
									var duration1 = StringHelper.JustAfter(strLine, "Duration: ", ",");
									if (duration1 != null) {
										duration = TimeSpan.Parse(duration1);
									}
									lastLinePassed = false;
								}
								// Unlike ConvertDownloadedFile, the time is read up to the next
								// space, so fractions count. Progress is time ticks over a
								// hundredth of the duration: 30 s into 120 s gives 25. A time past
								// the duration gives more than 100.
								if (strLine.StartsWith("frame=") && duration != TimeSpan.Zero) {
									var currentTime = StringHelper.JustAfter(strLine, "time=", " ");
									if (currentTime != null) {
										TimeSpan curTime;
										if (TimeSpan.TryParse(currentTime, out curTime)) {
											var progress = (int)(curTime.Ticks / (duration.Ticks/100));
											if (ProgressChanged != null) {
												ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
											}
										}
									}
								}
								outputResult.AppendLine(strLine);
							} while (!reader.EndOfStream);
							_shellProcess.WaitForExit();
							exitCode = _shellProcess.ExitCode;
							// If conversion was unsuccessfull, we should stop program
							if (exitCode != 0) {
								// Remove created not used temporary file. 
								try { File.Delete(TempFileName); } catch (Exception ex) { Debug.WriteLine(ex.Message); }
							} else {
								// FFMPEG transcode process finished successfully.
								if (File.Exists(targetFileName)) {
									try {
										// Delete result file if it exists, becuase we cannot rename file to existing file name.
										File.Delete(targetFileName);
									} catch { }
								}
								File.Move(TempFileName, targetFileName);
							}
						}
					} else {
						LogManager.Instance.Add(new LogItem {
							Type = LogItemType.Error,
							Description = LocExtension.GetString("FFMpegNotFound"),
							Occured = DateTime.Now
						});
					}
				}
			} catch (Exception ex) {
				LogManager.Instance.Add(new LogItem {
					Type = LogItemType.Error,
					Exception = ex,
					Description = String.Format(LocExtension.GetString("FileConversionFailed"), ex.Message),
					Occured = DateTime.Now
				});
				// Any exception, including TimeSpan.Parse on an odd Duration value, ends as the
				// generic error below unless ForcedAbort is set.
				exitCode = 1;
			}
			if (exitCode != 0 && !ForcedAbort) {
				throw new Exception(LocExtension.GetString("ConversionErrorOccured"));
			}
			ForcedAbort = false;
		}
		/// <summary>
		/// Returns the duration from FFmpegUtility, or 0 when reading the information throws.
		/// </summary>
		public double CalculateVideoLength(string fileName) {
			try {
				var util = new FFmpegUtility();
				var info = util.GetVideoInfo(fileName);
				return info.VideoDuration;
			} catch {
				return 0;
			}
		}

		/// <summary>
		/// Unlike CalculateVideoLength, exceptions from FFmpegUtility propagate to the caller.
		/// </summary>
		public Size CalculateVideoDimensions(string fileName) {
			var util = new FFmpegUtility();
			var info = util.GetVideoInfo(fileName);
			return info.Dimensions;
		}

		/// <summary>
		/// Thumbnails are written under the application's LocalAppData setting; null, not an empty
		/// array, signals that none were produced.
		/// </summary>
		public string[] CreateThumbnails(string videoFileName, Size thumbnailSize, out VideoStreamInfo info) {
			var util = new FFmpegUtility();
			var thumbnails = util.GetThumbnails(videoFileName, ApplicationSettings.LocalAppData, thumbnailSize, out info);
			if (thumbnails?.Length > 0)
				return thumbnails;
			return null;
		}

		/// <summary>
		/// Returns the last thumbnail produced, or null when there are none.
		/// </summary>
		public string CreateThumbnail(string videoFileName, Size thumbnailSize) {
			VideoStreamInfo info;
			var util = new FFmpegUtility();
			var thumbnails = util.GetThumbnails(videoFileName, ApplicationSettings.LocalAppData, thumbnailSize, out info);
			if (thumbnails?.Length > 0)
				return thumbnails[thumbnails.Length - 1];
			return null;
		}
		/// <summary>
		/// True while the process with this id is running; GetProcessById throws ArgumentException
		/// when no such process exists.
		/// </summary>
		private bool ProcessExists(int pid) {
			var process = Process.GetProcessById(pid);
			if (process == null)
				return false;
			return !process.HasExited;
		}
		/// <summary>
		/// Runs the Windows taskkill tool with /F and /T to force-end the process and its child
		/// tree, waits for it, and ignores a failure to start it.
		/// </summary>
		private void KillProcessGracefully(int pid) {
			var taskKillProcessPath = @"taskkill";
			var taskKillProcessArguments = @"/T /F /PID " + pid;


			var psiTaskKill = new ProcessStartInfo(taskKillProcessPath, taskKillProcessArguments) {
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			};

			var taskKillProcess = new Process { StartInfo = psiTaskKill };

			try {
				var result = taskKillProcess.Start();
				taskKillProcess.WaitForExit();
				taskKillProcess = null;
			} catch (Exception) {
			}


		}
		/// <summary>
		/// Reports Aborting, asks the running tool to stop with Ctrl+C through its console, waits
		/// for it to exit, then reports Aborted. Any exception on the way is swallowed, and Aborted
		/// is reported even when no process was running.
		/// </summary>
		public void AbortConversion(string targetFile = "",bool isLive = false) {
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(int.MinValue, VD.Core.Enums.TaskStatus.Aborting));
			if (_shellProcess != null) {
				// Stored before signalling, so the exit-code check in ConvertDownloadedFile, which
				// runs after the process ends, already sees the live flag.
				_isLive = isLive;
				try {
					var pid = _shellProcess.Id;
					// A process can be attached to only one console, so any current console is
					// released before attaching to the child's.
					FreeConsole();
					if (AttachConsole((uint)pid)) {
						// Don't want to close us
						SetConsoleCtrlHandler(null, true);
						// Process group 0 sends the event to every process on the attached
						// console; the null handler set just before keeps this process from
						// reacting to it.
						GenerateConsoleCtrlEvent(CtrlTypes.CtrlCEvent, 0);
						Thread.Sleep(2000);
						FreeConsole();
						// Turn off our handler
						SetConsoleCtrlHandler(null, false);
					}
					_shellProcess.WaitForExit();
				}catch {}
			}
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(int.MinValue, VD.Core.Enums.TaskStatus.Aborted));
		}

		public void Dispose() {
		}

        /// <summary>
        /// A call with no arguments binds to this overload rather than to the one with optional
        /// extension and basePath.
        /// </summary>
        public string GetTempFileName()
        {
            return this.TempFileName;
        }


        /// <summary>
        /// Fixed to an mp4 container with stream copy and no shortest-cut.
        /// </summary>
        public void MergeVideoAndAudio(string videoFile, string audioFile, string targetFile) {
            this.MergeAudioAndVideo(videoFile, audioFile, targetFile, "mp4", false);
        }

        public void MergeVideoAndAudioAndSubtitle(string videoFile, string audioFile, string subtitleFile, string targetFile, string subtitleCode) {
            MergeAudioAndVideoAndSubtitle(videoFile, audioFile, subtitleFile, targetFile, subtitleCode, "mp4");
        }

        public void ConvertFile(string sourceFile, string targetFile, VideoConversionProfile conversionProfile) {
            ConvertDownloadedFile(ConversionOptions.GetConversionString(conversionProfile), sourceFile, targetFile);
        }

        public void ConvertFile(string[] conversionStrings, string sourceFile, string targetFile) {
            this.ConvertDownloadedFile(conversionStrings, sourceFile, targetFile);
        }

        /// <summary>
        /// Truncates CalculateVideoLength's value to an int; 0 when the information couldn't be
        /// read.
        /// </summary>
        int IVideoConverter.GetVideoLength(string videoFile) {
            return (int)this.CalculateVideoLength(videoFile);
        }

        /// <summary>
        /// Starts one thread per chunk URL, each running rtmpdump into its own file, waits for all
        /// of them, and merges the files into targetFile. Only the last error stored by a thread is
        /// rethrown as RTMPDownloadFailed, and no merge is attempted then.
        /// </summary>
        public void DumpRTMPStream(string targetFile, RTMPResourceLocation rtmpLocation, DownloadTask downloadTask) {
            var threads = new List<Thread>();
            List<String> files = new List<String>();
            Exception chunkError = null;

            // Chunks run from last to first and each URL is removed as it starts, so ChunksUrl
            // ends empty and files holds the chunks in descending index order; MergeFiles writes
            // its list backwards, which restores index order.
            for (int i = rtmpLocation.ChunksUrl.Count - 1; i >= 0; i--) {
                var chunkUrl = rtmpLocation.ChunksUrl[i];
                var file = targetFile.Replace(".flv", i.ToString() + ".flv");
                rtmpLocation.URL = chunkUrl;
                // chunkUrl and file are declared inside the loop, so each lambda captures its own
                // values; index 2 of video.flv writes video2.flv.
                var t = new Thread(() => {
                    try {
                        DownloadInChunks(file, rtmpLocation, chunkUrl, downloadTask);
                    } catch (Exception ex) {
                        chunkError = ex;
                    }
                });
                t.Start();
                threads.Add(t);
                files.Add(file);
                rtmpLocation.ChunksUrl.RemoveAt(i);

            }
            foreach (var thread in threads) {
                if (thread.IsAlive)
                    thread.Join();
            }
            if (chunkError != null)
                throw new TelmeLinException(LocExtension.GetString("RTMPDownloadFailed"), chunkError);
            this.MergeFiles(files, targetFile);
        }
        /// <summary>
        /// Prefers the M3U8 URL when one is set, else the location's own URL. The header template
        /// is chosen only when both user agent and header string are non-empty, the same test
        /// ConvertDownloadedFile uses for its four-argument Format call. isLive can only turn
        /// _isLive on here.
        /// </summary>
        public void DumpF4MStream(string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask, bool isLive = false, string user_Agent = null, string header_String = null) {
            this._isLive = isLive || this._isLive;
            var url = f4mLocation.M3U8Location != null && !string.IsNullOrEmpty(f4mLocation.M3U8Location.URL) ? f4mLocation.M3U8Location.URL : f4mLocation.URL;
            var ffmpegM3uCommand = string.IsNullOrEmpty(user_Agent) || string.IsNullOrEmpty(header_String) ?
                 FfmpegM3U8Command : FfmpegM3U8CommandWithHeader;
            ConvertDownloadedFile(new[] { ffmpegM3uCommand }, url, targetFile, downloadTask, true, user_Agent, header_String);
        }

        /// <summary>
        /// Reads M3U8Location.URL directly, without the fallback to the location's own URL that
        /// DumpF4MStream has.
        /// </summary>
        public void DumpF4MAdobeStream(string targetFile, F4MResourceLocation f4mLocation, DownloadTask downloadTask) {
            ConvertDownloadedFile(new[] { FfmpegM3U8Command }, f4mLocation.M3U8Location.URL, targetFile, downloadTask, true);
        }

        /// <summary>
        /// Runs rtmpdump for one chunk and tracks its progress in a new Segment added to the task.
        /// Abort states stop the tool without an error. Any other failure marks the segment
        /// RetryPending and throws RTMPDownloadFailed.
        /// </summary>
        private void DownloadInChunks(string targetFile, RTMPResourceLocation rtmpLocation, string url, DownloadTask task) {
            var movieUrl = url;

            task.UpdateProcessState(VD.Core.Enums.TaskStatus.Downloading);

            var rtmpDumpPath =System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), RtmpdumpFile);

            // When rtmpdump is not next to the assembly, the method returns without downloading or
            // reporting anything.
            if (System.IO.File.Exists(rtmpDumpPath))
            {

                // Each bracket marker is replaced by its option or by nothing when the value is
                // missing; the protocol is passed to -l as its enum number and omitted for plain
                // RTMP.
                var commandArguments = string.Format(RtmpdumpCommandTemplate, EscapeArgument(movieUrl), EscapeArgument(targetFile))
                    .Replace("[PAGELOCATION]", rtmpLocation.PageLocation != null && !string.IsNullOrEmpty(rtmpLocation.PageLocation.URL)
                                                                        ? string.Format(RtmpdumpCommandPagelocationTemplate, EscapeArgument(rtmpLocation.PageLocation.ToString()))
                                                                        : string.Empty)
                    .Replace("[PLAYERLOCATION]", rtmpLocation.PlayerLocation != null && !string.IsNullOrEmpty(rtmpLocation.PlayerLocation.URL)
                                                                        ? string.Format(RtmpdumpCommandPlayerlocationTemplate, EscapeArgument(rtmpLocation.PlayerLocation.ToString()))
                                                                        : string.Empty)
                    .Replace("[APPNAME]", !string.IsNullOrEmpty(rtmpLocation.RtmpApplicationName)
                                                                        ? string.Format(RtmpdumpCommandAppnameTemplate, EscapeArgument(rtmpLocation.RtmpApplicationName))
                                                                        : string.Empty)
                    .Replace("[FLASHVERSION]", !string.IsNullOrEmpty(rtmpLocation.FlashVersion)
                                                                        ? string.Format(RtmpdumpCommandFlashversionTemplate, EscapeArgument(rtmpLocation.FlashVersion))
                                                                        : string.Empty)
                    .Replace("[PLAYPATH]", !string.IsNullOrEmpty(rtmpLocation.RtmpPlayPath)
                                                                        ? string.Format(RtmpdumpCommandPlaypathTemplate, EscapeArgument(rtmpLocation.RtmpPlayPath))
                                                                        : string.Empty)
                    .Replace("[HOSTNAME]", !string.IsNullOrEmpty(rtmpLocation.RtmpHostName)
                                                                        ? string.Format(RtmpdumpCommandHostnameTemplate, EscapeArgument(rtmpLocation.RtmpHostName))
                                                                        : string.Empty)
                    .Replace("[PROTOCOL]", rtmpLocation.RtmpProtocol != RTMPProtocol.RTMP
                                                                        ? string.Format(RtmpdumpCommandProtocolTemplate, (int)rtmpLocation.RtmpProtocol)
                                                                        : string.Empty);


                var psi = new ProcessStartInfo(rtmpDumpPath, commandArguments) {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                var rtmpDump = new Process { StartInfo = psi };

                // The segment's start position is used as the downloaded count and its end
                // position as the estimated total size.
                var progressSegment = new Segment();

                task.Segments.Add(progressSegment);
                try {
                    rtmpDump.Start();

                    progressSegment.State = SegmentState.Trying;

                    var reader = rtmpDump.StandardError;
                    decimal completness = new decimal();
                    do {
                        // Checked once per stderr line; after Kill the stream ends and the loop
                        // finishes.
                        if (task.Status == VD.Core.Enums.TaskStatus.Aborting) {
                            rtmpDump.Kill();
                        }
                        var strLine = reader.ReadLine();

                        var m = Regex.Match(strLine, RtmpdumpProgressRegex, RegexOptions.IgnoreCase);
                        if (m.Success) {
                            completness = decimal.Parse(m.Groups["completness"].Value,
                                                     CultureInfo.InvariantCulture.NumberFormat);
                            decimal downloadedBytes = decimal.Parse(m.Groups["downloadedBytes"].Value,
                                                                    CultureInfo.InvariantCulture.NumberFormat);

                            // The first number is taken as kilobytes, and the total is estimated
                            // as bytes × 100 / percent: 512 at 25% gives 524288 bytes done and an
                            // EndPosition of 2097152.
                            long downloadedBytes1 = (long)(downloadedBytes * 1024);
                            if (completness > decimal.Zero)
                                progressSegment.EndPosition = (long)((decimal)(downloadedBytes1 * 100) / completness);
                            progressSegment.SetStartPosition(downloadedBytes1);
                            task.UpdateProcessState(VD.Core.Enums.TaskStatus.Downloading);

                        }
                    } while (!reader.EndOfStream);

                    // A nonzero exit counts as failure only when the task is not aborting or
                    // aborted and the last reported completeness is under 98%, so a run that
                    // stopped near the end is accepted.
                    rtmpDump.WaitForExit();

                    // Catch the error
                    if (rtmpDump.ExitCode != 0 && task.Status != VD.Core.Enums.TaskStatus.Aborting && task.Status != VD.Core.Enums.TaskStatus.Aborted && completness < 98) {
                        throw new TelmeLinException(LocExtension.GetString("RTMPDownloadFailed"));
                    }
                } catch (Exception ex) {
                    // During an abort the error is swallowed after killing the tool; otherwise the
                    // error recorded here reaches DumpRTMPStream, whose thread stores it in
                    // chunkError.
                    if (task.Status == VD.Core.Enums.TaskStatus.Aborting || task.Status == VD.Core.Enums.TaskStatus.Aborted) {
                        try {
                            rtmpDump.Kill();
                        } catch { }
                    } else {
                        progressSegment.LastError = ex;
                        progressSegment.State = SegmentState.RetryPending;
                        throw new TelmeLinException(LocExtension.GetString("RTMPDownloadFailed"), ex);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the file existed and this first call deleted it. After an
        /// IOException it schedules another attempt 3 s later on a task and returns false at once,
        /// so the caller never sees the retried result. Other exceptions also return false.
        /// </summary>
        public bool SafeDeleteFile(string path, int attempt = 0) {
            try {
                if (!File.Exists(path)) return false;

                File.Delete(path);
                return true;
            } catch (IOException) {
                // 3 seconds delay so anti-viruses can do their work
                if (attempt < MaxFileDeleteRetries) {
                    System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(3)).ContinueWith(_ => {
                        return SafeDeleteFile(path, ++attempt);
                    });
                }
            } catch { }
            return false;
        }
        /// <summary>
        /// Only builds a path; no file is created, though the application temp folder is created
        /// when basePath is null and the folder is missing.
        /// </summary>
        public string GetTempFileName(string extension = null, string basePath = null) {
            var folderPath = basePath ?? GetApplicationTempFolderPath();
            var fileName = CreateFileName(extension);
            var tempFilePath = System.IO.Path.Combine(folderPath, fileName);
            return tempFilePath;
        }
        public string GetApplicationTempFolderPath() {
            var settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var tempFolder = System.IO.Path.Combine(settingsFolder, "TelmeLin", "Temp");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }
        /// <summary>
        /// The GUID's 32 hex digits without hyphens plus the extension: "mp4" gives a name ending
        /// in .mp4, while a null or whitespace-only extension gives .tmp.
        /// </summary>
        protected string CreateFileName(string extension) {
            var fileName = Guid.NewGuid().ToString().Replace("-", string.Empty);

            return string.IsNullOrWhiteSpace(extension) ? fileName + ".tmp"
                : fileName + "." + extension;
        }
        // Makes a value safe to place inside a double-quoted command line argument
        private static string EscapeArgument(string value) {
            if (string.IsNullOrEmpty(value))
                return value;
            // Follows Windows command-line parsing: backslashes before a quote are doubled and the
            // quote gets its own backslash, so a\"b becomes a\\\"b. Trailing backslashes are
            // doubled so they don't escape the closing quote the template adds: C:\dir\ becomes
            // C:\dir\\.
            var escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }
        // Escapes a value for a command line argument that is embedded in a string.Format template
        private static string EscapeFormatArgument(string value) {
            var escaped = EscapeArgument(value);
            if (string.IsNullOrEmpty(escaped))
                return escaped;
            // Braces are doubled because the result is concatenated into a template later passed
            // to string.Format: clip{1}.m4a becomes clip{{1}}.m4a and formats back to clip{1}.m4a.
            return escaped.Replace("{", "{{").Replace("}", "}}");
        }
    }
}
