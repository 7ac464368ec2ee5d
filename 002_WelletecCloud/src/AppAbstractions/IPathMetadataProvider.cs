using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Maps local paths to repository paths and back.
    /// </summary>
    public interface IPathMetadataProvider
    {
        ServerPathInfo GetServerPath(string clientPath);

        (string clientPath, string parentPath) GetClientPath(Command command);

        (string clientPath, string parentPath) GetDownloadClientPath(string repositoryName, string deviceType, string serverPath, SyncRoot syncRoot);

        string GetThirdPartyRootPath(string path);
    }
}
