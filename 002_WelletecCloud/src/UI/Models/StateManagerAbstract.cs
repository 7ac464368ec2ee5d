/*
 * Drives a state machine: Initialize builds the mappings once and enters the state mapped to the
 * initial trigger. Execute then repeatedly runs the current state, maps the trigger it returns to
 * the next state and switches to that state. The loop ends on an exit trigger, which is returned
 * to the caller; any exception is logged and rethrown.
 */
using Splat;

namespace Welletec.Cloud.UI.Models;

public abstract class StateManagerAbstract<TState, TTrigger, TStateContext>
    : IExecuteAsync<TTrigger>, IEnableLogger
    where TState : struct
    where TTrigger : struct
    where TStateContext : class
{
    protected StateManagerAbstract(
        IStateFactory<TState, TTrigger, TStateContext> stateFactory,
        TTrigger initialTrigger,
        IEnumerable<TTrigger> exitTriggers)
    {
        _stateFactory = stateFactory;
        _initialTrigger = initialTrigger;
        _exitTriggers = exitTriggers;
    }

    protected TStateContext DataContext => _stateFactory.GetDataContextInstance();

    /// <summary>
    /// One target state per trigger; a second AddTransition with the same trigger throws
    /// ArgumentException.
    /// </summary>
    private readonly Dictionary<TTrigger, TState> _transitions = new Dictionary<TTrigger, TState>();
    private readonly IEnumerable<TTrigger> _exitTriggers;
    private readonly TTrigger _initialTrigger;
    private readonly IStateFactory<TState, TTrigger, TStateContext> _stateFactory;
    /// <summary>
    /// Null until Initialize runs, so Initialize must be awaited before Execute.
    /// </summary>
    private IState<TState, TTrigger, TStateContext> _currentState = null!;
    private bool _initialized;

    public virtual async Task<TTrigger> Execute()
    {
        var trigger = default(TTrigger);

        try
        {
            do
            {
                this.Log().Debug($"STATEMANAGER: executing state {_currentState}");
                trigger = await _currentState.Execute().ConfigureAwait(false);
                this.Log().Debug($"STATEMANAGER: trigger returned from previous state {trigger}");
                // ChangeState runs first, so a trigger that is both mapped and in the exit list
                // still switches state before the loop ends; a trigger that is neither mapped nor
                // an exit trigger throws.
                if (!await ChangeState(trigger).ConfigureAwait(false) && !_exitTriggers.Contains(trigger))
                    throw new NotImplementedException($"STATEMANAGER: No Event Handler for trigger {trigger}");
            } while (_exitTriggers.All(exitTrigger => !Equals(exitTrigger, trigger)));

            this.Log().Info("Leaving " + GetType().Name + "'s Execute()");
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, $"executing state {_currentState} , trigger returned from previous state {trigger}, Leaving {GetType().Name}'s Execute()");
            throw;
        }

        return trigger;
    }

    private void InitMappings()
    {
        // The flag is set before the calls below, so if they throw, a later Initialize does not
        // repeat them.
        _initialized = true;
        _stateFactory.Initialize();
        LoadTriggerStateMappings();
    }

    protected abstract void LoadTriggerStateMappings();

    public async Task Initialize()
    {
        if (!_initialized) InitMappings();

        // An initial trigger with no mapping throws ArgumentException, and no current state is
        // set.
        if (_transitions.ContainsKey(_initialTrigger))
        {
            var state = _transitions[_initialTrigger];
            var context = _stateFactory.GetDataContextInstance();

            _currentState = _stateFactory.GetStateInstance(state);

            await _currentState.OnEntry(_initialTrigger, context).ConfigureAwait(false);
        }
        else
        {
            throw new ArgumentException("Initial trigger not mapped to a state", nameof(_initialTrigger));
        }
    }

    protected void AddTransition(TTrigger trigger, TState state)
    {
        _transitions.Add(trigger, state);
    }

    public async Task<bool> ChangeState(TTrigger trigger)
    {
        var transition = _transitions.ContainsKey(trigger);

        if (transition)
        {
            var newState = _transitions[trigger];
            var context = _stateFactory.GetDataContextInstance();
            // The next instance is created before the current state's OnExit runs, so a failed
            // lookup leaves the current state active and not exited; OnExit is told the target
            // state, and OnEntry receives the trigger that caused the move.
            var nextStateInstance = _stateFactory.GetStateInstance(newState);

            this.Log().Debug($"Transition to {newState} triggered by {trigger}");

            await _currentState.OnExit(newState).ConfigureAwait(false);

            _currentState = nextStateInstance;

            await _currentState.OnEntry(trigger, context).ConfigureAwait(false);
        }
        else
        {
            this.Log().Debug($"No transition for trigger {trigger}");
        }

        return transition;
    }
}
