/*
 * Implements the Caliburn.Micro screen lifecycle (initialize once, activate, deactivate, close) on
 * a ReactiveUI view-aware base, and adds window helpers built on the window manager that Splat
 * resolves. Activation and deactivation raise their events in a fixed order, update the window
 * manager's ActiveViewModel when the screen has a parent, and record open/close metrics. Busy and
 * hide requests go to the parent: the busy flag and text go to any ICanBusy parent, opacity and
 * hiding go to a ReactiveConductor parent. Window operations are queued to the UI thread.
 * ReactiveViewModel is the empty subclass that the generic window helpers require.
 */
using Caliburn.Micro;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Cloud.SharedModel.ViewModels;
using System.Dynamic;
using System.Windows.Controls;
using Welletec.Cloud.UI.Properties;
using Welletec.Cloud.UI.Models;
using Caliburn.Micro;
using Serilog;
using System.Windows.Threading;
using Welletec.Cloud.UI.Common;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.ViewModels;
using Splat;

namespace ReactiveUI
{
    public class ReactiveScreen : ReactiveViewAware, Caliburn.Micro.IScreen, IChild, INotifyPropertyChangedEx, IEnableMetricsEventManager
    {
        #region Fields

        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;
        private object _parent;
        private bool _canHide;
        /// <summary>
        /// Resolved once per instance, when the object is constructed, so the service must already
        /// be registered with Splat's Locator.
        /// </summary>
        private IWindowViewManager _windowManager = Locator.Current.GetService<IWindowViewManager>();
        #endregion

        #region Constructors

        public ReactiveScreen()
        {
            // Gives each screen a non-null default title: its full type name.
            _displayName = GetType().FullName;
        }

        #endregion


        #region Properties

        public virtual bool IsInitialized
        {
            get => _isInitialized;
            private set => this.RaiseAndSetIfChanged(ref _isInitialized, value);
        }


        public virtual object Parent
        {
            get => _parent;
            set => this.RaiseAndSetIfChanged(ref _parent, value);
        }

        /// <summary>
        /// Gets or Sets the Display Name
        /// </summary>
        public virtual string DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        /// <summary>
        /// Indicates whether this instance is currently active.
        /// </summary>
        public virtual bool IsActive
        {
            get => _isActive;
            private set => this.RaiseAndSetIfChanged(ref _isActive, value);
        }

        /// <summary>
        /// To control enable/disable state of hide side controllers button
        /// </summary>
        public virtual bool CanHide
        {
            get => _canHide;
            protected set => _canHide = value;
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event starts with a no-op handler, so the lifecycle methods can invoke it even when
        /// nobody has subscribed.
        /// </summary>
        public virtual event AsyncEventHandler<Caliburn.Micro.ActivationEventArgs> Activated = delegate { return Task.CompletedTask; };
        public virtual event EventHandler<DeactivationEventArgs> AttemptingDeactivation = delegate { };
        public virtual event AsyncEventHandler<DeactivationEventArgs> Deactivated = delegate { return Task.FromResult(true); };
        #endregion

        #region Methods

        /// <summary>
        /// Returns at once if the screen is already active. OnInitialize runs only on the first
        /// activation, and WasInitialized is true only for that call. IsActive is set before
        /// OnActivate, so the hook already sees the screen as active.
        /// </summary>
        Task Caliburn.Micro.IActivate.ActivateAsync(CancellationToken cancellationToken)
        {
            if (IsActive)
            {
                return Task.CompletedTask;
            }

            var initialized = false;

            if (!IsInitialized)
            {
                IsInitialized = initialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
            return Activated.InvokeAllAsync(this, new Caliburn.Micro.ActivationEventArgs { WasInitialized = initialized });
        }

        async Task Caliburn.Micro.IDeactivate.DeactivateAsync(bool close, CancellationToken cancellationToken = default)
        {
            // A closing request still runs for a screen that is initialized but inactive, so its
            // views are cleared. A screen that was never initialized is skipped.
            if (IsActive || (IsInitialized && close))
            {
                // Order matters: AttemptingDeactivation fires while IsActive is still true, then
                // the flag drops, then OnDeactivate runs, then the Deactivated handlers are
                // awaited.
                AttemptingDeactivation?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
                IsActive = false;
                OnDeactivate(close);
                await (Deactivated?.InvokeAllAsync(this, new DeactivationEventArgs { WasClosed = close }) ?? Task.FromResult(true));
                if (close)
                {
                    // Clearing only on close lets a screen that was merely deactivated keep its
                    // views for the next activation.
                    Views.Clear();
                }
            }
        }

        /// <summary>
        /// Always allows closing; override it to veto.
        /// </summary>
        public virtual Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The busy flag goes to any ICanBusy parent, while opacity goes only to a
        /// ReactiveConductor parent. The message is always passed on, so a call such as
        /// ShowGlobalSpinner(false) also sets the busy text to null.
        /// </summary>
        public void ShowGlobalSpinner(bool isShow, string message = null, bool isOpaque = false)
        {
            if (Parent != null && Parent is ICanBusy)
            {
                ((ICanBusy)Parent).IsBusy = isShow;
                SetIsOpaque(isOpaque);
            }
            ShowBusyMessage(message);
        }

        private void SetIsOpaque(bool isOpaque)
        {
            if (Parent is ReactiveConductor conductor)
            {
                conductor.IsOpaque = isOpaque;
            }
        }

        public void ShowBusyMessage(string message)
        {
            if (Parent != null && Parent is ICanBusy)
            {
                ((ICanBusy)Parent).IsBusyText = message;
            }
        }

        /// <summary>
        /// If the parent is a conductor, it removes this screen first. Then the platform close
        /// action for all attached views runs on the UI thread, whether or not a conductor took
        /// part.
        /// </summary>
        public virtual async Task TryCloseAsync(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
            {
                await conductor.CloseItemAsync(this);
            }
            var viewCloseAction = PlatformProvider.Current
                .GetViewCloseAction(this, Views.Values, dialogResult);

            await Execute.OnUIThreadAsync(async () =>
            {
                await viewCloseAction(CancellationToken.None);
            });
        }

        /// <summary>
        /// Runs on the UI thread. Under a ReactiveConductor, the conductor's whole view is hidden;
        /// otherwise each of this screen's own views that supports hiding is hidden.
        /// </summary>
        public void TryHide()
        {
            PlatformProvider.Current.OnUIThread(() =>
            {
                if (Parent is ReactiveConductor conductor)
                {
                    if (conductor.GetView() is ICanHide view)
                    {
                        view.SetHidden(true);
                    }
                }
                else
                {
                    foreach (var childView in Views.Values.OfType<ICanHide>())
                    {
                        childView.SetHidden(true);
                    }
                }
            });
        }
        public virtual void ShowWindow<TViewModel>() where TViewModel : ReactiveViewModel
        {
            _windowManager.DisplayRootViewFor<TViewModel>();
        }

        /// <summary>
        /// Queues the dialog to the UI thread and returns at once, so the caller gets no dialog
        /// result.
        /// </summary>
        public void ShowModalWindow<TViewModel>(TViewModel viewModel) where TViewModel : class
        {
            PlatformProvider.Current.BeginOnUIThread(() =>
            {
                ShowModalDialog<TViewModel>(viewModel);
            });
        }
        /// <summary>
        /// Opens a borderless, fixed-size window centred on the screen, and waits synchronously on
        /// .Result for the dialog to close before returning its result.
        /// </summary>
        public static bool? ShowModalDialog<TViewModel>(TViewModel viewModel)
        {
            var windowManager = Locator.Current.GetService<IWindowManager>();
            dynamic settings = new ExpandoObject();
            settings.WindowStyle = WindowStyle.None;
            settings.ResizeMode = ResizeMode.NoResize;
            settings.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return windowManager.ShowDialogAsync(viewModel, null, settings).Result;
        }

        /// <summary>
        /// Example: titleBarNeeded true and resizeAllowed false give a SingleBorderWindow with
        /// ResizeMode.NoResize.
        /// </summary>
        public static bool? ShowModalDialog<TViewModel>(TViewModel viewModel, bool titleBarNeeded, bool resizeAllowed, bool AllowsTransparency, string color)
        {
            var windowManager = Locator.Current.GetService<IWindowManager>();
            dynamic settings = new ExpandoObject();
            settings.WindowStyle = titleBarNeeded ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            settings.ResizeMode = resizeAllowed ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize;
            settings.AllowsTransparency = AllowsTransparency;
            FrameworkElement frameworkElement = new FrameworkElement();
            // A new detached FrameworkElement has no parent, so the key is looked up in
            // application and theme resources. FindResource throws if the key is missing, and a
            // resource that is not a SolidColorBrush gives a null background.
            settings.Background = frameworkElement.FindResource(color) as System.Windows.Media.SolidColorBrush;
            return windowManager.ShowDialogAsync(viewModel, null, settings).Result;
        }

        /// <summary>
        /// Un-hides every open window that is a ReactiveUI view, except the one whose ViewModel is
        /// the given instance.
        /// </summary>
        public static void RevealHiddenWindows<TViewModel>(TViewModel pushingViewModel) where TViewModel : ReactiveViewModel
        {
            PlatformProvider.Current.BeginOnUIThread(() =>
            {
                var windows = Application.Current.Windows.OfType<Window>().Where(window => typeof(IViewFor).IsAssignableFrom(window.GetType()));
                foreach (var window in windows.Where(window => ((IViewFor)window).ViewModel != pushingViewModel))
                {
                    if (window as ICanHide is ICanHide canHideWindow)
                    {
                        canHideWindow.SetHidden(false);
                    }
                }
            });
        }

        /// <summary>
        /// Targets only the windows whose type implements IViewFor for the given view model type.
        /// Hidden ones are shown before they are raised.
        /// </summary>
        public virtual void BringOnTop<TViewModel>() where TViewModel : ReactiveViewModel
        {
            PlatformProvider.Current.BeginOnUIThread(() =>
            {
                var windows = Application.Current.Windows.OfType<Window>().Where(window => typeof(IViewFor<TViewModel>).IsAssignableFrom(window.GetType()))
                    .ToList(); //ToList() is important to prevent changes to the collection and throwing exception on enumerations.
                foreach (var window in windows)
                {
                    if (window as ICanHide is ICanHide canHideWindow)
                    {
                        canHideWindow.SetHidden(false);
                    }

                    // Setting Topmost to true and then back to the saved value brings the window
                    // to the front without changing its lasting topmost setting.
                    var topMost = window.Topmost;
                    window.Topmost = true;
                    window.Topmost = topMost;
                }
            });
        }


        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Only screens with a parent register as the window manager's active view model;
        /// OnDeactivate clears it under the same condition.
        /// </summary>
        protected virtual void OnActivate()
        {
            if (Parent != null)
            {
                _windowManager.ActiveViewModel = this;
            }
        }

        /// <summary>
        /// Records a WindowOpen metric, with the loaded view's type name as the reason.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            this.CreateSingleEventInfo(MetricsEvent.WindowOpen, true
          , (MetricsEventProperties.REASON, view?.GetType().Name)
            );

            // A loaded view means any pending work has finished, so a MasterViewModel parent's
            // busy overlay is cleared. The text is only reset when it is non-empty, which avoids a
            // needless notification.
            if (Parent != null && Parent is MasterViewModel)
            {
                MasterViewModel master = (MasterViewModel)Parent;
                //ensure busy indicator is hide
                master.IsBusy = false;
                if (!string.IsNullOrEmpty(master.IsBusyText))
                {
                    master.IsBusyText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Uses GetView() rather than the loaded view, so the recorded name is that of the view
        /// attached at the time of deactivation, or null if there is none.
        /// </summary>
        protected virtual void OnDeactivate(bool close)
        {
            this.CreateSingleEventInfo(MetricsEvent.WindowClose, true
              , (MetricsEventProperties.REASON, GetView()?.GetType().Name)
                );
            if (Parent != null)
            {
                _windowManager.ActiveViewModel = null;
            }
        }

        /// <summary>
        /// These conductor-window helpers delegate directly to the window manager resolved at
        /// construction.
        /// </summary>
        public virtual void ShowConductorWindow<TViewModel, TScreen>() where TViewModel : ReactiveConductor where TScreen : ReactiveViewModel
        {
            _windowManager.DisplayConductorViewFor<TViewModel, TScreen>();
        }

        public virtual void CloseConductorWindow<TViewModel>() where TViewModel : ReactiveConductor
        {
            _windowManager.TryCloseConductor<TViewModel>();
        }

        public virtual bool IsWindowActive<TViewModel>() where TViewModel : ReactiveConductor
        {
            return _windowManager.IsWindowActive<TViewModel>();
        }

        public virtual void CloseAllScreens()
        {
            _windowManager.CloseAllScreens();
        }
        #endregion

        /// <summary>
        /// Lets a view model receive the names of views as they load and unload; nothing in this
        /// class calls these methods.
        /// </summary>
        public interface IViewModelFor
        {
            void ViewLoaded(string viewName);
            void ViewUnloaded(string viewName);
        }
    }

    /// <summary>
    /// Adds nothing to ReactiveScreen; it serves as the type constraint for ShowWindow, BringOnTop,
    /// RevealHiddenWindows and ShowConductorWindow.
    /// </summary>
    public class ReactiveViewModel : ReactiveScreen
    {

    }
}
