using System.IO;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Maps local paths to repository paths through the sync roots: a file under root R is stored
    /// at R.ServerPath + its path below R, with "/" separators. Below the devices folder,
    /// &lt;devices folder&gt;/&lt;repository folder&gt;/&lt;root name&gt;/&lt;path&gt; is the repository's
    /// root folder's server path + /&lt;path&gt;, a root shown under its last segment as LoadSyncRoots
    /// projects it; a name no root folder has is /&lt;name&gt;, as the cloud drive lists "/".
    /// </summary>
    public class PathMetadataProvider : IPathMetadataProvider
    {
        public const string ServerSeparator = "/";

        private readonly SyncRootMetadataProvider _syncRoots;
        private readonly RepoDbProvider _repoDbProvider;
        private readonly ClientInfo _clientInfo;
        private readonly ServerMetadataProvider _serverMetadata;

        public PathMetadataProvider(SyncRootMetadataProvider syncRoots, RepoDbProvider repoDbProvider,
            ClientInfo clientInfo, NetworkConfig networkConfig)
        {
            _syncRoots = syncRoots;
            _repoDbProvider = repoDbProvider;
            _clientInfo = clientInfo;
            // The server side as last listed, read from the same repository database.
            _serverMetadata = new ServerMetadataProvider(null, repoDbProvider, this, null, null, null);
        }

        public ServerPathInfo GetServerPath(string clientPath)
        {
            var root = _syncRoots.FindRoot(clientPath);
            var (device, deviceServerPath) = root == null ? FindDevice(clientPath) : (null, null);
            var repositoryName = root?.RepositoryName ?? device?.Name ?? _clientInfo.BackupRepositoryName;
            var rootServerPath = root?.ServerPath ?? ServerSeparator;
            var below = root != null ? clientPath.Substring(root.Path.Length) : device != null ? deviceServerPath : Path.GetFileName(clientPath);
            var serverPath = Combine(rootServerPath, below);
            return new ServerPathInfo
            {
                RepositoryName = repositoryName,
                RepositoryGuid = RepositoryId(repositoryName).ToString(),
                ServerRelativePath = serverPath,
                ParentServerPath = ParentOf(serverPath)
            };
        }

        public (string clientPath, string parentPath) GetClientPath(Command command)
        {
            var root = _syncRoots.GetAll()
                .Where(r => r.ServerPath != null && (command.ServerPath == r.ServerPath
                            || command.ServerPath.StartsWith(r.ServerPath.TrimEnd('/') + ServerSeparator, StringComparison.Ordinal)))
                .OrderByDescending(r => r.ServerPath.Length)
                .FirstOrDefault();
            var clientPath = root == null ? DeviceClientPath(command) : ToClientPath(root, command.ServerPath);
            if (clientPath == null)
            {
                return (null, null);
            }
            return (clientPath, Path.GetDirectoryName(clientPath));
        }

        public (string clientPath, string parentPath) GetDownloadClientPath(string repositoryName, string deviceType,
            string serverPath, SyncRoot syncRoot)
        {
            // A drive's root has no folder of its own here: its items come into the downloads folder.
            var root = syncRoot.Path != null ? syncRoot
                : new SyncRootRecord { Path = _clientInfo.DefaultDownloadsPath, ServerPath = syncRoot.ServerPath };
            var clientPath = ToClientPath(root, serverPath);
            return (clientPath, Path.GetDirectoryName(clientPath));
        }

        /// <summary>
        /// The repository whose folder below the devices folder holds <paramref name="clientPath"/>,
        /// and the server path of the item there; (null, null) elsewhere.
        /// </summary>
        private (Repository, string) FindDevice(string clientPath)
        {
            if (_syncRoots.DevicesFolder?.Matches(clientPath) != true)
            {
                return (null, null);
            }
            var parts = Path.GetRelativePath(_syncRoots.DevicesFolder.FolderPath, clientPath).Split(Path.DirectorySeparatorChar, 2);
            var device = _repoDbProvider.RepositoryCache.All().FirstOrDefault(r => string.Equals(DeviceFolderName(r), parts[0], StringComparison.OrdinalIgnoreCase)
                                                                                    || string.Equals(r.Name, parts[0], StringComparison.OrdinalIgnoreCase));
            var below = parts.Length > 1 ? parts[1].Split(Path.DirectorySeparatorChar, 2) : [string.Empty];
            var root = device == null ? null : DeviceRoot(device, r => string.Equals(RootName(r), below[0], StringComparison.OrdinalIgnoreCase));
            return (device, Combine(root?.ServerPath ?? ServerSeparator + below[0], below.Length > 1 ? below[1] : null));
        }

        /// <summary>
        /// Where the placeholder of another device's item lies below the devices folder; null for
        /// an item of this machine's own backup or one not listed.
        /// </summary>
        private string DeviceClientPath(Command command)
        {
            var id = command.ItemUniqueId;
            var record = id == null ? null : _repoDbProvider.CommandsTable.AsQuery().Where(c => c.ItemUniqueId == id).FirstOrDefaultAsync().GetAwaiter().GetResult();
            var device = record == null || record.RepositoryName == _clientInfo.BackupRepositoryName ? null : _repoDbProvider.RepositoryCache.Get(record.RepositoryName);
            var devicesFolder = _syncRoots.DevicesFolder?.FolderPath;
            if (device == null || string.IsNullOrEmpty(devicesFolder))
            {
                return null;
            }
            var folder = Path.Combine(devicesFolder, DeviceFolderName(device));
            var root = DeviceRoot(device, r => command.ServerPath == r.ServerPath || command.ServerPath.StartsWith(r.ServerPath.TrimEnd('/') + ServerSeparator, StringComparison.Ordinal));
            return ToClientPath(root == null ? new SyncRootRecord { Path = folder }
                : new SyncRootRecord { Path = Path.Combine(folder, RootName(root)), ServerPath = root.ServerPath }, command.ServerPath);
        }

        /// <summary>
        /// The first of a device's root folders that <paramref name="predicate"/> picks.
        /// </summary>
        private Command DeviceRoot(Repository device, Func<Command, bool> predicate)
        {
            return _serverMetadata.GetRepositoryRootFolders(device.Name).GetAwaiter().GetResult().FirstOrDefault(predicate);
        }

        /// <summary>
        /// The name a root folder is shown under in its device's folder: the last segment of its server path.
        /// </summary>
        private static string RootName(Command root)
        {
            return Path.GetFileName(root.ServerPath.TrimEnd('/'));
        }

        /// <summary>
        /// The name of a repository's placeholder folder, as the devices folder shows it.
        /// </summary>
        private string DeviceFolderName(Repository repository)
        {
            return _syncRoots.Platform.IsValidFileName(repository.DisplayName) ? repository.DisplayName : repository.Name;
        }

        /// <summary>
        /// The top folder below the user profile that holds <paramref name="path"/>.
        /// </summary>
        public string GetThirdPartyRootPath(string path)
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var below = path.Substring(profile.Length).TrimStart(Path.DirectorySeparatorChar);
            var top = below.Split(Path.DirectorySeparatorChar)[0];
            return Path.Combine(profile, top);
        }

        public static Guid RepositoryId(string repositoryName)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(repositoryName ?? string.Empty)));
        }

        public static string Combine(string serverPath, string localRelative)
        {
            var tail = (localRelative ?? string.Empty).Replace(Path.DirectorySeparatorChar, '/').Replace('\\', '/').Trim('/');
            var head = string.IsNullOrEmpty(serverPath) ? ServerSeparator : serverPath.TrimEnd('/');
            return tail.Length == 0 ? (head.Length == 0 ? ServerSeparator : head) : head + ServerSeparator + tail;
        }

        public static string ParentOf(string serverPath)
        {
            var index = serverPath.TrimEnd('/').LastIndexOf('/');
            return index <= 0 ? ServerSeparator : serverPath.Substring(0, index);
        }

        private static string ToClientPath(SyncRoot root, string serverPath)
        {
            var rootServerPath = (root.ServerPath ?? ServerSeparator).TrimEnd('/');
            var below = serverPath.Length > rootServerPath.Length ? serverPath.Substring(rootServerPath.Length) : string.Empty;
            var relative = below.Trim('/').Replace('/', Path.DirectorySeparatorChar);
            return relative.Length == 0 ? root.Path : Path.Combine(root.Path, relative);
        }
    }
}
