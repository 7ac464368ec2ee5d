using System.IO;
using System.Reactive.Subjects;
using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// One <see cref="FileSystemWatcher"/> per watched folder; files created, changed or renamed
    /// below it are reported on <see cref="Dropped"/> (a rename with its old path), deleted ones to
    /// the first-delete notice.
    /// </summary>
    public class FileDropWatcher : IWatcher, IEnableLogger
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new(StringComparer.OrdinalIgnoreCase);
        private readonly Subject<FileDropped> _dropped = new Subject<FileDropped>();

        public IObservable<FileDropped> Dropped => _dropped;

        public bool IsActive { get; private set; }

        public List<string> Paths
        {
            get
            {
                lock (_lock)
                {
                    return _watchers.Keys.ToList();
                }
            }
        }

        public string RootPath => Paths.FirstOrDefault();

        public void Start()
        {
            lock (_lock)
            {
                foreach (var watcher in _watchers.Values)
                {
                    watcher.EnableRaisingEvents = true;
                }
                IsActive = true;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                foreach (var watcher in _watchers.Values)
                {
                    watcher.EnableRaisingEvents = false;
                }
                IsActive = false;
            }
        }

        public void Watch(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            lock (_lock)
            {
                if (_watchers.ContainsKey(path))
                {
                    return;
                }
                var watcher = new FileSystemWatcher(path)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
                };
                watcher.Created += (s, e) => OnDropped(e.FullPath);
                watcher.Changed += (s, e) => OnDropped(e.FullPath);
                watcher.Renamed += (s, e) => OnDropped(e.FullPath, e.OldFullPath);
                // A file deleted from a backed-up folder brings up the first-delete notice.
                watcher.Deleted += (s, e) => OnDeleted(e.FullPath);
                watcher.Error += (s, e) => this.Log().Warn(e.GetException(), $"Watcher error on {path}");
                watcher.EnableRaisingEvents = IsActive;
                _watchers[path] = watcher;
            }
        }

        public void Unwatch(string path)
        {
            lock (_lock)
            {
                if (_watchers.Remove(path, out var watcher))
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }
            }
        }

        private void OnDropped(string fullPath, string oldPath = null)
        {
            try
            {
                if (File.Exists(fullPath))
                {
                    _dropped.OnNext(new FileDropped(fullPath, File.GetAttributes(fullPath)) { OldPath = oldPath });
                }
            }
            catch (IOException ex)
            {
                this.Log().Debug(ex, $"Dropped file vanished: {fullPath}");
            }
        }

        private void OnDeleted(string fullPath)
        {
            try
            {
                Locator.Current.GetService<UserInteraction.IFirstDeleteDialogService>()?.OnFileDelete(fullPath);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"First-delete notice failed for {fullPath}");
            }
        }
    }
}
