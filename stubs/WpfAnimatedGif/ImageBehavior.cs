// Stand-in for WpfAnimatedGif.ImageBehavior (WpfAnimatedGif package).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Shows a GIF in an <see cref="Image"/> and plays its frames in a loop
    /// (XAML: gif:ImageBehavior.AnimatedSource).
    /// </summary>
    public static class ImageBehavior
    {
        private static readonly TimeSpan DefaultFrameDelay = TimeSpan.FromMilliseconds(100);

        public static readonly DependencyProperty AnimatedSourceProperty =
            DependencyProperty.RegisterAttached("AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
                new PropertyMetadata(null, OnAnimatedSourceChanged));

        public static ImageSource GetAnimatedSource(Image obj)
        {
            return (ImageSource)obj.GetValue(AnimatedSourceProperty);
        }

        public static void SetAnimatedSource(Image obj, ImageSource value)
        {
            obj.SetValue(AnimatedSourceProperty, value);
        }

        private static void OnAnimatedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            image.BeginAnimation(Image.SourceProperty, null);
            image.Source = e.NewValue as ImageSource;

            var bitmap = e.NewValue as BitmapImage;
            if (bitmap?.UriSource == null)
            {
                return;
            }

            var decoder = BitmapDecoder.Create(bitmap.UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count < 2)
            {
                return;
            }

            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            var time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += GetFrameDelay(frame);
            }
            animation.Duration = time;
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>
        /// The frame's delay from its graphic control extension, in hundredths of a second.
        /// </summary>
        private static TimeSpan GetFrameDelay(BitmapFrame frame)
        {
            if (frame.Metadata is BitmapMetadata metadata
                && metadata.GetQuery("/grctlext/Delay") is ushort delay
                && delay > 0)
            {
                return TimeSpan.FromMilliseconds(delay * 10);
            }
            return DefaultFrameDelay;
        }
    }
}
