/*
 * Pause notification card that exposes the shared Resume command from CommandItemManager.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{

    public class PauseNotificationViewModel : BaseNotificationViewModel
    {
        readonly CommandItemManager _commandItemManager;

        public CommandItem ResumeCommand { get; private set; }

        public PauseNotificationViewModel(CommandItemManager commandItemManager)
        {
            _commandItemManager = commandItemManager;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated PauseNotificationViewModel");
            base.OnActivated(disposables);

            // Fetched by key on each activation; until the first activation ResumeCommand is null.
            ResumeCommand = _commandItemManager.GetCommand("Resume");
        }
    }
}
