using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Makes the transfer tasks of a sync pass.
    /// </summary>
    public interface ISyncServiceFactory
    {
        IWorkflowTask CreateUploadFileTask(Change change);

        IWorkflowTask CreateDownloadFileCreateTask(Change change, SyncRoot syncRoot, bool overwrite);

        Task DownloadToCache(string repositoryName, Command command, CancellationToken cancellationToken);

        Task DownloadContent(string repositoryName, Command command, string targetPath, CancellationToken cancellationToken);
    }
}
