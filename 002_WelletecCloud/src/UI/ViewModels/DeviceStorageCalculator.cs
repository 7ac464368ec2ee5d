/*
 * Builds the list of storage entries shown for the user's devices. GetDevices fetches every
 * repository from the server metadata and passes each one to PopulateDeviceModel. That method sums
 * the sizes of the stored records under either the repository root or each child of a mobile or
 * tablet repository. It then turns each group into a DeviceViewModel, using GetDeviceTypeDetails
 * for the label and icon. The combined list is sorted so that the largest storage comes first.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Welletec.Cloud.UI.Localization;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.ViewModels
{
    public class DeviceStorageCalculator : IEnableLogger
    {
        /// <summary>
        /// Supplies the server metadata queries, the client info used to spot the current device
        /// and the device status.
        /// </summary>
        private readonly SyncDataContext _syncDataContext;
        public DeviceStorageCalculator(SyncDataContext syncDataContext)
        {
            _syncDataContext = syncDataContext;
        }

        /// <summary>
        /// Returns an empty list rather than a partial one when any repository fails, because
        /// deviceList is filled only after every repository has been processed.
        /// </summary>
        public async Task<IList<DeviceViewModel>> GetDevices()
        {
            var deviceList = new List<DeviceViewModel>();
            var devices = new List<DeviceViewModel>();
            
            try
            {
                List<Repository> repositories = await _syncDataContext.ServerMetadata.GetRepositoriesFromServer()
                                                                                     .ConfigureAwait(true);
                foreach (var repository in repositories)
                {
                    var populateModel = await PopulateDeviceModel(repository).ConfigureAwait(true);
                    devices.AddRange(populateModel);
                }

                // Sorts across all repositories at once, so entries from different repositories
                // are mixed by size in descending order.
                deviceList.AddRange(devices.OrderByDescending(d => d.Storage));

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers cannot tell a failure from an
                // account with no repositories.
                this.Log().Error(ex, "Exception occurred while getting devices info.");
            }
            return deviceList;
        }

        /// <summary>
        /// Returns one model for a non-mobile repository and one model per child item for a
        /// VZMOBILE or VZ_TABLET repository. A mobile repository with no children therefore yields
        /// an empty list.
        /// </summary>
        public async Task<List<DeviceViewModel>> PopulateDeviceModel(RepositoryRecord repositoryRecord)
        {
            var devices = new List<DeviceViewModel>();
            var deviceName = repositoryRecord.DisplayName;
            var deviceType = repositoryRecord.DeviceType ?? repositoryRecord.Name;
            Tuple<string, string> deviceTypeDetails = GetDeviceTypeDetails(repositoryRecord);
            // These comparisons are case-sensitive, while GetDeviceTypeDetails upper-cases the
            // type first. A lowercase type can get a mobile label but still be grouped as a single
            // root entry.
            bool isMobileOrTablet = deviceType == "VZMOBILE" || deviceType == "VZ_TABLET";
            bool isVZWebOrSync = deviceType == "SYNC" || deviceType == "VZWEB";
            // The repository counts as the current device only when it is this client's backup
            // repository and the device status reports ready.
            bool isCurrentDevice = repositoryRecord.Name == _syncDataContext.AppDataContext.ClientInfo.BackupRepositoryName && _syncDataContext.ClientStatus.DeviceStatus.IsReady();

            var commands = new List<Command>();
            var recordResponse = await _syncDataContext.ServerMetadata.GetStoredItem(repositoryRecord.Name, PathHelper.ServerDirectorySeparator)
                                                                      .ConfigureAwait(false);
            
            // Stays null when the root lookup fails (Item1 false) or the stored item has no
            // creation time. Otherwise it holds the root version's creation time in UTC.
            DateTime? earliestUpdate = null;
            if (recordResponse.Item1)
            {
                DateTimeOffset? createdAt = recordResponse.Item2.VersionCreated;
                if (createdAt != null)
                {
                    earliestUpdate = createdAt.Value.UtcDateTime;
                }
            }

            if (isMobileOrTablet)
            {
                commands = await _syncDataContext.ServerMetadata.GetChildItems(repositoryRecord.Name, PathHelper.ServerDirectorySeparator)
                                                                .ConfigureAwait(true);
            }
            else
            {
                // A single pseudo-command at the root makes the loop below total the whole
                // repository as one entry.
                commands.Add(new Command { ServerPath = PathHelper.ServerDirectorySeparator });
            }
            
            foreach (var command in commands)
            {
                var recordItems = await _syncDataContext.ServerMetadata.GetDescendantCommandRecordsByRepositoryPath(repositoryRecord.Name,
                                                                                                                    command.ServerPath)
                                                                       .ConfigureAwait(true);
                // For example, three records of 0 bytes give a size of 0, so Storage falls back to
                // 1024 × 3 = 3072. With no records at all, both the size and the fallback are 0.
                long size = recordItems.Sum(c => c.Size);
                
                // For mobile children the first character of the child's server path is dropped to
                // form the name. SYNC and VZWEB repositories share one localized display name, and
                // every other type uses the repository's display name.
                var deviceModel = new DeviceViewModel
                {
                    Name = repositoryRecord.Name,
                    DeviceName = isMobileOrTablet
                        ? command.ServerPath.Substring(1)
                        : isVZWebOrSync
                          ? Strings.SettingsMyDevicesVZWEBDisplayName
                          : deviceName,
                    Storage = size > 0 ? size : 1024 * recordItems.Count,
                    DeviceType = repositoryRecord.DeviceType ?? repositoryRecord.Name,
                    DeviceTypeDescription = deviceTypeDetails.Item1,
                    DeviceTypeImage = deviceTypeDetails.Item2,
                    TotalStorageUsed = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal,
                                                                   size>0 ? size : 1024 * recordItems.Count),
                    IsCurrentDevice = isCurrentDevice,
                    IsBacktrackEnabled = repositoryRecord.IsBacktrackEnabled,
                    Platform = repositoryRecord.Platform ?? deviceType,
                    EarliestUpdate = earliestUpdate,
                    ChildItemsCount = recordItems.Where(f => f.Checksum != null).Count()
                };
                // The same repository-level values (type details, current-device flag, earliest
                // update) are copied into every child entry of a repository.
                devices.Add(deviceModel);
            }
         
            return devices;
        }

        /// <summary>
        /// Item1 is the localized type description and Item2 is the icon. On Windows the icon is a
        /// localized image source string; on other platforms it is a plain icon name. Unknown types
        /// fall back to the VZWEB description and the folder icon.
        /// </summary>
        private Tuple<string, string> GetDeviceTypeDetails(RepositoryRecord repositoryRecord)
        {
            string deviceTypeDescription = string.Empty;
            string imageType = string.Empty;
            
            var deviceType = repositoryRecord.DeviceType ?? repositoryRecord.Name;
            switch (deviceType.ToUpper())
            {
                case "VZMOBILE":
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeVZMOBILE;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceSmartPhoneImageSource : "smartphone";
                    break;
                case "VZ_TABLET":
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeVZTablet;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceTabletImageSource : "tablet";
                    break;
                case "VZWEB":
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeVZWEB;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceFolderImageSource : "folder";
                    break;
                case "SYNC":
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeSYNC;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceFolderImageSource : "folder";
                    break;
                case "DESKTOP":
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeDesktop;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceDesktopImageSource : "laptop";
                    break;
                case "SHARE":
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeShare;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceFolderImageSource : "folder";
                    break;
                default:
                    deviceTypeDescription = Strings.SettingsMyDevicesDeviceTypeVZWEB;
                    imageType = PlatformHelper.IsRunningOnWindows() ? Strings.SettingsMyDeviceFolderImageSource : "folder";
                    break;
            }
            return new Tuple<string, string>(deviceTypeDescription, imageType);
        }
    }

}
