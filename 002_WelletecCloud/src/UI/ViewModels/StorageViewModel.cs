/*
 * Turns storage figures into a bar state, an enough-space flag and a free-space value for display.
 * Two reactive subscriptions, both delivered on the main-thread scheduler, recompute these values.
 * They fire when TotalStorage, RequiredStorage, UsedStorage, IsCalculating or HasUnlimitedStorage
 * change, and the second subscription watches only the first three. CalculateFreeSpace reads the
 * BarState that UpdateStorageState sets. Disposing the object ends both subscriptions.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using SharedViewModels = Welletec.Cloud.SharedModel.ViewModels;

namespace Welletec.Cloud.UI.ViewModels;

public class StorageViewModel : ReactiveViewModel, IDisposable
{
    private double _totalStorage;
    private double _requiredStorage;
    private string _leftLabelText;
    private double _usedStorage;
    private bool _isCalculating;
    private bool _hasUnlimitedStorage;

    private StorageBarState _barState;
    private readonly CompositeDisposable _subscriptions = new ();
    public StorageViewModel()
    {
        this.WhenAnyValue(
            x => x.TotalStorage,
            x => x.RequiredStorage,
            x => x.UsedStorage,
            x => x.IsCalculating,
            x => x.HasUnlimitedStorage)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateStorageState)
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(
                x => x.TotalStorage,
                x => x.RequiredStorage,
                x => x.UsedStorage)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(CalculateFreeSpace)
            .DisposeWith(_subscriptions);
    }

    private bool _isEnoughSpace = true;
    public bool IsEnoughSpace
    {
        get => _isEnoughSpace;
        set => this.RaiseAndSetIfChanged(ref _isEnoughSpace, value);
    }
    public double TotalStorage
    {
        get => _totalStorage;
        set => this.RaiseAndSetIfChanged(ref _totalStorage, value);
    }

    public double RequiredStorage
    {
        get => _requiredStorage;
        set => this.RaiseAndSetIfChanged(ref _requiredStorage, value);
    }
    
    public string LeftLabelText
    {
        get => _leftLabelText;
        set => this.RaiseAndSetIfChanged(ref _leftLabelText, value);
    }
    
    public double UsedStorage
    {
        get => _usedStorage;
        set => this.RaiseAndSetIfChanged(ref _usedStorage, value);
    }

    public bool IsCalculating
    {
        get => _isCalculating;
        set => this.RaiseAndSetIfChanged(ref _isCalculating, value);
    }

    public bool HasUnlimitedStorage
    {
        get => _hasUnlimitedStorage;
        set => this.RaiseAndSetIfChanged(ref _hasUnlimitedStorage, value);
    }

    public StorageBarState BarState
    {
        get => _barState;
        private set => this.RaiseAndSetIfChanged(ref _barState, value);
    }

    private double _freeSpace;
    public double FreeSpace
    {
        get => _freeSpace;
        set => this.RaiseAndSetIfChanged(ref _freeSpace, value);
    }
    private void UpdateStorageState((double totalStorage, double requiredStorage, double usedStorage, bool isCalculating, bool hasUnlimitedStorage) obj)
    {
        // Each pass resets IsEnoughSpace to true, and only the two error branches clear it. The
        // checks run in priority order: unlimited, full, calculating, then over quota. The tuple
        // argument is ignored in favour of the current properties.
        IsEnoughSpace = true;
        if (HasUnlimitedStorage)
        {
            BarState = IsCalculating ? StorageBarState.UnlimitedAndCalculating : StorageBarState.Unlimited;
            return;
        }
        // Used storage equal to the total, as judged by ByteSizeHelper.CheckIfEqual, is reported
        // as an overage even while a calculation is running.
        if (SharedViewModels.Helpers.ByteSizeHelper.CheckIfEqual(TotalStorage, UsedStorage))
        {
            BarState = IsCalculating ? StorageBarState.ErrorAndCalculating : StorageBarState.Error;
            BarState.IsOverrage = true;
            IsEnoughSpace = false;
            return;
        }
        if (IsCalculating)
        {
            BarState = StorageBarState.Calculating;
            return;
        }
        
        // Error when the planned backup would fill or exceed the quota: total 100, used 60 and
        // required 40 give 100 <= 100, so IsEnoughSpace becomes false.
        if (TotalStorage <= RequiredStorage + UsedStorage)
        {
            BarState = StorageBarState.Error;
            IsEnoughSpace = false;
            return;
        }
        BarState = StorageBarState.StorageStatus;
    }
    private void CalculateFreeSpace((double totalStorage, double requiredStorage, double usedStorage) obj)
    {
        // Only the plain Error state zeroes free space. Any other state uses the remainder clamped
        // at zero, so 100 - (30 + 20) gives 50 and 100 - (70 + 40) gives 0.
        if(BarState == StorageBarState.Error)
        {
            FreeSpace = 0.0;
            return;
        }
        var calculatedSize = TotalStorage - (UsedStorage + RequiredStorage);
        FreeSpace = calculatedSize > 0 ? calculatedSize : 0.0;
    }
    public void Dispose()
    {
        _subscriptions?.Dispose();
        _subscriptions?.Clear();
    }
}
