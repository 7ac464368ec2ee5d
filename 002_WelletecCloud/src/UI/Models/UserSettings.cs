/*
 * Keeps one user's settings in an in-memory record backed by a per-user settings database, and
 * exposes them as ReactiveUI properties. LoadAsync has to run first: it points the connection at
 * the user, reads the first settings row or inserts a new one, and raises change notifications for
 * every public property. Each setter skips an equal value, raises PropertyChanging, writes its
 * single column through Save, updates the record and raises PropertyChanged. The onboarding and
 * feedback status getters convert older fields when they are read, and Unload swaps in a blank
 * record.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Net;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    public class UserSettings : ReactiveObject, IUserSettings, IEnableLogger
    {
        /// <summary>
        /// In-memory copy of the settings row. Getters read only this, and only LoadAsync fills it
        /// from the database, so changes made to the database by anything else are not seen until
        /// the next load.
        /// </summary>
        private Core.UserSettingsRecord _settings;

        private ISettingsDbConnection _settingsDbConnection;
        /// <summary>
        /// Null until LoadAsync runs. While it is null, Save writes nothing, yet setters still
        /// change the in-memory record and raise notifications.
        /// </summary>
        private SettingsDbProvider _settingsDbProvider;
        /// <summary>
        /// Only stores the connection; no user database is selected until LoadAsync.
        /// </summary>
        public UserSettings(ISettingsDbConnection settingsDbConnection)
        {
            _settingsDbConnection = settingsDbConnection;
            // A blank record lets every getter return a value before LoadAsync.
            _settings = new Core.UserSettingsRecord();
        }

        public string DevicesFolderPath
        {
            get => _settings.DevicesFolderPath;
            set
            {
                // Every setter below follows the same order. An equal value returns early with no
                // notification, and the column is saved before the record is updated. If Save
                // throws, the record keeps the old value and PropertyChanged is not raised.
                if (_settings.DevicesFolderPath == value) return;

                this.RaisePropertyChanging(nameof(DevicesFolderPath));
                this.Save(nameof(DevicesFolderPath), value);
                _settings.DevicesFolderPath = value;
                this.RaisePropertyChanged(nameof(DevicesFolderPath));
            }
        }

        public OnBoardingStatus OnBoardingStatus
        {
            get
            {
                // Migration: a record still carrying the old completed flag is reported as Skipped
                // and the flag is cleared. Both columns are written to the database as well, so the
                // migration runs only once.
                if (_settings.OnBoardingCompleted) //migrating onboarding complete to onBoarding status
                {
                    this.Save(nameof(OnBoardingStatus), (int)OnBoardingStatus.Skipped);
                    this.Save(nameof(UserSettingsRecord.OnBoardingCompleted), false);
                    _settings.OnBoardingStatus = (int)OnBoardingStatus.Skipped; ;
                    _settings.OnBoardingCompleted = false;
                }
                // The stored int is cast with no range check, so an unknown number gives an
                // undefined enum value rather than an error.
                return (OnBoardingStatus)_settings.OnBoardingStatus;
            }
            set
            {
                int status = (int)value;
                // Compared as ints, so assigning the status already held does nothing.
                if (_settings.OnBoardingStatus == status) return;

                this.RaisePropertyChanging(nameof(OnBoardingStatus));
                this.Save(nameof(OnBoardingStatus), status);
                _settings.OnBoardingStatus = status;
                // Goes through the getter, which may first apply the migration above. For a
                // completed status, the setup date is saved and set on the record directly, so no
                // notification is raised for OnBoardingSetupDate.
                if (OnBoardingStatus.IsCompleted())
                {
                    this.Save(nameof(OnBoardingSetupDate), DateTime.UtcNow);
                    _settings.OnBoardingSetupDate = DateTime.UtcNow;
                }
                this.RaisePropertyChanged(nameof(OnBoardingStatus));
            }
        }

        public bool ShowInitialBackupNotification
        {
            get => _settings.ShowInitialBackupNotification;
            set
            {
                if (_settings.ShowInitialBackupNotification == value) return;

                this.RaisePropertyChanging(nameof(ShowInitialBackupNotification));
                this.Save(nameof(ShowInitialBackupNotification), value);
                _settings.ShowInitialBackupNotification = value;
                this.RaisePropertyChanged(nameof(ShowInitialBackupNotification));
            }
        }
        /// <summary>
        /// True only while LastSynced still holds DateTime.MinValue; LastPartialSynced has no
        /// effect. The LastSynced setter raises no notification under this name, so bindings to it
        /// refresh only through the notifications raised at load time.
        /// </summary>
        public bool IsInitialSync => LastSynced == DateTime.MinValue;

        public DateTime LastSynced
        {
            get => _settings.LastSynced;
            set
            {
                if (_settings.LastSynced == value) return;

                this.RaisePropertyChanging(nameof(LastSynced));
                this.Save(nameof(LastSynced), value);
                _settings.LastSynced = value;
                this.RaisePropertyChanged(nameof(LastSynced));
            }
        }

        public DateTime LastPartialSynced
        {
            get => _settings.LastPartialSynced;
            set
            {
                if (_settings.LastPartialSynced == value) return;

                this.RaisePropertyChanging(nameof(LastPartialSynced));
                this.Save(nameof(LastPartialSynced), value);
                _settings.LastPartialSynced = value;
                this.RaisePropertyChanged(nameof(LastPartialSynced));
            }
        }

        public DateTime DateWhenArchiveCloud
        {
            // Backed by the DateWhenLeftCloud field. Change notifications use this property's
            // name, while Save is given the record's column name.
            get => _settings.DateWhenLeftCloud;
            set
            {
                if (_settings.DateWhenLeftCloud == value) return;

                this.RaisePropertyChanging(nameof(DateWhenArchiveCloud));
                this.Save(nameof(UserSettingsRecord.DateWhenLeftCloud), value);
                _settings.DateWhenLeftCloud = value;
                this.RaisePropertyChanged(nameof(DateWhenArchiveCloud));
            }
        }

        public bool HasCollectedEmail
        {
            get => _settings.HasCollectedEmail;
            set
            {
                if (_settings.HasCollectedEmail == value) return;

                this.RaisePropertyChanging(nameof(HasCollectedEmail));
                this.Save(nameof(HasCollectedEmail), value);
                _settings.HasCollectedEmail = value;
                this.RaisePropertyChanged(nameof(HasCollectedEmail));
            }
        }


        public bool ArchiveFileOnLocalDelete
        {
            get => _settings.ArchiveFileOnLocalDelete;
            set
            {
                if (_settings.ArchiveFileOnLocalDelete == value) return;

                this.RaisePropertyChanging(nameof(ArchiveFileOnLocalDelete));
                this.Save(nameof(ArchiveFileOnLocalDelete), value);
                _settings.ArchiveFileOnLocalDelete = value;
                this.RaisePropertyChanged(nameof(ArchiveFileOnLocalDelete));
                // Any real change also sets ShowFileDeleteDialog through its setter, which saves
                // and notifies only when that flag was false.
                ShowFileDeleteDialog = true;
            }
        }

        public bool EnableDebugLogging
        {
            get => _settings.EnableDebugLogging;
            set
            {
                if (_settings.EnableDebugLogging == value) return;

                this.RaisePropertyChanging(nameof(EnableDebugLogging));
                this.Save(nameof(EnableDebugLogging), value);
                _settings.EnableDebugLogging = value;
                this.RaisePropertyChanged(nameof(EnableDebugLogging));
            }
        }

        public bool ShowFileDeleteDialog
        {
            get => _settings.ShowFileDeleteDialog;
            set
            {
                if (_settings.ShowFileDeleteDialog == value) return;

                this.RaisePropertyChanging(nameof(ShowFileDeleteDialog));
                this.Save(nameof(ShowFileDeleteDialog), value);
                _settings.ShowFileDeleteDialog = value;
                this.RaisePropertyChanged(nameof(ShowFileDeleteDialog));
            }
        }

        public DateTime OnBoardingSetupDate
        {
            get => _settings.OnBoardingSetupDate;
            set
            {
                if (_settings.OnBoardingSetupDate == value) return;

                this.RaisePropertyChanging(nameof(OnBoardingSetupDate));
                this.Save(nameof(OnBoardingSetupDate), value);
                _settings.OnBoardingSetupDate = value;
                this.RaisePropertyChanged(nameof(OnBoardingSetupDate));
            }
        }

        [Obsolete("Use FeedbackStatus instead")]
        public bool HasFeedbackSubmitted
        {
            get => _settings.HasFeedbackSubmitted;
            set
            {
                if (_settings.HasFeedbackSubmitted == value) return;

                this.RaisePropertyChanging(nameof(HasFeedbackSubmitted));
                this.Save(nameof(HasFeedbackSubmitted), value);
                _settings.HasFeedbackSubmitted = value;
                this.RaisePropertyChanged(nameof(HasFeedbackSubmitted));
            }
        }

        public DateTime UpstreamLimitDate
        {
            // Returned in local time. The setter compares and stores its value exactly as given,
            // with no conversion either way.
            get => _settings.UpstreamLimitDate.ToLocalTime();
            set
            {
                if (_settings.UpstreamLimitDate == value) return;

                this.RaisePropertyChanging(nameof(UpstreamLimitDate));
                this.Save(nameof(UpstreamLimitDate), value);
                _settings.UpstreamLimitDate = value;
                this.RaisePropertyChanged(nameof(UpstreamLimitDate));
            }
        }

        public long UploadedBytesToday
        {
            get => _settings.UploadedBytesToday;
            set
            {
                if (_settings.UploadedBytesToday == value) return;

                this.RaisePropertyChanging(nameof(UploadedBytesToday));
                this.Save(nameof(UploadedBytesToday), value);
                _settings.UploadedBytesToday = value;
                this.RaisePropertyChanged(nameof(UploadedBytesToday));
            }
        }

        public long UploadedBytesMonth
        {
            get => _settings.UploadedBytesMonth;
            set
            {
                if (_settings.UploadedBytesMonth == value) return;

                this.RaisePropertyChanging(nameof(UploadedBytesMonth));
                this.Save(nameof(UploadedBytesMonth), value);
                _settings.UploadedBytesMonth = value;
                this.RaisePropertyChanged(nameof(UploadedBytesMonth));
            }
        }

        public string DismissedToastNotifications
        {
            get => _settings.DismissedToastNotifications;
            set
            {
                if (_settings.DismissedToastNotifications == value) return;

                this.RaisePropertyChanging(nameof(DismissedToastNotifications));
                this.Save(nameof(DismissedToastNotifications), value);
                _settings.DismissedToastNotifications = value;
                this.RaisePropertyChanged(nameof(DismissedToastNotifications));
            }
        }

        public string CurrentToastNotifications
        {
            get => _settings.CurrentToastNotifications;
            set
            {
                if (_settings.CurrentToastNotifications == value) return;

                this.RaisePropertyChanging(nameof(CurrentToastNotifications));
                this.Save(nameof(CurrentToastNotifications), value);
                _settings.CurrentToastNotifications = value;
                this.RaisePropertyChanged(nameof(CurrentToastNotifications));
            }
        }

        public int FeedbackTrigger
        {
            get => _settings.FeedbackTrigger;
            set
            {
                if (_settings.FeedbackTrigger == value) return;

                this.RaisePropertyChanging(nameof(FeedbackTrigger));
                this.Save(nameof(FeedbackTrigger), value);
                _settings.FeedbackTrigger = value;
                this.RaisePropertyChanged(nameof(FeedbackTrigger));
            }
        }

        public DateTime FeedbackDate
        {
            get => _settings.FeedbackDate;
            set
            {
                if (_settings.FeedbackDate == value) return;

                this.RaisePropertyChanging(nameof(FeedbackDate));
                this.Save(nameof(FeedbackDate), value);
                _settings.FeedbackDate = value;
                this.RaisePropertyChanged(nameof(FeedbackDate));
            }
        }

        public FeedbackStatus FeedbackStatus
        {
            get
            {
                //setting it if not set(migration step)
                if (_settings.FeedbackStatus == (int)FeedbackStatus.None && _settings.HasFeedbackSubmitted)
                {
                    // Unlike the onboarding migration, nothing is saved here. Only the record
                    // changes, so the column keeps its old value and the same derivation runs
                    // again after every LoadAsync.
                    _settings.FeedbackStatus = (int)FeedbackStatus.Submitted;
                }
                else if (_settings.FeedbackStatus == (int)FeedbackStatus.None && !_settings.HasFeedbackSubmitted && _settings.FeedbackDate != DateTime.MinValue)
                {
                    // Example: with no status stored, the flag false and FeedbackDate set, the
                    // status reads as Given. If FeedbackDate is still DateTime.MinValue, it stays
                    // None.
                    _settings.FeedbackStatus = (int)FeedbackStatus.Given;
                }

                return (FeedbackStatus)_settings.FeedbackStatus;
            }
            set
            {
                int status = (int)value;
                // Compares with the in-memory value, which an earlier read of the getter may
                // already have replaced with a derived status.
                if (_settings.FeedbackStatus == status) return;

                this.RaisePropertyChanging(nameof(FeedbackStatus));
                this.Save(nameof(FeedbackStatus), status);
                _settings.FeedbackStatus = status;
                // Keeps the obsolete flag in step for readers that still use it. The getter reads
                // that flag only while no status is stored.
                if (value == FeedbackStatus.Submitted) HasFeedbackSubmitted = true;

                this.RaisePropertyChanged(nameof(FeedbackStatus));
            }
        }

        public bool CanContactUserForFeedback
        {
            get => _settings.CanContactUserForFeedback;
            set
            {
                if (_settings.CanContactUserForFeedback == value) return;

                this.RaisePropertyChanging(nameof(CanContactUserForFeedback));
                this.Save(nameof(CanContactUserForFeedback), value);
                _settings.CanContactUserForFeedback = value;
                this.RaisePropertyChanged(nameof(CanContactUserForFeedback));
            }
        }

        public string LoginPrompt
        {
            get => _settings.LoginPrompt;
            set
            {
                // value must not be null: ToString is called on it for the comparison, so null
                // throws NullReferenceException before anything is saved.
                if (_settings.LoginPrompt == value.ToString()) return;

                this.RaisePropertyChanging(nameof(LoginPrompt));
                this.Save(nameof(LoginPrompt), value);
                _settings.LoginPrompt = value;
                this.RaisePropertyChanged(nameof(LoginPrompt));
            }
        }

        public string DismissedTooltips
        {
            get => _settings.DismissedTooltips;
            set
            {
                if (_settings.DismissedTooltips == value) return;

                this.RaisePropertyChanging(nameof(DismissedTooltips));
                this.Save(nameof(DismissedTooltips), value);
                _settings.DismissedTooltips = value;
                this.RaisePropertyChanged(nameof(DismissedTooltips));
            }
        }

        public string LastBacktrackJobId
        {
            get => _settings.LastBacktrackJobId;
            set
            {
                if (_settings.LastBacktrackJobId == value) return;

                this.RaisePropertyChanging(nameof(LastBacktrackJobId));
                this.Save(nameof(LastBacktrackJobId), value);
                _settings.LastBacktrackJobId = value;
                this.RaisePropertyChanged(nameof(LastBacktrackJobId));
            }
        }

        public bool HasCloudEngineMigrated
        {
            get => _settings.HasCloudEngineMigrated;
            set
            {
                if (_settings.HasCloudEngineMigrated == value) return;

                this.RaisePropertyChanging(nameof(HasCloudEngineMigrated));
                this.Save(nameof(HasCloudEngineMigrated), value);
                _settings.HasCloudEngineMigrated = value;
                this.RaisePropertyChanged(nameof(HasCloudEngineMigrated));
            }
        }

        /// <summary>
        /// Has to run before any setting is saved. It selects the database for UserId and takes the
        /// first row of the query, ignoring any others. ConfigureAwait(false) lets the rest,
        /// including the notifications, continue on a thread-pool thread. Returns this instance so
        /// calls can be chained.
        /// </summary>
        public async Task<UserSettings> LoadAsync(string UserId)
        {
            GetDBProvider(UserId);
            var settingsRecords = await _settingsDbProvider.UserSettings.AsQuery().ToListAsync().ConfigureAwait(false);
           // FirstOrDefault gives null for an empty table, which the check below handles.
           _settings = settingsRecords.FirstOrDefault();
            if (_settings == null)
            {
                var record = new UserSettingsRecord();
                // With an empty table, a new record is inserted, so the UPDATE in Save then has
                // exactly one row to change.
                await _settingsDbProvider.UserSettings?.Add(record);
                _settings = record;
            }
            // Needed because the whole record was replaced without going through the setters.
            RaisePropertiesChanged();
            return this;
        }

        /// <summary>
        /// Sets one column on every row of the settings table, since the UPDATE has no WHERE
        /// clause. coloumnName becomes part of the SQL text, so it has to match a real column,
        /// while value is bound to the ? parameter. Blocks the calling thread until the update
        /// completes. The ?. chain also skips Wait, so nothing happens before LoadAsync sets the
        /// provider.
        /// </summary>
        public void Save<T>(string coloumnName, T value)
        {
            string sql = $"UPDATE {UserSettingsRecord.TableName} SET {coloumnName} = ?";
            _settingsDbProvider?.UserSettings?.Execute(sql, value).Wait();
        }


        /// <summary>
        /// Raises no notifications and keeps the provider from the last LoadAsync, so setters
        /// called afterwards still write through that provider.
        /// </summary>
        public UserSettings Unload()
        {
            _settings = new Core.UserSettingsRecord();
            return this;
        }

        private void RaisePropertiesChanged()
        {
            // Includes inherited public properties and computed ones such as IsInitialSync, and
            // raises one change notification per name.
            var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
                this.RaisePropertyChanged(property.Name);
        }



        private void GetDBProvider(string dalradexUserId)
        {
            // The user id is set on the connection before the provider is requested, and the new
            // provider replaces any from an earlier load.
            _settingsDbConnection.SetUserId(dalradexUserId);
            _settingsDbProvider = _settingsDbConnection.GetSettingsDbProvider();
        }
    }
}
