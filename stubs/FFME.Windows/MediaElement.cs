// Stand-in for FFME (Unosquare.FFME.Windows): a media element that decodes and shows nothing.
// Setting Source opens the media a moment later as an empty one (no streams, no audio, zero
// length) and raises MediaOpened on the dispatcher, or MediaFailed for a relative address or a
// missing local file. Play, Pause, Stop and Close only change MediaState; Position keeps what it
// is given. Nothing buffers, so BufferingStarted and BufferingEnded are never raised.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    public static class Library
    {
        /// <summary>
        /// The folder of the FFmpeg libraries; kept, as nothing is loaded from it here.
        /// </summary>
        public static string FFmpegDirectory { get; set; }
    }

#pragma warning disable CS0067 // BufferingStarted and BufferingEnded: nothing buffers
    public class MediaElement : UserControl, IDisposable
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement), new PropertyMetadata(null, SourceChanged));

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(TimeSpan), typeof(MediaElement), new PropertyMetadata(TimeSpan.Zero));

        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(MediaElement), new PropertyMetadata(false));

        private static readonly TimeSpan OpenDelay = TimeSpan.FromMilliseconds(100);

        public event EventHandler<MediaOpenedEventArgs> MediaOpened;

        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public event EventHandler BufferingStarted;

        public event EventHandler BufferingEnded;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public MediaPlaybackState MediaState { get; private set; } = MediaPlaybackState.Close;

        public bool HasAudio
        {
            get { return false; }
        }

        public MediaInfo MediaInfo { get; private set; }

        public RendererOptions RendererOptions { get; } = new RendererOptions();

        public void Play()
        {
            if (MediaInfo != null)
                MediaState = MediaPlaybackState.Play;
        }

        public void Pause()
        {
            if (MediaInfo != null)
                MediaState = MediaPlaybackState.Pause;
        }

        public void Stop()
        {
            if (MediaInfo != null)
            {
                MediaState = MediaPlaybackState.Stop;
                Position = TimeSpan.Zero;
            }
        }

        public void Close()
        {
            MediaInfo = null;
            MediaState = MediaPlaybackState.Close;
            Position = TimeSpan.Zero;
        }

        public void Dispose()
        {
            Close();
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MediaElement)d;
            element.Close();
            var source = (Uri)e.NewValue;
            if (source == null)
                return;

            // Opens after a short delay, as a real opening takes a while, so handlers that the
            // caller adds right after setting Source (from any thread) get the event.
            var timer = new DispatcherTimer(DispatcherPriority.Background, element.Dispatcher) { Interval = OpenDelay };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                element.Open(source);
            };
            timer.Start();
        }

        private void Open(Uri source)
        {
            if (source != Source)
                return;
            Exception error = null;
            if (!source.IsAbsoluteUri)
                error = new ArgumentException("The media address is not absolute: " + source);
            else if (source.IsFile && !File.Exists(source.LocalPath))
                error = new FileNotFoundException("The media file was not found.", source.LocalPath);

            if (error != null)
            {
                MediaFailed?.Invoke(this, new MediaFailedEventArgs(error));
                return;
            }

            MediaInfo = new MediaInfo();
            MediaState = MediaPlaybackState.Stop;
            MediaOpened?.Invoke(this, new MediaOpenedEventArgs(MediaInfo));
        }
    }
}
