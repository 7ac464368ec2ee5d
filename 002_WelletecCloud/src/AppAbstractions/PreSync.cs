using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Decides whether a sync pass is needed: local changes waiting, or repositories changed on
    /// the server since they were last listed.
    /// </summary>
    public class PreSync : IEnableLogger
    {
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IUpstreamLimiter _upstreamLimiter;
        private List<Repository> _serverRepositories = new List<Repository>();

        public bool HasAnyRepositoryChanges { get; private set; }

        public PreSync(IServerMetadataProvider serverMetadata, IClientMetadataProvider clientMetadata, IUpstreamLimiter upstreamLimiter)
        {
            _serverMetadata = serverMetadata;
            _clientMetadata = clientMetadata;
            _upstreamLimiter = upstreamLimiter;
        }

        public Task<bool> IsAllowedAndHasAnyUpstreamChanges()
        {
            return Task.FromResult(_upstreamLimiter.IsUploadAllowed
                                   && _clientMetadata.HasChanges(ChangeType.ClientUpload, ChangeType.ClientMove));
        }

        /// <summary>
        /// A repository counts as changed when the server lists one not stored locally, or one
        /// whose ETag differs from the stored one.
        /// </summary>
        public async Task Execute(CancellationToken cancellationToken)
        {
            var known = _serverMetadata.GetRepositories().ToDictionary(r => r.Name, r => r.ETag);
            _serverRepositories = await _serverMetadata.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            HasAnyRepositoryChanges = _serverRepositories.Any(r => !known.TryGetValue(r.Name, out var eTag) || eTag != r.ETag);
        }

        /// <summary>
        /// True when the backup repository's display name on the server differs from this
        /// device's name; the stored repository is then renamed to match.
        /// </summary>
        public async Task<bool> CheckDeviceNameChangeAndUpdateReferences()
        {
            var backupName = _clientMetadata.ClientInfo.BackupRepositoryName;
            var onServer = _serverRepositories.FirstOrDefault(r => r.Name == backupName);
            var displayName = _clientMetadata.ClientInfo.BackupRepositoryDisplayName;
            if (onServer == null || string.IsNullOrEmpty(onServer.DisplayName) || onServer.DisplayName == displayName)
            {
                return false;
            }
            this.Log().Info($"Device name changed on the server: {displayName} -> {onServer.DisplayName}");
            await _serverMetadata.SynchronizeRepositoriesMetadata(new List<Repository> { onServer }, CancellationToken.None)
                .ConfigureAwait(false);
            return true;
        }
    }
}
