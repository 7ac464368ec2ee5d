/*
 * Runs post-update maintenance on the local sync and repository stores, in a fixed order from
 * Execute. A one-time step, guarded by the presence of a DB version table, rewrites sync root
 * paths so that a device folder named after a repository's name becomes one named after its
 * display name. A cleanup step then drops, from both stores, any repository with sync roots
 * outside the devices path. When the update settings ask for it, the stored ETags of all cached
 * repositories are cleared and the update is marked done.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.SharedModel.Services;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Update;

public class DbUpgrade : IUpgrade, IEnableLogger
{
    private readonly IServerMetadataProvider _serverMetadataProvider;
    private readonly SyncDbProvider _syncDbProvider;
    private readonly RepoDbProvider _repoProvider;
    private readonly Cloud.Abstractions.IPlatform _platform;
    private readonly string _devicesPath;
    private readonly UpdateSettings _updateSettings;
    /// <summary>
    /// Repository that both maintenance steps leave alone; the rename step matches it exactly, the
    /// cleanup step ignoring case.
    /// </summary>
    private readonly string _backupRepositoryName;

    public DbUpgrade(SyncDbProvider syncDbProvider, RepoDbProvider repoProvider,
        IServerMetadataProvider serverMetadataProvider,
        Cloud.Abstractions.IPlatform platform, string backupRepositoryName, string devicesPath,
        UpdateSettings updateSettings)
    {
        _syncDbProvider = syncDbProvider;
        _repoProvider = repoProvider;
        _platform = platform;
        _serverMetadataProvider = serverMetadataProvider;
        _devicesPath = devicesPath;
        _updateSettings = updateSettings;
        this._backupRepositoryName = backupRepositoryName;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        await UpdateLocalPath()
            .ConfigureAwait(false);

        await VerifyDbWithDevicesPath().ConfigureAwait(false);

        // SetDBUpdateDone is reached only if the ETag reset finishes, since
        // PerformFullSyncOnUpdate catches nothing and its exceptions leave Execute.
        if (_updateSettings.NeedToPerformDbUpdate)
        {
            this.Log().Info("DB Upgrade -> Fore full sync");
            await PerformFullSyncOnUpdate()
                .ConfigureAwait(false);
            _updateSettings.SetDBUpdateDone();
            this.Log().Info("DB Upgrade -> Done");
        }
    }

    private async Task UpdateLocalPath()
    {
        // Any exception is logged and swallowed, so Execute still goes on to the cleanup step.
        try
        {
            var isSchemaTableExisting = await _syncDbProvider.DbVersionTable.CheckIfTableExists()
                .ConfigureAwait(false);
            // The version table doubles as a done marker: once it exists, the rename step never
            // runs again.
            if (isSchemaTableExisting)
                return;

            // The table is created before any path is rewritten, so if a later step throws, the
            // next run returns at the existence check without retrying.
            await _syncDbProvider.DbVersionTable.CreateDbVersionTable()
                .ConfigureAwait(false);

            var repositories = _serverMetadataProvider.GetRepositories();
            foreach (var repo in repositories)
            {
                if (repo.Name == _backupRepositoryName)
                    continue;

                // No rename is needed when the display name equals the name, and a display name
                // the platform rejects as a file name cannot serve as a folder, so both cases keep
                // their paths.
                if (repo.Name == repo.DisplayName ||
                    !_platform.IsValidFileName(repo.DisplayName))
                    continue;

                var repoRoots = await _syncDbProvider.SyncRootCache
                    .QueryAll(r => r.RepositoryName == repo.Name).ConfigureAwait(false);

                if (repoRoots.Count <= 0)
                    continue;

                var repoRootsUpdated = repoRoots
                    .Select(root =>
                    {
                        // Only the device's folder right under the devices path is renamed;
                        // other occurrences of the same text in the path stay as they are.
                        var deviceFolder = PathHelper.MakeTerminated(Path.Combine(_devicesPath, repo.Name));
                        // If MakeTerminated appends one separator, the devices path is D:\Devices,
                        // the name is abc and the display name is Phone, the folder is
                        // D:\Devices\abc\ (15 chars) and abcd cannot match it. For root
                        // D:\Devices\abc\Pics, Substring(14) gives \Pics, so the new path is
                        // D:\Devices\Phone\Pics, and a root equal to D:\Devices\abc becomes
                        // D:\Devices\Phone.
                        if (PathHelper.MakeTerminated(root.Path).StartsWith(deviceFolder, StringComparison.OrdinalIgnoreCase))
                            root.Path = Path.Combine(_devicesPath, repo.DisplayName) + root.Path.Substring(deviceFolder.Length - 1);
                        return root;
                    })
                    .ToList();

                // UpdateRange receives every root of the repository, changed or not.
                await _syncDbProvider.SyncRootCache.UpdateRange(repoRootsUpdated).ConfigureAwait(false);
            }

            await _syncDbProvider.DbVersionTable.AddUpdateVersion().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception occurred while updating db schema version");
        }
    }

    private async Task VerifyDbWithDevicesPath()
    {
        try
        {
            var devicesPath = PathHelper.MakeTerminated(_devicesPath);
            // Each non-backup repository with at least one root outside the devices path is
            // removed. Grouping by name removes it once from the sync DB and then from the
            // repository DB, however many stray roots it has.
            var groupedSyncRoots = (await _syncDbProvider.SyncRootCache.QueryAll().ConfigureAwait(false))
                .Where(syncRoot => !syncRoot.RepositoryName.Equals(_backupRepositoryName, StringComparison.OrdinalIgnoreCase))
                .Where(mappedSyncRoot => !mappedSyncRoot.Path.StartsWith(devicesPath, StringComparison.OrdinalIgnoreCase))
                .GroupBy(g => g.RepositoryName);

            foreach (var syncRootGroup in groupedSyncRoots)
            {
                var deviceRepoName = syncRootGroup.Key;
                await _syncDbProvider.RemoveRepository(deviceRepoName).ConfigureAwait(false);
                await _repoProvider.RemoveRepository(deviceRepoName).ConfigureAwait(false);
            }

        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception occurred while cleaning tables on inconsistant devices path");
        }
    }

    private async Task PerformFullSyncOnUpdate()
    {
        // Every cached repository loses its ETag and the whole list is written back in one
        // UpdateRange.
        var repoList = _repoProvider.RepositoryCache.All();
        foreach (var repo in repoList)
        {
            this.Log().Info($"reset ETAG for {repo.Name} / {repo.DisplayName} ");
            repo.ETag = string.Empty;
        }
        await _repoProvider.RepositoryCache.UpdateRange(repoList).ConfigureAwait(false);
    }
}
