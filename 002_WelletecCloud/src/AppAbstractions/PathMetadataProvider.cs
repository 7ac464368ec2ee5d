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
    /// &lt;devices folder&gt;/&lt;repository folder&gt;/&lt;path&gt; is the repository's /&lt;path&gt;.
    /// </summary>
    public class PathMetadataProvider : IPathMetadataProvider
    {
        public const string ServerSeparator = "/";

        private readonly SyncRootMetadataProvider _syncRoots;
        private readonly RepoDbProvider _repoDbProvider;
        private readonly ClientInfo _clientInfo;

        public PathMetadataProvider(SyncRootMetadataProvider syncRoots, RepoDbProvider repoDbProvider,
            ClientInfo clientInfo, NetworkConfig networkConfig)
        {
            _syncRoots = syncRoots;
            _repoDbProvider = repoDbProvider;
            _clientInfo = clientInfo;
        }

        public ServerPathInfo GetServerPath(string clientPath)
        {
            var root = _syncRoots.FindRoot(clientPath);
            var (device, belowDevice) = root == null ? FindDevice(clientPath) : (null, null);
            var repositoryName = root?.RepositoryName ?? device?.Name ?? _clientInfo.BackupRepositoryName;
            var rootServerPath = root?.ServerPath ?? ServerSeparator;
            var below = root != null ? clientPath.Substring(root.Path.Length) : device != null ? belowDevice : Path.GetFileName(clientPath);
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
        /// and the path below that folder; (null, null) elsewhere.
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
            return (device, parts.Length > 1 ? parts[1] : string.Empty);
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
            return device == null || string.IsNullOrEmpty(devicesFolder) ? null
                : ToClientPath(new SyncRootRecord { Path = Path.Combine(devicesFolder, DeviceFolderName(device)) }, command.ServerPath);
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
