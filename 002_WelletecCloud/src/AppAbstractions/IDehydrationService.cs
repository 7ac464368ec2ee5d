using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Frees local space by turning unused hydrated files back into placeholders, and cleans the
    /// download cache.
    /// </summary>
    public interface IDehydrationService
    {
        void Start();

        void Shutdown();

        Task ClearTempFiles(CancellationToken cancellationToken);

        Task OnCleanCachedFile(string request);

        Task Dehydrate(Command cmd);

        void CreatePlaceholder(string path, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size);
    }
}
