/*
 * Builds the list of recent uploads shown in the UI as one keyed cache of DisplayProgress entries,
 * with FullPath as the key. The entries come from four sources: files still queued, live transfer
 * progress, finalized records and failed-upload records. Constructor subscriptions add queued
 * files, track progress and refresh elapsed-time text on a timer. They also switch entries between
 * Paused and the normal states when certain tray notifications become active. Initialize must run
 * before finalize events reach the list, and LoadUploadedFiles replaces the cache contents with
 * the merged history. A shared set of queued paths keeps the same file from being added twice by
 * different sources.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.CrossCutting;
using DynamicData;
using DynamicData.Binding;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    // Keeps track of syncing files and notifications (pause status, no internet, daily limit hit)
    public class RecentFileListService : ReactiveObject, IFileLevelProgressService, IEnableLogger, IEnableMetricsEventManager
    {
        private readonly AppDataContext _appContext;
        private readonly SyncDataContext _syncDataContext;
        private readonly ISyncProgressService _recentFileService;
        private readonly IUploadDelayer _uploadDelayer;
        /// <summary>
        /// Keyed by DisplayProgress.FullPath, so AddOrUpdate with an existing path replaces that
        /// entry instead of adding a second one.
        /// </summary>
        private readonly SourceCache<DisplayProgress, string> _uploadsCache;
        private readonly ISysTrayNotifications _sysTrayNotifications;
        private readonly FinalizedItems _finalizedItems;
        
        /// <summary>
        /// Filled by the sorted Bind pipeline in the constructor, which holds at most
        /// UploadCollectionSize items and updates them on the main scheduler.
        /// </summary>
        private readonly ReadOnlyObservableCollection<DisplayProgress> _uploadCollection;
        public ReadOnlyObservableCollection<DisplayProgress> UploadCollection => _uploadCollection;
        
        // Get the range of values for uploads.db
        private const int UploadCollectionSize = 100;
        /// <summary>
        /// Age limit, in days, for loading finalized records and for showing failed records.
        /// </summary>
        private const int RecordsFromDays = 30;
        /// <summary>
        /// Local now minus 30 days, converted to a DateTimeOffset with the local offset. Failed
        /// records first seen before this moment are left out of the list and of AnyItemFailed.
        /// </summary>
        public DateTimeOffset DateTimeOffsetRecordsFromDays => DateTime.Now.AddDays(-RecordsFromDays);
        private IDisposable _finalizeProgressDisposable;

        private int _itemCount;
        public int ItemCount
        {
            get => _itemCount;
            private set => this.RaiseAndSetIfChanged(ref _itemCount, value);
        }

        /// <summary>
        /// The pause state that OnPause last applied. It starts false, so a first "not paused"
        /// signal changes nothing.
        /// </summary>
        private bool _isPaused;
        private bool _isLoaded;
        public bool IsLoaded
        {
            get => _isLoaded;
            private set => this.RaiseAndSetIfChanged(ref _isLoaded, value);
        }    
        
        private bool _anyItemFailed;
        public bool AnyItemFailed
        {
            get => _anyItemFailed;
            set => this.RaiseAndSetIfChanged(ref _anyItemFailed, value);
        }

        private readonly CompositeDisposable _bindings = new CompositeDisposable();
        //This tracks the files that have already been added to the uploads DB cache, to avoid duplicates when we check the metadata DB
        private readonly ConcurrentDictionary<string, string> _alreadyQueuedItems = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Serializes GetQueuedFiles, so two callers cannot both see a path as new and both return
        /// it.
        /// </summary>
        private readonly object _lockGetQueued = new object();

        private DisplayProgress _firstInProgressItem;
        public DisplayProgress FirstInProgressItem
        {
            get => _firstInProgressItem;
            set => this.RaiseAndSetIfChanged(ref _firstInProgressItem, value);
        }

        /// <summary>
        /// The subscriptions are created here and kept in _bindings, which this class never
        /// disposes. The finalize-record listener is added separately in Initialize.
        /// </summary>
        public RecentFileListService(AppDataContext appContext, SyncDataContext syncDataContext, ISyncProgressService recentFileService, IUploadDelayer uploadDelayer)
        {
            _appContext = appContext;
            _syncDataContext = syncDataContext;
            _recentFileService = recentFileService;
            _uploadDelayer = uploadDelayer;
            _sysTrayNotifications = appContext.ClientStatus.SysTrayNotifications;
            _finalizedItems = new FinalizedItems(_syncDataContext);
            _uploadsCache = new SourceCache<DisplayProgress, string>(x => x.FullPath);

            //Instantly load queued files if any
            this.WhenAnyValue(x => x._recentFileService.QueuedFileCount)
                .Where(x => x > 0)
                .DistinctUntilChanged()
                .Subscribe(x => AddAllQueuedFiles())
                .DisposeWith(_bindings);
            
            //This is the uploads collection
            _recentFileService
                .RecentlyChangedItems.Connect()
                .AutoRefresh(x => x.IsUpload)
                .Filter(x => x.IsUpload)
                .SelectMany(x => x)
                .Where(x =>
                {
                    var device = x.Item;
                    return device.Current != null;
                })
                .Subscribe(x =>
                {
                    // Adds any newly queued files on every upload change, then updates the
                    // progress row only while the transfer is in progress.
                    AddAllQueuedFiles();
                    if (x.Item.Current.InProgress)
                    {
                        GetPerFileTransfersBytes(x.Item.Current);
                    }
                })
                .DisposeWith(_bindings);

            // The period is read from config once, when the object is built. Later config changes
            // do not alter the interval.
            Observable.Interval(new TimeSpan(0, RefreshTimeFromConfig(), 0))
                .Subscribe(_ => RefreshSyncFilesTime())
                .DisposeWith(_bindings);

            // Lower numbers sort first, and ties sort newest DisplayDate first. For example, a
            // Paused file from last week (1) comes before a Synced file from today (2), and Cloud
            // entries (3) come last.
            var sortValues = new Dictionary<FileListStatus, int>
            {
                { FileListStatus.None, 0 },
                { FileListStatus.InitialSyncing, 0 },
                { FileListStatus.Paused, 1 },
                { FileListStatus.Syncing, 1 },
                { FileListStatus.Synced, 2 },
                { FileListStatus.Failed, 2 },
                { FileListStatus.Cloud, 3 }
            };

            //bind to the uploadCollection
            _uploadsCache.Connect()
                .Where(x => x is not null)
                .Sort(SortExpressionComparer<DisplayProgress>
                        .Ascending(t => sortValues[t.FileStatus])
                        .ThenByDescending(t => t.DisplayDate),
                    SortOptimisations.None,
                    UploadCollectionSize)
                .ObserveOnMainScheduler()
                .Bind(out _uploadCollection, 25, true)
                .Subscribe()
                .DisposeWith(_bindings);

            // Maps the top active notification to a pause flag. Each of the four listed
            // notifications counts as paused, and any other counts as running.
            this.WhenAnyValue(x => x._sysTrayNotifications.TopActiveNotification, notification =>
                    notification == SysTrayToastNotification.NoInternetConnection ||
                    notification == SysTrayToastNotification.SyncPaused ||
                    notification == SysTrayToastNotification.DailyUploadLimitBreached ||
                    notification == SysTrayToastNotification.MandatoryUpdate)
                .DistinctUntilChanged()
                .Subscribe(OnPause)
                .DisposeWith(_bindings);
        }

        /// <summary>
        /// Note that UploadCollection must first be populated with LoadUploadedFiles in MainViewModel
        /// otherwise incoming changes to recentFileService are dropped
        /// </summary>
        public async Task Initialize()
        {
            // Synchronize makes finalize events from different threads reach
            // PopulateRecentFileList one at a time.
            _finalizeProgressDisposable = _syncDataContext.ClientMetadata.FinalizeItemChange
                .Synchronize()
                .Subscribe(PopulateRecentFileList);

            //Preload completed files inclding failed
            await LoadUploadedFiles().ConfigureAwait(false);
        }

        /// <summary>
        /// Stops only the finalize-record listener. The constructor subscriptions stay active.
        /// </summary>
        public void UnInitialize()
        {
            _finalizeProgressDisposable?.Dispose();
        }

        public void ActivateFinalizeListener()
        {
        }

        public void DeactivateFinalizeListener()
        {
        }

        //This also loads all the finalized uploaded files including failed
        public async Task LoadUploadedFiles()
        {
            // Without client metadata nothing is loaded, and IsLoaded stays false.
            if (_syncDataContext.ClientMetadata is null)
                return;

            // Clearing the set lets GetAllUploadedFiles register every queued file again as the
            // new list is built.
            _alreadyQueuedItems.Clear();

            var allUploadedItems = await GetAllUploadedFiles().ConfigureAwait(false);
            // If the merged list is empty, ClearAndAddToCollection returns early, so whatever the
            // cache already holds is kept.
            ClearAndAddToCollection(allUploadedItems);

            IsLoaded = true;
        }

        /// <summary>
        /// Applies one finalize event to the cache. It also recomputes AnyItemFailed on every event
        /// by waiting synchronously for the failed-items query.
        /// </summary>
        private void PopulateRecentFileList(FinalizedRecordChange recordChange)
        {
            FinalizedRecord record = recordChange.Item;
            _uploadsCache.Edit(innerCache =>
            {
                var item = innerCache.Lookup(record.Path);
                
                var anyFailedTask = _syncDataContext.ClientMetadata.GetAllUploadFailedItems();
                anyFailedTask.Wait();
                    
                //Setting Any_Item_Failed Here
                SetAnyItemFailed(anyFailedTask.Result);
                    
                // For a failed file, a row is added or replaced only if a matching failed record
                // exists and it first failed within the last 30 days. An existing in-progress
                // entry is otherwise left as it is.
                if (recordChange.Action == FinalizedAction.Failed)
                {
                    var uploadedFiledItem =
                        anyFailedTask.Result.Item2?.Where(t => t.ClientPath == record.Path).FirstOrDefault();
                    
                    if (uploadedFiledItem is not null &&
                        uploadedFiledItem.RecordFirstFailedTime >= DateTimeOffsetRecordsFromDays)
                    {
                        var failedItemDisplayProgress = new DisplayProgress(uploadedFiledItem, FileListStatus.Failed);
                        innerCache.AddOrUpdate(failedItemDisplayProgress);
                    }

                    return;
                }

                //Finalized or cloud only format path change/deletion detection
                var completedItemDisplayProgress = new DisplayProgress(record, FileListStatus.Synced);
                    
                // A cached entry is updated in place and refreshed so the sort can move it, or
                // removed if the file was moved. Refresh is needed because the object is mutated
                // instead of replaced.
                if (item.HasValue)
                {
                    var inProgressItem = item.Value;
                    if (recordChange.Action == FinalizedAction.Moved)
                    {
                        innerCache.Remove(inProgressItem);
                    }
                    else
                    {
                        inProgressItem.Update(completedItemDisplayProgress);
                        innerCache.Refresh(inProgressItem);
                    }
                }
                else
                {
                    // A path not yet in the cache gets a Synced row only for an Added event whose
                    // file still exists on disk. Other actions for unknown paths are ignored.
                    if (recordChange.Action == FinalizedAction.Added && File.Exists(completedItemDisplayProgress.FullPath))
                    {
                        innerCache.AddOrUpdate(completedItemDisplayProgress);
                    }
                }
            });
        }

        //Utility methods
        private int RefreshTimeFromConfig()
        {
            // Null config, zero or a negative value falls back to 1 minute. For example, 5 gives
            // 5, and -3 gives 1.
            var refreshTime = _appContext.NetworkConfig?.Config?.FileListRefreshTime;
            var refreshMinutes = 1;
            if (refreshTime.HasValue && refreshTime.Value > 0)
            {
                refreshMinutes = refreshTime.Value;
            }
            return refreshMinutes;
        }

        //Clears collection and adds from paginated list
        private void ClearAndAddToCollection(List<DisplayProgress> items)
        {
            // An empty input leaves the cache untouched instead of clearing it.
            if (!items.Any()) return;

            _uploadsCache.Edit(innerList =>
            {
                innerList.Clear();
                innerList.AddOrUpdate(items);
            });
        }

        //Adds all in queue to the collection, updates _alreadyQueuedItems
        private void AddAllQueuedFiles()
        {
            // Passing 0 means no limit, and only paths not returned before are included.
            var queuedFiles = GetQueuedFiles(0);
            if (!queuedFiles.Any()) return;

            _uploadsCache.Edit(innerList => { innerList.AddOrUpdate(queuedFiles); });
        }

        //The entire method is locked because we are also adding to _alreadyQueuedItems in here to avoid duplicates
        private List<DisplayProgress> GetQueuedFiles(int maxCount)
        {
            lock (_lockGetQueued)
            {
                // Keys of the progress service's upload collection are file paths, and files that
                // no longer exist are skipped.
                var queuedItems = _recentFileService.UploadCollection?.Where(t => File.Exists(t.Key));

                if (queuedItems is null || !queuedItems.Any())
                {
                    return new List<DisplayProgress>();
                }

                // This sequence is lazy. TryAdd runs when ToList enumerates it, returns true only
                // for paths not seen before, and records them in the same step. A second call with
                // the same queue therefore returns an empty list.
                var queuedItemsAlreadyInMetadata = queuedItems.Where(q => _alreadyQueuedItems.TryAdd(q.Key, q.Key));
                // New rows start as Paused when the daily-limit notification is present or the
                // upload delayer blocks uploads. Otherwise they start as None.
                var isPaused = _sysTrayNotifications.Any(x => x == SysTrayToastNotification.DailyUploadLimitBreached) || !_uploadDelayer.IsUploadAllowed;

                if (maxCount > 0)
                {
                    return queuedItemsAlreadyInMetadata.Select(item =>
                        new DisplayProgress(Path.GetFileName(item.Key), item.Key, item.Value,
                            isPaused ? FileListStatus.Paused : FileListStatus.None)).Take(maxCount).ToList();
                }

                return queuedItemsAlreadyInMetadata.Select(item =>
                    new DisplayProgress(Path.GetFileName(item.Key), item.Key, item.Value,
                        isPaused ? FileListStatus.Paused : FileListStatus.None)).ToList();
            }
        }

        /// <summary>
        /// Rebuilds the "size | time since" text of Synced rows so relative times such as minutes
        /// ago stay current between timer ticks.
        /// </summary>
        private void RefreshSyncFilesTime()
        {
            _uploadsCache.Edit(innerList =>
            {
                var uploadsList = innerList.Items;

                foreach (var item in uploadsList.Where(i => i.FileStatus == FileListStatus.Synced).ToList())
                {
                    item.DisplayText = item.FileSize + "  |  " + item.DisplayDate.ToTimeSinceString();
                }
            });
        }

        //Refresh sync progress
        private void GetPerFileTransfersBytes(ITransferProgress progress)
        {
            // The progress is wrapped as a Syncing row. The initial-sync setting is passed along
            // with it.
            var displayProgressItem = new DisplayProgress(progress, FileListStatus.Syncing,
                _appContext.UserSettings.IsInitialSync);
            var firstInProgress = false;

            _uploadsCache.Edit(innerCache =>
            {
                var item = innerCache.Lookup(progress.FullPath);
                if (item.HasValue)
                {
                    var inProgressItem = item.Value;
                    // Marks the first progress update for a cached row that was not yet Syncing.
                    // Only then is the row refreshed for sorting, and the cached instance is kept
                    // so FirstInProgressItem points at the object shown in the list.
                    firstInProgress = inProgressItem.FileStatus != FileListStatus.Syncing;
                    inProgressItem.Update(displayProgressItem);
                    if (firstInProgress)
                    {
                        innerCache.Refresh(inProgressItem);
                        displayProgressItem = inProgressItem;
                    }

                    // A row whose file disappeared during transfer is dropped from the cache.
                    if (!File.Exists(inProgressItem.FullPath))
                    {
                        innerCache.Remove(inProgressItem);
                    }
                }
                else
                {
                    // An uncached path always counts as first in progress, even when the file is
                    // missing and no row is added.
                    firstInProgress = true;
                    if (File.Exists(displayProgressItem.FullPath))
                    {
                        innerCache.AddOrUpdate(displayProgressItem);
                    }
                }
            });

            if (firstInProgress)
            {
                FirstInProgressItem = displayProgressItem;
            }
        }

        private void GetCompletedFile(ITransferProgress progress)
        {
            _uploadsCache.Edit(innerCache =>
            {
                var item = new DisplayProgress(progress, FileListStatus.Synced, false);
                // Updates the cached instance and then AddOrUpdate stores the new item under the
                // same FullPath key. The new object replaces the one just updated.
                var inProgressItem = innerCache.Items.FirstOrDefault(s => s.FullPath == progress.FullPath);

                if (inProgressItem != default)
                {
                    inProgressItem.Update(item);
                }

                innerCache.AddOrUpdate(item);
            });
        }

        private void UpdatePauseStatus()
        {
            _uploadsCache.Edit(innerCache =>
            {
                // Both Syncing and queued (None) rows become Paused, and their text shows the
                // paused state. Refresh lets the sort place them again.
                var list = innerCache.Items.Where(i => i.FileStatus == FileListStatus.Syncing || i.FileStatus == FileListStatus.None).ToList();
                foreach (var item in list)
                {
                    item.FileStatus = FileListStatus.Paused;
                    item.DisplayText = item.FileSize + "  |  " +
                                       item.FileStatusToString(FileListStatus.Paused);
                }
                innerCache.Refresh(list);
            });
        }

        private void UpdateResumeStatus()
        {
            _uploadsCache.Edit(innerCache =>
            {
                // Only Paused rows return to None. Rows that were Syncing before the pause come
                // back as None until their next progress update marks them Syncing.
                var list = innerCache.Items.Where(i => i.FileStatus == FileListStatus.Paused).ToList();
                foreach (var item in list)
                {
                    item.FileStatus = FileListStatus.None;
                    item.DisplayText = item.FileSize + "  |  " +
                                       item.FileStatusToString(FileListStatus.None);
                }
                innerCache.Refresh(list);
            });
        }

        //Both queued items and timeline
        private async Task<List<DisplayProgress>> GetAllUploadedFiles()
        {
            // Queued files are collected first so their paths are in _alreadyQueuedItems.
            // Finalized and failed records with those paths are then skipped, and the queued row
            // takes priority.
            var queryItems = await _finalizedItems.GetAll(RecordsFromDays).ConfigureAwait(false);
            var queuedItems = GetQueuedFiles(0);
            // With no finalized records, only the queued items are kept, and the failed-items
            // lookup below still runs.
            var mergedQueuedAndFinalized = queuedItems;
            if (queryItems.Any())
            {
                mergedQueuedAndFinalized = MergeFinalizedWithQueued(queuedItems, queryItems);
            }

            var mergedQueuedFinalizedWithFailed = mergedQueuedAndFinalized;
            
            var (anyItemFailed, failedItems) = await _syncDataContext.ClientMetadata.GetAllUploadFailedItems()
                .ConfigureAwait(false);
            // AnyItemFailed is updated here even when the failed list adds nothing to the rows.
            SetAnyItemFailed((anyItemFailed, failedItems));
            
            if (anyItemFailed)
            {
                // Finalized paths are not added to the queued set, so a path may be both Synced
                // and Failed in this list. When the batch is added to the keyed cache, the later
                // Failed row replaces the Synced one.
                mergedQueuedFinalizedWithFailed = await MergeQueuedFinalizedWithFailed(mergedQueuedAndFinalized, failedItems);
            }
            
            return mergedQueuedFinalizedWithFailed;
        }

        private async Task<List<DisplayProgress>> MergeQueuedFinalizedWithFailed(List<DisplayProgress> merged,
            List<UploadFailedItem> failed)
        {
            foreach (var queryItem in failed)
            {
                var path = queryItem.ClientPath;
                var alreadyQueued = _alreadyQueuedItems.ContainsKey(path);
                    
                // Paths already present as queued rows are not shown a second time as failed.
                if (alreadyQueued) continue;

                if (File.Exists(queryItem.ClientPath))
                {
                    // An existing file whose failure is older than 30 days is skipped, but its
                    // record is kept.
                    if (queryItem.RecordFirstFailedTime < DateTimeOffsetRecordsFromDays)
                    {
                        continue;
                    }
                    merged.Add(new DisplayProgress(queryItem, FileListStatus.Failed));
                }
                else
                {
                    // A failed record whose file no longer exists is deleted from metadata instead
                    // of being shown.
                    await _syncDataContext.ClientMetadata.DeleteUploadFailedItem(queryItem, false);
                }
            }
            return merged;
        }

        private List<DisplayProgress> MergeFinalizedWithQueued(List<DisplayProgress> queued,
            List<FinalizedRecord> finalizedItems)
        {
            // Only finalized records whose file still exists become Synced rows, and queued paths
            // are skipped.
            foreach (var queryItem in finalizedItems.Where(t => File.Exists(t.Path)))
            {
                var path = queryItem.Path;
                var alreadyQueued = _alreadyQueuedItems.ContainsKey(path);

                if (alreadyQueued) continue;

                queued.Add(new DisplayProgress(queryItem, FileListStatus.Synced));
            }

            return queued;
        }

        private void OnPause(bool isPaused)
        {
            // Repeated signals with the same value are ignored, so pause and resume each act once
            // per change.
            if (_isPaused == isPaused)
            {
                // Resume/Pause already  called 
                return;
            }
            _isPaused = isPaused;
            if (isPaused)
            {
                UpdatePauseStatus();
            }
            else
            {
                UpdateResumeStatus();
            }
        }

        private void SetAnyItemFailed((bool, List<UploadFailedItem>) failedItems)
        {
            var (anyItemFailed, uploadFailedItems) = failedItems;

            // True only when the flag is set and at least one record first failed within 30 days.
            // For example, a single failure from 40 days ago gives false. When the flag is false,
            // the short-circuit means the list is never read.
            if (anyItemFailed &&
                uploadFailedItems
                    .Where(t => t.RecordFirstFailedTime >= DateTimeOffsetRecordsFromDays).Count() > 0
               )
            {
                this.AnyItemFailed = true;
            }
            else
            {
                this.AnyItemFailed = false;
            }
        }
    }
}
