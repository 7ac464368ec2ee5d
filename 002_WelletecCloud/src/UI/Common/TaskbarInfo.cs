using System.Drawing;
using System.Windows;
using Welletec.Cloud.UI.Common.Interop;
using FormsApplication = System.Windows.Forms.Application;
using FormsScreen = System.Windows.Forms.Screen;

namespace Welletec.Cloud.UI.Common
{
    /// <summary>
    /// Hold various info about the Taskbar. Created by <see cref="TaskbarInfo.Create"/>.
    /// </summary>
    public class TaskbarInfo
    {
        private TaskbarInfo() { }

        public Rect Bounds { get; private set; }
        public ScreenEdge ScreenEdge { get; private set; }
        public Rect ScreenWorkingArea { get; private set; }

        /// <summary>
        /// Create a <see cref="TaskbarInfo"/> containing information about the Shell TaskBar.
        /// </summary>
        public static TaskbarInfo Create()
        {
            var data = UnsafeNativeMethods.SHAppBarMessage(NativeMethods.AppbarMessage.GetTaskbarPosition);
            var screen = (NativeMethods.RECT)FormsScreen.FromRectangle((Rectangle)data.rc).WorkingArea;
            return new TaskbarInfo
            {
                Bounds = (Rect)data.rc,
                ScreenEdge = (ScreenEdge)data.uEdge,
                ScreenWorkingArea = (Rect)screen,
            };
        }

        public override string ToString()
        {
            return $"{nameof(ScreenEdge)}: {ScreenEdge}, {nameof(Bounds)}: {Bounds}, {nameof(ScreenWorkingArea)}: {ScreenWorkingArea}";
        }
    }
}
