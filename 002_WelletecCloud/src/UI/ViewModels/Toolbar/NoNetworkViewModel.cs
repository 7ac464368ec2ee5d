/*
 * No-network notification card whose only logic is its shape: ShowAsRounded is true exactly when
 * the toolbar content view is hidden.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.CrossCutting;
using ReactiveUI;
using Welletec.Cloud.SharedModel;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{

    public class NoNetworkViewModel : BaseNotificationViewModel
    {
        readonly ToolbarContentManager _toolbarContentManager;

        bool _showAsRounded;
        public bool ShowAsRounded
        {
            get => _showAsRounded;
            private set => this.RaiseAndSetIfChanged(ref _showAsRounded, value);
        }

        public NoNetworkViewModel(ToolbarContentManager toolbarContentManager)
        {
            _toolbarContentManager = toolbarContentManager;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated NoNetworkViewModel");
            base.OnActivated(disposables);

            // Tracks ToolbarContentManager.IsContentViewVisible for the lifetime of this
            // activation. DistinctUntilChanged drops repeats, and the update is applied on the
            // main scheduler, so the bound property changes on the UI thread.
            this.WhenAnyValue(x => x._toolbarContentManager.IsContentViewVisible)
                .DistinctUntilChanged()
                .ObserveOnMainScheduler()
                .Subscribe(isContentViewVisible =>
                {
                    this.ShowAsRounded = !isContentViewVisible;
                }).DisposeWith(disposables);
        }
    }
}
