/*
 * Hosts the toolbar's header, content and bottom-notification slots, each mirroring the matching
 * property of the content manager while the toolbar is active. Activation first tells the toolbar
 * manager and then the content manager that the toolbar opened, and after that binds the three
 * slots. Deactivation tells both managers the toolbar closed and clears the bindings. Closing is
 * allowed only when the content manager's CanClose returns true.
 */
using System.Reactive.Disposables;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using ReactiveUI;
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using System.Threading.Tasks;
using System.Threading;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

/// <summary>
/// Adds nothing to ReactiveViewModel beyond the Splat logging marker.
/// </summary>
public abstract class BaseToolbarViewModel : ReactiveViewModel, IEnableLogger
{
}

public class ToolbarViewModel : BaseToolbarViewModel
{
    private readonly ToolbarContentManager _toolbarContentManager;
    private readonly ToolbarManager _toolbarManager;
    private ObservableAsPropertyHelper<ReactiveObject> _headerViewModel;
    private ObservableAsPropertyHelper<ReactiveObject> _contentViewModel;
    private ObservableAsPropertyHelper<ReactiveObject> _bottomNotificationViewModel;
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// Null until the first activation creates the helpers.
    /// </summary>
    public ReactiveObject HeaderViewModel => _headerViewModel.Value;
    public ReactiveObject ContentViewModel => _contentViewModel.Value;
    public ReactiveObject BottomNotificationViewModel => _bottomNotificationViewModel.Value;

    public ToolbarViewModel(ToolbarContentManager contentManager, ToolbarManager toolbarManager)
    {
        _toolbarContentManager = contentManager;
        _toolbarManager = toolbarManager;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // The managers are told about the opening before the bindings are made, so anything they
        // set on opening is already current when the bindings read their starting values.
        _toolbarManager.OnToolbarOpen();
        _toolbarContentManager.OnToolbarOpen();

        // Each binding starts from the manager's current value and delivers updates on the main
        // thread; DistinctUntilChanged skips repeats of the same instance.
        this.WhenAnyValue(x => x._toolbarContentManager.Header)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.HeaderViewModel, out _headerViewModel, _toolbarContentManager.Header, scheduler: RxApp.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x._toolbarContentManager.Content)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.ContentViewModel, out _contentViewModel, _toolbarContentManager.Content, scheduler: RxApp.MainThreadScheduler)
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x._toolbarContentManager.BottomNotification)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.BottomNotificationViewModel, out _bottomNotificationViewModel, _toolbarContentManager.BottomNotification, scheduler: RxApp.MainThreadScheduler)
            .DisposeWith(_subscriptions);
    }

    protected override void OnDeactivate(bool close)
    {
        base.OnDeactivate(close);

        _toolbarManager.OnToolbarClose();
        _toolbarContentManager.OnToolbarClose();
        // Clearing disposes the current bindings but keeps _subscriptions usable, so a second
        // activation of this instance can add its bindings again.
        _subscriptions.Clear();
    }

    public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(_toolbarContentManager.CanClose());
    }
}
