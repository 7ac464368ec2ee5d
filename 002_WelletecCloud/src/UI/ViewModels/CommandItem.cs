/*
 * Wraps a plain Action as a ReactiveCommand for a UI command list, keeping a name, display text,
 * tooltip and separator flag beside it. Every constructor overload chains into the full one at the
 * bottom, filling an omitted canExecute or canShow with Observable.Return(true) and a missing
 * tooltip with the display name. Visibility and enablement are mirrored from observables into
 * IsVisible and CanExecute on the main-thread scheduler. The subscriptions behind them are handed
 * to the caller's CompositeDisposable when one is given.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Legacy;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels
{
    public class CommandItem : ReactiveObject
    {
        #region Fields

        private string _displayName;
        private string _toolTip;
        private bool _hasSeparator;
        /// <summary>
        /// Both helpers hold live subscriptions; they start at true and follow their source
        /// observable after that.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isVisible;
        private readonly ObservableAsPropertyHelper<bool> _canExecute;

        #endregion

        #region Properties (Writable)

        public string Name { get; }
        public ReactiveCommand<Unit, Unit> Command { get; }

        /// <summary>
        /// The only text property that can be set from outside, so an entry can be relabelled after
        /// construction; the change is raised for bindings.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        public string ToolTip
        {
            get => _toolTip;
            private set => this.RaiseAndSetIfChanged(ref _toolTip, value);
        }

        public bool HasSeparator
        {
            get => _hasSeparator;
            private set => this.RaiseAndSetIfChanged(ref _hasSeparator, value);
        }

        #endregion

        #region Properties (Read-Only)

        public bool IsVisible => _isVisible.Value;
        public bool CanExecute => _canExecute.Value;

        #endregion

        #region Constructors

        /// <summary>
        /// Overloads without canExecute or canShow pass Observable.Return(true), giving an item
        /// that is always enabled and always shown.
        /// </summary>
        public CommandItem(string name, string displayName, Action action) : this(name, displayName, action, Observable.Return(true), Observable.Return(true))
        {
        }

        public CommandItem(string name, string displayName, Action action, IObservable<bool> canExecute) : this(name, displayName, action, canExecute, Observable.Return(true))
        {
        }

        public CommandItem(string name, string displayName, Action action, CompositeDisposable disposables) : this(name, displayName, displayName, action, Observable.Return(true), Observable.Return(true), disposables)
        {
        }


        public CommandItem(string name, string displayName, Action action, IObservable<bool> canExecute, CompositeDisposable disposables) : this(name, displayName, displayName, action, canExecute, Observable.Return(true), disposables)
        {
        }

        public CommandItem(string name, string displayName, Action action, IObservable<bool> canExecute, IObservable<bool> canShow, CompositeDisposable disposables) : this(name, displayName, displayName, action, canExecute, canShow, disposables)
        {
        }

        public CommandItem(string name, string displayName, Action action, IObservable<bool> canExecute, IObservable<bool> canShow) : this(name, displayName, displayName, action, canExecute, canShow, null)
        {
        }

        public CommandItem(string name, string displayName, string tooltip, Action action, IObservable<bool> canExecute, IObservable<bool> canShow) : this(name, displayName, tooltip, action, canExecute, canShow, null)
        {
        }

        /// <summary>
        /// The only overload that can set HasSeparator; every other path leaves it false.
        /// </summary>
        public CommandItem(string name, string displayName, Action action, IObservable<bool> canExecute, IObservable<bool> canShow, bool hasSeparator) : this(name, displayName, displayName, action, canExecute, canShow, null)
        {
            HasSeparator = hasSeparator;
        }

        #endregion

        public CommandItem(string name, string displayName, string tooltip, Action action, IObservable<bool> canExecute, IObservable<bool> canShow, CompositeDisposable disposables) : base()
        {
            Name = name;
            DisplayName = displayName;
            ToolTip = tooltip;
            Command = ReactiveCommand.Create(action, canExecute);

            // The initial value true keeps the item visible until canShow first emits, so a source
            // that emits false only later still shows the item at first.
            _isVisible = canShow.ToProperty(this, x => x.IsVisible, true, RxApp.MainThreadScheduler);
            // Reads the command's own CanExecute, which ReactiveUI derives from the canExecute
            // observable and also turns false while the command is running.
            _canExecute = Command.CanExecute.ToProperty(this, x => x.CanExecute, true, RxApp.MainThreadScheduler);

            // When null is passed, as several overloads do, nothing here disposes the two helpers.
            if (disposables != null)
            {
                disposables.Add(_isVisible);
                disposables.Add(_canExecute);
            }
        }
    }
}
