/*
 * Base for one state of a state machine: OnEntry records the trigger and context and pushes this
 * state into the context through SetState, subclasses implement Execute to do the work and return
 * the next trigger, and OnExit only logs. The window and toolbar helpers forward to services
 * looked up from the Splat locator when the state is built.
 */
using Welletec.Cloud.SharedModel;
using Splat;

namespace Welletec.Cloud.UI.Models;

public abstract class StateAbstract<TState, TTrigger, TStateContext>
    : IState<TState, TTrigger, TStateContext>, IExecuteAsync<TTrigger>, IEnableLogger
    where TState : struct
    where TTrigger : struct
    where TStateContext : ISetState<TState>
{
    protected StateAbstract(TState thisState)
    {
        ThisState = thisState;
        // The null-forgiving ! only silences the compiler; a service that is not registered leaves
        // the property null.
        WindowManager = Locator.Current.GetService<IWindowViewManager>()!;
        ToolbarManager = Locator.Current.GetService<ToolbarManager>()!;
    }

    /// <summary>
    /// Both stay at their defaults until OnEntry runs; StateManagerAbstract calls OnEntry on each
    /// state before its Execute, so Execute can rely on them.
    /// </summary>
    protected TStateContext Context = default!;
    protected TTrigger Trigger = default!;

    protected IWindowViewManager WindowManager { get; }
    protected ToolbarManager ToolbarManager { get; }
    public TState ThisState { get; }

    public virtual Task OnEntry(TTrigger trigger, TStateContext context)
    {
        this.Log().Debug($"STATE: Entering {ThisState}");
        Trigger = trigger;
        Context = context;
        context.SetState(ThisState);
        return Task.CompletedTask;
    }

    public virtual Task OnExit(TState nextState)
    {
        this.Log().Debug($"STATE: Leaving {ThisState}");
        return Task.CompletedTask;
    }

    public abstract Task<TTrigger> Execute();

    public void DisplayRootViewFor<TViewModel>() where TViewModel : ReactiveViewModel
    {
        WindowManager.DisplayRootViewFor<TViewModel>();
    }

    public void DisplayConductorViewFor<TViewModel, TScreen>()
        where TViewModel : ReactiveConductor
        where TScreen : ReactiveViewModel
    {
        WindowManager.DisplayConductorViewFor<TViewModel, TScreen>();
    }

    /// <summary>
    /// Virtual so that a state can change how its window is shown; by default it does the same as
    /// DisplayRootViewFor.
    /// </summary>
    public virtual void ShowWindow<TViewModel>() where TViewModel : ReactiveViewModel
    {
        WindowManager.DisplayRootViewFor<TViewModel>();
    }

    public void TryCloseConductor<TViewModel>() where TViewModel : ReactiveConductor
    {
        WindowManager.TryCloseConductor<TViewModel>();
    }

    public void CloseAllScreens()
    {
        WindowManager.CloseAllScreens();
    }

    public bool? DisplayModalDialog<TParentViewModel, TDialogViewModel>(CancellationToken cancellationToken)
        where TDialogViewModel : ReactiveViewModel
    {
        return WindowManager.DisplayModalDialog<TParentViewModel, TDialogViewModel>(cancellationToken);
    }

    protected void ShowSysTrayMenu()
    {
        ToolbarManager.ShowToolbar();
    }
}
