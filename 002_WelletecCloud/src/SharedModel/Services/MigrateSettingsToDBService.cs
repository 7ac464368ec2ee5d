/*
 * Copies a user's login and preference values into the per-user settings database reached through
 * ISettingsDbConnection. The values come either from settings objects read by user id or from the
 * first row of a per-user sync database. Every public method calls SetUserId before
 * GetSettingsDbProvider so writes land in that user's database. The sync-database methods share
 * the syncDb and syncDbProvider fields: CheckSyncDBExists opens them and CleanSyncDbConnection
 * releases them in a finally block. Exceptions are logged and swallowed, so callers see a
 * completed task whether or not anything was copied.
 */
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.SharedModel.Services;

public class MigrateSettingsToDBService : IMigrateSettingsToDBService, IEnableLogger
{
    private readonly ISettingsDbConnection _settingsDbConnection;
    /// <summary>
    /// Meant to be open only between CheckSyncDBExists and CleanSyncDbConnection within one
    /// sync-database migration.
    /// </summary>
    private Database syncDb;
    private SyncDbProvider syncDbProvider;
    public MigrateSettingsToDBService(ISettingsDbConnection settingsDbConnection)
    {
        _settingsDbConnection = settingsDbConnection;
    }

    /// <summary>
    /// This method using settings files is exist or not
    /// settings db file is not exist then its require migration
    /// settings db file is exist then no need to migrate
    /// </summary>
    /// <param name="userID"></param>
    /// <returns>boolean status</returns>
    private bool IsMigrationAllowed(string userID, string tableName)
    {
        // Returns true only when no '<userID>-settings.db' file exists under the app data path.
        var path = Path.Combine(CrossSolution.CrossSolutionSettings.AppDataPath, userID + "-settings.db");
        return !File.Exists(path);
    }
    
    private void CheckSyncDBExists(string jsonUserId)
    {
        // The path comes from Database.GenerateDbFileName with a '-sync' suffix. If no file is
        // there, nothing is opened and the fields keep their current values.
        var path = Database.GenerateDbFileName(CrossSolution.CrossSolutionSettings.AppDataPath, jsonUserId + "-sync");
        if (!File.Exists(path)) return;

        syncDb = Welletec.Cloud.Core.Data.SyncDatabase.Create(path);
        syncDbProvider = new SyncDbProvider(syncDb);
    }
    
    private void CleanSyncDbConnection()
    {
        // Disposes the provider before the database it wraps, then nulls both so the next
        // CheckSyncDBExists starts fresh.
        syncDbProvider?.Dispose();
        syncDbProvider = null;
        syncDb?.Dispose();
        syncDb = null;
    }

    /// <summary>
    /// This method migrate login setting from json file to settings db
    /// </summary>
    /// <param name="jsonUserId"></param>
    /// <returns>return the login record</returns>
    public async Task MigrateLoginSettings(string jsonUserId)
    {
        try
        {
            // Loads the stored authentication settings. Migration goes on only when they hold a
            // refresh token and a user id equal to jsonUserId.
            AuthenticationSettings loginSettings = new AuthenticationSettings();
            if (loginSettings.UserId != null && loginSettings.RefreshToken != null && loginSettings.UserId == jsonUserId)
            {
                // Checked before the settings provider is opened, so a user who already has a
                // settings database file is skipped.
                if (!IsMigrationAllowed(jsonUserId, "LoginRecord")) return;
                _settingsDbConnection.SetUserId(jsonUserId);
                var settingsProvider = _settingsDbConnection.GetSettingsDbProvider();
                // Field-by-field copy. KeepMeLoggedIn is always set to true instead of being
                // copied, and LineOfBusiness is stored as its integer value.
                var loginRecord = new LoginRecord
                {
                    UserId = jsonUserId,
                    RefreshToken = loginSettings.RefreshToken,
                    LocationUri = loginSettings.LocationUri,
                    DalradexUserId = loginSettings.DalradexUserId,
                    DalradexUserType = loginSettings.DalradexUserType,
                    NabToken = loginSettings.NabToken,
                    DvToken = loginSettings.DvToken,
                    LineOfBusiness = (int)loginSettings.LineOfBusiness,
                    PlanCode = loginSettings.PlanCode,
                    InstructionalContentShown = loginSettings.InstructionalContentShown,
                    KeepMeLoggedIn = true
                };
                await settingsProvider.LoginSettings.AddOrUpdate(loginRecord).ConfigureAwait(false);
            }

        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception in migration of loginsettings");
        }
    }

    public async Task MigrateLoginSettingsFromSyncDB(string jsonUserId)
    {
        try
        {
           
            // Opens this user's sync database if its file exists. The finally block releases it on
            // every path, including the early return below.
            CheckSyncDBExists(jsonUserId);
            _settingsDbConnection.SetUserId(jsonUserId);
            var settingsProvider = _settingsDbConnection.GetSettingsDbProvider();
            var syncLoginrecords = await syncDbProvider.LoginSettings.AsQuery().ToListAsync().ConfigureAwait(false);
            // Only the first login row of the sync database is considered.
            var loginSettings = syncLoginrecords.FirstOrDefault();
            if (loginSettings == null)
                return;
            // Same gate as MigrateLoginSettings, but without the settings-file check, so the
            // record is written even when a settings database already exists.
            if (loginSettings.UserId != null && loginSettings.RefreshToken != null && loginSettings.UserId == jsonUserId)
            {
                // LineOfBusiness is copied without the cast used in MigrateLoginSettings, and
                // KeepMeLoggedIn is forced to true as in that path.
                var loginRecord = new LoginRecord
                {
                    UserId = jsonUserId,
                    RefreshToken = loginSettings.RefreshToken,
                    LocationUri = loginSettings.LocationUri,
                    DalradexUserId = loginSettings.DalradexUserId,
                    DalradexUserType = loginSettings.DalradexUserType,
                    NabToken = loginSettings.NabToken,
                    DvToken = loginSettings.DvToken,
                    LineOfBusiness = loginSettings.LineOfBusiness,
                    PlanCode = loginSettings.PlanCode,
                    InstructionalContentShown = loginSettings.InstructionalContentShown,
                    KeepMeLoggedIn = true
                };
                await settingsProvider.LoginSettings.AddOrUpdate(loginRecord).ConfigureAwait(false);
            }

        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception in migration of loginsettings");
        }
        finally
        {
            CleanSyncDbConnection();
        }
    }
    
    /// <summary>
    /// This method migrates user settings like SHoweFileDeleteDialog...ect from user settings file to db
    /// </summary>
    /// <param name="vzUserId"></param>
    /// <param name="userId"></param>
    public async Task MigrateUserSettings(string vzUserId, string userId)
    {
        try
        {
            // Reads the old settings keyed by vzUserId but writes into the settings database of
            // userId, so the two ids may differ.
            var settings = new UserSettingsSettings(vzUserId);
            // A default OnBoardingStatus is taken to mean there is nothing to migrate, and the
            // method does nothing.
            if (settings.OnBoardingStatus != default)
            {
                _settingsDbConnection.SetUserId(userId);
                var syncProvider = _settingsDbConnection.GetSettingsDbProvider();

                // Loads every user settings row only to test whether any exist. A non-empty table
                // means migration already happened, and the method returns.
                var usersettingsCount = await syncProvider.UserSettings.AsQuery().ToListAsync().ConfigureAwait(false);

                if (usersettingsCount.Count > 0)
                {
                    return;
                }

                DateTime lastSynced = settings.LastSynced;
                // DateTime.MinValue is kept as the 'never synced' value; any other timestamp is
                // converted to local time before storing.
                if (lastSynced != DateTime.MinValue)
                {
                    lastSynced = settings.LastSynced.ToLocalTime();
                }

                DateTime partialSynced = settings.LastPartialSynced;
                if (partialSynced != DateTime.MinValue)
                {
                    partialSynced = settings.LastPartialSynced.ToLocalTime();
                }

                // Copies fields one to one. A field added to UserSettingsRecord must also be set
                // here and in MigrateUserDbSettings, or it keeps its default after migration.
                var userSettingsRecord = new UserSettingsRecord
                {
                    DevicesFolderPath = settings.DevicesFolderPath,
                    OnBoardingCompleted = settings.OnBoardingCompleted,
                    LastSynced = lastSynced,
                    LastPartialSynced = partialSynced,
                    DateWhenLeftCloud = settings.DateWhenLeftCloud,
                    HasCollectedEmail = settings.HasCollectedEmail,
                    ArchiveFileOnLocalDelete = settings.ArchiveFileOnLocalDelete,
                    ShowFileDeleteDialog = settings.ShowFileDeleteDialog,
                    EnableDebugLogging = settings.EnableDebugLogging,
                    ShowInitialBackupNotification = settings.ShowInitialBackupNotification,
                    OnBoardingSetupDate = settings.OnBoardingSetupDate,
                    HasFeedbackSubmitted = settings.HasFeedbackSubmitted,
                    UpstreamLimitDate = settings.UpstreamLimitDate,
                    UploadedBytesToday = settings.UploadedBytesToday,
                    UploadedBytesMonth = settings.UploadedBytesMonth,
                    DismissedToastNotifications = settings.DismissedToastNotifications,
                    CurrentToastNotifications = settings.CurrentToastNotifications,
                    FeedbackTrigger = settings.FeedbackTrigger,
                    FeedbackDate = settings.FeedbackDate,
                    FeedbackStatus = settings.FeedbackStatus,
                    CanContactUserForFeedback = settings.CanContactUserForFeedback,
                    LoginPrompt = settings.LoginPrompt,
                    DismissedTooltips = settings.DismissedTooltips,
                    LastBacktrackJobId = settings.LastBacktrackJobId,
                    HasCloudEngineMigrated = settings.HasCloudEngineMigrated,
                    OnBoardingStatus = settings.OnBoardingStatus
                };

                await syncProvider.UserSettings.AddOrUpdate(userSettingsRecord).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception in migration of usersettings");
        }
    }

    /// <summary>
    /// This method migrates user settings from sync_sql to user_sql
    /// </summary>
    /// <param name="userId"></param>
    public async Task MigrateUserDbSettings(string userId)
    {
        try
        {
             // Checks the target database first, so the sync database is opened only when the
             // target has no user settings.
             _settingsDbConnection.SetUserId(userId);
            var settingsProvider = _settingsDbConnection.GetSettingsDbProvider();
            var usersettingsCount = await settingsProvider.UserSettings.AsQuery().ToListAsync().ConfigureAwait(false);

            if (usersettingsCount.Count > 0)
            {
                return;
            }
            
            CheckSyncDBExists(userId);
            // Takes the first user settings row of the sync database. No row, or an
            // OnBoardingStatus of zero, means there is nothing to migrate.
            var setting = (await syncDbProvider.UserSettings.AsQuery().ToListAsync().ConfigureAwait(false)).FirstOrDefault();
            if (setting == null || setting.OnBoardingStatus == 0)
            {
                return;
            }

            // Unlike MigrateUserSettings, timestamps from the sync database are stored without
            // conversion to local time.
            DateTime lastSynced = setting.LastSynced;
            if (lastSynced != DateTime.MinValue)
            {
                lastSynced = setting.LastSynced;
            }

            DateTime partialSynced = setting.LastPartialSynced;
            if (partialSynced != DateTime.MinValue)
            {
                partialSynced = setting.LastPartialSynced;
            }

            var userSettingsRecord = new UserSettingsRecord
            {
                DevicesFolderPath = setting.DevicesFolderPath,
                OnBoardingCompleted = setting.OnBoardingCompleted,
                LastSynced = lastSynced,
                LastPartialSynced = partialSynced,
                DateWhenLeftCloud = setting.DateWhenLeftCloud,
                HasCollectedEmail = setting.HasCollectedEmail,
                ArchiveFileOnLocalDelete = setting.ArchiveFileOnLocalDelete,
                ShowFileDeleteDialog = setting.ShowFileDeleteDialog,
                EnableDebugLogging = setting.EnableDebugLogging,
                ShowInitialBackupNotification = setting.ShowInitialBackupNotification,
                OnBoardingSetupDate = setting.OnBoardingSetupDate,
                HasFeedbackSubmitted = setting.HasFeedbackSubmitted,
                UpstreamLimitDate = setting.UpstreamLimitDate,
                UploadedBytesToday = setting.UploadedBytesToday,
                UploadedBytesMonth = setting.UploadedBytesMonth,
                DismissedToastNotifications = setting.DismissedToastNotifications,
                CurrentToastNotifications = setting.CurrentToastNotifications,
                FeedbackTrigger = setting.FeedbackTrigger,
                FeedbackDate = setting.FeedbackDate,
                FeedbackStatus = setting.FeedbackStatus,
                CanContactUserForFeedback = setting.CanContactUserForFeedback,
                LoginPrompt = setting.LoginPrompt,
                DismissedTooltips = setting.DismissedTooltips,
                LastBacktrackJobId = setting.LastBacktrackJobId,
                HasCloudEngineMigrated = setting.HasCloudEngineMigrated,
                OnBoardingStatus = setting.OnBoardingStatus
            };

            await settingsProvider.UserSettings.AddOrUpdate(userSettingsRecord).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Exception in migration of usersettings");
        }
        finally
        {
            // Releases the sync database opened above, whichever way the method exits.
            CleanSyncDbConnection();
        }
    }
}
