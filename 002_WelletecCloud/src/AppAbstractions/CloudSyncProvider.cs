using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Welletec.Cloud.SharedModel.CloudSyncEngine.Helpers;
using Windows.Storage;
using Windows.Storage.Provider;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Registers sync roots through the platform's StorageProviderSyncRootManager and reads the
    /// registrations back from the SyncRootManager registry key.
    /// Ids have the form "provider!user SID!account", the account being "Devices" for the devices
    /// folder and "Local-" plus a hash of the path for a local backup folder.
    /// </summary>
    public class CloudSyncProvider : ICloudSyncProvider, IEnableLogger
    {
        private const string ProviderId = "WelletecCloud";
        private const string DevicesAccount = "Devices";
        private const string LocalAccountPrefix = "Local-";
        private const string SyncRootManagerPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager";
        private const string IconPath = @"Resources\CseIcons\cse-context-icon.ico";

        private static string UserSid => WindowsIdentity.GetCurrent().User?.Value;

        public bool Register(string rootPath, bool isLocal)
        {
            var id = CreateSyncRootId(rootPath, isLocal);
            try
            {
                var folder = StorageFolder.GetFolderFromPathAsync(rootPath).AsTask().GetAwaiter().GetResult();
                var info = new StorageProviderSyncRootInfo
                {
                    Id = id,
                    Path = folder,
                    DisplayNameResource = Path.GetFileName(rootPath.TrimEnd(Path.DirectorySeparatorChar)),
                    IconResource = Path.Combine(AppContext.BaseDirectory, IconPath) + ",0",
                    HydrationPolicy = StorageProviderHydrationPolicy.Full,
                    HydrationPolicyModifier = StorageProviderHydrationPolicyModifier.None,
                    // The devices folder is filled on demand; a local folder already holds its content.
                    PopulationPolicy = isLocal ? StorageProviderPopulationPolicy.AlwaysFull : StorageProviderPopulationPolicy.Full,
                    InSyncPolicy = StorageProviderInSyncPolicy.FileCreationTime | StorageProviderInSyncPolicy.DirectoryCreationTime,
                    HardlinkPolicy = StorageProviderHardlinkPolicy.None,
                    ShowSiblingsAsGroup = false,
                    Version = typeof(CloudSyncProvider).Assembly.GetName().Version?.ToString() ?? "1.0.0.0"
                };
                StorageProviderSyncRootManager.Register(info);

                // Local backup folders are the user's own folders: they get no entry of their own in
                // Explorer's navigation pane.
                if (isLocal)
                {
                    RegistryHelper.RegisterSyncRootUnderPolicies(id);
                }
                this.Log().Info($"Registered sync root {id} for {rootPath}");
                return true;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Registering sync root {id} for {rootPath} failed");
                return false;
            }
        }

        public void UnRegister(List<string> rootPaths)
        {
            foreach (var rootPath in rootPaths)
            {
                var id = FetchSyncRootId(rootPath);
                if (id != null)
                {
                    Unregister(id);
                }
            }
        }

        public string FetchSyncRootId(string rootPath)
        {
            var path = NormalizePath(rootPath);
            return GetRegisteredRoots()
                .Where(root => string.Equals(NormalizePath(root.Path), path, StringComparison.OrdinalIgnoreCase))
                .Select(root => root.Id)
                .FirstOrDefault();
        }

        public void ClearStaleRegistryEntry()
        {
            foreach (var root in GetRegisteredRoots().ToList())
            {
                if (root.Id.EndsWith("!" + DevicesAccount, StringComparison.Ordinal) || string.IsNullOrEmpty(root.Path) || !Directory.Exists(root.Path))
                {
                    Unregister(root.Id);
                }
            }
        }

        private void Unregister(string id)
        {
            try
            {
                RegistryHelper.UnRegisterSyncRootUnderPolicies(id);
                StorageProviderSyncRootManager.Unregister(id);
                this.Log().Info($"Unregistered sync root {id}");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Unregistering sync root {id} failed");
            }
        }

        /// <summary>
        /// The sync roots of this provider and user: id and folder path.
        /// </summary>
        private IEnumerable<(string Id, string Path)> GetRegisteredRoots()
        {
            var prefix = $"{ProviderId}!{UserSid}!";
            using var hive = RegistryHelper.GetRegistryKey();
            using var manager = hive.OpenSubKey(SyncRootManagerPath);
            if (manager == null)
            {
                yield break;
            }

            foreach (var id in manager.GetSubKeyNames().Where(name => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                using var userRoots = manager.OpenSubKey($@"{id}\UserSyncRoots");
                yield return (id, userRoots?.GetValue(UserSid) as string);
            }
        }

        private static string CreateSyncRootId(string rootPath, bool isLocal)
        {
            var account = DevicesAccount;
            if (isLocal)
            {
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(NormalizePath(rootPath).ToUpperInvariant()));
                account = LocalAccountPrefix + Convert.ToHexString(hash, 0, 8);
            }
            return $"{ProviderId}!{UserSid}!{account}";
        }

        private static string NormalizePath(string path) => path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
