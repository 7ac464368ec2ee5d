using System.Globalization;
using System.Resources;

namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// UI text of the application, read from Strings.resx.
    /// </summary>
    public static class Strings
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resource manager reading the embedded Welletec.Cloud.UI.Localization.Strings.resources.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("Welletec.Cloud.UI.Localization.Strings", typeof(Strings).Assembly);
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Culture used for the look-ups; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string BacktrackCompleteHeaderText1 => ResourceManager.GetString("BacktrackCompleteHeaderText1", Culture);

        public static string BacktrackCompleteHeaderText2 => ResourceManager.GetString("BacktrackCompleteHeaderText2", Culture);

        public static string BacktrackRepoDevice => ResourceManager.GetString("BacktrackRepoDevice", Culture);

        public static string BacktrackRepoDevices => ResourceManager.GetString("BacktrackRepoDevices", Culture);

        public static string BacktrackRepoMacOSDevice => ResourceManager.GetString("BacktrackRepoMacOSDevice", Culture);

        public static string BacktrackRepoMobileDevices => ResourceManager.GetString("BacktrackRepoMobileDevices", Culture);

        public static string BacktrackRepoTabletDevices => ResourceManager.GetString("BacktrackRepoTabletDevices", Culture);

        public static string BacktrackRepoVZWebDevices => ResourceManager.GetString("BacktrackRepoVZWebDevices", Culture);

        public static string BacktrackRepoWindowsDevice => ResourceManager.GetString("BacktrackRepoWindowsDevice", Culture);

        public static string BacktrackSystemNotificationFailedHeaderText => ResourceManager.GetString("BacktrackSystemNotificationFailedHeaderText", Culture);

        public static string BacktrackToolbarBarCompleteHeaderText1 => ResourceManager.GetString("BacktrackToolbarBarCompleteHeaderText1", Culture);

        public static string BacktrackToolbarBarFailedHeaderText1 => ResourceManager.GetString("BacktrackToolbarBarFailedHeaderText1", Culture);

        public static string BacktrackToolbarBarInPogressHeaderText2 => ResourceManager.GetString("BacktrackToolbarBarInPogressHeaderText2", Culture);

        public static string BacktrackToolbarBarInPogressSingluarHeaderText2 => ResourceManager.GetString("BacktrackToolbarBarInPogressSingluarHeaderText2", Culture);

        public static string BacktrackToolbarCompleteHeaderText1 => ResourceManager.GetString("BacktrackToolbarCompleteHeaderText1", Culture);

        public static string BacktrackedToText => ResourceManager.GetString("BacktrackedToText", Culture);

        public static string BackupDirectorySaveButtonText => ResourceManager.GetString("BackupDirectorySaveButtonText", Culture);

        public static string BackupScreenDeselectAll => ResourceManager.GetString("BackupScreenDeselectAll", Culture);

        public static string BackupScreenSelectAll => ResourceManager.GetString("BackupScreenSelectAll", Culture);

        public static string BackupViewBackingupText => ResourceManager.GetString("BackupViewBackingupText", Culture);

        public static string CancelPlanInfoText => ResourceManager.GetString("CancelPlanInfoText", Culture);

        public static string CancelPlanSubHeading => ResourceManager.GetString("CancelPlanSubHeading", Culture);

        public static string CancelPlanText => ResourceManager.GetString("CancelPlanText", Culture);

        public static string CaptureEmailAlreadyInUse => ResourceManager.GetString("CaptureEmailAlreadyInUse", Culture);

        public static string CaptureEmailMemberEmailValidationText => ResourceManager.GetString("CaptureEmailMemberEmailValidationText", Culture);

        public static string CaptureNicknameValidationText => ResourceManager.GetString("CaptureNicknameValidationText", Culture);

        public static string ContextMenuTooltipOkCommmandText => ResourceManager.GetString("ContextMenuTooltipOkCommmandText", Culture);

        public static string DeviceNameCannotBeEmptyError => ResourceManager.GetString("DeviceNameCannotBeEmptyError", Culture);

        public static string DownloadAllWarning => ResourceManager.GetString("DownloadAllWarning", Culture);

        public static string DownloadAllWarningMessage => ResourceManager.GetString("DownloadAllWarningMessage", Culture);

        public static string DownloadCancelHeader => ResourceManager.GetString("DownloadCancelHeader", Culture);

        public static string DownloadCancelMessage => ResourceManager.GetString("DownloadCancelMessage", Culture);

        public static string DownloadCompleteCommandViewfilesText => ResourceManager.GetString("DownloadCompleteCommandViewfilesText", Culture);

        public static string DownloadCompleteMessageText => ResourceManager.GetString("DownloadCompleteMessageText", Culture);

        public static string DownloadFailedHeaderText => ResourceManager.GetString("DownloadFailedHeaderText", Culture);

        public static string DuplicateEmailAddress => ResourceManager.GetString("DuplicateEmailAddress", Culture);

        public static string EmailUpdateFailureNotification => ResourceManager.GetString("EmailUpdateFailureNotification", Culture);

        public static string EmailUpdateSuccessNotification => ResourceManager.GetString("EmailUpdateSuccessNotification", Culture);

        public static string FileProgressDateDisplay => ResourceManager.GetString("FileProgressDateDisplay", Culture);

        public static string FileProgressHrAgo => ResourceManager.GetString("FileProgressHrAgo", Culture);

        public static string FileProgressJustNow => ResourceManager.GetString("FileProgressJustNow", Culture);

        public static string FileProgressMinAgo => ResourceManager.GetString("FileProgressMinAgo", Culture);

        public static string FileProgressSecAgo => ResourceManager.GetString("FileProgressSecAgo", Culture);

        public static string FileProgressYesterday => ResourceManager.GetString("FileProgressYesterday", Culture);

        public static string FileStatusUploadFailed => ResourceManager.GetString("FileStatusUploadFailed", Culture);

        public static string FreeText => ResourceManager.GetString("FreeText", Culture);

        public static string GeneralUserTypeMemberText => ResourceManager.GetString("GeneralUserTypeMemberText", Culture);

        public static string GeneralUserTypeOwnerText => ResourceManager.GetString("GeneralUserTypeOwnerText", Culture);

        public static string GenericErrorDescription => ResourceManager.GetString("GenericErrorDescription", Culture);

        public static string GenericErrorMessage => ResourceManager.GetString("GenericErrorMessage", Culture);

        public static string GenericErrorTitle => ResourceManager.GetString("GenericErrorTitle", Culture);

        public static string GroupedMobileDevicesBacktracked => ResourceManager.GetString("GroupedMobileDevicesBacktracked", Culture);

        public static string GroupedTabletDevicesBacktracked => ResourceManager.GetString("GroupedTabletDevicesBacktracked", Culture);

        public static string HeaderBellToolTip => ResourceManager.GetString("HeaderBellToolTip", Culture);

        public static string HeaderContextMenuToolTip => ResourceManager.GetString("HeaderContextMenuToolTip", Culture);

        public static string HeaderHomeToolTip => ResourceManager.GetString("HeaderHomeToolTip", Culture);

        public static string HomeTooltipNextCommmandText => ResourceManager.GetString("HomeTooltipNextCommmandText", Culture);

        public static string KeepPlanDisplayText => ResourceManager.GetString("KeepPlanDisplayText", Culture);

        public static string LastbacktrackText => ResourceManager.GetString("LastbacktrackText", Culture);

        public static string LeaveText => ResourceManager.GetString("LeaveText", Culture);

        public static string MacFileBrowser => ResourceManager.GetString("MacFileBrowser", Culture);

        public static string MemberLeaveSharedPlanHeading => ResourceManager.GetString("MemberLeaveSharedPlanHeading", Culture);

        public static string MemberLeaveSharedPlanSubtext1 => ResourceManager.GetString("MemberLeaveSharedPlanSubtext1", Culture);

        public static string MyDevicesAccountOtherDevicesText => ResourceManager.GetString("MyDevicesAccountOtherDevicesText", Culture);

        public static string MyDevicesAccountOwnerDevicesText => ResourceManager.GetString("MyDevicesAccountOwnerDevicesText", Culture);

        public static string MyDevicesAccountUserDevicesText => ResourceManager.GetString("MyDevicesAccountUserDevicesText", Culture);

        public static string NotifyErrorCloudFull => ResourceManager.GetString("NotifyErrorCloudFull", Culture);

        public static string NotifyErrorDiskFull => ResourceManager.GetString("NotifyErrorDiskFull", Culture);

        public static string NotifyErrorMaximumNodesInNode => ResourceManager.GetString("NotifyErrorMaximumNodesInNode", Culture);

        public static string NotifyErrorTrustFailure => ResourceManager.GetString("NotifyErrorTrustFailure", Culture);

        public static string NotifyErrorUnrecoverableHttpError => ResourceManager.GetString("NotifyErrorUnrecoverableHttpError", Culture);

        public static string OnBackupWizardButtonBack => ResourceManager.GetString("OnBackupWizardButtonBack", Culture);

        public static string OnBackupWizardButtonStart => ResourceManager.GetString("OnBackupWizardButtonStart", Culture);

        public static string OnBoardingAddDeviceStoragePlan => ResourceManager.GetString("OnBoardingAddDeviceStoragePlan", Culture);

        public static string OnBoardingDeviceNameError => ResourceManager.GetString("OnBoardingDeviceNameError", Culture);

        public static string OnBoardingDeviceNameInvalidCharactersError => ResourceManager.GetString("OnBoardingDeviceNameInvalidCharactersError", Culture);

        public static string OnboardingButtonSkip => ResourceManager.GetString("OnboardingButtonSkip", Culture);

        public static string OnboardingCustomizeBackupValidationMessage => ResourceManager.GetString("OnboardingCustomizeBackupValidationMessage", Culture);

        public static string OnboardingCustomizeYourBackupCancelText => ResourceManager.GetString("OnboardingCustomizeYourBackupCancelText", Culture);

        public static string OverrageViewRestoreFromViewSubTextLine1 => ResourceManager.GetString("OverrageViewRestoreFromViewSubTextLine1", Culture);

        public static string OverrageViewRestoreFromViewSubTextLine2 => ResourceManager.GetString("OverrageViewRestoreFromViewSubTextLine2", Culture);

        public static string OverrageViewRestoreFromViewText => ResourceManager.GetString("OverrageViewRestoreFromViewText", Culture);

        public static string OverrageViewSubText => ResourceManager.GetString("OverrageViewSubText", Culture);

        public static string OverrageViewText => ResourceManager.GetString("OverrageViewText", Culture);

        public static string OverrageViewUpgradationText => ResourceManager.GetString("OverrageViewUpgradationText", Culture);

        public static string OwnerCancelPlanHeading => ResourceManager.GetString("OwnerCancelPlanHeading", Culture);

        public static string OwnerCancelPlanSubtext1 => ResourceManager.GetString("OwnerCancelPlanSubtext1", Culture);

        public static string PlanConfirmationSubText1 => ResourceManager.GetString("PlanConfirmationSubText1", Culture);

        public static string PlanConfirmationSubText2 => ResourceManager.GetString("PlanConfirmationSubText2", Culture);

        public static string PlanSelectionCloudArchiveLimitBackupExceededText => ResourceManager.GetString("PlanSelectionCloudArchiveLimitBackupExceededText", Culture);

        public static string PlanSelectionCloudArchiveLimitExceededText => ResourceManager.GetString("PlanSelectionCloudArchiveLimitExceededText", Culture);

        public static string PlanSelectionCloudArchiveSubText => ResourceManager.GetString("PlanSelectionCloudArchiveSubText", Culture);

        public static string PlanSelectionIncludedText => ResourceManager.GetString("PlanSelectionIncludedText", Culture);

        public static string PlanSelectionTabAllPlanText => ResourceManager.GetString("PlanSelectionTabAllPlanText", Culture);

        public static string PlanSelectionTabComparePlanText => ResourceManager.GetString("PlanSelectionTabComparePlanText", Culture);

        public static string QuitMessageViewHeaderText1 => ResourceManager.GetString("QuitMessageViewHeaderText1", Culture);

        public static string QuitMessageViewHeaderText2 => ResourceManager.GetString("QuitMessageViewHeaderText2", Culture);

        public static string QuitSignOutCancelText => ResourceManager.GetString("QuitSignOutCancelText", Culture);

        public static string QuitText => ResourceManager.GetString("QuitText", Culture);

        public static string RecentFileListInitialSyncingText => ResourceManager.GetString("RecentFileListInitialSyncingText", Culture);

        public static string RecentFileListPausedText => ResourceManager.GetString("RecentFileListPausedText", Culture);

        public static string RecentFileListSyncingText => ResourceManager.GetString("RecentFileListSyncingText", Culture);

        public static string RecentFileListWaitingText => ResourceManager.GetString("RecentFileListWaitingText", Culture);

        public static string RemainingText => ResourceManager.GetString("RemainingText", Culture);

        public static string RestoreFromVIewDevicesNumber => ResourceManager.GetString("RestoreFromVIewDevicesNumber", Culture);

        public static string RestoreFromVIewEligibleDevices => ResourceManager.GetString("RestoreFromVIewEligibleDevices", Culture);

        public static string SettingUserMgmtWirelessMemberAdded => ResourceManager.GetString("SettingUserMgmtWirelessMemberAdded", Culture);

        public static string SettingsAboutCloudAttributionSource => ResourceManager.GetString("SettingsAboutCloudAttributionSource", Culture);

        public static string SettingsAboutCloudTabName => ResourceManager.GetString("SettingsAboutCloudTabName", Culture);

        public static string SettingsAboutDalradexURL => ResourceManager.GetString("SettingsAboutDalradexURL", Culture);

        public static string SettingsAboutDalradexVersion => ResourceManager.GetString("SettingsAboutDalradexVersion", Culture);

        public static string SettingsDownloadAllCancelCommandText => ResourceManager.GetString("SettingsDownloadAllCancelCommandText", Culture);

        public static string SettingsDownloadAllCancelInprogressText => ResourceManager.GetString("SettingsDownloadAllCancelInprogressText", Culture);

        public static string SettingsDownloadAllCancelText => ResourceManager.GetString("SettingsDownloadAllCancelText", Culture);

        public static string SettingsHelpEmailId => ResourceManager.GetString("SettingsHelpEmailId", Culture);

        public static string SettingsHelpFeedbackSubmissionFailureNotification => ResourceManager.GetString("SettingsHelpFeedbackSubmissionFailureNotification", Culture);

        public static string SettingsHelpFeedbackSubmissionSuccessNotification => ResourceManager.GetString("SettingsHelpFeedbackSubmissionSuccessNotification", Culture);

        public static string SettingsHelpTabName => ResourceManager.GetString("SettingsHelpTabName", Culture);

        public static string SettingsMyAccountEditNickNameFailedNotification => ResourceManager.GetString("SettingsMyAccountEditNickNameFailedNotification", Culture);

        public static string SettingsMyAccountEditNickNameSuccessNotification => ResourceManager.GetString("SettingsMyAccountEditNickNameSuccessNotification", Culture);

        public static string SettingsMyAccountMembersText => ResourceManager.GetString("SettingsMyAccountMembersText", Culture);

        public static string SettingsMyAccountOthers => ResourceManager.GetString("SettingsMyAccountOthers", Culture);

        public static string SettingsMyAccountOwner => ResourceManager.GetString("SettingsMyAccountOwner", Culture);

        public static string SettingsMyAccountTabName => ResourceManager.GetString("SettingsMyAccountTabName", Culture);

        public static string SettingsMyAccountYouText => ResourceManager.GetString("SettingsMyAccountYouText", Culture);

        public static string SettingsMyDeviceDesktopImageSource => ResourceManager.GetString("SettingsMyDeviceDesktopImageSource", Culture);

        public static string SettingsMyDeviceFolderImageSource => ResourceManager.GetString("SettingsMyDeviceFolderImageSource", Culture);

        public static string SettingsMyDeviceOtherDevicesImageSource => ResourceManager.GetString("SettingsMyDeviceOtherDevicesImageSource", Culture);

        public static string SettingsMyDeviceSmartPhoneImageSource => ResourceManager.GetString("SettingsMyDeviceSmartPhoneImageSource", Culture);

        public static string SettingsMyDeviceTabletImageSource => ResourceManager.GetString("SettingsMyDeviceTabletImageSource", Culture);

        public static string SettingsMyDevicesCloudStorageFolderText => ResourceManager.GetString("SettingsMyDevicesCloudStorageFolderText", Culture);

        public static string SettingsMyDevicesCloudStorageFoldersText => ResourceManager.GetString("SettingsMyDevicesCloudStorageFoldersText", Culture);

        public static string SettingsMyDevicesCurrentDeviceRootFolderText => ResourceManager.GetString("SettingsMyDevicesCurrentDeviceRootFolderText", Culture);

        public static string SettingsMyDevicesCurrentDeviceRootFoldersText => ResourceManager.GetString("SettingsMyDevicesCurrentDeviceRootFoldersText", Culture);

        public static string SettingsMyDevicesDeviceCountDisplayTextMultiple => ResourceManager.GetString("SettingsMyDevicesDeviceCountDisplayTextMultiple", Culture);

        public static string SettingsMyDevicesDeviceCountDisplayTextSingle => ResourceManager.GetString("SettingsMyDevicesDeviceCountDisplayTextSingle", Culture);

        public static string SettingsMyDevicesDeviceTypeDesktop => ResourceManager.GetString("SettingsMyDevicesDeviceTypeDesktop", Culture);

        public static string SettingsMyDevicesDeviceTypeSYNC => ResourceManager.GetString("SettingsMyDevicesDeviceTypeSYNC", Culture);

        public static string SettingsMyDevicesDeviceTypeShare => ResourceManager.GetString("SettingsMyDevicesDeviceTypeShare", Culture);

        public static string SettingsMyDevicesDeviceTypeVZMOBILE => ResourceManager.GetString("SettingsMyDevicesDeviceTypeVZMOBILE", Culture);

        public static string SettingsMyDevicesDeviceTypeVZTablet => ResourceManager.GetString("SettingsMyDevicesDeviceTypeVZTablet", Culture);

        public static string SettingsMyDevicesDeviceTypeVZWEB => ResourceManager.GetString("SettingsMyDevicesDeviceTypeVZWEB", Culture);

        public static string SettingsMyDevicesDownloadAllContent => ResourceManager.GetString("SettingsMyDevicesDownloadAllContent", Culture);

        public static string SettingsMyDevicesDownloadAllText => ResourceManager.GetString("SettingsMyDevicesDownloadAllText", Culture);

        public static string SettingsMyDevicesTabName => ResourceManager.GetString("SettingsMyDevicesTabName", Culture);

        public static string SettingsMyDevicesVZWEBDisplayName => ResourceManager.GetString("SettingsMyDevicesVZWEBDisplayName", Culture);

        public static string SettingsOtherSettingsDehydrationComplete => ResourceManager.GetString("SettingsOtherSettingsDehydrationComplete", Culture);

        public static string SettingsOtherSettingsShowRemoteRepoDescription => ResourceManager.GetString("SettingsOtherSettingsShowRemoteRepoDescription", Culture);

        public static string SettingsOtherSettingsShowRemoteRepoTitle => ResourceManager.GetString("SettingsOtherSettingsShowRemoteRepoTitle", Culture);

        public static string SettingsOtherSettingsTabName => ResourceManager.GetString("SettingsOtherSettingsTabName", Culture);

        public static string SettingsUserMgmtConfirmDialogCancel => ResourceManager.GetString("SettingsUserMgmtConfirmDialogCancel", Culture);

        public static string SettingsUserMgmtConfirmDialogCancelTitle => ResourceManager.GetString("SettingsUserMgmtConfirmDialogCancelTitle", Culture);

        public static string SettingsUserMgmtConfirmDialogConfirm => ResourceManager.GetString("SettingsUserMgmtConfirmDialogConfirm", Culture);

        public static string SettingsUserMgmtEmailValidationMsg => ResourceManager.GetString("SettingsUserMgmtEmailValidationMsg", Culture);

        public static string SettingsUserMgmtInvitationCanceled => ResourceManager.GetString("SettingsUserMgmtInvitationCanceled", Culture);

        public static string SettingsUserMgmtInvitationDeleteFailedTitle => ResourceManager.GetString("SettingsUserMgmtInvitationDeleteFailedTitle", Culture);

        public static string SettingsUserMgmtInvitationDeleteFailedTitleDesc => ResourceManager.GetString("SettingsUserMgmtInvitationDeleteFailedTitleDesc", Culture);

        public static string SettingsUserMgmtInvitationFailed => ResourceManager.GetString("SettingsUserMgmtInvitationFailed", Culture);

        public static string SettingsUserMgmtInvitationFailedDesc => ResourceManager.GetString("SettingsUserMgmtInvitationFailedDesc", Culture);

        public static string SettingsUserMgmtInvitationReSend => ResourceManager.GetString("SettingsUserMgmtInvitationReSend", Culture);

        public static string SettingsUserMgmtInvitationRemoveFailedTitle => ResourceManager.GetString("SettingsUserMgmtInvitationRemoveFailedTitle", Culture);

        public static string SettingsUserMgmtInvitationRemoveFailedTitleDesc => ResourceManager.GetString("SettingsUserMgmtInvitationRemoveFailedTitleDesc", Culture);

        public static string SettingsUserMgmtInvitationSent => ResourceManager.GetString("SettingsUserMgmtInvitationSent", Culture);

        public static string SettingsUserMgmtInviteSentDesc => ResourceManager.GetString("SettingsUserMgmtInviteSentDesc", Culture);

        public static string SettingsUserMgmtInviteUserEmailDisplayNameValidationMsg => ResourceManager.GetString("SettingsUserMgmtInviteUserEmailDisplayNameValidationMsg", Culture);

        public static string SettingsUserMgmtPhoneNumberValidationMsg => ResourceManager.GetString("SettingsUserMgmtPhoneNumberValidationMsg", Culture);

        public static string SettingsUserMgmtRemainingSeats => ResourceManager.GetString("SettingsUserMgmtRemainingSeats", Culture);

        public static string SettingsUserMgmtRemainingSeatsSingular => ResourceManager.GetString("SettingsUserMgmtRemainingSeatsSingular", Culture);

        public static string SettingsUserMgmtRemoveHeader => ResourceManager.GetString("SettingsUserMgmtRemoveHeader", Culture);

        public static string SettingsUserMgmtRemoveMemberInfoLevel => ResourceManager.GetString("SettingsUserMgmtRemoveMemberInfoLevel", Culture);

        public static string SettingsUserMgmtRemoveText => ResourceManager.GetString("SettingsUserMgmtRemoveText", Culture);

        public static string SettingsUserMgmtStorageBarDownText => ResourceManager.GetString("SettingsUserMgmtStorageBarDownText", Culture);

        public static string SettingsUserMgmtStorageBarDownTextSingular => ResourceManager.GetString("SettingsUserMgmtStorageBarDownTextSingular", Culture);

        public static string SettingsUserMgmtTabName => ResourceManager.GetString("SettingsUserMgmtTabName", Culture);

        public static string SettingsUserMgmtToastEnrollCheckImageSource => ResourceManager.GetString("SettingsUserMgmtToastEnrollCheckImageSource", Culture);

        public static string SettingsUserMgmtToastFailedImageSource => ResourceManager.GetString("SettingsUserMgmtToastFailedImageSource", Culture);

        public static string SettingsUserMgmtToastRemoveCloseImageSource => ResourceManager.GetString("SettingsUserMgmtToastRemoveCloseImageSource", Culture);

        public static string SettingsUserMgmtToastRemoveInfoImageSource => ResourceManager.GetString("SettingsUserMgmtToastRemoveInfoImageSource", Culture);

        public static string SettingsUserMgmtWirelessMemberFailed => ResourceManager.GetString("SettingsUserMgmtWirelessMemberFailed", Culture);

        public static string SettingsUserMgmtWirelessMemberFailedDesc => ResourceManager.GetString("SettingsUserMgmtWirelessMemberFailedDesc", Culture);

        public static string SharedText => ResourceManager.GetString("SharedText", Culture);

        public static string ShowRemoteRepoDialogAddDescription => ResourceManager.GetString("ShowRemoteRepoDialogAddDescription", Culture);

        public static string ShowRemoteRepoDialogAddTitle => ResourceManager.GetString("ShowRemoteRepoDialogAddTitle", Culture);

        public static string ShowRemoteRepoDialogRemoveDescription => ResourceManager.GetString("ShowRemoteRepoDialogRemoveDescription", Culture);

        public static string ShowRemoteRepoDialogRemoveTitle => ResourceManager.GetString("ShowRemoteRepoDialogRemoveTitle", Culture);

        public static string SignInDalradexBusyMessage => ResourceManager.GetString("SignInDalradexBusyMessage", Culture);

        public static string SignOutMessageViewHeaderText1 => ResourceManager.GetString("SignOutMessageViewHeaderText1", Culture);

        public static string SignOutMessageViewHeaderText2 => ResourceManager.GetString("SignOutMessageViewHeaderText2", Culture);

        public static string SignOutText => ResourceManager.GetString("SignOutText", Culture);

        public static string SsoWebViewErrorCustomerSupportGenericText => ResourceManager.GetString("SsoWebViewErrorCustomerSupportGenericText", Culture);

        public static string SsoWebViewErrorCustomerSupportLinkText => ResourceManager.GetString("SsoWebViewErrorCustomerSupportLinkText", Culture);

        public static string SsoWebViewErrorEncryptedInfo => ResourceManager.GetString("SsoWebViewErrorEncryptedInfo", Culture);

        public static string SsoWebViewErrorGeneric => ResourceManager.GetString("SsoWebViewErrorGeneric", Culture);

        public static string SsoWebViewErrorMessageGeneric => ResourceManager.GetString("SsoWebViewErrorMessageGeneric", Culture);

        public static string SsoWebViewErrorNoDvAccess => ResourceManager.GetString("SsoWebViewErrorNoDvAccess", Culture);

        public static string SsoWebViewErrorNoMedia => ResourceManager.GetString("SsoWebViewErrorNoMedia", Culture);

        public static string SsoWebViewErrorPlainTextInfo => ResourceManager.GetString("SsoWebViewErrorPlainTextInfo", Culture);

        public static string StayText => ResourceManager.GetString("StayText", Culture);

        public static string StillBackingUpWarningMessage => ResourceManager.GetString("StillBackingUpWarningMessage", Culture);

        public static string StorageBarUnlimitedPlanRightText => ResourceManager.GetString("StorageBarUnlimitedPlanRightText", Culture);

        public static string StorageBarUsedMessage => ResourceManager.GetString("StorageBarUsedMessage", Culture);

        public static string StorageFullText => ResourceManager.GetString("StorageFullText", Culture);

        public static string SyncBackupSyncFolderNotFoundError => ResourceManager.GetString("SyncBackupSyncFolderNotFoundError", Culture);

        public static string SyncCloudSpaceFullError => ResourceManager.GetString("SyncCloudSpaceFullError", Culture);

        public static string SysTrayCompactMenuViewCheckingFilesForUpdatesText => ResourceManager.GetString("SysTrayCompactMenuViewCheckingFilesForUpdatesText", Culture);

        public static string SysTrayCompactMenuViewGettingFiles => ResourceManager.GetString("SysTrayCompactMenuViewGettingFiles", Culture);

        public static string SysTrayCompactMenuViewMenuItemQuit => ResourceManager.GetString("SysTrayCompactMenuViewMenuItemQuit", Culture);

        public static string SysTrayCompactMenuViewMenuItemSignIn => ResourceManager.GetString("SysTrayCompactMenuViewMenuItemSignIn", Culture);

        public static string SysTrayCompactMenuViewMenuItemSignOut => ResourceManager.GetString("SysTrayCompactMenuViewMenuItemSignOut", Culture);

        public static string SysTrayCompactMenuViewOpenInWebText => ResourceManager.GetString("SysTrayCompactMenuViewOpenInWebText", Culture);

        public static string SysTrayCompactMenuViewResumeButton => ResourceManager.GetString("SysTrayCompactMenuViewResumeButton", Culture);

        public static string SystemTrayCompactMenuEstimatedTimeText => ResourceManager.GetString("SystemTrayCompactMenuEstimatedTimeText", Culture);

        public static string SystemTrayViewMenuItemUninstall => ResourceManager.GetString("SystemTrayViewMenuItemUninstall", Culture);

        public static string SystrayCompactMenuDailyThresholdHeaderText => ResourceManager.GetString("SystrayCompactMenuDailyThresholdHeaderText", Culture);

        public static string SystrayCompactMenuLearnMoreText => ResourceManager.GetString("SystrayCompactMenuLearnMoreText", Culture);

        public static string ToastErrorImageSource => ResourceManager.GetString("ToastErrorImageSource", Culture);

        public static string TollbarPauseText => ResourceManager.GetString("TollbarPauseText", Culture);

        public static string Toolbar50gbWarningText => ResourceManager.GetString("Toolbar50gbWarningText", Culture);

        public static string ToolbarAddDeviceViewSetUp => ResourceManager.GetString("ToolbarAddDeviceViewSetUp", Culture);

        public static string ToolbarBacktrackName => ResourceManager.GetString("ToolbarBacktrackName", Culture);

        public static string ToolbarCloudCancelledText => ResourceManager.GetString("ToolbarCloudCancelledText", Culture);

        public static string ToolbarDailyUploadWarningText => ResourceManager.GetString("ToolbarDailyUploadWarningText", Culture);

        public static string ToolbarExplorerText => ResourceManager.GetString("ToolbarExplorerText", Culture);

        public static string ToolbarFileTransferTimeRemaining => ResourceManager.GetString("ToolbarFileTransferTimeRemaining", Culture);

        public static string ToolbarFinderText => ResourceManager.GetString("ToolbarFinderText", Culture);

        public static string ToolbarFinishSettingUpBanner => ResourceManager.GetString("ToolbarFinishSettingUpBanner", Culture);

        public static string ToolbarHelpText => ResourceManager.GetString("ToolbarHelpText", Culture);

        public static string ToolbarInitialSyncingHeader => ResourceManager.GetString("ToolbarInitialSyncingHeader", Culture);

        public static string ToolbarMenuCheckForUpdateText => ResourceManager.GetString("ToolbarMenuCheckForUpdateText", Culture);

        public static string ToolbarMenuHelp => ResourceManager.GetString("ToolbarMenuHelp", Culture);

        public static string ToolbarMenuOpenJaltaDexText => ResourceManager.GetString("ToolbarMenuOpenJaltaDexText", Culture);

        public static string ToolbarMenuOpenPreferencesText => ResourceManager.GetString("ToolbarMenuOpenPreferencesText", Culture);

        public static string ToolbarMonthlyUploadBreachedMessage => ResourceManager.GetString("ToolbarMonthlyUploadBreachedMessage", Culture);

        public static string ToolbarRetryText => ResourceManager.GetString("ToolbarRetryText", Culture);

        public static string ToolbarReviewPlansText => ResourceManager.GetString("ToolbarReviewPlansText", Culture);

        public static string ToolbarSeePlansButtonText => ResourceManager.GetString("ToolbarSeePlansButtonText", Culture);

        public static string ToolbarSelectFilesText1 => ResourceManager.GetString("ToolbarSelectFilesText1", Culture);

        public static string ToolbarSettingsText => ResourceManager.GetString("ToolbarSettingsText", Culture);

        public static string ToolbarSignInBanner => ResourceManager.GetString("ToolbarSignInBanner", Culture);

        public static string ToolbarSyncingHeader => ResourceManager.GetString("ToolbarSyncingHeader", Culture);

        public static string ToolbarThresholdBreachedText => ResourceManager.GetString("ToolbarThresholdBreachedText", Culture);

        public static string ToolbarTryAgainText => ResourceManager.GetString("ToolbarTryAgainText", Culture);

        public static string ToolbarUpdateAvailable => ResourceManager.GetString("ToolbarUpdateAvailable", Culture);

        public static string ToolbarUpdateFailedContent2 => ResourceManager.GetString("ToolbarUpdateFailedContent2", Culture);

        public static string ToolbarWelcomeText => ResourceManager.GetString("ToolbarWelcomeText", Culture);

        public static string VdriveUpgradeCurentPlanLegacyMessage => ResourceManager.GetString("VdriveUpgradeCurentPlanLegacyMessage", Culture);

        public static string VdriveUpgradeCurentPlanMemberMessage => ResourceManager.GetString("VdriveUpgradeCurentPlanMemberMessage", Culture);

        public static string VdriveUpgradeCurentPlanMessage => ResourceManager.GetString("VdriveUpgradeCurentPlanMessage", Culture);

        public static string WindowsFileBrowser => ResourceManager.GetString("WindowsFileBrowser", Culture);
    }
}
