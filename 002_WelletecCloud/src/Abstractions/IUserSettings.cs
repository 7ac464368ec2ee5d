using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Settings of the signed-in user.
    /// </summary>
    public interface IUserSettings
    {
        string DevicesFolderPath { get; set; }

        OnBoardingStatus OnBoardingStatus { get; set; }

        bool ShowInitialBackupNotification { get; set; }

        bool IsInitialSync { get; }

        DateTime LastSynced { get; set; }

        DateTime LastPartialSynced { get; set; }

        DateTime DateWhenArchiveCloud { get; set; }

        bool HasCollectedEmail { get; set; }

        bool ArchiveFileOnLocalDelete { get; set; }

        bool EnableDebugLogging { get; set; }

        bool ShowFileDeleteDialog { get; set; }

        DateTime OnBoardingSetupDate { get; set; }

        bool HasFeedbackSubmitted { get; set; }

        DateTime UpstreamLimitDate { get; set; }

        long UploadedBytesToday { get; set; }

        long UploadedBytesMonth { get; set; }

        string DismissedToastNotifications { get; set; }

        string CurrentToastNotifications { get; set; }

        int FeedbackTrigger { get; set; }

        DateTime FeedbackDate { get; set; }

        FeedbackStatus FeedbackStatus { get; set; }

        bool CanContactUserForFeedback { get; set; }

        string LoginPrompt { get; set; }

        string DismissedTooltips { get; set; }

        string LastBacktrackJobId { get; set; }

        bool HasCloudEngineMigrated { get; set; }

        void Save<T>(string coloumnName, T value);
    }
}
