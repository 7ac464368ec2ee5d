/*
 * Relays progress updates from the sync engine into a shared progress service and re-raises them
 * as events. Both observers run on the immediate scheduler, so each update is applied
 * synchronously on the thread that pushed it. Sync-level counters are copied into the service
 * under one lock. Per-file transfer updates are merged into the service's recently changed list
 * under a separate lock. GetSyncProgress and GetAllTransfers return copies taken under those same
 * locks.
 */
using DynamicData;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.ViewModels;

using System.Reactive;
using System.Reactive.Concurrency;

namespace Welletec.Cloud.UI.Models;

public class SyncProgressProxy : IEnableLogger
{
    private readonly object _itemsLock = new object();
    private readonly ISyncProgressBase _syncProgress;
    private readonly SourceList<ITransferProgress> _items;
    private readonly object _syncProgressLock = new object();
    public event Action<ITransferProgress>? On_TransferProgress;
    public event Action<ISyncProgressBase>? On_SyncProgress;

    public SyncProgressProxy(ISyncProgressService syncProgress)
    {
        _syncProgress = syncProgress;
        _items = syncProgress.RecentlyChangedItems;
        var immediateScheduler = ImmediateScheduler.Instance;
        SyncProgressObserver = Observer.Create<ISyncProgressBase>(OnSyncProgress).NotifyOn(immediateScheduler);
        TransferProgressObserver = Observer.Create<ITransferProgress>(OnTransferProgress).NotifyOn(immediateScheduler);
    }

    public IObserver<ITransferProgress> TransferProgressObserver { get; set; }

    public IObserver<ISyncProgressBase> SyncProgressObserver { get; }

    public ISyncProgressBase GetSyncProgress()
    {
        lock (_syncProgressLock)
        {
            // Copies every counter inside the lock so a caller never sees a mix of old and new
            // values from a concurrent OnSyncProgress.
            var syncProgress = new SyncProgressBase(_syncProgress.QueuedUploadFiles, _syncProgress.UploadCollection, _syncProgress.QueuedUploads, _syncProgress.QueuedUploadBytes, _syncProgress.QueuedDownloads, _syncProgress.QueuedDownloadBytes, _syncProgress.QueuedFileCount);
            return syncProgress;
        }
    }

    public IList<ITransferProgress> GetAllTransfers()
    {
        var items = new List<ITransferProgress>();
        lock (_itemsLock)
        {
            // Copies into a new list so callers can enumerate the result without holding the lock.
            foreach (var item in _items.Items)
                items.Add(item);
        }

        return items;
    }

    private void OnSyncProgress(ISyncProgressBase progress)
    {
        lock (_syncProgressLock)
        {
            // A null count means the update carries no download data, and the stored values are
            // left as they were. The byte count is read with .Value, so it must be set whenever
            // the count is.
            if (progress.QueuedDownloads != null)
            {
                _syncProgress.QueuedDownloads = progress.QueuedDownloads.Value;
                _syncProgress.QueuedDownloadBytes = progress.QueuedDownloadBytes.Value;
            }

            if (progress.QueuedUploads != null)
            {
                _syncProgress.QueuedUploadFiles = progress.QueuedUploadFiles;
                _syncProgress.UploadCollection = progress.UploadCollection;
                _syncProgress.QueuedUploads = progress.QueuedUploads.Value;
                _syncProgress.QueuedUploadBytes = progress.QueuedUploadBytes.Value;
                _syncProgress.QueuedFileCount = progress.QueuedFileCount;
            }
        }

        On_SyncProgress?.Invoke(progress);
    }

    private void OnTransferProgress(ITransferProgress progress)
    {
        lock (_itemsLock)
        {
            // Entries are keyed by path and direction, so the same file uploaded and downloaded
            // gives two entries. A later update for an existing entry is merged into it with
            // UpdateFrom rather than replacing it.
            var existingItem = _items.Items.SingleOrDefault(item => item.FullPath == progress.FullPath && item.IsUpload == progress.IsUpload);
            if (existingItem == null)
            {
                existingItem = progress;
                existingItem.UpdateFrom(progress);
                _items.Add(existingItem);
            }
            else
            {
                existingItem.UpdateFrom(progress);
            }
        }

        // Handlers receive the incoming update, not the stored entry, and only after the lock is
        // released.
        On_TransferProgress?.Invoke(progress);
    }

    public void ClearTransfers()
    {
        lock (_itemsLock)
            _items.Clear();
    }
}
