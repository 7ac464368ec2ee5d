using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Cloud.SharedModel.ViewModels;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The user's devices (backup repositories) and the ones a restore can start from.
    /// </summary>
    public interface IDevicesHelper
    {
        bool HasRecoverableDevices { get; }

        int DevicesCount { get; }

        List<DeviceDescriptionViewModel> EligibleDevices { get; }

        Task InitializeAsync();

        void Clear();

        Task<RepositoryRecord> GetRepositoryRecordByName(string repoName);

        Task<bool> CheckIfDisplayNameAlreadyInUse(string displayName, string repoName);

        void UpdateDisplayName(RepositoryRecord repositoryRecord);

        Task<bool> UpdateDisplayNameToServer();
    }
}
