/*
 * Serves a virtual file view from server metadata and fetches file content on demand into a local
 * cache. The Load methods and CreateOnDemandChild turn repository records and Commands into
 * ProjectedFileInfo entries. FetchPlaceHolderData resolves a Command by unique id, or failing that
 * by client path, and marks it HydrationRequested. It then hands the Command to the hydration
 * service and waits on a per-checksum awaiter until NotifyCacheContentReady completes it and the
 * cached file exists. The awaiters sit in a static dictionary shared by all instances, with one
 * reference counted per waiter, so concurrent requests for one checksum share a single wait.
 */
using System.IO;
using System.Threading;
using Welletec.Cloud;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Models;

public class CloudRemoteServerHandler : IEnableLogger, ICloudRemoteServerHandler
{
    private static readonly ReaderWriterLockSlim Lock = new(LockRecursionPolicy.NoRecursion);
    /// <summary>
    /// Keyed by content checksum. Every access locks on the dictionary itself, and each entry
    /// counts how many pending waits hold it.
    /// </summary>
    private static readonly Dictionary<string, CountRefTaskCompletionSource<bool>> ContentAwaiters = new();
    private readonly IHydrationService _hydrationService;
    private readonly IDehydrationService _dehydrationService;
    private readonly IPlatform _platform;
    private readonly SyncDataContext _syncDataContext;
    /// <summary>
    /// Cached content is stored as a file named by its checksum inside this directory; see
    /// CacheFilePath.
    /// </summary>
    private readonly string FileCachePath = ClientInfo.Instance.CachePath;
    public CloudRemoteServerHandler(SyncDataContext syncDataContext,
        IHydrationService hydrationService, IDehydrationService dehydrationService)
    {
        _syncDataContext = syncDataContext;
        _platform = syncDataContext.Platform;
        _hydrationService = hydrationService;
        _dehydrationService = dehydrationService;
    }

    /// <summary>
    /// Only repositories for which IsVDrive(currentDeviceName) is true become entries. Each is a
    /// directory of size 0 with all four times set to the repository's last-modified local time.
    /// DisplayName is used as the name only when the platform accepts it as a file name; otherwise
    /// Name is used.
    /// </summary>
    public List<ProjectedFileInfo> LoadRootRepositories(string currentDeviceName)
    {
        var returnList = new List<ProjectedFileInfo>();
        var repositories = _syncDataContext.ServerMetadata.GetRepositories().Where(x => x.IsVDrive(currentDeviceName)).ToList();
        var repositoryNodes = repositories.Select(r => new ProjectedFileInfo(r.ItemUniqueId, r.Name, 0,
            true,
            r.LastModified.LocalDateTime,
            r.LastModified.LocalDateTime,
            r.LastModified.LocalDateTime,
            r.LastModified.LocalDateTime,
            default,  
            FileAttributes.Directory, _platform.IsValidFileName(r.DisplayName) ? r.DisplayName : r.Name, string.Empty));
       returnList = repositoryNodes.ToList();
        return returnList;
    }

    /// <summary>
    /// Parsing UniqueId as a Guid throws on malformed text. Device types other than VZWEB and
    /// VDRIVE list the repository's root folders; those two list the children of the server root
    /// separator. Results are deduplicated by ServerPath, keeping the first entry for each path.
    /// </summary>
    public async Task<List<ProjectedFileInfo>> LoadSyncRoots(string UniqueId)
    {
        Guid uniqueId = new Guid(UniqueId);
        IServerMetadataProvider serverMetadata = _syncDataContext.ServerMetadata;
        RepositoryRecord? repo = serverMetadata.GetRepositoryById(uniqueId);
        var repositoryNodes =
        (await (repo.DeviceType != "VZWEB" && repo.DeviceType != "VDRIVE"
        ? serverMetadata.GetRepositoryRootFolders(repo)
        : serverMetadata.GetChildItems(repo, PathHelper.ServerDirectorySeparator)).ConfigureAwait(false))
            .Select(r =>
                (r, new ProjectedFileInfo(r.ItemUniqueId, repo.Name, r)))
            .ToList()
            .DistinctBy(x => x.Item2.ServerPath)
            .Select(s => s.Item2)
            .ToList();
        return repositoryNodes;
    }
    
    /// <summary>
    /// Uses the same ServerPath deduplication. Entries get an empty repo name, so each Name comes
    /// from the last segment of the server path.
    /// </summary>
    public async Task<List<ProjectedFileInfo>> LoadChildren(string UniqueId)
    {
        Guid uniqueId = new Guid(UniqueId);
        var repositoryNodes =
            (await _syncDataContext.ServerMetadata.GetChildrenByUniqueId(uniqueId)
                .ConfigureAwait(false))
            .Select(r =>
                (r, new ProjectedFileInfo(r.ItemUniqueId, string.Empty, r)))
            .ToList()
            .DistinctBy(x => x.Item2.ServerPath)
            .Select(s => s.Item2)
            .ToList();
        return repositoryNodes; 
    }

    public async Task<string> GetGuid(string repoName, string path)
    {
        var command = (await _syncDataContext.ServerMetadata.GetStoredItem(repoName, path).ConfigureAwait(false)).metaOperationData;
        return command.ItemUniqueId;
    }
 
    /// <summary>
    /// Returns null when the stored-item lookup reports not found through its first flag.
    /// </summary>
    public async Task<ProjectedFileInfo?> CreateOnDemandChild(string serverPath, string repoName)
    {
        var result = await _syncDataContext.ServerMetadata.GetStoredItem(repoName, serverPath).ConfigureAwait(false);
        if (result.Item1) {
            return new ProjectedFileInfo(result.metaOperationData.ItemUniqueId, repoName, result.metaOperationData);
        }
        return null;
    }

    public ProjectedFileInfo ConvertToProjectedFolder(Command item)
    {
        return new ProjectedFileInfo(item.ItemUniqueId, string.Empty, item);
    }
    
    public void ClearCachePath(string cachedFilePath)
    {
        _dehydrationService.OnCleanCachedFile(cachedFilePath);
    }
    
    /// <summary>
    /// A dehydrated command is reported as not found with an explanatory message. Any other command
    /// is queued for hydration and awaited until its content is cached. The cache path is built
    /// from the checksum even when Found ends up false.
    /// </summary>
    public async Task<PlaceHolderData> FetchPlaceHolderData(string uniqueId, string clientPath)
    {
        (bool, Command?) placeHolderData = new(false, null);
        try
        {
            Guid uid = new Guid(uniqueId);
            placeHolderData = await _syncDataContext.ServerMetadata.GetStoredItemByUniqueId(uid).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A malformed Guid or a failing lookup is treated as not found, so the path-based
            // fallback still runs.
            placeHolderData.Item1 = false;
        }
        if (!placeHolderData.Item1)
        {
            // The client path is split into repository guid and relative path, and the commands
            // table is searched with them.
            var rslt = _syncDataContext.PathMetadataProvider.GetServerPath(clientPath);
            var curCommand = await _syncDataContext.RepoDbProvider.CommandsTable.FindByRepositoryPath(rslt.RepositoryGuid, rslt.RepoRelativePath).ConfigureAwait(false);
            if (curCommand is not null)
                placeHolderData = new(true, curCommand);
        }
        
        string msg = "Success";
        if (placeHolderData.Item1)
        {
            if (placeHolderData.Item2.FileState == Core.FileState.Dehydrated)
            {
                placeHolderData.Item1 = false;
                msg = $"File is in Dehydrated state for the server path: {placeHolderData.Item2.ServerPath} ";
            }
            else
            {
                await _syncDataContext.ServerMetadata.SetStoreFileState(placeHolderData.Item2, Core.FileState.HydrationRequested).ConfigureAwait(false);
                _hydrationService.ProcessRequest(placeHolderData.Item2);

                // Gives true only when NotifyCacheContentReady signalled success and the
                // checksum-named cache file exists afterwards.
                var awaiter = await WaitForCacheContentReady(placeHolderData.Item2).ConfigureAwait(false);
                placeHolderData.Item1 = awaiter;
                if (!placeHolderData.Item1)
                {
                    msg = $"Error while releasing the content awaiter for server path: {placeHolderData.Item2.ServerPath}";
                }
            }
        }
        // Item2 is null here when neither lookup found a command, and CacheFilePath then returns
        // null.
        var result = new PlaceHolderData(placeHolderData.Item1, CacheFilePath(placeHolderData.Item2?.Checksum), msg);
        return result;
    }
    
    private string? CacheFilePath(string checksum)
    {
        // A null or empty checksum yields null. Otherwise, for example, checksum "abc" gives
        // FileCachePath combined with "abc".
        return string.IsNullOrEmpty(checksum) ? default : Path.Combine(FileCachePath, checksum);
    }

    private bool IsContentCached(string checksum, long fileSize)
    {
        // Checks only that the checksum-named file exists.
        return new FileInfo(CacheFilePath(checksum)).Exists;
    }
    
    /// <summary>
    /// The awaiter is registered before the cache check, so the entry already exists when a
    /// notification arrives. Each path releases its reference exactly once: at once if the file is
    /// cached, or in the continuation after the awaiter completes. Completion depends on
    /// NotifyCacheContentReady being called for this checksum.
    /// </summary>
    private Task<bool> WaitForCacheContentReady(Command command)
    {
        var contentAwaiter = GetContentAwaiter(command.Checksum);
        // Already cached content releases its reference and returns at once.
        if (IsContentCached(command.Checksum, command.Size))
        {
            ReleaseContentAwaiter(command.Checksum);
            return Task.FromResult(true);
        }
            
        return contentAwaiter.Task
            .ContinueWith(t =>
            {
                ReleaseContentAwaiter(command.Checksum);
                // Returns false if the awaiter was cancelled, faulted or set to false, or if the
                // cache file still does not exist.
                return !t.IsCanceled && !t.IsFaulted && t.Result && IsContentCached(command.Checksum, command.Size);
            });
    }
    
    /// <summary>
    /// Creates the entry the first time a checksum is requested and adds one reference per caller,
    /// so concurrent requests for the same checksum wait on the same task.
    /// </summary>
    private static TaskCompletionSource<bool> GetContentAwaiter(string checksum)
    {
        lock (ContentAwaiters)
        {
            CountRefTaskCompletionSource<bool> contentAwaiter;
            if (!ContentAwaiters.ContainsKey(checksum))
            {
                // RunContinuationsAsynchronously keeps continuations from running inline on the
                // thread that calls TrySetResult, which holds the dictionary lock.
                contentAwaiter = new CountRefTaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                ContentAwaiters[checksum] = contentAwaiter;
            }
            else
            {
                contentAwaiter = ContentAwaiters[checksum];
            }
            contentAwaiter.AddRef();
            return contentAwaiter;
        }
    }
    /// <summary>
    /// Drops one reference and removes the entry when the count reaches zero, so a later request
    /// gets a fresh, uncompleted awaiter. Unknown checksums are ignored.
    /// </summary>
    private static void ReleaseContentAwaiter(string checksum)
    {
        lock (ContentAwaiters)
        {
            if (!ContentAwaiters.ContainsKey(checksum)) return;
            int newRefCount = ContentAwaiters[checksum].Release();
            if (newRefCount == 0)
            {
                ContentAwaiters.Remove(checksum);
            }
        }
    }

    /// <summary>
    /// When no one is currently waiting on the checksum, the signal is dropped. TrySetResult
    /// ignores any completion after the first.
    /// </summary>
    public void NotifyCacheContentReady(string checksum, bool ready = true)
    {
        lock (ContentAwaiters)
        {
            if (!ContentAwaiters.ContainsKey(checksum)) return;
            ContentAwaiters[checksum].TrySetResult(ready);
        }
    }

    /// <summary>
    /// Returns the stored content token only when it is non-null and the MIME type derived from
    /// ActualServerPath contains image/, audio/ or video/, ignoring case; for example, video/mp4
    /// matches. An unknown path returns null.
    /// </summary>
    public async Task<string?> GetContentTokenAsync(string clientPath)
    {
        var pathParts = _syncDataContext.PathMetadataProvider.GetServerPath(clientPath);
        var getStoredItemResult = await _syncDataContext.ServerMetadata.GetStoredItem(pathParts.RepositoryName, pathParts.ServerRelativePath).ConfigureAwait(false);
        var command = getStoredItemResult.metaOperationData;
        if (command == null) return null;

        var mediaFileTypes = new[] { "image/", "audio/", "video/" };
        string currentMimeType = MimeTypesMap.GetMimeType(command.ActualServerPath);
        var isMedia = mediaFileTypes.Any(value =>
            currentMimeType.Contains(value, StringComparison.OrdinalIgnoreCase));
        return ((command.ContentToken != null) & isMedia) ? command.ContentToken : null; 
    }
}
