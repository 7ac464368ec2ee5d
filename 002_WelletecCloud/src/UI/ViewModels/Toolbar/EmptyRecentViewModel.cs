/*
 * Placeholder content for an empty Recent tab, exposing the shared Home command.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Welletec.Cloud.UI.Localization;
using ReactiveUI;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class EmptyRecentViewModel : BaseViewModel
    {
        readonly CommandItemManager _commandItemManager;
        public CommandItem HomeCommand { get; private set; }

        public EmptyRecentViewModel(CommandItemManager commandItemManager)
        {
            _commandItemManager = commandItemManager;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // Looked up by key on every activation, so HomeCommand stays null until the first one.
            HomeCommand = _commandItemManager.GetCommand("Home");
        }
    }
}
