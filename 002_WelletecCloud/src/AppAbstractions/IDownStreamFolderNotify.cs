using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Creates and updates the placeholders of folders that came down from the server.
    /// </summary>
    public interface IDownStreamFolderNotify
    {
        void CreateProjectedFolder(string folderPath, string parentPath, Command command);

        void UpdateProjectedFolder(string clientPath, string guId);
    }
}
