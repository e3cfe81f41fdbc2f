// Stand-in for FFME (Unosquare.FFME.Windows): the playback state, the opened media's description
// and the event arguments the app reads. No media is decoded here.
using System;
using System.Collections.Generic;
using FFmpeg.AutoGen;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState
    {
        Close,
        Play,
        Pause,
        Stop
    }

    public class StreamInfo
    {
        public AVMediaType CodecType { get; }

        public int PixelWidth { get; }

        public int PixelHeight { get; }
    }

    public class MediaInfo
    {
        public TimeSpan Duration { get; } = TimeSpan.Zero;

        /// <summary>
        /// The media's streams by index: none here, as nothing is decoded.
        /// </summary>
        public Dictionary<int, StreamInfo> Streams { get; } = new Dictionary<int, StreamInfo>();
    }

    public class MediaOpenedEventArgs : EventArgs
    {
        public MediaOpenedEventArgs(MediaInfo info)
        {
            Info = info;
        }

        public MediaInfo Info { get; }
    }

    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    public class RendererOptions
    {
        public bool UseLegacyAudioOut { get; set; }
    }
}
