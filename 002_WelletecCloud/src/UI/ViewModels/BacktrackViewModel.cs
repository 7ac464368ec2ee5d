/*
 * Conductor that hosts the backtrack child screens. Its close-window command hands the close to
 * the active child screen, so that screen publishes its own metrics and does its own cleanup.
 */
using System.Reactive;
using Serilog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Views;
#nullable enable

using ReactiveUI;



namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackViewModel : ReactiveConductor, Welletec.Cloud.SharedModel.ViewModels.ICanBusy
{
    private readonly IWindowViewManager _windowsManager;
    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    public BacktrackViewModel(IWindowViewManager windowsManager)
    {
        _windowsManager = windowsManager;
        CloseWindowCommand = ReactiveCommand.Create(CloseWindowCommandMethod);
    }
    public void CloseWindowCommandMethod()
    {
        // The command acts only when the active view model can display a modal and is a backtrack
        // child; in any other case it does nothing.
        if (_windowsManager.ActiveViewModel is Welletec.Cloud.SharedModel.ViewModels.ICanDisplayModal)
        {
            if (_windowsManager.ActiveViewModel is BacktrackChildViewBase viewModelbase)
            {
                // Selection is set before the call so the child's metrics report "close-window" as
                // the user's choice.
                viewModelbase.Selection = "close-window";
                // The complete screen quits, which ends the backtrack transaction, while every
                // other child runs its cancel path.
                if(viewModelbase is BacktrackCompleteViewModel)
                    ((BacktrackCompleteViewModel) viewModelbase).QuitImpl();
                else
                {
                    viewModelbase.CancelImpl();
                }

            }
        }
    }
}
