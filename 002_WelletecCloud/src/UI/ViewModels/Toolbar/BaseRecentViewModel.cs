/*
 * Base for a toolbar view model that switches its content between tabs. SwitchTabCommand stores
 * the chosen tab and calls UpdateView, which dispatches to the virtual DisplayRecentTab or
 * DisplayStorageTab hooks that subclasses fill in, typically by swapping ContentViewModel through
 * UpdateContent<T>. IsMandatoryUpdate mirrors the flag of the UpdateStatesManager resolved from
 * the Splat locator, and each activation resets the selection to Recent.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using ReactiveUI;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{

    public class BaseRecentViewModel : BaseViewModel
    {
        protected readonly IStoragePlanProvider _plansProvider;
        protected readonly ClientStatus _clientStatus;
        UpdateStatesManager _updateManager;
        protected readonly IWindowViewManager _vmWindowManager;
        ToolbarTab _selectedTab;
        /// <summary>
        /// Plain setter with no change notification; assigning it alone does not redraw anything,
        /// so UpdateView must follow.
        /// </summary>
        public ToolbarTab SelectedTab { get => _selectedTab; set => _selectedTab = value; }

        bool _isMandatoryUpdate;
        public bool IsMandatoryUpdate { get => _isMandatoryUpdate; set => this.RaiseAndSetIfChanged(ref _isMandatoryUpdate, value); }

        ReactiveObject? _contentViewModel;
        public ReactiveObject? ContentViewModel { get => _contentViewModel; set => this.RaiseAndSetIfChanged(ref _contentViewModel, value); }


        public ReactiveCommand<ToolbarTab, Unit> SwitchTabCommand { get; }

        public BaseRecentViewModel(IWindowViewManager vmWindowManager, IStoragePlanProvider plansProvider, ClientStatus clientStatus)
        {
            _vmWindowManager = vmWindowManager;
            _plansProvider = plansProvider;
            _clientStatus = clientStatus;

            // Resolved from the locator rather than injected; the WhenAnyValue chain below
            // observes this instance's IsMandatoryUpdateAvailable.
            _updateManager = Locator.Current.GetService<UpdateStatesManager>();

            SwitchTabCommand = ReactiveCommand.Create<ToolbarTab>(OnSwitchTab);

            this.WhenAnyValue(x => x._updateManager.IsMandatoryUpdateAvailable)
                .Subscribe(x => IsMandatoryUpdate = x);
        }

        /// <summary>
        /// Reuses the current content when it is already a T, so selecting the same tab again keeps
        /// its state; otherwise a T from the locator replaces it. If resolution gives null,
        /// ContentViewModel becomes null and the cast returns null.
        /// </summary>
        protected T UpdateContent<T>() where T : ReactiveObject
        {
            if (this.ContentViewModel is not T)
            {
                this.ContentViewModel = Locator.Current.GetService<T>();
            }

            return (T)this.ContentViewModel!;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            // Only resets the selection; nothing is displayed until UpdateView runs.
            SelectedTab = ToolbarTab.Recent;
        }

        protected void UpdateView()
        {
            // Example: SwitchTabCommand with Storage sets SelectedTab and reaches here, calling
            // DisplayStorageTab. Featured leaves the content as it is, and any value not listed
            // falls to the Recent branch.
            switch (SelectedTab)
            {
                case ToolbarTab.Featured:
                    break;

                case ToolbarTab.Storage:
                    DisplayStorageTab();
                    break;

                case ToolbarTab.Recent:
                default:
                    DisplayRecentTab();
                    break;
            }
        }

        protected virtual void DisplayRecentTab()
        {
        }

        protected virtual void DisplayStorageTab()
        {
        }

        void OnSwitchTab(ToolbarTab tab)
        {
            SelectedTab = tab;
            UpdateView();
        }
    }

}
