/*
 * Wraps the application status object and the digital vault client in a set of backtrack
 * operations that report failure either as a false result or as a logged and rethrown exception.
 * Entering and leaving backtrack state go through AppStatus. LoadRepositories merges the device
 * list from the storage calculator with the vault's backtrack history. TriggerBacktrack and then
 * WaitForCompletion form a pair: the first stores the returned job id in UserSettings and the
 * second clears it once the wait returns. Every vault call sends the local time zone as resolved
 * by FindLocalIanaTimezoneId.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Backtrack;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Services
{
    /// <summary>
    /// TimezoneConverterService may be null; FindLocalIanaTimezoneId then falls back to the system
    /// zone id.
    /// </summary>
    public class BacktrackService : IBacktrackService, IEnableLogger
    {
        protected DeviceStorageCalculator _deviceStorageCalculator;

        protected AppStatus AppStatus { get; }

        protected IDigitalVaultClient DigitalVaultClient { get; }

        protected UserSettings UserSettings { get; }

        public ITimezoneConverterService TimezoneConverterService { get; }

        public BacktrackService(
            AppStatus appStatus,
            IDigitalVaultClient dvClient,
            UserSettings userSettings,
            ITimezoneConverterService timezoneConverterService,
            DeviceStorageCalculator deviceStorageCalculator)
        {
            AppStatus = appStatus;
            DigitalVaultClient = dvClient;
            UserSettings = userSettings;
            TimezoneConverterService = timezoneConverterService;
            _deviceStorageCalculator = deviceStorageCalculator;
        }

        // Operations.

        ///<inheritdoc/>
        public async Task<bool> EnterBacktrackState()
        {
            // Any exception from AppStatus is logged and turned into a false result, so callers
            // never see it thrown.
            var hasError = false;
            try
            {
                await AppStatus.EnterBacktrack();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to properly enter backtrack state.");
                hasError = true;
            }
            return !hasError;
        }

        ///<inheritdoc/>
        public async Task<bool> LeaveBacktrackState()
        {
            var hasError = false;
            try
            {
                await AppStatus.LeaveBacktrack();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to properly leave backtrack state.");
                hasError = true;
            }
            return !hasError;
        }

        ///<inheritdoc/>
        public async Task<List<BacktrackRepository>> LoadRepositories()
        {
            try
            {
                // A default token can never be cancelled, so the history request runs until it
                // completes or fails.
                var cancellationToken = new CancellationToken();
                // Load dynamic devices from drive server.
                var devices = await this._deviceStorageCalculator.GetDevices().ConfigureAwait(false);

                // History is fetched once and then searched in memory for each device, not
                // requested per device.
                var lastBacktracks = await DigitalVaultClient.GetBacktrackHistory(FindLocalIanaTimezoneId(), cancellationToken).ConfigureAwait(false);

                // Filter devices to find applicable.
                var repositories = new List<BacktrackRepository>();
                // Only devices with backtrack enabled and one of the four listed device type
                // strings become repositories; all others are dropped.
                foreach (var btRepo in devices
                    .Where(d => d.IsBacktrackEnabled && (d.DeviceType == "DESKTOP" || d.DeviceType == "VZ_TABLET" || d.DeviceType == "VZMOBILE" || d.DeviceType == "VZWEB"))
                    .ToList())
                {
                    var repo = new BacktrackRepository
                    {
                        Name = btRepo.Name,
                        DisplayName = btRepo.DeviceName,
                        Platform = btRepo.Platform,
                        DeviceType = btRepo.DeviceType,
                        UsageInBytes = btRepo.Storage,
                        IsBacktrackEnabled = btRepo.IsBacktrackEnabled,
                        EarliestUpdate = btRepo.EarliestUpdate,
                        DeviceTypeDescription = btRepo.DeviceTypeDescription,
                        DeviceTypeImage = btRepo.DeviceTypeImage
                    };

                    // History entries are matched to devices by RepositoryName equal to the device
                    // Name. The first match wins, and a device with no history keeps the default
                    // BacktrackDate and RestoreToDate.
                    var found = lastBacktracks.FirstOrDefault(x => x.RepositoryName == btRepo.Name);
                    if (found != null)
                    {
                        repo.BacktrackDate = found.BacktrackTime;
                        repo.RestoreToDate = found.RestoreToTime;
                    }

                    repositories.Add(repo);
                }

                return repositories;
            }
            catch (Exception ex)
            {
                // The failure is logged here and also rethrown, so the caller must handle it.
                this.Log().Error(ex, "Failed to form backtrack enabled repositories from repositories server.");
                throw;
            }
        }

        ///<inheritdoc/>
        public async Task<List<BacktrackChangeCount>> LoadChangeCounts(string repositoryName)
        {
            List<BacktrackChangeCount> counts = null;
            try
            {
                counts = await DigitalVaultClient.GetBacktrackChangeCounts(repositoryName, FindLocalIanaTimezoneId(), CancellationToken.None);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to fetch backtrack change counts.");
                throw;
            }
            finally
            {
                // A successful call that returns null yields an empty list. When the call throws,
                // the exception still propagates after this line runs.
                counts ??= new List<BacktrackChangeCount>();
            }

            return counts;
        }

        ///<inheritdoc/>
        public async Task<string> TriggerBacktrack(string repositoryName, DateTime targetDate)
        {
            string backtrackJobId;
            try
            {
                // The difference between the UTC and local forms of targetDate, in hours. For a
                // date whose Kind is Local, in a zone two hours ahead of UTC, this is -2.
                var localUtcOffset = (targetDate.ToUniversalTime() - targetDate.ToLocalTime()).TotalHours;
                // Moves to the last millisecond of the target day and then applies the offset.
                // With the -2 above, 10 March becomes 10 March 21:59:59.999.
                var target = targetDate.Date.AddDays(1).AddMilliseconds(-1).AddHours(localUtcOffset); // Transform the target to end of day if target is date.
                // Send Backtrack request.
                backtrackJobId = await DigitalVaultClient.TriggerBacktrack(repositoryName, target, FindLocalIanaTimezoneId(), CancellationToken.None);

                // Set the latest backtrack job id in user settings.
                this.UserSettings.LastBacktrackJobId = backtrackJobId;
            }
            catch (Exception ex)
            {
                // Logged with the repository and the requested date, then rethrown, so
                // UserSettings is not updated when the request fails.
                this.Log().Error(ex, string.Format("Failed to trigger a backtrack on {0} to {1}.", repositoryName, targetDate));
                throw;
            }

            return backtrackJobId;
        }

        ///<inheritdoc/>
        public async Task<bool> WaitForCompletion(string repositoryName, string backtrackJobId)
        {
            var isSuccessful = false;
            try
            {
                // The job id stored by TriggerBacktrack is cleared whenever this call returns,
                // whether it reports true or false. An exception skips the clearing, so the id
                // stays in UserSettings.
                isSuccessful = await DigitalVaultClient.WaitForBacktrackCompletion(repositoryName, backtrackJobId, CancellationToken.None);
                // Clear the last backtrack job id after completion.
                this.UserSettings.LastBacktrackJobId = string.Empty;
            }
            catch (Exception ex)
            {
                // Errors are swallowed and reported as false, so callers cannot tell a thrown
                // error from an unsuccessful backtrack.
                this.Log().Error(ex, "An error occured during waiting for backtrack to finish.");
            }
            return isSuccessful;
        }

        // Helper functions.
        protected string FindLocalIanaTimezoneId()
        {
            var localTimeZoneId = TimeZoneInfo.Local.Id;
            var timezoneId = localTimeZoneId;

            if (this.TimezoneConverterService != null)
            {
                // Converts the system zone id to an IANA id. A null result falls back to the
                // system id, and the problem is logged.
                timezoneId = this.TimezoneConverterService.FindIanaTimezone(localTimeZoneId);
                if (timezoneId == null)
                {
                    this.Log().Error($"IANA timezone not found, using {localTimeZoneId} instead.");
                    timezoneId = localTimeZoneId;
                }
            }

            return timezoneId;
        }
    }
}
