/*
 * Syncing-after-pause card that adds no behaviour beyond debug logging; all progress handling
 * comes from BaseSyncingPhaseViewModel and the sync progress service passed to it.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Welletec.CrossCutting;
using Welletec.Cloud.UI.Localization;
using ReactiveUI;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class SyncingAfterPauseViewModel : BaseSyncingPhaseViewModel
    {
        public SyncingAfterPauseViewModel(ISyncProgressService fileProgressService) : base(fileProgressService)
        {
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated SyncingAfterPauseViewModel");
            base.OnActivated(disposables);
        }

        protected override void OnDeactivated()
        {
            this.Log().Debug("Deactivated SyncingAfterPauseViewModel");
            base.OnDeactivated();
        }
    }
}
