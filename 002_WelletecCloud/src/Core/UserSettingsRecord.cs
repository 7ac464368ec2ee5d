using SQLite;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// The per-user settings row (one row per settings database).
    /// </summary>
    [Table(TableName)]
    public class UserSettingsRecord
    {
        public const string TableName = "UserSettings";

        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("DevicesFolderPath")]
        public string DevicesFolderPath { get; set; }

        [Column("OnBoardingCompleted")]
        public bool OnBoardingCompleted { get; set; }

        [Column("OnBoardingStatus")]
        public int OnBoardingStatus { get; set; }

        [Column("LastSynced")]
        public DateTime LastSynced { get; set; }

        [Column("LastPartialSynced")]
        public DateTime LastPartialSynced { get; set; }

        [Column("DateWhenLeftCloud")]
        public DateTime DateWhenLeftCloud { get; set; }

        [Column("HasCollectedEmail")]
        public bool HasCollectedEmail { get; set; }

        [Column("ArchiveFileOnLocalDelete")]
        public bool ArchiveFileOnLocalDelete { get; set; }

        [Column("ShowFileDeleteDialog")]
        public bool ShowFileDeleteDialog { get; set; } = true;

        [Column("EnableDebugLogging")]
        public bool EnableDebugLogging { get; set; }

        [Column("ShowInitialBackupNotification")]
        public bool ShowInitialBackupNotification { get; set; }

        [Column("OnBoardingSetupDate")]
        public DateTime OnBoardingSetupDate { get; set; }

        [Column("HasFeedbackSubmitted")]
        public bool HasFeedbackSubmitted { get; set; }

        [Column("UpstreamLimitDate")]
        public DateTime UpstreamLimitDate { get; set; }

        [Column("UploadedBytesToday")]
        public long UploadedBytesToday { get; set; }

        [Column("UploadedBytesMonth")]
        public long UploadedBytesMonth { get; set; }

        [Column("DismissedToastNotifications")]
        public string DismissedToastNotifications { get; set; }

        [Column("CurrentToastNotifications")]
        public string CurrentToastNotifications { get; set; }

        [Column("FeedbackTrigger")]
        public int FeedbackTrigger { get; set; }

        [Column("FeedbackDate")]
        public DateTime FeedbackDate { get; set; }

        [Column("FeedbackStatus")]
        public int FeedbackStatus { get; set; }

        [Column("CanContactUserForFeedback")]
        public bool CanContactUserForFeedback { get; set; }

        [Column("LoginPrompt")]
        public string LoginPrompt { get; set; } = Welletec.Cloud.Abstractions.LoginPrompts.None.ToString();

        [Column("DismissedTooltips")]
        public string DismissedTooltips { get; set; }

        [Column("LastBacktrackJobId")]
        public string LastBacktrackJobId { get; set; }

        [Column("HasCloudEngineMigrated")]
        public bool HasCloudEngineMigrated { get; set; }
    }
}
