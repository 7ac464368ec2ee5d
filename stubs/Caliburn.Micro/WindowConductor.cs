// Stand-in for Caliburn.Micro's window conductor (WPF platform part of Caliburn.Micro).
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Ties a view model's life to its window: activates it when shown, asks IGuardClose before
    /// the window closes, deactivates it (closed) when the window closes, and closes the window
    /// when the view model is closed.
    /// </summary>
    internal class WindowConductor
    {
        private readonly object _model;
        private readonly Window _view;
        private bool _deactivatingFromView;
        private bool _deactivateFromViewModel;
        private bool _actuallyClosing;

        public WindowConductor(object model, Window view)
        {
            _model = model;
            _view = view;
        }

        public async Task InitialiseAsync()
        {
            if (_model is IActivate activator)
            {
                await activator.ActivateAsync();
            }

            if (_model is IDeactivate deactivatable)
            {
                _view.Closed += Closed;
                deactivatable.Deactivated += Deactivated;
            }

            if (_model is IGuardClose)
            {
                _view.Closing += Closing;
            }
        }

        private async void Closed(object sender, System.EventArgs e)
        {
            _view.Closed -= Closed;
            _view.Closing -= Closing;

            if (_deactivateFromViewModel)
            {
                return;
            }

            _deactivatingFromView = true;
            await ((IDeactivate)_model).DeactivateAsync(true);
            _deactivatingFromView = false;
        }

        private Task Deactivated(object sender, DeactivationEventArgs e)
        {
            if (!e.WasClosed)
            {
                return Task.CompletedTask;
            }

            ((IDeactivate)_model).Deactivated -= Deactivated;

            if (_deactivatingFromView)
            {
                return Task.CompletedTask;
            }

            _deactivateFromViewModel = true;
            _actuallyClosing = true;
            _view.Close();
            _actuallyClosing = false;
            _deactivateFromViewModel = false;
            return Task.CompletedTask;
        }

        private async void Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel || _actuallyClosing)
            {
                _actuallyClosing = false;
                return;
            }

            e.Cancel = true;
            var canClose = await ((IGuardClose)_model).CanCloseAsync();
            if (canClose)
            {
                _actuallyClosing = true;
                _view.Close();
            }
        }
    }
}
