// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellThumbnail (WindowsAPICodePack).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// The shell's thumbnail of a file (its icon when the file has no thumbnail).
    /// </summary>
    public class ShellThumbnail
    {
        private const int MediumSize = 96;
        private readonly IShellItemImageFactory _imageFactory;

        internal ShellThumbnail(IShellItemImageFactory imageFactory)
        {
            _imageFactory = imageFactory;
        }

        public BitmapSource MediumBitmapSource => GetBitmapSource(MediumSize);

        private BitmapSource GetBitmapSource(int size)
        {
            Marshal.ThrowExceptionForHR(_imageFactory.GetImage(new NativeMethods.SIZE { cx = size, cy = size }, NativeMethods.SIIGBF_RESIZETOFIT, out var bitmap));
            try
            {
                var source = Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                NativeMethods.DeleteObject(bitmap);
            }
        }
    }
}
