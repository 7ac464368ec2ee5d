using Welletec.Cloud.Abstractions;
using System;
using Plugin.Settings.Abstractions;
using Welletec.Cloud.Net;
using Welletec.CrossCutting;
using System.Globalization;

namespace Welletec.Cloud.SharedModel.Services
{
    public class UpdateSettings
    {
        private readonly JsonUpdateSettings JsonUpdateSettings;
        private readonly AppSettings _appSettings;
        private readonly ClientInfo _clientInfo;
        private readonly ISettings _settings = new CrossSettingsWrapper<UpdateSettings>(Plugin.Settings.CrossSettings.Current, nameof(UpdateSettings));

        public UpdateSettings(AppSettings appSettings, ClientInfo clientInfo)
        {
            // Every setter below writes the whole settings object back to disk at once, so each
            // property change is saved as soon as it is made.
            JsonUpdateSettings = JsonSettingsManager.LoadSettings(typeof(JsonUpdateSettings)) as JsonUpdateSettings;
            _appSettings = appSettings;
            _clientInfo = clientInfo;
            // The installation date is set only once, as the UTC time of first construction
            // formatted with the invariant culture. After that it keeps its stored value.
            if (string.IsNullOrWhiteSpace(InstallationDate))
            {
                InstallationDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// To see if SilentAutoUpdate Version is Enabled or Not.
        /// </summary>
        public bool IsSilentAutoUpdateEnabled
        {
            get
            {
                return JsonUpdateSettings.IsSilentAutoUpdateEnabled;
            }
            set
            {
                JsonUpdateSettings.IsSilentAutoUpdateEnabled = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Update State
        /// </summary>
        public UpdateStates UpdateState
        {
            get
            {
                // Enum.Parse throws if the stored string is null or does not name an UpdateStates
                // member.
                return (UpdateStates)Enum.Parse(typeof(UpdateStates), JsonUpdateSettings.UpdateState);
            }
            set
            {
                JsonUpdateSettings.UpdateState = value.ToString();
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Origin of the request
        /// </summary>
        public string UpdateOrigin
        {
            get
            {
                return JsonUpdateSettings.UpdateOrigin;
            }
            set
            {
                JsonUpdateSettings.UpdateOrigin = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// NewVersion to Update
        /// </summary>
        public Version UpdateToVersion
        {
            // The Version constructor throws if the stored string is null or is not a valid
            // version. This also applies to UpdateFromVersion and every check built on it.
            get { return new Version(JsonUpdateSettings.UpdateToVersion); }
            set
            {
                JsonUpdateSettings.UpdateToVersion = value.ToString();
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// from version
        /// </summary>
        public Version UpdateFromVersion
        {
            get { return new Version(JsonUpdateSettings.UpdateFromVersion); }
            set
            {
                JsonUpdateSettings.UpdateFromVersion = value.ToString();
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Installation date of the current version
        /// </summary>
        public string InstallationDate
        {
            get
            {
                return JsonUpdateSettings.InstallationDate;
            }
            set
            {
                JsonUpdateSettings.InstallationDate = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Number of manual update attempts.
        /// </summary>
        public int ManualUpdatesAttempts
        {
            get
            {
                return JsonUpdateSettings.ManualUpdatesAttempts;
            }
            set
            {
                JsonUpdateSettings.ManualUpdatesAttempts = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Number of times BeginUpdate was called (launch MSI).
        /// </summary>
        public int BeginUpdateAttempts
        {
            get
            {
                return JsonUpdateSettings.BeginUpdateAttempts;
            }
            set
            {
                JsonUpdateSettings.BeginUpdateAttempts = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Inidicates whether the database needs to be updated after an update was performed.
        /// </summary>
        public bool NeedToPerformDbUpdate
        {

            get { return JsonUpdateSettings.NeedToPerformDbUpdate; }
            private set
            {
                JsonUpdateSettings.NeedToPerformDbUpdate = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Inidicates whether the user preferences need to be updated after an update was performed.
        /// </summary>
        public bool NeedToUpdateUsePreferences
        {

            get { return JsonUpdateSettings.NeedToUpdateUsePreferences; }
            private set
            {
                JsonUpdateSettings.NeedToUpdateUsePreferences = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Indicates whether the update result needs to be published.
        /// </summary>
        public bool NeedToPublishUpdateResult
        {

            get { return JsonUpdateSettings.NeedToPublishUpdateResult; }
            set
            {
                JsonUpdateSettings.NeedToPublishUpdateResult = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Indicates whether the update was successful.
        /// </summary>
        public bool IsUpdateSuccessful
        {

            get { return JsonUpdateSettings.IsUpdateSuccessful; }
            set
            {
                JsonUpdateSettings.IsUpdateSuccessful = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Indicates whether the update card needs to be shown after an update was performed.
        /// </summary>
        [Obsolete("Remove this in 22.7")]
        public bool NeedToShowUpdateCard
        {

            get { return JsonUpdateSettings.NeedToShowUpdateCard; }
            set
            {
                JsonUpdateSettings.NeedToShowUpdateCard = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        /// <summary>
        /// Indicates whether the default value for launch on startup is required, i.e. for users upgrading from an older version.
        /// </summary>
        public bool IsDefaultValueForLaunchOnStartupRequired()
        {
            // A stored from-version of 0.0 counts as old. Otherwise major.minor is compared as a version.
            return $"{UpdateFromVersion.Major}.{UpdateFromVersion.Minor}" == "0.0" ||
                   new Version(UpdateFromVersion.Major, UpdateFromVersion.Minor) <= Version.Parse(_appSettings.UpdateFromVerNumberToCompOldVer.ToString("0.0###", CultureInfo.InvariantCulture));
        }

        public bool IsRefreshNabTokensTobeUpdates()
        {
            // A from-version with major.minor 0.0 always qualifies. Otherwise the full version is
            // compared as inclusive of the configured threshold.
            return $"{UpdateFromVersion.Major}.{UpdateFromVersion.Minor}" == "0.0" ||
                        UpdateFromVersion <= new Version(_appSettings.UpdateFromVersionForTokensUpdate);
        }

        public bool IsUpdateToNewRefreshTokenAPI()
        {
            return $"{UpdateFromVersion.Major}.{UpdateFromVersion.Minor}" == "0.0" ||
                   UpdateFromVersion <= new Version(_appSettings.AtpRefreshTokenCallChangeVersion);
        }

        public bool IsUpdateToFileProviderVersion()
        {
            return ($"{UpdateFromVersion.Major}.{UpdateFromVersion.Minor}" == "0.0") ||
                    (UpdateFromVersion <= new Version(_appSettings.FileProviderVersion));
        }

        public bool CanMigrateToSecureStorage()
        {
            // This is a strict less-than, so updating from exactly the configured version does not
            // migrate.
            return UpdateFromVersion < new Version(_appSettings.SecureStorageVersion);
        }

        public bool CanMigrateFromIsolatedStorage()
        {
            return UpdateFromVersion < new Version(_appSettings.DbMigration);
        }

        public bool IsFrom242()
        {
            // True only for an exact match with the DbMigration version, including build and
            // revision when they are set.
            return UpdateFromVersion == new Version(_appSettings.DbMigration);
        }

        /// <summary>
        /// Sets the flag to show that user preferences have been updated.
        /// </summary>
        public void SetUpdateUserPreferencesDone()
        {
            NeedToUpdateUsePreferences = false;
            SetPostUpdateTaskFinished();
        }

        /// <summary>
        /// Resets the flag required to perform post update tasks.
        /// </summary>
        public void ResetPostUpdateTasks()
        {
            // All three post-update flags are set to true together. LastVersion is recorded only
            // after each of them has been cleared again.
            NeedToPerformDbUpdate = true;
            NeedToShowUpdateCard = true;
            NeedToUpdateUsePreferences = true;
        }

        /// <summary>
        /// Sets the database update done.
        /// </summary>
        public void SetDBUpdateDone()
        {
            NeedToPerformDbUpdate = false;
            SetPostUpdateTaskFinished();
        }

        /// <summary>
        /// Indicates whether the update card was shown.
        /// </summary>
        public void SetUpdateCardShown()
        {
            NeedToShowUpdateCard = false;
            SetPostUpdateTaskFinished();
        }

        private void SetLastVersion()
        {
            _clientInfo.LastVersion = _clientInfo.Version.ToString();
        }

        /// <summary>
        /// The current version is stored as the last version only once the card, database and
        /// preference tasks are all done, in whatever order they finish.
        /// </summary>
        private void SetPostUpdateTaskFinished()
        {
            if (!NeedToShowUpdateCard &&
                !NeedToPerformDbUpdate &&
                !NeedToUpdateUsePreferences)
            {
                SetLastVersion();
            }
        }
    }
}
