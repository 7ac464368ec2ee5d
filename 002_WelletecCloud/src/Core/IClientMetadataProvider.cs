using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// What the client knows about the local side: the sync roots, the queue of local changes
    /// waiting to be uploaded, and the finalized and failed transfers.
    /// </summary>
    public interface IClientMetadataProvider : IDisposable
    {
        ClientInfo ClientInfo { get; }

        IObservable<FinalizedRecordChange> FinalizeItemChange { get; }

        void Start();

        void PauseSync();

        void ResumeSync();

        List<SyncRoot> GetSyncRoots();

        List<SyncRoot> GetSyncRoots(Func<SyncRoot, bool> predicate);

        List<SyncRoot> GetSyncRootsByRepository(string repositoryName);

        Task<Dictionary<string, bool>> GetSyncRootDescendantsAsync(SyncRoot syncRoot);

        Task<SyncRoot> AddSyncRoot(SyncRoot syncRoot, string deviceType, Dictionary<string, bool> selections);

        Task AddRestoreSyncRoot(SyncRootRecord syncRoot, string deviceType);

        Task AddMigratedThirdPartAppSyncRoot(SyncRoot syncRoot, Dictionary<string, bool> selections, List<SyncRoot> rootsToRemove);

        Task UpdateSyncRoot(SyncRoot syncRoot, Dictionary<string, bool> selections);

        Task UpdateSyncRootRange(List<SyncRootRecord> syncRoots);

        Task RemoveSyncRoot(SyncRoot syncRoot);

        Task RemoveAllSyncRoots();

        Task RemoveAllSyncRoots(string repositoryName);

        Task EnableSyncRoots(string repositoryName, bool enable);

        Task SetRootSynced(string repositoryName);

        bool GetIsFolderAdded();

        void SetIsFolderAdded(bool value);

        void EnqueueFileDrop(IList<FileDropped> drops);

        void EnqueueQueuedFileDrops();

        Task ProcessFileDrop(FileDropped drop, CancellationToken cancellationToken);

        Task PollExisting(List<string> paths, CancellationToken cancellationToken);

        List<Change> GetAllChanges(params ChangeType[] types);

        bool HasChanges(params ChangeType[] types);

        Task<(bool, List<UploadFailedItem>)> GetAllUploadFailedItems();

        Task DeleteUploadFailedItem(UploadFailedItem item, bool notify);

        Task<(bool, List<FinalizedRecord>)> GetFinalizedContentsByPath(string path);

        Task FinalizeUpload(Change change, string checksum);

        Task FinalizeDownload(string clientPath, string repositoryName, string serverPath, string checksum, long size);

        Task RecordUploadFailure(Change change, string error);

        Task OperationQueueWait();

        void OperationQueueRelease();

        void OperationQueueCleanup();
    }
}
