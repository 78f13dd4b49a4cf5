/*
 * An Image that plays an animated GIF by animating the integer FrameIndex dependency property from
 * the first frame to the last, forever. Each change of FrameIndex calls a callback that shows that
 * decoded frame. Setting GifSource or FramesPerSecond rebuilds the decoder and the animation. The
 * first render starts playback, and later rebuilds restart it at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace btmsrvview
{
    public class GifImage : Image
    {
        /// <summary>
        /// The change callback does the frame swapping. The default value of 0 does not invoke it.
        /// </summary>
        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register("FrameIndex", typeof(int),
            typeof(GifImage),
            new UIPropertyMetadata(0, ChangingFrameIndex));

        private GifBitmapDecoder _gifDecoder;
        private Int32Animation _animation;
        private double _framesPerSecond = 10; // Default to 10
        /// <summary>
        /// Set on the first render that has an animation, so later renders, which happen after
        /// every frame change, do not restart playback.
        /// </summary>
        private bool isPlaying = false;
        private Uri _gifSource;

        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        public Uri GifSource
        {
            get { return _gifSource; }
            set { _gifSource = value; RefreshGif(); }
        }

        public double FramesPerSecond
        {
            get { return _framesPerSecond; }
            set { _framesPerSecond = value; RefreshGif(); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (!isPlaying && _animation != null)
            {
                this.BeginAnimation(FrameIndexProperty, _animation);
                isPlaying = true;
            }
        }

        private void RefreshGif()
        {
            // FramesPerSecond may be set before GifSource; the animation is built once a source
            // is there.
            if (_gifSource == null)
            {
                return;
            }
            String path = @"pack://application:,,," + _gifSource;
            _gifDecoder = new GifBitmapDecoder(new Uri(path), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            if (_gifDecoder.Frames != null)
            {
                // The duration is the frame count divided by FramesPerSecond, in seconds. With
                // SpeedRatio 2, 20 frames at 10 per second last 2 seconds but play in 1. A
                // FramesPerSecond of 0 gives infinite seconds, which TimeSpan.FromSeconds rejects
                // with an exception.
                _animation = new Int32Animation(0, _gifDecoder.Frames.Count - 1, new Duration(TimeSpan.FromSeconds((_gifDecoder.Frames.Count / FramesPerSecond))));
                _animation.RepeatBehavior = RepeatBehavior.Forever;
                _animation.SpeedRatio = 2;
                this.Source = _gifDecoder.Frames[0];
                // Once playing, a new source or rate replaces the running animation at once, so
                // the old one never indexes the new decoder's frames.
                if (isPlaying)
                {
                    this.BeginAnimation(FrameIndexProperty, _animation);
                }
            }
        }

        /// <summary>
        /// Needs a decoder already loaded and an index within its frames, so FrameIndex should
        /// change only after GifSource is set.
        /// </summary>
        private static void ChangingFrameIndex(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            GifImage gifImage = (GifImage)obj;
            gifImage.Source = gifImage._gifDecoder.Frames[(int)ev.NewValue];
            gifImage.InvalidateVisual();
        }
    }
}
