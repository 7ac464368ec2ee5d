/*
 * Copies settings read through the legacy settings classes into new JSON settings objects and
 * saves each one through JsonSettingsManager. The shared instance is reached through Instance. A
 * caller invokes CheckAndMigrateSettings, which runs the migration only when the legacy store
 * holds an ApplicationGuid entry and no JSON settings exist yet. MigrateSettings then runs the
 * client, update, global network configuration, local network configuration and authentication
 * steps, in that order. Each step creates a legacy settings object, copies its properties one by
 * one into a new JSON settings object and saves it. The client, update and authentication steps
 * catch and log their own exceptions, so a failure in one of them does not stop the steps after
 * it.
 */
using Plugin.Settings;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Welletec.CrossCutting;
using Splat;
using System;

namespace Welletec.Cloud.SharedModel
{
    /// <summary>
    /// LegacySettingsToJsonMigrationService is a sigleton that migrates the settings of 
    /// legacy settings (sharedPerferences, file or nullsettings) to JSON. 
    /// this is for backwards compatibility.
    /// </summary>
    public class LegacySettingsToJsonMigrationService : IEnableLogger
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the factory at most once, on the
        /// first read of Instance, even when several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<LegacySettingsToJsonMigrationService> _instance = new (() => new LegacySettingsToJsonMigrationService());

        /// <summary>
        /// Gets the singleton instance of the LegacySettingsToJsonMigrationService.
        /// </summary>
        public static LegacySettingsToJsonMigrationService Instance => _instance.Value;

        /// <summary>
        /// Holds no state, so constructing it only writes a debug log entry and any instance
        /// behaves like Instance.
        /// </summary>
        public LegacySettingsToJsonMigrationService()
        {
            this.Log().Debug("LegacySettingsToJsonMigrationService.ctor()");
        }

        /// <summary>
        /// Check if json settings file exists and if not, it checks 
        /// if the settings exist in the legacy settings storage to perform the migration
        /// </summary>
        public void CheckAndMigrateSettings()
        {
            // Two conditions gate the migration. The legacy store, read through a wrapper over
            // CrossSettings.Current, must contain the ApplicationGuid key, and JsonSettingsManager
            // must report that no JSON settings exist. A fresh install with no legacy data skips
            // the migration, and so does any run after JSON settings already exist.
            this.Log().Info($"LegacySettingsToJsonMigrationService.CheckAndMigrateSettings()");
            // Migration should only happen if file doesn't exist
            if (new CrossSettingsWrapper<LegacyClientSettings>(CrossSettings.Current).Contains(nameof(LegacyClientSettings.ApplicationGuid), null) && !JsonSettingsManager.SettingsExist())
            {
                // Runs synchronously on the caller's thread. An exception thrown by the network
                // configuration step comes back out of this call.
                MigrateSettings();
            }
        }

        #region Migration functions

        /// <summary>
        /// Main worker for the migration
        /// </summary>
        private void MigrateSettings()
        {
            this.Log().Info($"LegacySettingsToJsonMigrationService.MigrateSettings()");
            // Perform migration
            MigrateClientSettings();
            // The update step merges two legacy sources into one JSON object.
            MigrateUpdatetSettings();
            // Global and Local share one method and one list of properties. The argument picks
            // both the legacy store that is read and the JSON class that is saved.
            MigrateNetworkConfigSettings(NetworkConfigSettingsType.Global);
            MigrateNetworkConfigSettings(NetworkConfigSettingsType.Local);
            // Runs last, so it is reached only if both network configuration calls above return
            // without throwing.
            MigrateAuthenticationSettings();
        }

        /// <summary>
        /// Migrates the client settings from legacy settings to json
        /// </summary>
        private void MigrateClientSettings()
        {
            try
            {
                this.Log().Info($"LegacySettingsToJsonMigrationService.MigrateClientSettings()");
                // If reading any legacy property throws, or building the object throws, control
                // goes to the catch below and SaveSettings is not called for client settings.
                var legacySettings = new LegacyClientSettings();
                // Start by ClientSettings
                JsonSettingsManager.SaveSettings(new JsonClientSettings
                {
                    BackupRepositoryName = legacySettings.BackupRepositoryName,
                    BackupRepositoryDisplayName = legacySettings.BackupRepositoryDisplayName,
                    SharedRepositoryDisplayName = legacySettings.SharedRepositoryDisplayName,
                    ApplicationGuid = legacySettings.ApplicationGuid,
                    LaunchOnStartup = legacySettings.LaunchOnStartup,
                    BetaFeaturesValue = legacySettings.BetaFeaturesValue,
                    ShowInDock = legacySettings.ShowInDock,
                    LastVersion = legacySettings.LastVersion
                });
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace. The exception is swallowed so
                // MigrateSettings goes on to the next step.
                this.Log().Error("Error while migrating the client settings: " + e.Message);
            }
        }

        /// <summary>
        /// Migrates the UpdatetSettingsw from legacy settings to json
        /// </summary>
        private void MigrateUpdatetSettings()
        {
            try
            {
                this.Log().Info($"LegacySettingsToJsonMigrationService.MigrateUpdatetSettings()");
                // Most JSON update fields come from LegacyUpdateSettings. The cancelled-version,
                // cancelled-date and new-update-available fields come from
                // LegacyUpdateAvailableSettings.
                var updateSettings = new LegacyUpdateSettings();
                var availableUpdateSettings = new LegacyUpdateAvailableSettings();
                // UpdateState and the two version values are turned into text with ToString, so
                // the JSON side holds their string form. If either version value were null, the
                // NullReferenceException would be caught below and no update settings would be
                // saved.
                JsonSettingsManager.SaveSettings(new JsonUpdateSettings
                {
                    IsSilentAutoUpdateEnabled = updateSettings.IsSilentAutoUpdateEnabled,
                    UpdateState = updateSettings.UpdateState.ToString(),
                    UpdateOrigin = updateSettings.UpdateOrigin,
                    UpdateToVersion = updateSettings.UpdateToVersion.ToString(),
                    UpdateFromVersion = updateSettings.UpdateFromVersion.ToString(),
                    InstallationDate = updateSettings.InstallationDate,
                    ManualUpdatesAttempts = updateSettings.ManualUpdatesAttempts,
                    BeginUpdateAttempts = updateSettings.BeginUpdateAttempts,
                    NeedToPerformDbUpdate = updateSettings.NeedToPerformDbUpdate,
                    NeedToUpdateUsePreferences = updateSettings.NeedToUpdateUsePreferences,
                    NeedToPublishUpdateResult = updateSettings.NeedToPublishUpdateResult,
                    IsUpdateSuccessful = updateSettings.IsUpdateSuccessful,
                    NeedToShowUpdateCard = updateSettings.NeedToShowUpdateCard,
                    UpdateCancelledVersion = availableUpdateSettings.UpdateCancelledVersion,
                    UpdateCancelledDate = availableUpdateSettings.UpdateCancelledDate,
                    NewUpdateAvailableDate = availableUpdateSettings.NewUpdateAvailableDate
                });
            }
            catch (Exception e)
            {
                // As with the client settings, the failure is logged and swallowed, so the later
                // steps still run.
                this.Log().Error("Error while migrating the update settings: " + e.Message);
            }
        }

        /// <summary>
        /// Migrates the authentication settings from legacy settings to json
        /// </summary>
        private void MigrateAuthenticationSettings()
        {
            try
            {
                this.Log().Info($"LegacySettingsToJsonMigrationService.MigrateAuthenticationSettings()");
                // Only UserId is carried over to the JSON authentication settings. No other
                // authentication value is copied here.
                var authSettings = new AuthenticationSettings();
                JsonSettingsManager.SaveSettings(new JsonLISettings
                {
                    UserId = authSettings.UserId,
                });
            }
            catch (Exception e)
            {
                this.Log().Error("Error while migrating the authentication settings: " + e.Message);
            }
        }

        /// <summary>
        /// Migrates the network configuration settings from legacy settings to json
        /// </summary>
        /// <param name="type">Network configuration settings type (Local, Global)</param>
        private void MigrateNetworkConfigSettings(NetworkConfigSettingsType type)
        {
            // Unlike the other steps, this method has no try/catch. An exception while reading
            // legacy values or saving propagates through MigrateSettings to the caller of
            // CheckAndMigrateSettings, and the authentication step is then not reached.
            this.Log().Info($"LegacySettingsToJsonMigrationService.MigrateNetworkConfigSettings() of type : {type}");
            // The type argument selects which legacy network configuration store is read.
            var ncSettings = new LegacyNetworkConfigSettings(type);
            // Declared as the shared base type so one list of assignments below serves both
            // concrete classes. Only Global and Local create an object, and MigrateSettings passes
            // no other value.
            JsonBaseNCSettings jsonNCSettings = null;
            if (type == NetworkConfigSettingsType.Global)
            {
                jsonNCSettings = new JsonGlobalNCSettings();
            }
            else if (type == NetworkConfigSettingsType.Local)
            {
                jsonNCSettings = new JsonLocalNCSettings();
            }

            // Each assignment from here on copies one property unchanged, with no conversion. A
            // property added to both the legacy and JSON classes is not migrated unless a matching
            // line is added to this list.
            jsonNCSettings.ConfigVersion = ncSettings.ConfigVersion;
            jsonNCSettings.ClientVersion = ncSettings.ClientVersion;
            jsonNCSettings.SncUrl = ncSettings.SncUrl;
            jsonNCSettings.CachedSncUrl = ncSettings.CachedSncUrl;
            jsonNCSettings.ConfigUrl = ncSettings.ConfigUrl;
            jsonNCSettings.UpdateUrl = ncSettings.UpdateUrl;
            jsonNCSettings.LicenseUrl = ncSettings.LicenseUrl;
            jsonNCSettings.HelpUrl = ncSettings.HelpUrl;
            jsonNCSettings.SupportUrl = ncSettings.SupportUrl;
            jsonNCSettings.UpgradeUrl = ncSettings.UpgradeUrl;
            jsonNCSettings.SignatureUrl = ncSettings.SignatureUrl;
            jsonNCSettings.CarriersUrl = ncSettings.CarriersUrl;
            jsonNCSettings.MaxUploadSize = ncSettings.MaxUploadSize;
            jsonNCSettings.MaxResumableDownloadSizeBytes = ncSettings.MaxResumableDownloadSizeBytes;
            jsonNCSettings.DefaultRepositoryName = ncSettings.DefaultRepositoryName;
            jsonNCSettings.AtpUrl = ncSettings.AtpUrl;
            jsonNCSettings.NabUrl = ncSettings.NabUrl;
            jsonNCSettings.GrantType = ncSettings.GrantType;
            jsonNCSettings.ServiceUrl = ncSettings.ServiceUrl;
            jsonNCSettings.LicenseDate = ncSettings.LicenseDate;
            jsonNCSettings.SsoLoginUrl = ncSettings.SsoLoginUrl;
            jsonNCSettings.SsoRedirectUrl = ncSettings.SsoRedirectUrl;
            jsonNCSettings.WebPageUrl = ncSettings.WebPageUrl;
            jsonNCSettings.SamlEnabled = ncSettings.SamlEnabled;
            jsonNCSettings.SamlLoginUrlPath = ncSettings.SamlLoginUrlPath;
            jsonNCSettings.SamlResponseUrlPath = ncSettings.SamlResponseUrlPath;
            jsonNCSettings.KeyPinningStore = ncSettings.KeyPinningStore;
            jsonNCSettings.ExtendedUrlsStore = ncSettings.ExtendedUrlsStore;
            jsonNCSettings.DvEndpointPrefix = ncSettings.DvEndpointPrefix;
            jsonNCSettings.WebEndpointPrefix = ncSettings.WebEndpointPrefix;
            jsonNCSettings.UpdateCheckPeriodMinutes = ncSettings.UpdateCheckPeriodMinutes;
            jsonNCSettings.OttEnabled = ncSettings.OttEnabled;
            jsonNCSettings.OttRegistrationUrl = ncSettings.OttRegistrationUrl;
            jsonNCSettings.OttRegistrationUrlPath = ncSettings.OttRegistrationUrlPath;
            jsonNCSettings.UpdateLocation = ncSettings.UpdateLocation;
            jsonNCSettings.UpdateVersion = ncSettings.UpdateVersion;
            jsonNCSettings.UpdateLatestMandatoryVersion = ncSettings.UpdateLatestMandatoryVersion;
            jsonNCSettings.UpdateIsMandatory = ncSettings.UpdateIsMandatory;
            jsonNCSettings.PrivacyPolicyUrl = ncSettings.PrivacyPolicyUrl;
            jsonNCSettings.CaliforniaPrivacyURL = ncSettings.CaliforniaPrivacyURL;
            jsonNCSettings.TermsAndConditionUrl = ncSettings.TermsAndConditionUrl;
            jsonNCSettings.FaqUrl = ncSettings.FaqUrl;
            jsonNCSettings.EnableUserManagement = ncSettings.EnableUserManagement;
            jsonNCSettings.ApmUrl = ncSettings.ApmUrl;
            jsonNCSettings.StagingApmUrl = ncSettings.StagingApmUrl;
            jsonNCSettings.ApmAuthToken = ncSettings.ApmAuthToken;
            jsonNCSettings.StagingApmAuthToken = ncSettings.StagingApmAuthToken;
            jsonNCSettings.ApmKey = ncSettings.ApmKey;
            jsonNCSettings.AccountOnlineUrl = ncSettings.AccountOnlineUrl;
            jsonNCSettings.PelneVioWebPageUrl = ncSettings.PelneVioWebPageUrl;
            jsonNCSettings.LearnMoreUrl = ncSettings.LearnMoreUrl;
            jsonNCSettings.RegisterAccountUrl = ncSettings.RegisterAccountUrl;
            jsonNCSettings.CreateAccountUrl = ncSettings.CreateAccountUrl;
            jsonNCSettings.HelpFrequently1 = ncSettings.HelpFrequently1;
            jsonNCSettings.HelpFrequently2 = ncSettings.HelpFrequently2;
            jsonNCSettings.HelpFrequently3 = ncSettings.HelpFrequently3;
            jsonNCSettings.HelpHowTo1 = ncSettings.HelpHowTo1;
            jsonNCSettings.HelpHowTo2 = ncSettings.HelpHowTo2;
            jsonNCSettings.HelpHowTo3 = ncSettings.HelpHowTo3;
            jsonNCSettings.HelpHowTo4 = ncSettings.HelpHowTo4;
            jsonNCSettings.HelpHowTo5 = ncSettings.HelpHowTo5;
            jsonNCSettings.HelpEmail = ncSettings.HelpEmail;
            jsonNCSettings.DisableMetricsHeartBeats = ncSettings.DisableMetricsHeartBeats;
            jsonNCSettings.DailyUploadWarningLimit = ncSettings.DailyUploadWarningLimit;
            jsonNCSettings.DailyUploadLimit = ncSettings.DailyUploadLimit;
            jsonNCSettings.DailyUploadLimitAfterMonthlyLimit = ncSettings.DailyUploadLimitAfterMonthlyLimit;
            jsonNCSettings.DailyUploadWarningLimitAfterMonthlyLimit = ncSettings.DailyUploadWarningLimitAfterMonthlyLimit;
            jsonNCSettings.MonthlyUploadWarningLimit = ncSettings.MonthlyUploadWarningLimit;
            jsonNCSettings.MonthlyUploadLimit = ncSettings.MonthlyUploadLimit;
            jsonNCSettings.CustomerCareContactNumber = ncSettings.CustomerCareContactNumber;
            jsonNCSettings.MaxRetriesOnRequestEntityTooLarge = ncSettings.MaxRetriesOnRequestEntityTooLarge;
            jsonNCSettings.ProjectionLearnMoreURL = ncSettings.ProjectionLearnMoreURL;
            jsonNCSettings.AuthMode = ncSettings.AuthMode;
            jsonNCSettings.OAuthLoginUrl = ncSettings.OAuthLoginUrl;
            jsonNCSettings.OAuthResponseUrl = ncSettings.OAuthResponseUrl;
            jsonNCSettings.QrLoginUrl = ncSettings.QrLoginUrl;
            jsonNCSettings.MicrositeLoginUrl = ncSettings.MicrositeLoginUrl;
            jsonNCSettings.ReleaseNotesEnabled = ncSettings.ReleaseNotesEnabled;
            jsonNCSettings.ReleaseNotesURL = ncSettings.ReleaseNotesURL;
            jsonNCSettings.FileListRefreshTime = ncSettings.FileListRefreshTime;
            jsonNCSettings.FileListMaxCount = ncSettings.FileListMaxCount;
            jsonNCSettings.IsPwaEnabled = ncSettings.IsPwaEnabled;
            jsonNCSettings.PwaUrl = ncSettings.PwaUrl;
            jsonNCSettings.FeedBackResetDays = ncSettings.FeedBackResetDays;
            jsonNCSettings.IsNewToolbarEnabled = ncSettings.IsNewToolbarEnabled;
            jsonNCSettings.DownloadFilesUrl = ncSettings.DownloadFilesUrl;
            jsonNCSettings.IsBacktrackEnabled = ncSettings.IsBacktrackEnabled;
            jsonNCSettings.BacktrackRestoreURL = ncSettings.BacktrackRestoreURL;
            jsonNCSettings.BacktrackRecoverURL = ncSettings.BacktrackRecoverURL;
            jsonNCSettings.GotoMyDalradexURL = ncSettings.GotoMyDalradexURL;

            // Casts back to the concrete class created above, so SaveSettings is called with the
            // derived static type. The else branch stands for Local, because only the two types
            // reach this point.
            if (type == NetworkConfigSettingsType.Global)
            {
                JsonSettingsManager.SaveSettings((JsonGlobalNCSettings)jsonNCSettings);
            }
            else 
            {
                JsonSettingsManager.SaveSettings((JsonLocalNCSettings)jsonNCSettings);
            }
        }
        #endregion
    }
}
