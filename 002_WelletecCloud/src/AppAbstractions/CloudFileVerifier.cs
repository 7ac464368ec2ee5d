using System.IO;
using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Compares a local file with the stored server item at its repository path.
    /// </summary>
    public class CloudFileVerifier : ICloudFileVerifier
    {
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;

        public CloudFileVerifier(IDigitalVaultClient client, IClientMetadataProvider clientMetadata, IServerMetadataProvider serverMetadata)
        {
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
        }

        public async Task<bool> IsInCloud(string clientPath, string checksum)
        {
            var root = _clientMetadata.GetSyncRoots(r => clientPath.StartsWith(r.TerminatedPath, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.Path.Length)
                .FirstOrDefault();
            if (root == null)
            {
                return false;
            }
            var serverPath = PathMetadataProvider.Combine(root.ServerPath, clientPath.Substring(root.Path.Length));
            var (found, command) = await _serverMetadata.GetStoredItem(root.RepositoryName, serverPath).ConfigureAwait(false);
            return found && string.Equals(command.Checksum, checksum, StringComparison.OrdinalIgnoreCase);
        }
    }
}
