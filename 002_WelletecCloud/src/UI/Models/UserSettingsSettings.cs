/*
 * Reads and writes per-user settings as key-value pairs through the Plugin.Settings ISettings
 * interface, with one property per key and the property's own name as the key. The lcid
 * constructor derives a name from the lcid and wraps the shared CrossSettings.Current with it,
 * while the parameterless constructor uses EmptyCrossSettings instead. Every getter goes to the
 * store on each access and falls back to its own default when the key is missing. Only code in
 * this assembly can call the internal setters.
 */
using Plugin.Settings.Abstractions;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;
using System;
using System.Text.RegularExpressions;

namespace Welletec.Cloud.UI.Models
{
    internal class UserSettingsSettings
    {
        /// <summary>
        /// Fixed at construction; every property below reads and writes through it.
        /// </summary>
        private readonly ISettings _appSettings;

        /// <summary>
        /// Without an lcid, values go to an EmptyCrossSettings instance rather than a per-user
        /// store.
        /// </summary>
        public UserSettingsSettings()
        {
            _appSettings = new EmptyCrossSettings();
        }

        /// <summary>
        /// The lcid passes through Rot13, Base64 and Rot13 again, and then each character outside
        /// the regex class becomes 'x'. That A-z range spans A to Z, the six ASCII signs between Z
        /// and a, and a to z. Those signs survive, while characters such as '+', '/' and '=' turn
        /// into 'x'.
        /// </summary>
        public UserSettingsSettings(string lcid)
        {
            //Considering lcid as non-readable to ensure that user wont try to access settings-file, encodes the lcid without using any system-resources
            lcid = Rot13.Transform(Base64.Encode(Rot13.Transform(lcid)));
            //Removing all unexpected characters from filename
            lcid = Regex.Replace(lcid, @"[^A-z0-9]", "x");

            // The wrapper receives the process-wide CrossSettings.Current and the transformed
            // name. Keys passed through it stay the plain property names.
            _appSettings = new CrossSettingsWrapper<UserSettingsSettings>(Plugin.Settings.CrossSettings.Current, lcid);
        }

        #region Persisted Settings

        /// <summary>
        /// The key is the nameof the property, so renaming a property stops it finding values
        /// stored under the old name.
        /// </summary>
        public string DevicesFolderPath
        {
            get => _appSettings.GetValueOrDefault(nameof(DevicesFolderPath), string.Empty);
            internal set => _appSettings.AddOrUpdateValue(nameof(DevicesFolderPath), value);
        }

        public bool KeepMeLoggedIn
        {
            // Defaults to true when nothing is stored, as do ArchiveFileOnLocalDelete and
            // ShowFileDeleteDialog; every other flag here defaults to false.
            get => _appSettings.GetValueOrDefault(nameof(KeepMeLoggedIn), true);
            internal set => _appSettings.AddOrUpdateValue(nameof(KeepMeLoggedIn), value);
        }

        [Obsolete]
        public bool OnBoardingCompleted
        {
            get => _appSettings.GetValueOrDefault(nameof(OnBoardingCompleted), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(OnBoardingCompleted), value);
        }

        public int OnBoardingStatus
        {
            get => _appSettings.GetValueOrDefault(nameof(OnBoardingStatus), 0);
            internal set => _appSettings.AddOrUpdateValue(nameof(OnBoardingStatus), value);
        }

        public DateTime LastSynced
        {
            // DateTime.MinValue marks a date that was never stored, the same value
            // UserSettings.IsInitialSync tests its LastSynced against.
            get => _appSettings.GetValueOrDefault(nameof(LastSynced), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(LastSynced), value);
        }
        public DateTime LastPartialSynced
        {
            get => _appSettings.GetValueOrDefault(nameof(LastPartialSynced), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(LastPartialSynced), value);
        }

        public DateTime DateWhenLeftCloud
        {
            get => _appSettings.GetValueOrDefault(nameof(DateWhenLeftCloud), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(DateWhenLeftCloud), value);
        }

        public bool HasCollectedEmail
        {
            get => _appSettings.GetValueOrDefault(nameof(HasCollectedEmail), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(HasCollectedEmail), value);
        }


        public bool ArchiveFileOnLocalDelete
        {
            get => _appSettings.GetValueOrDefault(nameof(ArchiveFileOnLocalDelete), true);
            internal set => _appSettings.AddOrUpdateValue(nameof(ArchiveFileOnLocalDelete), value);
        }

        public bool ShowFileDeleteDialog
        {
            get => _appSettings.GetValueOrDefault(nameof(ShowFileDeleteDialog), true);
            internal set => _appSettings.AddOrUpdateValue(nameof(ShowFileDeleteDialog), value);

        }

        public bool EnableDebugLogging
        {
            get => _appSettings.GetValueOrDefault(nameof(EnableDebugLogging), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(EnableDebugLogging), value);
        }

        public string AppGlobalID
        {
            // Defaults to an empty string, while LastBacktrackJobId and CaliforniaPrivacyURL
            // default to null, so an unset value reads as empty here but as null there.
            get => _appSettings.GetValueOrDefault(nameof(AppGlobalID), String.Empty);
            internal set => _appSettings.AddOrUpdateValue(nameof(AppGlobalID), value);
        }

        public bool ShowInitialBackupNotification
        {
            get => _appSettings.GetValueOrDefault(nameof(ShowInitialBackupNotification), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(ShowInitialBackupNotification), value);
        }

        public DateTime OnBoardingSetupDate
        {
            get => _appSettings.GetValueOrDefault(nameof(OnBoardingSetupDate), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(OnBoardingSetupDate), value);
        }

        [Obsolete("Use FeedbackStatus instead")]
        public bool HasFeedbackSubmitted
        {
            get => _appSettings.GetValueOrDefault(nameof(HasFeedbackSubmitted), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(HasFeedbackSubmitted), value);
        }

        public DateTime InstallDate
        {
            get => _appSettings.GetValueOrDefault(nameof(InstallDate), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(InstallDate), value);
        }

        public DateTime UpstreamLimitDate
        {
            get => _appSettings.GetValueOrDefault(nameof(UpstreamLimitDate), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(UpstreamLimitDate), value);
        }


        public long UploadedBytesToday
        {
            // 0L binds the long overload of GetValueOrDefault; a plain 0 would bind the int
            // overload and read the key as an int.
            get => _appSettings.GetValueOrDefault(nameof(UploadedBytesToday), 0L);
            internal set => _appSettings.AddOrUpdateValue(nameof(UploadedBytesToday), value);
        }

        public long UploadedBytesMonth
        {
            get => _appSettings.GetValueOrDefault(nameof(UploadedBytesMonth), 0L);
            internal set => _appSettings.AddOrUpdateValue(nameof(UploadedBytesMonth), value);
        }

        public string DismissedToastNotifications
        {
            get => _appSettings.GetValueOrDefault(nameof(DismissedToastNotifications), string.Empty);
            internal set => _appSettings.AddOrUpdateValue(nameof(DismissedToastNotifications), value);
        }

        public string CurrentToastNotifications
        {
            get => _appSettings.GetValueOrDefault(nameof(CurrentToastNotifications), string.Empty);
            internal set => _appSettings.AddOrUpdateValue(nameof(CurrentToastNotifications), value);
        }

        public int FeedbackTrigger
        {
            get => _appSettings.GetValueOrDefault(nameof(FeedbackTrigger), 0);
            internal set => _appSettings.AddOrUpdateValue(nameof(FeedbackTrigger), value);
        }

        public DateTime FeedbackDate
        {
            get => _appSettings.GetValueOrDefault(nameof(FeedbackDate), DateTime.MinValue);
            internal set => _appSettings.AddOrUpdateValue(nameof(FeedbackDate), value);
        }

        public int FeedbackStatus
        {
            get => _appSettings.GetValueOrDefault(nameof(FeedbackStatus), 0);
            internal set => _appSettings.AddOrUpdateValue(nameof(FeedbackStatus), value);
        }

        public bool CanContactUserForFeedback
        {
            get => _appSettings.GetValueOrDefault(nameof(CanContactUserForFeedback), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(CanContactUserForFeedback), value);
        }

        public string LoginPrompt
        {
            // The default is LoginPrompts.None converted to text, so the prompt is kept as a
            // string and UserSettings compares it as a string, not as an enum value.
            get => _appSettings.GetValueOrDefault(nameof(LoginPrompt), LoginPrompts.None.ToString());
            internal set => _appSettings.AddOrUpdateValue(nameof(LoginPrompt), value);
        }

        public string DismissedTooltips
        {
            get => _appSettings.GetValueOrDefault(nameof(DismissedTooltips), "");
            internal set => _appSettings.AddOrUpdateValue(nameof(DismissedTooltips), value);
        }

        public string LastBacktrackJobId
        {
            // The cast picks the string overload, because a bare null literal would not resolve to
            // a single overload.
            get => _appSettings.GetValueOrDefault(nameof(LastBacktrackJobId), (string)null);
            internal set => _appSettings.AddOrUpdateValue(nameof(LastBacktrackJobId), value);
        }

        public string CaliforniaPrivacyURL
        {
            get => _appSettings.GetValueOrDefault(nameof(CaliforniaPrivacyURL), (string)null);
            internal set => _appSettings.AddOrUpdateValue(nameof(CaliforniaPrivacyURL), value);
        }

        public bool HasCloudEngineMigrated
        {
            get => _appSettings.GetValueOrDefault(nameof(HasCloudEngineMigrated), false);
            internal set => _appSettings.AddOrUpdateValue(nameof(HasCloudEngineMigrated), value);
        }
        #endregion Persisted Settings
    }
}
