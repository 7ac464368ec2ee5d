namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Message notifications shown in the tray toolbar; each selects its template.
    /// </summary>
    public enum SysTrayMessageNotification
    {
        None,
        FeedbackAcknowledgeNotification,
        LargeFileTransferNotification,
        RateYouExperienceNotification,
        RestoreErrorNotification,
        RestoreNoDiskSpaceNotification,
        RestoreSucessNotification,
        ShowInitialBackupNotification,
        UpdateCompleteNotification,
        UpdateFailedNotification
    }
}
