/*
 * Mirrors AppDataContext.InstallationStatus into this view model's own InstallationStatus
 * property. The property starts from the current value and picks up later changes on the main
 * thread. The subscription is dropped when the window closes.
 */
using System.Reactive.Disposables;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels;

public class ProgressWindowViewModel : ReactiveViewModel
{
    private readonly AppDataContext _appDataContext;
    private readonly ObservableAsPropertyHelper<InstallationStatus> _installationStatus;

    protected AppDataContext AppDataContext => _appDataContext;

    public InstallationStatus InstallationStatus => _installationStatus.Value;

    public ProgressWindowViewModel(AppDataContext appDataContext)
    {
        _appDataContext = appDataContext;

        // The current InstallationStatus is passed as the initial value, so bindings see a real
        // status before the first change arrives.
        this.WhenAnyValue(x => x.AppDataContext.InstallationStatus)
            .ToProperty(this, x => x.InstallationStatus, out _installationStatus, AppDataContext.InstallationStatus,
                false, RxApp.MainThreadScheduler)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this collection already exists when
    /// DisposeWith uses it, even though it is declared below the constructor.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    protected override void OnDeactivate(bool close)
    {
        // On close, Clear disposes the held subscription before Dispose, and this happens ahead of the base
        // deactivation.
        if (close)
        {
            _subscriptions.Clear();
            _subscriptions.Dispose();
        }

        base.OnDeactivate(close);
    }
}
