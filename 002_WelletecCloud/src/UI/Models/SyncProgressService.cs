/*
 * Turns a list of transfer items and a set of queued-work counts into derived progress figures for
 * display: transfer totals, a progress fraction and time estimates. Callers push ITransferProgress
 * items into RecentlyChangedItems and set the queued properties. InternalSetupBindings wires Rx
 * pipelines that recompute the read-only properties from both, most of them in one-second windows
 * delivered on the main thread scheduler. ResetBindings starts a new cycle by tearing down every
 * pipeline, stamping CycleStartTime, clearing the items and wiring everything again.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Models;

using Welletec.Cloud.Abstractions;

public class SyncProgressService : ReactiveObject, ISyncProgressService
{
    /// <summary>
    /// Holds every subscription made in InternalSetupBindings, so ResetBindings can drop them all
    /// at once.
    /// </summary>
    private CompositeDisposable _bindings;
    private readonly AppSettings _appSettings;
    /// <summary>
    /// Every pipeline reads a materialized snapshot of this list; most sums collapse entries that
    /// share a FullPath.
    /// </summary>
    private readonly SourceList<ITransferProgress> _recentlyChangedItems = new();
    public SourceList<ITransferProgress> RecentlyChangedItems => _recentlyChangedItems;
    private int? _queuedUploads;
    private long? _queuedUploadBytes;
    private IDictionary<string, long> _uploadCollection;
    /// <summary>
    /// Paths still waiting to upload, used to tell queued uploads apart from items already moving
    /// in the byte total and the remaining-download count.
    /// </summary>
    IList<string> _queuedUploadFiles = new List<string>();
    private int? _queuedDownloads;
    private long? _queuedDownloadBytes;
    private SyncingPhases _syncingPhase = SyncingPhases.None;
    private DateTime _cycleStartTime;
    private int _queuedFileCount;
    private ObservableAsPropertyHelper<double> _remainingTransferSeconds;
    private ObservableAsPropertyHelper<int> _totalTransfers;
    private ObservableAsPropertyHelper<int> _currentTransfers;
    private ObservableAsPropertyHelper<long> _totalTransfersBytes;
    private ObservableAsPropertyHelper<long> _currentTransfersBytes;
    private ObservableAsPropertyHelper<double> _currentProgress;
    private ObservableAsPropertyHelper<long> _remainingDownloadBytes;
    private ObservableAsPropertyHelper<double> _remainingDownloadSeconds;
    private ObservableAsPropertyHelper<int> _remainingDownloads;

    public SyncProgressService(AppSettings appSettings)
    {
        _appSettings = appSettings;
        InternalSetupBindings();
    }

    private void InternalSetupBindings()
    {
        _bindings = new CompositeDisposable();
        var mainScheduler = RxApp.MainThreadScheduler;
        // Shared trigger that re-fires when any item's AbsoluteTransferPosition changes. Changes
        // are batched per second and empty windows are dropped, so dependants recompute at most
        // about once a second. Each pipeline below subscribes to it separately.
        var bufferedAndRecentlyChanged = _recentlyChangedItems
            .Connect()
            .AutoRefresh(x => x.AbsoluteTransferPosition)
            .Buffer(TimeSpan.FromSeconds(1))
            .Where(x => x.Any())
            .Select(x => Unit.Default)
            .ObserveOn(mainScheduler);
        // DistinctUntilChanged means the phase is set only when uploads first appear. A cycle runs
        // from ResetBindings to the pass setting Complete: a window buffered before the end lands
        // after it and is dropped, so a finished pass keeps showing done.
        bufferedAndRecentlyChanged
            .Select(_ => CheckUploadStarted())
            .DistinctUntilChanged()
            .TakeUntil(this.ObservableForProperty(x => x.SyncingPhase).Where(x => x.Value == SyncingPhases.Complete))
            .Subscribe(isUploadStarted =>
            {
                if (isUploadStarted)
                    SyncingPhase = SyncingPhases.UploadStarted;
            })
            .DisposeWith(_bindings);

        // Null counts count as 0. Scan(Math.Max) keeps the highest total seen this cycle, so it
        // does not shrink as queues drain: queued 10, then 6, still shows 10.
        this.WhenAnyValue(x => x.QueuedUploads, x => x.QueuedDownloads, (up, down) => (up ?? 0) + (down ?? 0))
            .Buffer(TimeSpan.FromSeconds(1))
            .Where(x => x.Any())
            .Select(x => x.Max())
            .Scan(Math.Max)
            .StartWith([(QueuedUploads ?? 0) + (QueuedDownloads ?? 0)])
            .DistinctUntilChanged()
            .ToProperty(this, x => x.TotalTransfers, out _totalTransfers, scheduler: mainScheduler)
            .DisposeWith(_bindings);
        
        // Counts items whose absolute position has reached their length; this is not deduplicated
        // by path.
        bufferedAndRecentlyChanged
            .Select(x => _recentlyChangedItems.Items.MaterializeSource().Count(item => item.AbsoluteTransferPosition >= item.TransferLength))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.CurrentTransfers, out _currentTransfers)
            .DisposeWith(_bindings);

        // StartWith calls prepend in reverse, so the stream opens with 0 and then the current
        // queued sum; Scan keeps the running maximum after that.
        this.WhenAnyValue(x => x.QueuedUploadBytes, x => x.QueuedDownloadBytes, (up, down) => (up ?? 0) + (down ?? 0))
            .Buffer(TimeSpan.FromSeconds(1))
            .Where(x => x.Any())
            .Select(x =>
            {
                // If queued bytes already exceed what has been transferred, they are the total:
                // queued 500 against current 200 gives 500. Otherwise the total is rebuilt from
                // the items.
                if (x.Max() > CurrentTransfersBytes)
                    return x.Max();
                
                // Sums the lengths of distinct items not still listed as queued uploads, so a file
                // is not counted both in the queue and as moving.
                var inProgressSum = _recentlyChangedItems
                    .Items
                    .MaterializeSource()
                    .Where(e => !QueuedUploadFiles.Contains(e.FullPath))
                    .DistinctBy(f => f.FullPath)
                    .ToList()
                    .Sum(g => g.TransferLength);
                
                // A null QueuedUploadBytes makes the sum null and so 0, and Scan then keeps the
                // earlier maximum.
                return (inProgressSum + QueuedUploadBytes).GetValueOrDefault();
            })
            .Scan(Math.Max)
            .StartWith(QueuedUploadBytes.GetValueOrDefault(0) + QueuedDownloadBytes.GetValueOrDefault(0))
            .StartWith(0)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.TotalTransfersBytes, out _totalTransfersBytes, scheduler: mainScheduler)
            .DisposeWith(_bindings);

        // Sums TransferPosition over the first entry for each path.
        bufferedAndRecentlyChanged
            .Select(_ => GetCurrentTransfersBytes())
            .StartWith(0)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.CurrentTransfersBytes, out _currentTransfersBytes)
            .DisposeWith(_bindings);

        bufferedAndRecentlyChanged
            .Select(_ => CountRemainingDownloadBytes())
            .StartWith(0)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.RemainingDownloadBytes, out _remainingDownloadBytes)
            .DisposeWith(_bindings);

        // Stays silent while both the file count and the transferred bytes are zero.
        this.WhenAnyValue(x => x.QueuedFileCount, x => x.CurrentTransfersBytes)
            .Where(x => x.Item1 > 0 || x.Item2 > 0)
            .Select(_ => CountRemainingDownloads())
            .DistinctUntilChanged()
            .ToProperty(this, x => x.RemainingDownloads, out _remainingDownloads, scheduler: mainScheduler)
            .DisposeWith(_bindings);

        // QueuedFileCount only re-triggers the calculation. A ratio above 1 is shown as .99: 1200
        // of 1000 bytes gives .99, and 250 of 1000 gives .25.
        this.WhenAnyValue(x => x.QueuedFileCount, x => x.CurrentTransfersBytes, x => x.TotalTransfersBytes, (queued, current, total) => new { current, total })
            .Where(x => x.total > 0)
            .Select(x => x.current / (double)x.total > 1 ? .99 : x.current / (double)x.total)
            .Buffer(TimeSpan.FromSeconds(1))
            .Where(x => x.Any())
            .Select(x => x.Last())
            .StartWith([0])
            .DistinctUntilChanged()
            .ToProperty(this, x => x.CurrentProgress, out _currentProgress, scheduler: mainScheduler)
            .DisposeWith(_bindings);
        
        // Estimates only while the transferred bytes are above zero and within the total, using
        // the last value of each second.
        this.WhenAnyValue(x => x.CurrentTransfersBytes)
            .Where(x => x > 0 && x <= TotalTransfersBytes)
            .Buffer(TimeSpan.FromSeconds(1))
            .Where(x => x.Any())
            .Select(x => x.Last())
            .Select(GetRemainingSeconds)
            .StartWith([0])
            .DistinctUntilChanged()
            .ToProperty(this, x => x.RemainingTransferSeconds, out _remainingTransferSeconds, scheduler: mainScheduler)
            .DisposeWith(_bindings);
        
        // Collects the remaining bytes over the configured window, so that the spread between its
        // lowest and highest values gives a download rate.
        this.WhenAnyValue(x => x.RemainingDownloadBytes)
            .Buffer(_appSettings.DownloadProgressBuffer)
            .Where(x => x.Any())
            .Select(x => (min: x.Min(), max: x.Max()))
            .Select(GetRemainingDownloadSeconds)
            .StartWith([0])
            .DistinctUntilChanged()
            .ToProperty(this, x => x.RemainingDownloadSeconds, out _remainingDownloadSeconds, scheduler: mainScheduler)
            .DisposeWith(_bindings);
    }
    private bool CheckUploadStarted()
    {
        if (_recentlyChangedItems.Items.MaterializeSource().Any(x => x.IsUpload))
            return true;
        return false;
    }
    /// <summary>
    /// Starts from QueuedFileCount, subtracts finished items still listed as queued uploads and
    /// adds in-progress items not in that list. With 5 queued, 2 such finished and 1 such in
    /// progress, it gives 5 - 2 + 1 = 4.
    /// </summary>
    protected int CountRemainingDownloads()
    {
        var items = _recentlyChangedItems.Items.MaterializeSource().DistinctBy(x => x.FullPath).ToList();
        var altIn = items.Count(a => !a.InProgress && QueuedUploadFiles.Contains(a.FullPath));
        var altOut = items.Count(a => a.InProgress && !QueuedUploadFiles.Contains(a.FullPath));
        return QueuedFileCount - altIn + altOut;
    }
    private long GetCurrentTransfersBytes()
    {
        return _recentlyChangedItems.Items.MaterializeSource().DistinctBy(x => x.FullPath)
            .Sum(x => x.TransferPosition);
    }
    
    /// <summary>
    /// Rate is the change across the window divided by its length: min 4000, max 10000 over 3 s
    /// gives 2000 B/s. The current RemainingDownloadBytes of 6000 then gives 3 s. No change, or a
    /// zero at either end, gives 0.
    /// </summary>
    protected double GetRemainingDownloadSeconds((long min, long max) remainingBytes)
    {
        long bytesPerSecond = (long)(Math.Abs(remainingBytes.max - remainingBytes.min)
            / _appSettings.DownloadProgressBuffer.TotalSeconds);
        if (bytesPerSecond == 0 || remainingBytes.min == 0 || remainingBytes.max == 0)
            return 0;
        double secondsRemaining = Math.Ceiling(RemainingDownloadBytes / (double)bytesPerSecond);
        return VerifyRemainingSeconds(secondsRemaining);
    }
    /// <summary>
    /// Uses the average rate since CycleStartTime: 3000 bytes after 10 s is 300 B/s, so a total of
    /// 9000 leaves (9000 - 3000) / 300 = 20 s.
    /// </summary>
    private double GetRemainingSeconds(long current)
    {
        double rate = current / (DateTime.Now - CycleStartTime).TotalSeconds;
        double secondsRemaining = rate > 0 ? (TotalTransfersBytes - current) / rate : 0;

        return VerifyRemainingSeconds(secondsRemaining);
    }

    /// <summary>
    /// Clamps the estimate into the range a TimeSpan can represent.
    /// </summary>
    private double VerifyRemainingSeconds(double remainingSeconds)
    {
        remainingSeconds = Math.Min(TimeSpan.MaxValue.TotalSeconds - 1, remainingSeconds);
        remainingSeconds = Math.Max(TimeSpan.MinValue.TotalSeconds + 1, remainingSeconds);
        return remainingSeconds;
    }

    protected long CountRemainingDownloadBytes()
    {
        var count = _recentlyChangedItems.Items.MaterializeSource().Where(x => x.InProgress)
            .DistinctBy(x => x.FullPath).Sum(x =>
                x.TransferLength - x.TransferPosition);
        return count;
    }
    
    /// <summary>
    /// The old subscriptions are disposed before the list is cleared, so they do not react to the
    /// clear. CycleStartTime is stamped before the new pipelines start, because the time estimate
    /// measures from it. A disposed CompositeDisposable stays disposed, so InternalSetupBindings
    /// makes a fresh one.
    /// </summary>
    public void ResetBindings()
    {
        _bindings.Dispose();
        _bindings.Clear();
        CycleStartTime = DateTime.Now;
        _recentlyChangedItems.Clear();
        InternalSetupBindings();
    }
    public int? QueuedUploads
    {
        get => _queuedUploads;
        set => this.RaiseAndSetIfChanged(ref _queuedUploads, value);
    }
    public long? QueuedUploadBytes
    {
        get => _queuedUploadBytes;
        set => this.RaiseAndSetIfChanged(ref _queuedUploadBytes, value);
    }
    /// <summary>
    /// Notifies only when the list is replaced; adding to or removing from the same list raises
    /// nothing.
    /// </summary>
    public IList<string> QueuedUploadFiles
    {
        get => _queuedUploadFiles;
        set => this.RaiseAndSetIfChanged(ref _queuedUploadFiles, value);
    }
    public IDictionary<string, long> UploadCollection
    {
        get => _uploadCollection;
        set => this.RaiseAndSetIfChanged(ref _uploadCollection, value);
    }
    public int? QueuedDownloads
    {
        get => _queuedDownloads;
        set => this.RaiseAndSetIfChanged(ref _queuedDownloads, value);
    }
    public long? QueuedDownloadBytes
    {
        get => _queuedDownloadBytes;
        set => this.RaiseAndSetIfChanged(ref _queuedDownloadBytes, value);
    }
    public DateTime CycleStartTime
    {
        get => _cycleStartTime;
        set => this.RaiseAndSetIfChanged(ref _cycleStartTime, value);
    }
    public int QueuedFileCount
    {
        get => _queuedFileCount;
        set => this.RaiseAndSetIfChanged(ref _queuedFileCount, value);
    }
    /// <summary>
    /// These read the helpers created in InternalSetupBindings, so they are valid only after that
    /// method has run.
    /// </summary>
    public double RemainingTransferSeconds => _remainingTransferSeconds.Value;
    public int TotalTransfers => _totalTransfers.Value;
    public int CurrentTransfers => _currentTransfers.Value;
    public long TotalTransfersBytes => _totalTransfersBytes.Value;
    public long CurrentTransfersBytes => _currentTransfersBytes.Value;
    public double CurrentProgress => _currentProgress.Value;
    public long RemainingDownloadBytes => _remainingDownloadBytes.Value;
    public double RemainingDownloadSeconds => _remainingDownloadSeconds.Value;
    public int RemainingDownloads => _remainingDownloads.Value;
    public SyncingPhases SyncingPhase
    {
        get => _syncingPhase;
        // Unlike the other setters, this raises PropertyChanged on every assignment, even when the
        // value is unchanged.
        set
        {
            _syncingPhase = value;
            this.RaisePropertyChanged();
        }
    }
}
