/*
 * Content shown while a device is added but not yet ready. It only writes debug log lines on
 * activation and deactivation.
 */
using System.Reactive.Disposables;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class SyncingImageViewModel : BaseViewModel
{
    protected override void OnActivated(CompositeDisposable disposables) => this.Log().Debug("Activated SyncingImageViewModel");

    protected override void OnDeactivated() => this.Log().Debug("Deactivated SyncingImageViewModel");
}
