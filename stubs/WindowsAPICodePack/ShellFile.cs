// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellFile (WindowsAPICodePack).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// A file as the Windows shell sees it; its thumbnail comes from the shell's image factory.
    /// </summary>
    public class ShellFile : IDisposable
    {
        private IShellItemImageFactory _imageFactory;

        private ShellFile(IShellItemImageFactory imageFactory)
        {
            _imageFactory = imageFactory;
            Thumbnail = new ShellThumbnail(imageFactory);
        }

        public ShellThumbnail Thumbnail { get; }

        public static ShellFile FromFilePath(string path)
        {
            var fullPath = System.IO.Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("The file does not exist.", fullPath);
            }

            var iid = typeof(IShellItemImageFactory).GUID;
            Marshal.ThrowExceptionForHR(NativeMethods.SHCreateItemFromParsingName(fullPath, IntPtr.Zero, ref iid, out var factory));
            return new ShellFile(factory);
        }

        public void Dispose()
        {
            if (_imageFactory != null)
            {
                Marshal.ReleaseComObject(_imageFactory);
                _imageFactory = null;
            }
        }
    }
}
