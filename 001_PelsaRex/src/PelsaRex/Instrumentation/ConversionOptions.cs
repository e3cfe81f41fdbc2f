/*
 * Builds ffmpeg argument strings from a VideoConversionProfile. GetConversionString chooses a
 * route by TargetDevice and returns an array of commands that must run in array order, or null.
 * The general route asks small helpers for each option fragment (threads, video, audio, container,
 * deinterlace, motion estimation, volume, seek range) and puts them into the bracketed tokens of
 * one of three templates. The GIF route fills two palette templates instead. The returned strings
 * still hold the {0} input and {1} output placeholders in string.Format style, and may hold the
 * literal NORMALIZE_AUDIO token. The shared ApplicationSettings.Instance flag for hardware
 * acceleration sets both the -hwaccel option and the thread count.
 */
using System;
using VD.Core;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;

namespace PelsaRex.Instrumentation {
    public static class ConversionOptions
    {
        /// <summary>
        /// Audio fragment tokens. For libmp3lame at 196 kbit/s, 44100 Hz stereo it becomes "-acodec
        /// libmp3lame -b:a 196k  -ar 44100 -ac 2", because each helper's fragment starts with its
        /// own space.
        /// </summary>
        private const string CMD_AUDIO_SUBLINE = "-acodec [ACODEC][ABITRATE] [ASAMPLERATE] -ac [ACHANNELS]";
        /// <summary>
        /// First pass of a two-pass encode. It has no [AUDIO] or [VOL] token and passes -an, so
        /// those replacements change nothing here. Pass 2 uses the statistics ffmpeg writes during
        /// pass 1, so the pair must run in order.
        /// </summary>
        private const string CMD_LINE_MULTIPASS1 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] -an [FORMAT] [DEINTERLACE] [MOTIONESTIMATION] -pass 1 \"{1}\"";
        private const string CMD_LINE_MULTIPASS2 = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [DEINTERLACE] [MOTIONESTIMATION] -pass 2 \"{1}\"";
        /// <summary>
        /// Tokens may be replaced by empty fragments; the leftover spaces only separate arguments
        /// and add none.
        /// </summary>
        private const string CMD_LINE_SINGLEPASS = "[THREADS] -vsync 1 -y [SS] [TT] [HWACCEL] -i \"{0}\" [VIDEO] [AUDIO] [FORMAT] [VOL] [DEINTERLACE] [MOTIONESTIMATION] \"{1}\"";
        private const string CMD_VIDEO_SUBLINE = "-vcodec [VCODEC][SIZE][VBITRATE]";
        /// <summary>
        /// First GIF step: palettegen writes the palette to "&lt;output path&gt;_pal.png". [VIDEO]
        /// must be empty or end in a comma so the filter chain stays valid.
        /// </summary>
        private const string CMD_LINE0 = "-i \"{0}\" -vf [VIDEO]palettegen -y \"{1}_pal.png\"";
        /// <summary>
        /// Second GIF step: it reads the palette made by CMD_LINE0 as a second input, so it must
        /// run after that command.
        /// </summary>
        private const string CMD_LINE1 = "-i \"{0}\" -i \"{1}_pal.png\" -lavfi [VIDEO]paletteuse -y \"{1}\"";

        /// <summary>
        /// This token is put into the command as is, in place of a -vol option, and is not expanded
        /// in this class.
        /// </summary>
        public const string NORMALIZE_AUDIO = "[NORMALIZE_AUDIO]";

        /// <summary>
        /// PC profiles are converted with their own settings and Gif uses the palette pair. Every
        /// other device gets a fixed mp4 profile, and only when a trim start (InitTimeline) is set;
        /// otherwise the result is null, so callers must handle null.
        /// </summary>
        public static string[] GetConversionString(VideoConversionProfile vcp)
        {
            string[] result = null;
            switch (vcp.TargetDevice)
            {
                case VideoConversionProfile.TargetDevices.PC:
                    result = GetGeneralConversionString(vcp);
                    break;
                case VideoConversionProfile.TargetDevices.Video4K:
                    // Here the caller's profile is replaced by a fixed mp4 profile that targets
                    // PC. Because InitTimeline is set, GetVideoSettings yields "-vcodec copy
                    // -strict -2" for it, so its video codec and quality do not reach the video
                    // fragment.
                    if (!string.IsNullOrEmpty(vcp.InitTimeline))
                    {
                        VideoConversionProfile profile = new VideoConversionProfile
                        {
                            Name = ProfilesQuality.UHD,
                            Identity = "Video4K",
                            CreationDate = new DateTime(2014, 06, 06),
                            FileFormat = "mp4",
                            VideoCodec = "mpeg4",
                            AudioCodec = "libmp3lame",
                            TargetDevice = VideoConversionProfile.TargetDevices.PC,
                            AudioBitrate = 196,
                            PreferedQuality = 4000,
                            TryOriginal = true,
                            PreferedStreamType = VideoStreamTypes.Local,
                            UseMotionEstimation = false,
                            IsPredefinedFormat = true
                        };

                        // Only the trim start and length are carried over; all other settings of
                        // the caller's profile are ignored on this path.
                        profile.InitTimeline = vcp.InitTimeline;
                        profile.DurationTimeline = vcp.DurationTimeline;

                        result = GetGeneralConversionString(profile);
                    }
                    else
                        result = null;
                    break;

                case VideoConversionProfile.TargetDevices.Gif:
                    result = GetGifConversionString(vcp);
                    break;

                // Same trim-only rule as Video4K, with a different name, identity and quality
                // value.
                default:
                    if (!string.IsNullOrEmpty(vcp.InitTimeline))
                    {
                        VideoConversionProfile profile = new VideoConversionProfile
                        {
                            Name = LocExtension.GetString("FixedProfile_VideoFHD"),
                            Identity = "VideoFHD",
                            CreationDate = new DateTime(2014, 06, 06),
                            FileFormat = "mp4",
                            VideoCodec = "mpeg4",
                            AudioCodec = "libmp3lame",
                            TargetDevice = VideoConversionProfile.TargetDevices.PC,
                            AudioBitrate = 196,
                            PreferedQuality = 2000,
                            TryOriginal = true,
                            PreferedStreamType = VideoStreamTypes.Local,
                            UseMotionEstimation = false,
                            IsPredefinedFormat = true
                        };
                        profile.InitTimeline = vcp.InitTimeline;
                        profile.DurationTimeline = vcp.DurationTimeline;
                        result = GetGeneralConversionString(profile);
                    }
                    else
                        result = null;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Both commands get the same filter string, so the palette is computed from frames
        /// filtered the same way as the frames it is applied to.
        /// </summary>
        private static string[] GetGifConversionString(VideoConversionProfile profile)
        {
            var fileName = System.IO.Path.GetTempFileName();
            string[] result = new string[2];

            result[0] = CMD_LINE0.Replace("[VIDEO]", GetVideoSettingsGif(profile))
                                 .Replace("[TEMPFOLDER]", fileName);

            result[1] = CMD_LINE1.Replace("[VIDEO]", GetVideoSettingsGif(profile))
                                 .Replace("[TEMPFOLDER]", fileName);
            return result;
        }

        /// <summary>
        /// All option fragments are computed once and then shared by whichever template or
        /// templates are filled below.
        /// </summary>
        private static string[] GetGeneralConversionString(VideoConversionProfile profile)
        {
            string[] result;

            string threads = GetThreadsSettings(profile);
            string video = GetVideoSettings(profile);
            string audio = GetAudioSettings(profile);
            string format = GetFormat(profile.FileFormat);
            string deinterlace = GetDeinterlaceSettings(profile);
            string motionE = GetMotionEstimationSettings(profile);
            string volume = VolumeOption(profile);
            string hardwareAcceleration = ApplicationSettings.Instance.EnableHardwareAcceleration ? "-hwaccel auto" : string.Empty;
            // [SS] and [TT] come before -i in every template, so -ss and -t act as input options.
            // An empty InitTimeline or DurationTimeline adds no seek or limit.
            string ss = string.IsNullOrEmpty(profile.InitTimeline) ? string.Empty : $"-ss {profile.InitTimeline}";
            string t = string.IsNullOrEmpty(profile.DurationTimeline) ? string.Empty : $"-t {profile.DurationTimeline}";

            if (!profile.TwoPassEncoding)
            {
                string command;
                // Ogg output bypasses GetFormat and the audio fragment: "-f ogg" is forced and
                // [AUDIO] is emptied.
                if (profile.FileFormat != "ogg")
                {
                    command = CMD_LINE_SINGLEPASS.Replace("[THREADS]", threads)
                        .Replace("[VIDEO]", video)
                        .Replace("[AUDIO]", audio)
                        .Replace("[FORMAT]", format)
                        .Replace("[DEINTERLACE]", deinterlace)
                        .Replace("[MOTIONESTIMATION]", motionE)
                        .Replace("[VOL]", volume)
                        .Replace("[HWACCEL]", hardwareAcceleration)
                        .Replace("[SS]", ss)
                        .Replace("[TT]", t);
                }
                else
                {
                    // Single-pass ogg uses only GetVideoSize (a " -s WxH" resize, " -vn" or
                    // nothing) in place of the full video fragment, so no -vcodec or bitrate
                    // options are passed.
                    command = CMD_LINE_SINGLEPASS.Replace("[THREADS]", threads)
                        .Replace("[VIDEO]", GetVideoSize(profile))
                        .Replace("[AUDIO]", string.Empty)
                        .Replace("[FORMAT]", "-f ogg")
                        .Replace("[DEINTERLACE]", deinterlace)
                        .Replace("[MOTIONESTIMATION]", motionE)
                        .Replace("[VOL]", volume)
                        .Replace("[HWACCEL]", hardwareAcceleration)
                        .Replace("[SS]", ss)
                        .Replace("[TT]", t);
                }
                // One-element array: the caller runs a single command.
                result = new string[] { command };
            }
            else
            {
                string commandPass1;
                string commandPass2;
                if (profile.FileFormat != "ogg")
                {
                    commandPass1 = CMD_LINE_MULTIPASS1.Replace("[THREADS]", threads)
                        .Replace("[VIDEO]", video)
                        .Replace("[AUDIO]", audio)
                        .Replace("[FORMAT]", format)
                        .Replace("[DEINTERLACE]", deinterlace)
                        .Replace("[MOTIONESTIMATION]", motionE)
                        .Replace("[VOL]", volume)
                        .Replace("[HWACCEL]", hardwareAcceleration)
                        .Replace("[SS]", ss)
                        .Replace("[TT]", t);

                    commandPass2 = CMD_LINE_MULTIPASS2.Replace("[THREADS]", threads)
                        .Replace("[VIDEO]", video)
                        .Replace("[AUDIO]", audio)
                        .Replace("[FORMAT]", format)
                        .Replace("[DEINTERLACE]", deinterlace)
                        .Replace("[MOTIONESTIMATION]", motionE)
                        .Replace("[VOL]", volume)
                        .Replace("[HWACCEL]", hardwareAcceleration)
                        .Replace("[SS]", ss)
                        .Replace("[TT]", t);
                }
                else
                {
                    // Unlike the single-pass ogg branch, two-pass ogg keeps the full video
                    // fragment; only audio and format are overridden.
                    commandPass1 = CMD_LINE_MULTIPASS1.Replace("[THREADS]", threads)
                        .Replace("[VIDEO]", video)
                        .Replace("[AUDIO]", string.Empty)
                        .Replace("[FORMAT]", "-f ogg")
                        .Replace("[DEINTERLACE]", deinterlace)
                        .Replace("[MOTIONESTIMATION]", motionE)
                        .Replace("[VOL]", volume)
                        .Replace("[HWACCEL]", hardwareAcceleration)
                        .Replace("[SS]", ss)
                        .Replace("[TT]", t);

                    commandPass2 = CMD_LINE_MULTIPASS2.Replace("[THREADS]", threads)
                        .Replace("[VIDEO]", video)
                        .Replace("[AUDIO]", string.Empty)
                        .Replace("[FORMAT]", "-f ogg")
                        .Replace("[DEINTERLACE]", deinterlace)
                        .Replace("[MOTIONESTIMATION]", motionE)
                        .Replace("[VOL]", volume)
                        .Replace("[HWACCEL]", hardwareAcceleration)
                        .Replace("[SS]", ss)
                        .Replace("[TT]", t);
                }
                // Pass 1 is at index 0 and pass 2 at index 1; callers must run them in that order.
                result = new string[] { commandPass1, commandPass2 };
            }

            return result;
        }

        /// <summary>
        /// One thread for the msmpeg4v2 and wmv2 codecs or whenever hardware acceleration is on;
        /// otherwise two.
        /// </summary>
        private static string GetThreadsSettings(VideoConversionProfile profile)
        {
            return profile.VideoCodec == "msmpeg4v2" || profile.VideoCodec == "wmv2"
                    || ApplicationSettings.Instance.EnableHardwareAcceleration
                ? "-threads 1"
                : "-threads 2";
        }

        /// <summary>
        /// The first matching rule wins, in this order: audio-only identity, trim or height above
        /// 1080, non-predefined profile, SameQuality, "noVideo", then the full codec, size and
        /// bitrate fragment.
        /// </summary>
        private static string GetVideoSettings(VideoConversionProfile profile)
        {
            string result;
            // Identity must not be null because ToLower is called on it. Any identity containing
            // "audio" in any letter case gets no video options.
            if (profile.Identity.ToLower().Contains("audio"))
            {
                result = string.Empty;
            }
            else if (!string.IsNullOrEmpty(profile.InitTimeline) || profile.Height > 1080)
            {
                result = "-vcodec copy -strict -2";
            }
            else if (!profile.IsPredefinedFormat)
            {
                result = string.Empty;
            }
            else if (profile.SameQuality)
            {
                result = " -sameq";
            }
            else if (profile.VideoCodec == "noVideo")
            {
                result = " -vn";
            }
            else
            {
                // For VideoCodec "libx264", IgnoreAspectRatio true, 640x360, VideoBitrate 0 and
                // PreferedQuality 500, this gives "-vcodec libx264 -s 640x360 -qmin 5 -qmax 31
                // -qdiff 4 -crf 18 -minrate 0k -maxrate 2M -bufsize 2M".
                result = CMD_VIDEO_SUBLINE.Replace("[VCODEC]", GetVideoCodec(profile))
                    .Replace("[VBITRATE]", GetVideoBitrate(profile.VideoBitrate, profile.PreferedQuality, profile.VideoCodec))
                    .Replace("[SIZE]", GetVideoSize(profile));
            }

            return result;
        }

        /// <summary>
        /// Builds the GIF filter prefix. For Fps 10, Width 320 and Height 0 the result is
        /// "fps=10,scale=320:-1:flags=lanczos,". If all three are 0 the result is empty and the
        /// templates start directly with palettegen or paletteuse.
        /// </summary>
        private static string GetVideoSettingsGif(VideoConversionProfile profile)
        {
            string result = string.Empty;
            if (profile.Fps != 0)
            {
                result += $"fps={profile.Fps}";
            }
            // The separating comma is added only when an fps part already exists and a scale part
            // will follow.
            if ((profile.Width != 0 || profile.Height != 0) && !string.IsNullOrEmpty(result))
            {
                result += ",";
            }
            // A -1 dimension makes ffmpeg's scale filter compute that side from the aspect ratio;
            // width and height are used as given only when both are set.
            if ((profile.Width != 0 && profile.Height != 0))
            {
                result += $"scale={profile.Width}:{profile.Height}:flags=lanczos";
            }
            else if (profile.Width != 0)
            {
                result += $"scale={profile.Width}:-1:flags=lanczos";
            }
            else if (profile.Height != 0)
            {
                result += $"scale=-1:{profile.Height}:flags=lanczos";
            }
            // Trailing comma, because the templates append palettegen or paletteuse directly after
            // [VIDEO].
            if (!string.IsNullOrEmpty(result))
            {
                result += ",";
            }
            return result;
        }

        /// <summary>
        /// "noVideo" wins over resizing; a forced size is emitted only when IgnoreAspectRatio is
        /// set, otherwise the source size is kept.
        /// </summary>
        private static string GetVideoSize(VideoConversionProfile profile)
        {
            string result;
            if (profile.VideoCodec == "noVideo")
            {
                result = " -vn";
            }
            else if (profile.IgnoreAspectRatio)
            {
                result = string.Format(" -s {0}x{1}", profile.Width, profile.Height);
            }
            else
            {
                result = string.Empty;
            }
            return result;
        }

        private static string GetAudioSettings(VideoConversionProfile profile)
        {
            string result;
            // Profiles taller than 1080 pixels always drop audio, before the codec is looked at,
            // matching the stream-copy rule in GetVideoSettings.
            if (profile.Height > 1080)
            {
                result = " -an";
            }
            else if (profile.AudioCodec != "noAudio")
            {
                // The final Replace turns any "libfaac" in the finished fragment into "aac", so a
                // profile naming libfaac is encoded with aac.
                result = CMD_AUDIO_SUBLINE.Replace("[ACODEC]", GetAudioCodec(profile.AudioCodec))
                                            .Replace("[ABITRATE]", GetABitrate(profile.AudioBitrate))
                                            .Replace("[ASAMPLERATE]", GetASampleRate(profile.AudioSampleRate))
                                            .Replace("[ACHANNELS]", profile.IsMono ? "1" : "2")
                                            .Replace("libfaac", "aac");
            }
            else
            {
                result = " -an";
            }

            return result;
        }

        /// <summary>
        /// Values above 1000 are passed as plain bits per second, e.g. 128000 gives " -b:a 128000".
        /// Values up to 1000 are taken as kbit/s, e.g. 192 gives " -b:a 192k", and 0 becomes " -b:a
        /// 128k".
        /// </summary>
        private static string GetABitrate(int abitrate)
        {
            if (abitrate > 1000)
            {
                return string.Format(" -b:a {0}", (abitrate == 0 ? 128 : abitrate));
            }
            return string.Format(" -b:a {0}k", (abitrate == 0 ? 128 : abitrate));
        }

        /// <summary>
        /// Values above 1000 are passed in Hz, e.g. 48000 gives " -ar 48000". Smaller values get a
        /// k suffix, e.g. 48 gives " -ar  48k". A value of 0 becomes 44.1, formatted with the
        /// current culture.
        /// </summary>
        private static string GetASampleRate(int asamplerate)
        {
            if (asamplerate > 1000)
            {
                return string.Format(" -ar {0}", (asamplerate == 0 ? 44100 : asamplerate));
            }
            return string.Format(" -ar  {0}k", (asamplerate == 0 ? 44.1 : asamplerate));
        }

        /// <summary>
        /// A null or empty codec means the audio stream is copied unchanged.
        /// </summary>
        private static string GetAudioCodec(string acodec)
        {
            return string.IsNullOrEmpty(acodec) ? "copy" : acodec;
        }

        /// <summary>
        /// Maps a file extension to an ffmpeg muxer name; unmapped extensions are passed through as
        /// " -f &lt;ext&gt;". For wma and aac no -f is emitted, so ffmpeg picks the muxer from the
        /// output file name.
        /// </summary>
        private static string GetFormat(string format)
        {
            string result;

            switch (format)
            {
                case "mkv":
                    result = " -f matroska";
                    break;
                case "wmv":
                    result = " -f asf";
                    break;
                case "m4v":
                    result = " -f mp4";
                    break;
                case "wma":
                case "aac":
                    result = string.Empty;
                    break;
                default:
                    result = string.Format(" -f {0}", format);
                    break;
            }

            return result;
        }

        /// <summary>
        /// When motion estimation is off, the diamond search method is requested; when it is on, no
        /// option is added.
        /// </summary>
        private static string GetMotionEstimationSettings(VideoConversionProfile profile)
        {
            return profile.UseMotionEstimation
                ? string.Empty
                : "-me_method dia";
        }

        private static string GetDeinterlaceSettings(VideoConversionProfile profile)
        {
            string result;

            if (!profile.Deinterlace)
            {
                result = string.Empty;
            }
            else
            {
                result = "-deinterlace";
            }
            return result;
        }

        /// <summary>
        /// Normalization emits the placeholder token; otherwise VolumeLevel is passed as given,
        /// e.g. 256 gives "-vol 256".
        /// </summary>
        private static string VolumeOption(VideoConversionProfile profile)
        {
            return profile.NormalizeAudioVolume
                ? NORMALIZE_AUDIO
                : string.Format("-vol {0}", profile.VolumeLevel);
        }

        /// <summary>
        /// A positive explicit bitrate wins and is used as kbit/s, e.g. 1500 gives " -b:v 1500k".
        /// Otherwise PreferedQuality picks a tier: below 100, 100 to 999, or 1000 and up.
        /// </summary>
        private static string GetVideoBitrate(int videoBitrate, int quality, string videoCodec)
        {
            string result;
            if (videoBitrate > 0)
            {
                if (videoCodec != "mpeg1video")
                {
                    result = string.Format(" -b:v {0}k", videoBitrate);
                }
                else
                {
                    result = string.Format(" -b:v {0}k", videoBitrate);
                }
            }
            else
            {
                // In the two lower tiers, mpeg1video also gets a fixed -b:v equal to the tier's
                // maxrate, in addition to the shared quantizer and rate limits.
                if (quality < 100)
                {
                    if (videoCodec != "mpeg1video")
                    {
                        result = " -qmin 2 -qmax 28 -qdiff 4 -crf 22 -minrate 0k -maxrate 1M -bufsize 1M";
                    }
                    else
                    {
                        result = " -qmin 2 -qmax 28 -qdiff 4 -b:v 1M -crf 22 -minrate 0k -maxrate 1M -bufsize 1M";
                    }
                }
                else if (quality < 1000)
                {
                    if (videoCodec != "mpeg1video")
                    {
                        result = " -qmin 5 -qmax 31 -qdiff 4 -crf 18 -minrate 0k -maxrate 2M -bufsize 2M";
                    }
                    else
                    {
                        result = " -qmin 5 -qmax 31 -qdiff 4 -b:v 2M -crf 18 -minrate 0k -maxrate 2M -bufsize 2M";
                    }
                }
                else
                {
                    // The top tier (e.g. quality 2000 or 4000) is the same for every codec and has
                    // no -crf option.
                    result = " -qmin 10 -qmax 51 -qdiff 4 -b:v 2500k -minrate 0k -maxrate 5500k -bufsize 8M";
                }
            }
            return result;
        }

        /// <summary>
        /// The profile's codec name goes into -vcodec unchanged, with no mapping.
        /// </summary>
        private static string GetVideoCodec(VideoConversionProfile profile)
        {
            return profile.VideoCodec;
        }
    }
}
