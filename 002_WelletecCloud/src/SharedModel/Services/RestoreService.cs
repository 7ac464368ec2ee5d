/*
 * Builds restore sync roots for a server repository and queues them. Root folders are read from
 * server metadata and mapped to local paths. They are then stored in client metadata as restore
 * roots, and their descendant records are registered on the server as pending restore items.
 * EnqueueRestore drives the flow: it builds the records with CreateSyncRoots and calls
 * RemoveSyncRoots first, so a repeated enqueue replaces earlier roots instead of stacking on them.
 * The public entry points take either a repository name, resolved by FindRepository, or a
 * Repository object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.SharedModel.Services
{
    public class RestoreService : IEnableLogger
    {
        /// <summary>
        /// Holds both the client and the server metadata stores, and every lookup and write in this
        /// class goes through it.
        /// </summary>
        private readonly SyncDataContext _context;

        protected SyncDataContext Context => _context;

        private readonly IPathResolver _pathResolver;

        protected IPathResolver PathResolver => _pathResolver;

        public RestoreService(SyncDataContext context, IPathResolver pathResolver)
        {
            this._context = context;
            this._pathResolver = pathResolver;
        }

        protected async Task<List<SyncRootRecord>> CreateSyncRoots(string repositoryName)
        {
            if (repositoryName is null)
            {
                throw new ArgumentNullException(nameof(repositoryName));
            }

            Repository repository;
            try
            {
                // Throws ArgumentException when no repository has this name, so the overload below
                // never receives null from this path.
                repository = FindRepository(repositoryName);
            }
            catch (Exception)
            {
                throw;
            }
            return await CreateSyncRoots(repository);
        }

        protected async Task<List<SyncRootRecord>> CreateSyncRoots(Repository repository)
        {
            if (repository is null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            // Each server root folder yields one record. Its Path and OriginPath are both the
            // local path resolved from its ServerPath, and it is marked active, unsynced, unfrozen
            // and in Restore mode. An empty folder list gives an empty list.
            return (await Context.ServerMetadata.GetRepositoryRootFolders(repository)).Select(x => new
            {
                ServerPath = x.ServerPath,
                LocalPath = PathResolver.MapServerToLocalPath(x.ServerPath)
            }).Select(x => new SyncRootRecord
            {
                Active = true,
                Frequency = UpdateFrequency.Frequent,
                Frozen = false,
                IsMetadataSet = false,
                IsPartiallySelected = false,
                Synced = false,
                ServerPath = x.ServerPath,
                RepositoryName = repository.Name,
                OriginPath = x.LocalPath,
                Path = x.LocalPath,
                TransferMode = TransferMode.Restore
            }).ToList();
        }

        public async Task RemoveSyncRoots(string repositoryName, List<SyncRoot> enqueuedSyncRoots)
        {
            if (enqueuedSyncRoots is null)
            {
                throw new ArgumentNullException(nameof(enqueuedSyncRoots));
            }

            // Only roots already stored for this repository are removed locally. Matching is by
            // Path, ignoring case, so C:\Data and c:\data count as the same root.
            List<SyncRoot> syncRoots = Context.ClientMetadata.GetSyncRootsByRepository(repositoryName);
            await Task.WhenAll(
                enqueuedSyncRoots.Select(x =>
                {
                    if (syncRoots.Count(sr =>
                              string.Equals(sr.Path, x.Path, StringComparison.InvariantCultureIgnoreCase)) > 0)
                    {
                        return Context.ClientMetadata.RemoveSyncRoot(x);
                    }
                    return Task.CompletedTask;
                }));

            // Pending restore items are cleared on the server for every enqueued root, whether or
            // not a local root matched. This happens only after all local removals have finished.
            await Task.WhenAll(enqueuedSyncRoots.Select(x => Context.ServerMetadata.RemovePendingRestoreItems(x)));
        }

        /// <summary>
        /// Enqueues the restore of all combined to the given repository
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public async Task<List<SyncRoot>> EnqueueRestore(string repositoryName)
        {
            if (repositoryName is null)
            {
                throw new ArgumentNullException(nameof(repositoryName));
            }

            Repository repository;
            try
            {
                repository = FindRepository(repositoryName);
            }
            catch (Exception)
            {
                throw;
            }
            return await EnqueueRestore(repository);
        }

        /// <summary>
        /// Enqueues the restore of all combined to the given repository
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public async Task<List<SyncRoot>> EnqueueRestore(Repository repository)
        {
            if (repository is null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            var rootFolders = (await Context.ServerMetadata.GetRepositoryRootFolders(repository)).ToList();
            // Task.WhenAll keeps input order, so subfolders[i] holds the descendants of
            // rootFolders[i], and the Zip below depends on that pairing.
            var subfolders = await Task.WhenAll(rootFolders.Select(x => Context.ServerMetadata.GetDescendantCommandRecordsByRepositoryPath(repository, x.ServerPath)));
            // Reads the root folders from the server a second time. Records are matched to the
            // lists above by ServerPath, not by index.
            List<SyncRootRecord> syncRoots = await CreateSyncRoots(repository);
            foreach (var syncRoot in syncRoots)
            {
                this.Log().Debug("Queued restore folder {0} to {1}", syncRoot.ServerPath, syncRoot.Path);
            }


            // Clears earlier roots and pending items for these paths first, so the additions below
            // start from an empty state.
            await RemoveSyncRoots(repository.Name, syncRoots.ToList<SyncRoot>());

            foreach (var enqueued in syncRoots)
            {
                // Only the folders fetched as descendants of the root with the same server path
                // are attached to that root.
                IEnumerable<Command> subfoldersOfEnqueued = rootFolders.Zip(subfolders, (r, s) => new { r.ServerPath, Records = s })
                    .Where(p => string.Equals(p.ServerPath, enqueued.ServerPath, StringComparison.Ordinal))
                    .SelectMany(p => p.Records).Where(x => x.Checksum == null).ToList();
                // Roots are added one at a time, with the client record before its pending server
                // items. Only descendants with a null Checksum are registered, so a root with none
                // gets an empty item list.
                await Context.ClientMetadata.AddRestoreSyncRoot(enqueued, repository.DeviceType);
                await Context.ServerMetadata.AddPendingRestoreItems(enqueued, subfoldersOfEnqueued);
            }
            return syncRoots.ToList<SyncRoot>();
        }

        /// <summary>
        /// Conveniance function to find and validate a repository by name
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        protected Repository FindRepository(string repositoryName)
        {
            // A null lookup result becomes an ArgumentException, which both string overloads pass
            // on to their callers.
            Repository repository = Context.ServerMetadata.GetRepositoryByName(repositoryName);
            if (repository is null)
            {
                throw new ArgumentException(nameof(repositoryName));
            }
            return repository;
        }
    }
}
