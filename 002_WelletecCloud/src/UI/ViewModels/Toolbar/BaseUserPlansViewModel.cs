/*
 * Base for toolbar cards that offer a See plans button. The command is rebuilt on each activation
 * and is enabled only while neither the active window view model nor its parent implements
 * ICanSetup. A click runs CommandItemActions.OnSeePlans unless a subclass overrides OnSeePlans.
 */
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Helpers;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public abstract class BaseUserPlansViewModel : BaseViewModel, IEnableLogger, IEnableMetricsEventManager
    {
        readonly IWindowViewManager _vmWindowManager;
        readonly CommandItemActions _commandItemActions;
        public CommandItem SeePlansCommand { get; protected set; }

        protected BaseUserPlansViewModel(IWindowViewManager vmWindowManager, CommandItemActions commandItemActions)
        {
            _vmWindowManager = vmWindowManager;
            _commandItemActions = commandItemActions;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            // Re-evaluated whenever ActiveViewModel changes; a null active view model counts as
            // clickable, since null matches neither ICanSetup test.
            var canClick = this.WhenAnyValue(x => x._vmWindowManager.ActiveViewModel)
                .Select(x => _vmWindowManager.ActiveViewModel?.Parent is not ICanSetup && _vmWindowManager.ActiveViewModel is not ICanSetup);

            SeePlansCommand = new CommandItem("SeePlans", Strings.ToolbarSeePlansButtonText, Strings.ToolbarSeePlansButtonText, OnSeePlans, null, canClick, disposables);
        }

        /// <summary>
        /// async void: an override that calls base gets control back at the first await, before the
        /// plans action finishes.
        /// </summary>
        protected virtual async void OnSeePlans()
        {
            await _commandItemActions.OnSeePlans();
        }

    }

}
