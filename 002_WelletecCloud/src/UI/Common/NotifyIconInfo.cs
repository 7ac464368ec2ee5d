using System.Windows;
using Welletec.Cloud.UI.Common.Interop;
using FormsApplication = System.Windows.Forms.Application;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// Hold various info about the NotifyIcon. Created by 
    /// <see cref="NotifyIconInfo.CreateFrom"/>.
    /// </summary>
    public class NotifyIconInfo
    {
        private NotifyIconInfo() {}

        public bool HoldsValidData { get; private set; }
        public Rect Bounds { get; private set; }
        public Point Center { get; private set; }
        public bool InFlyOut { get; private set; }

        /// <summary>
        /// Create a <see cref="NotifyIconInfo"/> object based on 
        /// <see cref="NotifyIcon"/>
        /// </summary>
        public static NotifyIconInfo CreateFrom(NotifyIcon notifyIcon)
        {
            var rect = UnsafeNativeMethods.GetNotifyIconRect(notifyIcon, out var inFlyOut);
            var halfWidth = rect?.Width * 0.5 ?? 0;
            var halfHeight = rect?.Height * 0.5 ?? 0;
            // The center is the midpoint of the rectangle. For example, Left 100, Top 40, Width
            // 20, Height 16 gives (110, 48).
            var center = new Point((rect?.Left + halfWidth) ?? 0, (rect?.Top + halfHeight) ?? 0);
            var info = new NotifyIconInfo
            {
                InFlyOut = inFlyOut,
                Bounds = rect ?? Rect.Empty,
                Center = center,
                HoldsValidData = rect != null,
            };

            return info;
        }

        public override string ToString()
        {
            return $"{nameof(HoldsValidData)}: {HoldsValidData}, {nameof(InFlyOut)}: {InFlyOut}, {nameof(Bounds)}: {Bounds}, {nameof(Center)}: {Center}";
        }
    }
}
