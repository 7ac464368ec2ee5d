/*
 * Conductor that also closes itself whenever a child item is deactivated with close set. It starts
 * its own close without awaiting it and returns the child's deactivation task.
 */
namespace Welletec.Cloud.UI.ViewModels
{
    using System.Reactive;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Caliburn.Micro;
    using ReactiveUI;
    using SharedModel.ViewModels;

    public class MasterViewModel
    : ReactiveConductor, ICanBusy
    {
        public override Task DeactivateItemAsync(ReactiveScreen item, bool close, CancellationToken cancellationToken = default)
        {
            Task ret = base.DeactivateItemAsync(item, close);

            if (close)
            {
                _ = TryCloseAsync();
            }

            return ret;
        }
    }
}
