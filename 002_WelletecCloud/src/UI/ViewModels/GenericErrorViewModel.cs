/*
 * Modal error notice whose Got it command closes it with a false result and hides the global
 * spinner shown by the failed step.
 */
using ReactiveUI;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels
{
    public class GenericErrorViewModel : ReactiveViewModel
    {
        public ReactiveCommand<Unit, Unit> GotItCommand { get; }
        public GenericErrorViewModel()
        {
            GotItCommand = ReactiveCommand.Create(GotIt);
        }
        private void GotIt()
        {
            TryCloseAsync(false);
            ShowGlobalSpinner(false);
        }
    }
}
