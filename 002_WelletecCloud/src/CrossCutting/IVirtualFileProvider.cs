using System;
using System.Linq;
using Microsoft.Win32;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Knows which other virtual file (cloud files) provider owns a local folder.
    /// </summary>
    public interface IVirtualFileProvider
    {
        bool CheckIfProviderExists(string path);

        /// <summary>
        /// The name of the cloud files provider whose sync root holds <paramref name="path"/>, read from
        /// the system's sync root registrations; null when none does.
        /// </summary>
        string LoadProvider(string path)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path))
            {
                return null;
            }

            using var syncRoots = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager");
            if (syncRoots == null)
            {
                return null;
            }

            var folder = PathHelper.MakeTerminated(path);
            foreach (var syncRootId in syncRoots.GetSubKeyNames())
            {
                using var userSyncRoots = syncRoots.OpenSubKey(syncRootId + @"\UserSyncRoots");
                if (userSyncRoots == null)
                {
                    continue;
                }

                var owns = userSyncRoots.GetValueNames()
                    .Select(name => userSyncRoots.GetValue(name) as string)
                    .Where(root => !string.IsNullOrEmpty(root))
                    .Any(root => folder.StartsWith(PathHelper.MakeTerminated(root), StringComparison.OrdinalIgnoreCase));
                if (owns)
                {
                    using var provider = syncRoots.OpenSubKey(syncRootId);
                    return provider?.GetValue("DisplayNameResource") as string ?? syncRootId.Split('!').First();
                }
            }

            return null;
        }
    }
}
