using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Answers the cloud filter's questions from the server: the repositories, sync roots and
    /// children to project, placeholder data and cached content.
    /// </summary>
    public interface ICloudRemoteServerHandler
    {
        List<ProjectedFileInfo> LoadRootRepositories(string currentDeviceName);

        Task<List<ProjectedFileInfo>> LoadSyncRoots(string UniqueId);

        Task<List<ProjectedFileInfo>> LoadChildren(string UniqueId);

        Task<ProjectedFileInfo> CreateOnDemandChild(string serverPath, string repoName);

        ProjectedFileInfo ConvertToProjectedFolder(Command item);

        Task<PlaceHolderData> FetchPlaceHolderData(string uniqueId, string clientPath);

        void ClearCachePath(string cachedFilePath);

        void NotifyCacheContentReady(string checksum, bool ready = true);

        Task<string> GetContentTokenAsync(string clientPath);
    }
}
