/*
 * Seeds the cloud engine table with the local origin paths of the backup repository's active sync
 * roots. UpgradeAndSetUp filters the client's sync roots down to those paths, and
 * PopulateCloudEngineTable turns each path into a record and adds them all in one batch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.Platform
{
    public class ProjectionUpgrade : IProjectionUpgrade
    {
        private readonly UserSettings _userSettings;
        private readonly SyncDbProvider _syncDbProvider;

        private readonly IClientMetadataProvider _clientMetadataProvider;

        public ProjectionUpgrade(SyncDataContext syncDataContext)
        {
            _syncDbProvider = syncDataContext.SyncDbProvider;
            _clientMetadataProvider = syncDataContext.ClientMetadata;
            _userSettings = syncDataContext.AppDataContext.UserSettings;
        }

        public async Task UpgradeAndSetUp()
        {
            // lookup list of subscribed paths to mark as local within cloud engine table.
            var subscribed = _clientMetadataProvider.GetSyncRoots(s =>
                s.Active && s.RepositoryName == _clientMetadataProvider.ClientInfo.BackupRepositoryName)
                .Select(s => s.OriginPath).ToList();

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // context.
            await PopulateCloudEngineTable(subscribed).ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task PopulateCloudEngineTable(List<string> localPaths)
        {
            // Each path becomes one record built with an empty string and true; when no root
            // matches, an empty list is still passed to AddRange.
            List<CloudEngineRecord> rootFolderRecords = localPaths.Select(s => new CloudEngineRecord(s, string.Empty, true)).ToList();

            await _syncDbProvider.CloudEngineTable.AddRange(rootFolderRecords, false).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
