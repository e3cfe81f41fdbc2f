/*
 * Runs ffmpeg.exe from the executing assembly's folder as a hidden child process, with that folder
 * as the working directory. Each method drains ffmpeg's stderr line by line before waiting for
 * exit. Thumbnail methods write numbered JPEG frames under a fresh GUID prefix and then collect
 * them with Directory.GetFiles. ParseFFmpegOutput turns stderr lines into a VideoStreamInfo,
 * carrying the overall bitrate across lines in a ref variable so an audio line can derive the
 * video bitrate. Other methods measure peak volume and cut a section from a URL by stream copy.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using VD.Core;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;

namespace PelsaRex.Instrumentation {
    public class FFmpegUtility : IFFmpegUtility
    {
        #region Private Constants

        private const string FfmpegExecutable = "ffmpeg.exe";
    
        /// <summary>
        /// -r 0.2 keeps one frame every 5 seconds of the first minute, so at most 12 frames,
        /// numbered with three digits (%03d). That matches the "???" pattern GetThumbnails searches
        /// for.
        /// </summary>
        private const string FfmpegThumbnailsCommandTemplate = "-y -i \"{0}\" -r 0.2 -s {1}x{2} -pix_fmt rgb24 -loop 1 -ss 00:00:00 -t 00:01:00 -f image2 \"{3}\\{4}%03d.jpg\"";
        /// <summary>
        /// One frame per second over the whole input; the Local variant below stops after 30
        /// seconds.
        /// </summary>
        private const string FfmpegThumbnailsEverySecond = "-y -i \"{0}\" -s {1}x{2} -pix_fmt rgb24 -loop 1 -ss 00:00:00 -vf fps=1 -f image2 \"{3}\\{4}%03d.jpg\"";
        private const string FfmpegThumbnailsEverySecondLocal = "-y -i \"{0}\" -s {1}x{2} -pix_fmt rgb24 -loop 1 -ss 00:00:00 -t 00:00:30 -vf fps=1 -f image2 \"{3}\\{4}%03d.jpg\"";
        
        public Delegate _loggerDelegate = null;

        #endregion

        #region public Methods

        /// <summary>
        /// Returns the thumbnail paths, or an empty array on a nonzero exit. videoInfo is filled
        /// from stderr either way. Start or read errors are wrapped in TelmeLinException.
        /// </summary>
        public string[] GetThumbnails(string videoFileName, string targetPath, Size thumbnailSize, out VideoStreamInfo videoInfo)
        {
            // The GUID prefix separates this run's frames from other files in the same folder, so
            // the later GetFiles pattern picks up only this run's output.
            var identifier = Guid.NewGuid().ToString();

            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A null targetPath means LocalAppData, both here and in the GetFiles search below, so
            // the two always look at the same folder.
            string arguments = string.Format(FfmpegThumbnailsCommandTemplate, videoFileName, thumbnailSize.Width,
                                    thumbnailSize.Height, targetPath ?? ApplicationSettings.LocalAppData, identifier);
            string programPath = Path.Combine(assemblyFolder, FfmpegExecutable);

            videoInfo = new VideoStreamInfo();

            var si = new ProcessStartInfo(programPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = assemblyFolder,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var proc = new Process { StartInfo = si };

            try
            {
                proc.Start();
                // Draining stderr before WaitForExit keeps ffmpeg from stalling on a full stderr
                // pipe. Each line is parsed as it arrives, so videoInfo is filled while the frames
                // are written.
                var standardError = proc.StandardError;
                var fulloutV = 0;
                do
                {
                    var line = standardError.ReadLine();
                    ParseFFmpegOutput(line, ref fulloutV, ref videoInfo);
                } while (!standardError.EndOfStream);
                proc.WaitForExit();

                var exitCode = proc.ExitCode;
                if (exitCode == 0)
                {
                    return Directory.GetFiles(targetPath ?? ApplicationSettings.LocalAppData, $"{identifier}???.jpg");
                }
            }
            catch (Exception ex)
            {
                throw new TelmeLinException(LocExtension.GetString("ThumbnailCreationException"), ex);
            }

            return new string[0];
        }

        /// <summary>
        /// Same flow as GetThumbnails, but always in LocalAppData and at one frame per second;
        /// isLocal limits the run to the first 30 seconds.
        /// </summary>
        public string[] GetThumbnailBitmaps(string videoFileName, Size thumbnailSize, out VideoStreamInfo videoInfo, out string tempFilesPattern, bool isLocal = false) {
            string arg_template = (isLocal ? FfmpegThumbnailsEverySecondLocal : FfmpegThumbnailsEverySecond);

            var identifier = Guid.NewGuid().ToString();
            // The pattern is returned so the caller can find the same "<guid>NNN.jpg" frames again
            // after this call.
            tempFilesPattern = $"{identifier}*.jpg";

            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string arguments = string.Format(arg_template, videoFileName, thumbnailSize.Width,
                                    thumbnailSize.Height, ApplicationSettings.LocalAppData, identifier);
            string programPath = Path.Combine(assemblyFolder, FfmpegExecutable);

            videoInfo = new VideoStreamInfo();

            var si = new ProcessStartInfo(programPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = assemblyFolder,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var proc = new Process { StartInfo = si };

            try
            {
                proc.Start();
                var standardError = proc.StandardError;
                var fulloutV = 0;
                do
                {
                    var line = standardError.ReadLine();
                    ParseFFmpegOutput(line, ref fulloutV, ref videoInfo);
                } while (!standardError.EndOfStream);

                proc.WaitForExit();

                var exitCode = proc.ExitCode;

                if (exitCode == 0)
                {
                    return Directory.GetFiles(ApplicationSettings.LocalAppData, tempFilesPattern);
                }
            }
            catch (Exception ex)
            {
                throw new TelmeLinException(LocExtension.GetString("ThumbnailCreationException"), ex);
            }
            return new string[0];
        }

        /// <summary>
        /// Runs ffmpeg's volumedetect filter with output discarded to the null muxer, and keeps the
        /// value of the last "max_volume:" line seen. If no such line appears or anything throws, 0
        /// is returned.
        /// </summary>
        public double GetVideoMaxVolume(string filePath)
        {
            var maxV = 0D;

            string arg_template = "-i \"{0}\" -af \"volumedetect\" -f null /dev/null";
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string arguments = string.Format(arg_template, filePath);
            string programPath = Path.Combine(assemblyFolder, FfmpegExecutable);
         
            var si = new ProcessStartInfo(programPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = assemblyFolder,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var proc = new Process { StartInfo = si };

            try
            {
                proc.Start();
                var standardError = proc.StandardError;
                do
                {
                    var line = standardError.ReadLine().ToLower();

                    var l = line.ToLower();
                    if (!l.Contains("max_volume: "))
                        continue;

                    var vvalue = StringHelper.JustAfter(l, "max_volume: ", "db");
                    // The value is parsed with the invariant culture first. If that fails, '.' is
                    // replaced by ',' and the value is parsed with the current culture.
                    if (double.TryParse(vvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out var dvalue) || double.TryParse(vvalue.Replace(".", ","), out dvalue))
                        maxV = dvalue;

                } while (!standardError.EndOfStream);

                proc.WaitForExit();
            }
            catch {}

            // The magnitude is returned, so a reported -3.5 dB becomes 3.5.
            return maxV >= 0 ? maxV : -maxV;
        }

        /// <summary>
        /// ffmpeg is given only an input, so it reports the input's streams on stderr and writes no
        /// output. The exit code is not checked and any exception is swallowed, so the result may
        /// be only partly filled.
        /// </summary>
        public VideoStreamInfo GetVideoInfo(string filePath)
        {
            var result = new VideoStreamInfo();

            string arg_template = "-i \"{0}\"";
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string arguments = string.Format(arg_template, filePath);
            string programPath = Path.Combine(assemblyFolder, FfmpegExecutable);

            var si = new ProcessStartInfo(programPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = assemblyFolder,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var proc = new Process { StartInfo = si };
            try
            {
                int value = 0;

                proc.Start();
                var standardError = proc.StandardError;
                do
                {
                    var line = standardError.ReadLine().ToLower();

                    ParseFFmpegOutput(line, ref value, ref result);


                } while (!standardError.EndOfStream);
                proc.WaitForExit();
            }
            catch {}
            return result;
        }


        /// <summary>
        /// Matches markers on the lower-cased line. fullBitrate is shared across calls so a later
        /// audio line can subtract from the overall bitrate seen on an earlier line.
        /// </summary>
        private void ParseFFmpegOutput(string inputData, ref int fullBitrate, ref VideoStreamInfo videoInfo)
        {
            var splitParameters = inputData.ToLower();

            if (splitParameters.Contains("duration: "))
            {
                // For "duration: 00:01:23.45," the text is parsed as a TimeSpan and truncated to
                // 83 seconds.
                string time = StringHelper.JustAfter(splitParameters, "duration: ", ",");
                TimeSpan ts;
                if (TimeSpan.TryParse(time, out ts))
                    videoInfo.VideoDuration = (long)ts.TotalSeconds;
            }

            if (splitParameters.Contains("bitrate: "))
            {
                // int.TryParse sets fullBitrate to 0 when the text after "bitrate: " is not an
                // integer, which also disables the video bitrate derivation below.
                string bitrate = StringHelper.JustAfter(splitParameters, "bitrate: ", " ");
                int.TryParse(bitrate, out fullBitrate);
            }

            if (splitParameters.Contains("video: "))
            {
                var videoPart = StringHelper.JustAfter(splitParameters, "video: ");
                // Requires a space before and a space or comma after dimensions of 1 to 4 digits
                // each; e.g. " 1280x720," gives 1280 by 720.
                Regex sizeRegex = new Regex(@" (?<width>[0-9]{1,4})x(?<height>[0-9]{1,4})[ ,]");
                var sizeMatch = sizeRegex.Match(videoPart);
                if (sizeMatch.Success)
                {
                    videoInfo.Dimensions = new Size(int.Parse(sizeMatch.Groups["width"].Value),
                                                    int.Parse(sizeMatch.Groups["height"].Value));
                }
            }

            if (splitParameters.Contains("audio: "))
            {
                var audioPart = StringHelper.JustAfter(splitParameters, "audio: ");
                Regex bitrateRegex = new Regex(@"(?<bitrate>[0-9]{1,}) kb/s");

                var bitrateMatch = bitrateRegex.Match(audioPart);
                if (bitrateMatch.Success)
                {
                    videoInfo.AudioBitrate = int.Parse(bitrateMatch.Groups["bitrate"].Value);

                    // With an overall bitrate of 1500 and an audio bitrate of 128, VideoBitrate
                    // becomes 1372. This is derived only if the bitrate line was parsed before
                    // this audio line.
                    if (videoInfo.AudioBitrate > 0 && fullBitrate > videoInfo.AudioBitrate)
                        videoInfo.VideoBitrate = fullBitrate - videoInfo.AudioBitrate;
                }

                Regex sRateRegex = new Regex(@"(?<samplerate>[0-9]{1,}) hz");
                var sRateMatch = sRateRegex.Match(audioPart);
                if (sRateMatch.Success)
                {
                    videoInfo.AudioSamplingRate = int.Parse(sRateMatch.Groups["samplerate"].Value);
                }
            }
        }

        /// <summary>
        /// Cuts secondsOffset seconds starting at secondsStart by stream copy, without re-encoding,
        /// into LocalAppData. It returns the output path, or an empty string on a nonzero exit or
        /// any exception.
        /// </summary>
        public string RemoteCutFFMPEG(string url, uint secondsStart, uint secondsOffset)
        {
            string fileId = Guid.NewGuid().ToString() + ".mp4";
            // fileId already ends in ".mp4", so the file is named "<guid>.mp4.mp4".
            string resultPath = ApplicationSettings.LocalAppData + "\\" + fileId + ".mp4";

            // "hh" formats the hours part of the TimeSpan, e.g. 75 seconds gives "00:01:15".
            string start = TimeSpan.FromSeconds(secondsStart).ToString(@"hh\:mm\:ss");
            string offset = TimeSpan.FromSeconds(secondsOffset).ToString(@"hh\:mm\:ss");

            // Double quotes in the URL become %22, so the URL stays inside the single quoted -i
            // argument.
            string safeUrl = url?.Replace("\"", "%22");
            // -ss comes before -i, so the seek is applied to the input.
            string workArgs = " -ss " + start + " -i \"" + safeUrl + "\"" + " -t " + offset + " -vcodec copy" + " -acodec copy \"" + resultPath + "\"";

            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string programPath = Path.Combine(assemblyFolder, FfmpegExecutable);

            var si = new ProcessStartInfo(programPath, workArgs)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = assemblyFolder,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            var proc = new Process { StartInfo = si };

            try
            {
                proc.Start();
                var standardError = proc.StandardError;
                // stderr lines are read only to drain the pipe and are discarded.
                do
                {
                    var line = standardError.ReadLine();
                } while (!standardError.EndOfStream);

                proc.WaitForExit();

                var exitCode = proc.ExitCode;

                return (exitCode == 0 ? resultPath : string.Empty);
            }
            catch
            {
                return "";
            }
        }

        #endregion
    }
}
