using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Collects dropped files for a short while, so that a burst of events for one file (or many
    /// files) reaches the client metadata as one batch.
    /// </summary>
    public class FileDropWaitingRoom : IDisposable
    {
        private static readonly TimeSpan WaitTime = TimeSpan.FromSeconds(2);

        private readonly Subject<IList<FileDropped>> _dropped = new Subject<IList<FileDropped>>();

        public IObservable<IList<FileDropped>> Dropped => _dropped;

        /// <summary>
        /// The subscription to the watcher's stream; replaced by each <see cref="Subscribe"/>.
        /// </summary>
        public IDisposable FileDropReceived { get; private set; } = Disposable.Empty;

        public void Subscribe(IObservable<FileDropped> drops)
        {
            FileDropReceived.Dispose();
            FileDropReceived = drops
                .Buffer(WaitTime)
                .Where(batch => batch.Count > 0)
                .Subscribe(_dropped.OnNext);
        }

        public void Dispose()
        {
            FileDropReceived.Dispose();
            _dropped.OnCompleted();
            _dropped.Dispose();
        }
    }
}
