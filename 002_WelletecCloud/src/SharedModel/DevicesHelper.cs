/*
 * Builds and caches a picture of the account's server repositories: a device count and a list of
 * devices with their usage and whether each can be recovered onto this machine. InitializeAsync
 * computes the count first and then the device list. Both use one repository list that is fetched
 * from the server on first use and kept in _repoCache until Clear. GetRepositoryRecordByName and
 * UpdateDisplayName work on that same cached list, while UpdateDisplayNameToServer sends this
 * client's own name to the server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel.ViewModels;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;
using static System.Environment;

namespace Welletec.Cloud.SharedModel
{
    public class DevicesHelper : IDevicesHelper, IEnableLogger
    {
        private readonly SyncDataContext _syncContext;

        /// <summary>
        /// Null means the list has not been fetched yet. GetRepositoriesAsync fills it, every
        /// cached lookup shares it, and Clear sets it back to null.
        /// </summary>
        private List<Repository>? _repoCache;
        private List<DeviceDescriptionViewModel> _allEligibleDevices = new List<DeviceDescriptionViewModel>();
        /// <summary>
        /// -1 means the count has not been computed yet. GetDevicesCountAsync sets it and Clear
        /// restores -1.
        /// </summary>
        private int _devicesCount = -1;

        public DevicesHelper(SyncDataContext syncContext)
        {
            _syncContext = syncContext;
        }

        public bool HasRecoverableDevices => _allEligibleDevices.Any(a => a.IsRecoverable);

        public int DevicesCount => _devicesCount;

        /// <summary>
        /// Returns a new list holding the same view models, so callers can reorder it without
        /// changing the helper's own list.
        /// </summary>
        public List<DeviceDescriptionViewModel> EligibleDevices => _allEligibleDevices.ToList();
        public async Task InitializeAsync()
        {
            // The count runs first and loads the cache, so the device list below reuses that fetch
            // instead of asking the server again.
            await GetDevicesCountAsync().ConfigureAwait(false);
            await InitializeAvailableDevicesAsync().ConfigureAwait(false);
        }

        public void Clear()
        {
            _repoCache = null;
            _allEligibleDevices = new List<DeviceDescriptionViewModel>();
            _devicesCount = -1;
            // Also drops the last display name kept on the client info, so no name from before the
            // reset remains.
            _syncContext.AppDataContext.ClientInfo.LastDisplayName = null;
        }

        /// <summary>
        /// The count is the number of change entries with no checksum in the mobile repository,
        /// plus the other repositories that pass IsVDrive and are not one of the three excluded
        /// types. Example: two such desktop repositories and a "VZMOBILE" repository with three
        /// null-checksum changes give 3 + 2 = 5.
        /// </summary>
        private async Task<int> GetDevicesCountAsync()
        {
            var repositories = (await GetRepositoriesAsync().ConfigureAwait(false)).Where(x => x.IsVDrive(MachineName)).ToList();
            // Only the first "VZMOBILE" repository is consulted. If there is none, the mobile part
            // stays 0 and no change request is made.
            var phoneRepo = repositories.FirstOrDefault(r => r.DeviceType == "VZMOBILE");

            var phoneRepoCount = 0;
            if (phoneRepo != null)
                phoneRepoCount = (await _syncContext.ServerMetadata.GetRepositoryChangesFromServer(phoneRepo, _syncContext.LogInCancellationToken)).Count(c => c.Checksum == null);

            var desktopRepoCount = repositories.Count(x =>
                x.DeviceType != "VZMOBILE" &&
                x.DeviceType != "VZWEB" &&
                x.DeviceType != "VZCLOUDSYNC");
            // Stores and returns the sum in one step. InitializeAsync ignores the returned value,
            // and callers read DevicesCount instead.
            return _devicesCount = phoneRepoCount + desktopRepoCount;
        }

        /// <summary>
        /// Builds one view model per repository that has a nonempty device type. The server is
        /// asked for each repository's platform in turn, one request per repository.
        /// </summary>
        private async Task InitializeAvailableDevicesAsync()
        {
            var serverRepo = await GetRepositoriesAsync().ConfigureAwait(false);
            var currentSystem = _syncContext.AppDataContext.ClientInfo.OsFamily;
            var eligibleRepositories = new List<DeviceDescriptionViewModel>();
            foreach (Repository rep in serverRepo.Where(re => !string.IsNullOrEmpty(re.DeviceType)))
            {
                var platform = await _syncContext.ServerMetadata.GetRepositoryPlatform(rep, _syncContext.LogInCancellationToken);
                var usage = rep.TotalUsage;

                // DeviceName falls back to the repository name when the display name is null,
                // empty or only whitespace; otherwise it uses the trimmed display name.
                eligibleRepositories.Add(new DeviceDescriptionViewModel((ulong)rep.TotalUsage)
                {
                    RepositoryName = rep.Name,
                    DisplayName = rep.Name,
                    DeviceName = string.IsNullOrEmpty(rep.DisplayName?.Trim()) ? rep.Name : rep.DisplayName.Trim(),
                    DeviceType = rep.DeviceType,
                    OperatingSystem = platform,
                    IsRecoverable = IsRecoverableDevice(rep, platform, currentSystem),
                    SpaceUsed = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, usage)
                });
            }


            // OrderByDescending on a bool puts recoverable devices first. The sort is stable, so
            // server order is kept within each group.
            _allEligibleDevices = eligibleRepositories.OrderByDescending(a => a.IsRecoverable).ToList();
        }

        /// <summary>
        /// Recoverable requires four things: the type is "DESKTOP" in any letter case, the platform
        /// is known, the platform equals this client's OS family ignoring case, and the name
        /// differs from this machine's name. Example: a "desktop" repository reporting platform "x"
        /// while the client reports "X" qualifies, unless it carries this machine's name.
        /// </summary>
        private bool IsRecoverableDevice(
            Repository repository,
            string operatingSystem,
            string currentSystem
        )
        {
            return repository.DeviceType.ToUpper() == "DESKTOP"
                && !string.IsNullOrEmpty(operatingSystem)
                && operatingSystem.Equals(currentSystem, System.StringComparison.OrdinalIgnoreCase)
                && repository.Name != MachineName;
        }

        private async Task<List<Repository>> GetRepositoriesAsync()
        {
            if (_repoCache == null)
            {
                _repoCache = await _syncContext.ServerMetadata.GetRepositoriesFromServer(_syncContext.LogInCancellationToken);
            }
            return _repoCache;
        }

        /// <summary>
        /// SingleOrDefault returns null when no cached repository has the name and throws if two of
        /// them share it.
        /// </summary>
        public async Task<RepositoryRecord?> GetRepositoryRecordByName(string repoName)
        {
            var serverRepo = await GetRepositoriesAsync().ConfigureAwait(false);
            Repository? repository = serverRepo.SingleOrDefault(r => r.Name == repoName);
            return repository == null ? null : new RepositoryRecord(repository);
        }

        /// <summary>
        /// Reads a fresh list from the server rather than the cache. The repository being renamed
        /// is excluded, so keeping its own name is not a clash, and the comparison ignores case.
        /// </summary>
        public async Task<bool> CheckIfDisplayNameAlreadyInUse(string displayName, string repoName)
        {
            var repositories = await _syncContext.ServerMetadata.GetRepositoriesFromServer(_syncContext.LogInCancellationToken).ConfigureAwait(false);
            var count = repositories.Count(r => r.Name != repoName && string.Equals(r.DisplayName, displayName, System.StringComparison.OrdinalIgnoreCase));
            return count > 0;
        }

        /// <summary>
        /// Changes only the cached Repository object; nothing is sent to the server here.
        /// </summary>
        public async void UpdateDisplayName(RepositoryRecord repositoryRecord)
        {
            var serverRepo = await GetRepositoriesAsync().ConfigureAwait(false);
            Repository? repository = serverRepo.SingleOrDefault(r => r.Name == repositoryRecord.Name);
            if (repository != null)
            {
                repository.DisplayName = repositoryRecord.DisplayName;
            }
        }

        /// <summary>
        /// Sends this client's device type, backup display name and platform, but only when its
        /// backup repository appears in the cached list. A ServiceException is logged and gives
        /// false; any other exception propagates to the caller.
        /// </summary>
        public async Task<bool> UpdateDisplayNameToServer()
        {
            bool isSuccess = false;
            try
            {
                var clientInfo = _syncContext.AppDataContext.ClientInfo;
                var repositoryRecord = await GetRepositoryRecordByName(clientInfo.BackupRepositoryName).ConfigureAwait(false);
                if (repositoryRecord != null)
                {
                    await _syncContext.Client.UpdateRepositoryName(
                        clientInfo.BackupRepositoryName,
                        new Dictionary<string, string>()
                        {
                            {"deviceType", clientInfo.DeviceType },
                            {"deviceDisplayName", clientInfo.BackupRepositoryDisplayName },
                            {"platform", clientInfo.OsFamily }
                        },
                        _syncContext.LogInCancellationToken).ConfigureAwait(false);
                }
                
                isSuccess = true;
            }
            catch (ServiceException exception)
            {
                this.Log().Error(exception, $"Exception while updating repository display name to the server. {GetType().Name}");
            }

            return isSuccess;
        }
    }
}
