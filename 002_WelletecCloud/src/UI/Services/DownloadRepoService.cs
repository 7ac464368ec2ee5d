using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Newtonsoft.Json;
using Splat;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Welletec.Cloud.UI.Services
{
    public class DownloadRepoService : IEnableLogger
    {

        private readonly SyncDataContext _context;
        private readonly IPathResolver _pathResolver;

        protected SyncDataContext Context { get => _context; }

        protected IPathResolver PathResolver { get => _pathResolver; }

        public DownloadRepoService(SyncDataContext context, IPathResolver pathResolver)
        {
            _context = context;
            _pathResolver = pathResolver;
        }

        /// <summary>
        /// Shared with DownloadAllContentByRepository; it holds null until the first download
        /// starts.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// Fire-and-forget: the cancel runs on the thread pool, and any error is only logged at
        /// debug level. It does nothing if no download has started yet.
        /// </summary>
        public async void CancelDownload()
        {
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        if (cts == null)
                        {
                            return;
                        }

                        cts.Cancel();
                    }
                    catch (Exception ex)
                    {
                        this.Log().Debug("Error while cancelling download :" + ex.Message);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.Log().Debug("Error while cancelling download :" + ex.Message);
            }

        }
        /// <summary>
        /// Returns the overall status together with the number of completed and failed files. For
        /// example, three completed files and one failed file give (Failed, 3, 1).
        /// </summary>
        public async Task<(DownloadServiceStatus status, int completeCount, int failedCount)> DownloadAllContentByRepository(DeviceViewModel selectedDevice, CancellationTokenSource cancellationTokenSource)
        {
            // A ConcurrentBag is used because the tasks for each root folder add to it in
            // parallel.
            var downloadStatus = new ConcurrentBag<DownloadServiceStatus>();
            try
            {
                cts = cancellationTokenSource;
                var token = cts.Token;
                // A source that is already cancelled goes straight to the cancellation catch
                // below, with zero counts.
                token.ThrowIfCancellationRequested();

                var downloadsDirectory = new System.IO.DirectoryInfo(Context.AppDataContext.ClientInfo.DefaultDownloadsPath);
                if (!downloadsDirectory.Exists)
                    downloadsDirectory.Create();



                //Download files only. 
                var commandRecords = await Context.ServerMetadata.GetRepositoryRootFolders(selectedDevice.Name).ConfigureAwait(false);

                Repository repository = this.Context.ServerMetadata.GetRepositoryByName(selectedDevice.Name);

                // For these two names, only the root folder whose server path is the separator
                // followed by the device name is kept. Other roots in the repository are not
                // downloaded.
                if (repository.Name == "VZMOBILE" || repository.Name == "VZ_TABLET") // need to download contents in inner folder
                {
                    commandRecords = commandRecords.Where(rc => rc.ServerPath == $"{Welletec.CrossCutting.PathHelper.ServerDirectorySeparatorChar}{selectedDevice.DeviceName}").ToList();
                    if (repository.Name == "VZ_TABLET")
                    {
                        repository.DeviceType = repository.Name;
                    }
                }

                // A drive keeps files at its top level too, so its root is the repository's own.
                if (repository.Name.ToUpper() == "VZWEB" || repository.Name.ToUpper() == Constants.DEVICE_TYPE_VDRIVE)
                {
                    // These repositories are downloaded from a single root at the server separator
                    // instead of from their listed root folders.
                    commandRecords = [new Command { ServerPath = Welletec.CrossCutting.PathHelper.ServerDirectorySeparator }];
                }

                await Task.WhenAll(
                commandRecords.Select(async root =>
                {
                    token.ThrowIfCancellationRequested();
                    var descentantCommandRecords = await this.Context.ServerMetadata.GetDescendantCommandRecordsByRepositoryPath(selectedDevice.Name, Welletec.CrossCutting.PathHelper.MakeServerPathTerminated(root.ServerPath)).ConfigureAwait(false);
                    // A record with no checksum is treated as a folder, and a record with a
                    // checksum as a file.
                    var downloadFolders = descentantCommandRecords.Where(cc => cc.Checksum == null).ToList();
                    var downloadFiles = descentantCommandRecords.Where(cc => cc.Checksum != null).ToList();
                    // One sync root per root folder, shared by every file and folder under it.
                    var syncRoot = GetSyncRoot(root, repository.Name);

                    foreach (var fileItem in downloadFiles)
                    {
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            var change = new Change();
                            change.ServerDownstreamChanges = new DownstreamChanges();
                            change.ServerDownstreamChanges.Checksum = fileItem.Checksum;
                            change.ServerDownstreamChanges.RepositoryCommands = new List<(Repository, Command)>();
                            change.ServerDownstreamChanges.RepositoryCommands.Add((repository, fileItem));

                            await (Context.CreateSyncServiceFactory().CreateDownloadFileCreateTask(change, syncRoot, false) as DownloadFileCreateTask)
                                .Execute(token)
                                .ConfigureAwait(false);

                            this.Log().Debug($"Downloading Repo:{selectedDevice.Name} from the root folder: {root.ServerPath} and the file is: {fileItem.ServerPath}");
                            downloadStatus.Add(DownloadServiceStatus.Completed);
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation inside the file loop stops only this root's loop. If it
                            // is not seen again later, the method finishes normally, and this
                            // Cancelled entry still makes the result Cancelled.
                            downloadStatus.Add(DownloadServiceStatus.Cancelled);
                            break;
                        }
                        catch (OutOfMemoryException ex)
                        {
                            this.Log().Error(ex, $"Large file failed to download. Path: {fileItem.ServerPath} and Size: {fileItem.Size}");
                            // A failing file is counted and the loop moves on to the next file, so
                            // one bad file does not stop the repository download.
                            downloadStatus.Add(DownloadServiceStatus.Failed);
                        }
                        catch (Exception ex)
                        {
                            this.Log().Error(ex, $"Error while downloading the file with path: {fileItem.ServerPath} and Size: {fileItem.Size}");
                            downloadStatus.Add(DownloadServiceStatus.Failed);
                        }
                    }

                    // Handle Empty folders
                    await Task.WhenAll(
                    downloadFolders
                      .Where(item =>
                                !downloadFiles.Any(file => item.IsParentOf(file))
                                && !downloadFolders.Any(fold => item.IsParentOf(fold))
                                )
                      .Select(
                            async folderItem =>
                            {
                                token.ThrowIfCancellationRequested();
                                var (clientPath, _) = Context.PathMetadataProvider.GetDownloadClientPath(repository.Name, repository.DeviceType, folderItem.ServerPath, syncRoot);

                                // An existing folder at the client path is deleted with all its
                                // contents, so each empty folder ends up recreated empty.
                                if (new System.IO.DirectoryInfo(clientPath).Exists)
                                    System.IO.Directory.Delete(clientPath, true);

                                System.IO.Directory.CreateDirectory(clientPath);
                                this.Log().Debug($"Downloading Repo:{selectedDevice.Name} from the root folder: {root.ServerPath} and the folder is: {folderItem.ServerPath}");
                            })).ConfigureAwait(false);
                })).ConfigureAwait(false);

                cts.Dispose();
            }
            catch (OperationCanceledException ex)
            {
                // This path returns early, so the downloads cache below is not deleted after a
                // cancellation.
                this.Log().Error(ex, "cancel request invoked");
                cts.Dispose();
                return (DownloadServiceStatus.Cancelled,
                    downloadStatus.Where(x => x == DownloadServiceStatus.Completed).Count(),
                    downloadStatus.Where(x => x == DownloadServiceStatus.Failed).Count());
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to download the repository {selectedDevice}");
                // A failure outside the file loop adds a Failed entry, so the final status becomes
                // Failed unless a Cancelled entry is also present.
                downloadStatus.Add(DownloadServiceStatus.Failed);
                cts.Dispose();
            }

            // Delete Cache
            var cachePath = $"{Context.ClientMetadata.ClientInfo.CachePath}{Path.DirectorySeparatorChar}downloads-content";
            // The downloads cache is removed after both the success path and the general failure
            // path.
            if (Directory.Exists(cachePath))
                Directory.Delete(cachePath, true);

            // Status precedence is Cancelled, then Failed, then Success. An empty bag therefore
            // yields Success with zero counts.
            return (downloadStatus.Contains(DownloadServiceStatus.Cancelled) ? DownloadServiceStatus.Cancelled :
                downloadStatus.Contains(DownloadServiceStatus.Failed) ? DownloadServiceStatus.Failed :
                DownloadServiceStatus.Success,
                downloadStatus.Where(x => x == DownloadServiceStatus.Completed).Count(),
                downloadStatus.Where(x => x == DownloadServiceStatus.Failed).Count());
        }

        public async Task RunSafeAsync(Func<Task> task)
        {
            try
            {
                // Awaits the task and logs any exception without rethrowing it, so the returned
                // task always completes successfully.
                await task().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to form backtrack enabled repositories from repositories server.");
            }
        }
        private SyncRoot GetSyncRoot(Command rootCommand, string repoName)
        {
            var serverPath = rootCommand.ServerPath;
            // For the single-root repositories the local path is left null. For all others, the
            // root's server path is mapped to a local path through the path resolver.
            var path = repoName.ToUpper() == "VZWEB" || repoName.ToUpper() == Constants.DEVICE_TYPE_VDRIVE
                        ? null
                        : PathResolver.MapServerToLocalPath(rootCommand.ServerPath);

            SyncRoot root = new SyncRootRecord
            {
                Active = true,
                Frequency = UpdateFrequency.EveryFileChange,
                Frozen = false,
                IsMetadataSet = false,
                IsPartiallySelected = false,
                Synced = false,
                ServerPath = serverPath,
                RepositoryName = repoName,
                OriginPath = path,
                Path = path,
                TransferMode = TransferMode.FullContent
            };

            return root;
        }

    }
}
