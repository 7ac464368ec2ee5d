/*
 * Error card for the toolbar. While active it draws itself rounded whenever the toolbar content
 * view is hidden. Its help button reuses the name and display name of the shared "HelpSupprt"
 * command but runs its own action, which passes the SOMETHING_WENT_WRONG source and a
 * ContactSupport metrics event to CommandItemActions.OnHelp.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.CrossCutting;
using ReactiveUI;
using Welletec.Cloud.SharedModel;
using Splat;
using Strings = Welletec.Cloud.UI.Localization.Strings;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class ErrorViewModel : BaseNotificationViewModel
    {
        readonly CommandItemManager _commandItemManager;
        readonly CommandItemActions _commandItemActions;
        
        readonly ToolbarContentManager _toolbarContentManager;

        bool _showAsRounded;
        public bool ShowAsRounded
        {
            get => _showAsRounded;
            private set => this.RaiseAndSetIfChanged(ref _showAsRounded, value);
        }

        public CommandItem OpenHelpCommand { get; private set; }

        public ErrorViewModel(CommandItemManager commandItemManager, ToolbarContentManager toolbarContentManager,
            CommandItemActions commandItemActions)
        {
            _commandItemManager = commandItemManager;
            _toolbarContentManager = toolbarContentManager;
            _commandItemActions = commandItemActions;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated ErrorViewModel");
            base.OnActivated(disposables);

            // DistinctUntilChanged skips repeated values and ObserveOnMainScheduler applies the
            // change on the UI scheduler. The subscription ends with this activation.
            this.WhenAnyValue(x => x._toolbarContentManager.IsContentViewVisible)
                .DistinctUntilChanged()
                .ObserveOnMainScheduler()
                .Subscribe(isContentViewVisible =>
            {
                this.ShowAsRounded = !isContentViewVisible;
            }).DisposeWith(disposables);

            var like = _commandItemManager.GetCommand("HelpSupprt");
            // A new command tied to this activation's disposables replaces the previous one on
            // each activation; only the name and display name come from the shared command.
            OpenHelpCommand = new CommandItem(like.Name, like.DisplayName, OnOpenHelp, disposables);
        }

        protected override void OnDeactivated()
        {
            this.Log().Debug("Deactivated ErrorViewModel");
            base.OnDeactivated();
        }

        void OnOpenHelp()
        {
            _commandItemActions.OnHelp(Constants.SOMETHING_WENT_WRONG, MetricsEvent.ContactSupport);
        }
    }
}
