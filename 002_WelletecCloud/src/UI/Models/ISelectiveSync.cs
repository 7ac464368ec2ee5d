using Welletec.Cloud.Core;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Which folders of a sync root are included in the backup.
    /// </summary>
    public interface ISelectiveSync
    {
        Task LoadIncludedPathCache();

        Task UpdatePath(SyncRoot syncRoot, RootDirectoryViewModel directory);

        void ClearIncludedPathCache();
    }
}
