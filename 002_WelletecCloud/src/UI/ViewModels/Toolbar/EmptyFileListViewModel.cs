/*
 * Placeholder content for an empty recent list. It only writes debug log lines on activation and
 * deactivation, and does not call the base implementations.
 */
using System.Reactive.Disposables;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class EmptyFileListViewModel : BaseViewModel
{
    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug("OnActivated EmptyFileListViewModel");
    }

    protected override void OnDeactivated()
    {
        this.Log().Debug("Deactivated EmptyFileListViewModel ");
    }
}
