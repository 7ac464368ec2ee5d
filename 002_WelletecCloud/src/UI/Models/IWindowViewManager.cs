using System.Collections.Generic;
using System.Threading;
using ReactiveUI;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Opens, closes and looks up the program's windows by view model type.
    /// </summary>
    public interface IWindowViewManager
    {
        ReactiveScreen ActiveViewModel { get; set; }

        List<string> GetVisibleWindowsNames();

        bool ShowConfirmation<TViewModel>(TViewModel viewModel) where TViewModel : IConfirmationViewModel;

        void DisplayRootViewFor<TViewModel>() where TViewModel : ReactiveViewModel;

        void DisplayConductorViewFor<TViewModel, TScreen>()
            where TViewModel : ReactiveConductor
            where TScreen : ReactiveViewModel;

        void ShowPopover<TViewModel>() where TViewModel : ReactiveViewModel;

        void ClosePopover<TViewModel>() where TViewModel : ReactiveViewModel;

        void CloseToolbarPopovers<TViewModel>() where TViewModel : ReactiveViewModel;

        void TryCloseConductor<TViewModel>() where TViewModel : ReactiveConductor;

        bool IsWindowActive<TViewModel>() where TViewModel : ReactiveConductor;

        bool? DisplayModalDialog<TParentViewModel, TDialogViewModel>(CancellationToken cancellationToken = default)
            where TDialogViewModel : ReactiveViewModel;

        bool? DisplayModalDialogWithParams<TParentViewModel, TDialogViewModel, TParams>(TParams args, CancellationToken cancellationToken = default)
            where TDialogViewModel : ReactiveViewModel;

        void DisplayorHideOverlay<TParentViewModel>(bool isDisplay) where TParentViewModel : ReactiveViewModel;

        bool? DisplayPositionalModalDialog<TParentViewModel, TDialogViewModel>(double verticalOffset, double horizontalOffset, CancellationToken cancellationToken = default)
            where TDialogViewModel : ReactiveViewModel;

        void CloseAllScreens();
    }
}
