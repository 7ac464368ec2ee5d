using System;
using System.IO;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A watcher of file system changes, shaped like <see cref="FileSystemWatcher"/>.
    /// </summary>
    public interface IFileSystemWatcher : IDisposable
    {
        event EventHandler Disposed;

        event FileSystemEventHandler Changed;

        event FileSystemEventHandler Created;

        event FileSystemEventHandler Deleted;

        event ErrorEventHandler Error;

        event RenamedEventHandler Renamed;

        NotifyFilters NotifyFilter { get; set; }

        bool EnableRaisingEvents { get; set; }

        string Filter { get; set; }

        bool IncludeSubdirectories { get; set; }

        int InternalBufferSize { get; set; }

        string Path { get; set; }

        void MoveItemsToVdrive(string sourcePath);
    }
}
