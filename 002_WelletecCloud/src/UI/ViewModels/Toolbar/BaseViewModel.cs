/*
 * Base for toolbar client-area view models. It wires ReactiveUI activation so that subclasses get
 * an OnActivated call, with the activation's disposables, each time the view activates, and an
 * OnDeactivated call when those disposables are released. It also turns view load and unload
 * notifications into window open and close metrics named after the view.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    /// <summary>
    /// Serves as a base ViewModel for all ViewModels of the toolbar's client-area.
    /// </summary>
    public abstract class BaseViewModel : ReactiveObject, IActivatableViewModel, ReactiveScreen.IViewModelFor, IEnableMetricsEventManager
    {
        public ViewModelActivator Activator { get; }

        protected BaseViewModel()
        {
            Activator = new ViewModelActivator();
            // OnDeactivated is wrapped in a disposable added to the activation's disposables, so
            // it runs when ReactiveUI disposes them on deactivation, after anything the subclass
            // added there.
            this.WhenActivated(disposables =>
            {
                OnActivated(disposables);
                Disposable
                    .Create(OnDeactivated)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// This runs whenever the client view is activated.
        /// </summary>
        protected virtual void OnActivated(CompositeDisposable disposables)
        {
        }

        /// <summary>
        /// This runs whenever the client view is deactivated.
        /// </summary>
        protected virtual void OnDeactivated()
        {
        }

        public void ViewLoaded(string viewName)
        {
            SendWindowEvent(true, viewName);
        }

        public void ViewUnloaded(string viewName)
        {
            SendWindowEvent(false, viewName);
        }

        private void SendWindowEvent(bool isLoaded, string viewName)
        {
            // The reason is the text before the first "Controller": "SettingsControllerView" gives
            // "Settings", and a name without "Controller" is used whole.
            var reasonNameArray = viewName.Split(new string[] { "Controller" }, StringSplitOptions.RemoveEmptyEntries);
            var reasonNameStr = reasonNameArray[0];
            var loadString = isLoaded ? "shown" : "closed";
            this.Log().Debug("Event : '" + reasonNameStr + "' - " + loadString);
            MetricsEvent metricsEvent = isLoaded ? MetricsEvent.WindowOpen : MetricsEvent.WindowClose;

            this.CreateSingleEventInfo(metricsEvent,
            (MetricsEventProperties.REASON, reasonNameStr));
        }
    }
}
