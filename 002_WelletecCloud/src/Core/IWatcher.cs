using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// Watches the backed-up folders and reports files created or changed in them.
    /// </summary>
    public interface IWatcher
    {
        IObservable<FileDropped> Dropped { get; }

        bool IsActive { get; }

        List<string> Paths { get; }

        string RootPath { get; }

        void Start();

        void Stop();

        void Watch(string path);

        void Unwatch(string path);
    }
}
