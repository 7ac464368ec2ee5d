using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Resolves a known folder to its current path through the shell, so redirected folders are found too.
    /// </summary>
    public static class KnownFolders
    {
        private static readonly Dictionary<KnownFolder, Guid> FolderIds = new Dictionary<KnownFolder, Guid>
        {
            { KnownFolder.Desktop, new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641") },
            { KnownFolder.Documents, new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7") },
            { KnownFolder.Downloads, new Guid("374DE290-123F-4565-9164-39C4925E467B") },
            { KnownFolder.Pictures, new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB") },
            { KnownFolder.Music, new Guid("4BD8D571-6D19-48D3-BE97-422220080E43") },
            { KnownFolder.Videos, new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC") }
        };

        public static string GetPath(KnownFolder folder)
        {
            return SHGetKnownFolderPath(FolderIds[folder], 0, IntPtr.Zero);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        private static extern string SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken);
    }
}
