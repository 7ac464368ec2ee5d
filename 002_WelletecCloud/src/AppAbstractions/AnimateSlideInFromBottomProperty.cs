using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Attached flag that slides an element up into view when set, and back down out of view when
    /// cleared.
    /// </summary>
    public class AnimateSlideInFromBottomProperty : BaseAttachedProperty<AnimateSlideInFromBottomProperty, bool>
    {
        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(300));

        public override void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not FrameworkElement element)
            {
                return;
            }

            if (element.RenderTransform is not TranslateTransform transform)
            {
                transform = new TranslateTransform();
                element.RenderTransform = transform;
            }

            var offset = element.ActualHeight > 0 ? element.ActualHeight : element.Height;
            if (double.IsNaN(offset))
            {
                offset = 0;
            }

            var slideIn = (bool)e.NewValue;
            var animation = new DoubleAnimation
            {
                From = slideIn ? offset : 0,
                To = slideIn ? 0 : offset,
                Duration = SlideDuration,
                EasingFunction = new CubicEase { EasingMode = slideIn ? EasingMode.EaseOut : EasingMode.EaseIn },
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }
    }
}
