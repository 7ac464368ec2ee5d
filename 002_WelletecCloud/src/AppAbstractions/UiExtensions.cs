using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Welletec.Cloud.Abstractions
{
    public static class UiExtensions
    {
        /// <summary>
        /// Delivers the values on the UI thread.
        /// </summary>
        public static IObservable<T> ObserveOnMainScheduler<T>(this IObservable<T> source)
        {
            return source.ObserveOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Delivers the values on the task pool, off the UI thread.
        /// </summary>
        public static IObservable<T> ObserveOnTaskScheduler<T>(this IObservable<T> source)
        {
            return source.ObserveOn(RxApp.TaskpoolScheduler);
        }

        public static BitmapSource GetBitmapSourceFromIcon(this System.Drawing.Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
