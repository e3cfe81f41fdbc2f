/*
 * Plays an animated GIF from an application pack resource by animating the private FrameIndex
 * dependency property with an Int32Animation. Each FrameIndex change invalidates the visual, and
 * OnRender draws that frame scaled to the element's Width and Height. Setting GifSource rebuilds
 * the decoder and animation, then restarts playback when AutoStart is set or an animation is
 * active. StartAnimation calls Initialize lazily, so the decoder exists before BeginAnimation
 * runs.
 */
namespace PelsaRex.UI.Controls;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

public class GifImage : FrameworkElement
{
    public static readonly DependencyProperty AutoStartProperty =
        DependencyProperty.Register("AutoStart", typeof(bool), typeof(GifImage), new UIPropertyMetadata(false, AutoStartPropertyChanged));

    public static readonly DependencyProperty GifSourceProperty =
        DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage), new UIPropertyMetadata(string.Empty, GifSourcePropertyChanged));

    /// <summary>
    /// Animated from 0 to the last frame index; the change callback only triggers a re-render.
    /// </summary>
    private static readonly DependencyProperty FrameIndexProperty =
        DependencyProperty.Register("FrameIndex", typeof(int), typeof(GifImage), new FrameworkPropertyMetadata(0, ChangingFrameIndex));

    private Int32Animation  _animation;
    private GifBitmapDecoder _gifDecoder;

    private bool _isInitialized;

    public bool AutoStart
    {
        get { return (bool)this.GetValue(AutoStartProperty); }
        set { this.SetValue(AutoStartProperty, value); }
    }

    public string GifSource
    {
        get { return (string)this.GetValue(GifSourceProperty); }
        set { this.SetValue(GifSourceProperty, value); }
    }

    private int FrameIndex
    {
        get => (int)this.GetValue(FrameIndexProperty);
        set => this.SetValue(FrameIndexProperty, value);
    }

    /// <summary>
    /// Only a change to true starts playback; setting AutoStart to false does not stop a running
    /// animation.
    /// </summary>
    private static void AutoStartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            (sender as GifImage).StartAnimation();
        }
    }

    private static void ChangingFrameIndex(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
    {
        GifImage gifImg = obj as GifImage;
        gifImg.InvalidateVisual();
    }

    /// <summary>
    /// This rebuilds the decoder and the animation, and restarts the animation when it is running
    /// or AutoStart is set.
    /// </summary>
    private static void GifSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        GifImage gifImage = sender as GifImage;
        gifImage.Initialize();
        if (gifImage.AutoStart || gifImage.HasAnimatedProperties)
        {
            gifImage.StartAnimation();
        }
    }

    private double ImageHeight { get; set; }

    private double ImageWidth { get; set; }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        if (this._gifDecoder != null)
        {
            BitmapFrame source = this._gifDecoder.Frames[this.FrameIndex];
            ushort frameLeft = 0;
            ushort frameTop = 0;
            try
            {
                // GIF frames can be sub-images placed at an offset given in their image descriptor
                // metadata. If either query fails, the offsets stay at 0 and the frame is drawn at
                // the top-left.
                frameLeft = (ushort)((BitmapMetadata)source.Metadata).GetQuery("/imgdesc/Left");
                frameTop =  (ushort)((BitmapMetadata)source.Metadata).GetQuery("/imgdesc/Top");
            }
            catch
            {
                // ignored
            }

            // The scale is (element size − 1) over the first frame's size. For example, Width 101
            // over ImageWidth 50 gives 2.0, so a frame with Left 10 and width 20 is drawn at x 20
            // with width 40.
            double displayWidthRatio = (this.Width - 1.0) / this.ImageWidth;
            double displayHeightRatio = (this.Height - 1.0) / this.ImageHeight;
            drawingContext.DrawImage(source, new Rect(frameLeft * displayWidthRatio, frameTop * displayHeightRatio, source.Width * displayWidthRatio, source.Height * displayHeightRatio));
        }
    }

    private void Initialize()
    {
        if (!string.IsNullOrEmpty(this.GifSource))
        {
            this._gifDecoder = new GifBitmapDecoder(new Uri("pack://application:,,," + this.GifSource), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            // Playback runs at a fixed 20 frames per second; per-frame delays stored in the GIF
            // are not used. For example, 30 frames give 1.5 s, which is 15,000,000 ticks at
            // 10,000,000 ticks per second.
            double timeSec = this._gifDecoder.Frames.Count / 20.0;  // 20 frames per second
            this._animation = new Int32Animation(0, this._gifDecoder.Frames.Count - 1, new TimeSpan((long)(timeSec * 10000000))) {
                RepeatBehavior = RepeatBehavior.Forever
            };
            // The first frame's size is treated as the full canvas size for the scaling in
            // OnRender.
            this.ImageWidth = this._gifDecoder.Frames[0].Width;
            this.ImageHeight = this._gifDecoder.Frames[0].Height;
            // An empty GifSource skips this block, leaving any previous decoder and animation in
            // place.
            this._isInitialized = true;
        }
    }

    public void Hide()
    {
        this.Visibility = Visibility.Hidden;
        this.StopAnimation();
    }

    public void Show()
    {
        this.Visibility = Visibility.Visible;
        this.StartAnimation();
    }

    public void StartAnimation()
    {
        if (!this._isInitialized)
        {
            this.Initialize();
        }

        this.BeginAnimation(FrameIndexProperty, this._animation);
    }

    public void StopAnimation()
    {
        // Passing null removes the animation, so FrameIndex falls back to its non-animated value.
        this.BeginAnimation(FrameIndexProperty, null);
    }
}
