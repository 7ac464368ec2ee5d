using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using System.IO;
using System.Reactive.Disposables;
using System.Reflection;
using System.Windows.Input;
using Unit = System.Reactive.Unit;

namespace Welletec.Cloud.UI.ViewModels;

public class SyncDebugViewModel : ReactiveViewModel
{
    public static bool IsEnabled
#if DEBUG
        = true;
#else
        = false;
#endif

    private readonly AppDataContext _appContext;
    private readonly SyncDataContext _syncDataContext;

    private string _console1;
    private string _console2;
    private string _console3;

    public SyncDebugViewModel(AppDataContext appContext, SyncDataContext syncDataContext)
    {
        _appContext = appContext;
        _syncDataContext = syncDataContext;

        PauseCommand = ReactiveCommand.Create(Pause);
        Run();
    }

    public ICommand PauseCommand { get; set; }
    private bool _IsRunning = true;
    public string Console1
    {
        get => _console1;
        set => this.RaiseAndSetIfChanged(ref _console1, value);
    }

    public string Console2
    {
        get => _console2;
        set => this.RaiseAndSetIfChanged(ref _console2, value);
    }

    public string Console3
    {
        get => _console3;
        set => this.RaiseAndSetIfChanged(ref _console3, value);
    }

    private async Task RefreshAsync()
    {
        if (_syncDataContext.ClientMetadata == null)
            return;

        var changesProvider = (ChangesProvider)typeof(ClientMetadataProvider).GetField("_changesQueue", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(_syncDataContext.ClientMetadata);

        var cache = (SyncRootStatusCache)typeof(ClientMetadataProvider).GetField("_syncRootStatusCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_syncDataContext.ClientMetadata);
        var monitoredPaths = (System.Collections.Concurrent.ConcurrentDictionary<string, FileStatus>)typeof(SyncRootStatusCache).GetField("_monitoredPathsCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cache);

        var changesQueue = changesProvider.GetAllChanges(Array.Empty<ChangeType>());

        Console1 = "CHANGES QUEUE" + Environment.NewLine;
        for (var i = changesQueue.Count - 1; i >= 0 && i > changesQueue.Count - 10; i--)
        {
            Console1 += $"[{i}] {changesQueue[i]}" + Environment.NewLine;
        }

        Console1 += Environment.NewLine + "UPLOADING TASKS" + Environment.NewLine;
        foreach (var change in DebugLog.ChangeLogs.GetAll())
        {
            Console1 += change + Environment.NewLine;
        }

        Console1 += Environment.NewLine + "FINALIZABLES" + Environment.NewLine;
        var finalizable = await _syncDataContext.SyncDbProvider.FinalizablesTable.All();
        foreach (var line in finalizable.Where(r => IsFile(r.ClientPath)).GroupBy(r => r.ClientPath).Select(grp => $"{grp.Key} [{grp.Count()}]"))
        {
            Console1 += line + Environment.NewLine;
        }

        Console1 += Environment.NewLine + "FINALIZED" + Environment.NewLine;
        var finalized = await _syncDataContext.SyncDbProvider.FinalizedTable.All();
        foreach (var line in finalized.Where(r => IsFile(r.Path)).GroupBy(r => r.Path).Select(grp => $"{grp.Key} [{grp.Count()}]"))
        {
            Console1 += line + Environment.NewLine;
        }

        Console1 += Environment.NewLine + "SYNC CACHE" + Environment.NewLine;

        foreach (var path in monitoredPaths.Where(a => IsFile(a.Key)).OrderBy(a => a.Key))
        {
            Console1 += $"{path.Key} [{path.Value}]" + Environment.NewLine;
        }

        Console2 = "";
        var transfers = _syncDataContext.SyncProgressProxy.GetAllTransfers();
        for (int i = transfers.Count - 1; i >= 0 && i > transfers.Count - 10; i--)
        {
            Console2 = Console2 + $"{transfers[i].TransferPosition / 1024.0 / 1024.0:N2} / {transfers[i].TransferLength / 1024.0 / 1024.0:N2} ({(double)transfers[i].TransferPosition / (double)transfers[i].TransferLength * 100.0:N0}%) - {transfers[i].FullPath}" + Environment.NewLine;
        }

        Console3 = "";
        var lines = DebugLog.Log.ToArray();
        for (int i = lines.Length - 1; i >= 0; i--)
        {
            Console3 = Console3 + lines[i] + Environment.NewLine;
        }
    }

    private void Pause()
    {
        if (_IsRunning) {
            _IsRunning = false;
        } else {

            _IsRunning = true;
            Run();
        }
        
    }

    private void Run()
    {
        Task.Run(async () =>
        {
            while (_IsRunning)
            {
                await RefreshAsync();

                await Task.Delay(100);
            }
        });
    }

    private bool IsFile(string path)
    {
        try
        {
            return (File.GetAttributes(path) & FileAttributes.Directory) != FileAttributes.Directory;
        }
        catch
        {
            return false;
        }
    }
}
