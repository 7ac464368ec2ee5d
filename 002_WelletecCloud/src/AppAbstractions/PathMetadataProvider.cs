using System.IO;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Maps local paths to repository paths through the sync roots: a file under root R is stored
    /// at R.ServerPath + its path below R, with "/" separators.
    /// </summary>
    public class PathMetadataProvider : IPathMetadataProvider
    {
        public const string ServerSeparator = "/";

        private readonly SyncRootMetadataProvider _syncRoots;
        private readonly ClientInfo _clientInfo;

        public PathMetadataProvider(SyncRootMetadataProvider syncRoots, RepoDbProvider repoDbProvider,
            ClientInfo clientInfo, NetworkConfig networkConfig)
        {
            _syncRoots = syncRoots;
            _clientInfo = clientInfo;
        }

        public ServerPathInfo GetServerPath(string clientPath)
        {
            var root = _syncRoots.FindRoot(clientPath);
            var repositoryName = root?.RepositoryName ?? _clientInfo.BackupRepositoryName;
            var rootServerPath = root?.ServerPath ?? ServerSeparator;
            var below = root == null ? Path.GetFileName(clientPath) : clientPath.Substring(root.Path.Length);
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
            if (root == null)
            {
                return (null, null);
            }
            var clientPath = ToClientPath(root, command.ServerPath);
            return (clientPath, Path.GetDirectoryName(clientPath));
        }

        public (string clientPath, string parentPath) GetDownloadClientPath(string repositoryName, string deviceType,
            string serverPath, SyncRoot syncRoot)
        {
            var clientPath = ToClientPath(syncRoot, serverPath);
            return (clientPath, Path.GetDirectoryName(clientPath));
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
