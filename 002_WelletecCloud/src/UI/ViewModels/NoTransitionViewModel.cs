/*
 * Non-hideable view model that starts closing itself, without waiting, once OnLoaded is called.
 */
using System.Reactive;
using ReactiveUI;

namespace Welletec.Cloud.UI.ViewModels
{
    public class NoTransitionViewModel : ReactiveViewModel
    {
        public NoTransitionViewModel()
        {
            CanHide = false;
        }

        public void OnLoaded()
        {
            _ = TryCloseAsync();
        }
    }
}
