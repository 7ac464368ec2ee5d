namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The metrics events the app records. Name identifies the event (a started transaction is kept under it),
    /// DisplayName and Category become the APM name and type, and Parent is the transaction whose
    /// correlation the event joins while that transaction is started under its own name.
    /// </summary>
    public class MetricsEvent : Enumeration
    {
        public static readonly MetricsEvent None = new MetricsEvent(0, nameof(None), "None", "none", null);
        public static readonly MetricsEvent AppStartup = new MetricsEvent(1, nameof(AppStartup), "App Startup", "app", null);
        public static readonly MetricsEvent AppShutdownQuit = new MetricsEvent(2, nameof(AppShutdownQuit), "App Shutdown Quit", "app", null);
        public static readonly MetricsEvent AppShutdownCrash = new MetricsEvent(3, nameof(AppShutdownCrash), "App Shutdown Crash", "app", null);
        public static readonly MetricsEvent HeartBeat = new MetricsEvent(4, nameof(HeartBeat), "Heart Beat", "app", null);
        public static readonly MetricsEvent SessionTerminated = new MetricsEvent(5, nameof(SessionTerminated), "Session Terminated", "app", null);
        public static readonly MetricsEvent SystemInfo = new MetricsEvent(6, nameof(SystemInfo), "System Info", "app", null);
        public static readonly MetricsEvent RenderMode = new MetricsEvent(7, nameof(RenderMode), "Render Mode", "app", null);
        public static readonly MetricsEvent Uninstall = new MetricsEvent(8, nameof(Uninstall), "Uninstall", "app", null);
        public static readonly MetricsEvent AppDebug = new MetricsEvent(9, nameof(AppDebug), "App Debug", "app", null);
        public static readonly MetricsEvent PCSleep = new MetricsEvent(10, nameof(PCSleep), "PC Sleep", "app", null);
        public static readonly MetricsEvent PCWakeup = new MetricsEvent(11, nameof(PCWakeup), "PC Wakeup", "app", null);
        public static readonly MetricsEvent PCLogoff = new MetricsEvent(12, nameof(PCLogoff), "PC Logoff", "app", null);
        public static readonly MetricsEvent PCShutdown = new MetricsEvent(13, nameof(PCShutdown), "PC Shutdown", "app", null);
        public static readonly MetricsEvent HighCpuUsage = new MetricsEvent(14, nameof(HighCpuUsage), "High Cpu Usage", "app", null);
        public static readonly MetricsEvent SyncingCpuUsage = new MetricsEvent(15, nameof(SyncingCpuUsage), "Syncing Cpu Usage", "app", null);
        public static readonly MetricsEvent InternetAvailablityChanged = new MetricsEvent(16, nameof(InternetAvailablityChanged), "Internet Availablity Changed", "app", null);
        public static readonly MetricsEvent SettingsSnapshot = new MetricsEvent(17, nameof(SettingsSnapshot), "Settings Snapshot", "app", null);
        public static readonly MetricsEvent OverrideSettings = new MetricsEvent(18, nameof(OverrideSettings), "Override Settings", "app", null);
        public static readonly MetricsEvent UserSettings = new MetricsEvent(19, nameof(UserSettings), "User Settings", "app", null);
        public static readonly MetricsEvent CloudError = new MetricsEvent(20, nameof(CloudError), "Cloud Error", "error", null);
        public static readonly MetricsEvent Error = new MetricsEvent(21, nameof(Error), "Error", "error", null);
        public static readonly MetricsEvent ServiceUnavailable = new MetricsEvent(22, nameof(ServiceUnavailable), "Service Unavailable", "error", null);
        public static readonly MetricsEvent Login = new MetricsEvent(23, nameof(Login), "Login", "account", null);
        public static readonly MetricsEvent LoginLoadtime = new MetricsEvent(24, nameof(LoginLoadtime), "Login Loadtime", "account", Login);
        public static readonly MetricsEvent NabToken = new MetricsEvent(25, nameof(NabToken), "Nab Token", "account", Login);
        public static readonly MetricsEvent AccessToken = new MetricsEvent(26, nameof(AccessToken), "Access Token", "account", Login);
        public static readonly MetricsEvent RefreshToken = new MetricsEvent(27, nameof(RefreshToken), "Refresh Token", "account", Login);
        public static readonly MetricsEvent PostLoginSteps = new MetricsEvent(28, nameof(PostLoginSteps), "Post Login Steps", "account", Login);
        public static readonly MetricsEvent Logout = new MetricsEvent(29, nameof(Logout), "Logout", "account", null);
        public static readonly MetricsEvent LocationUriChanged = new MetricsEvent(30, nameof(LocationUriChanged), "Location Uri Changed", "account", null);
        public static readonly MetricsEvent ChoosePlan = new MetricsEvent(31, nameof(ChoosePlan), "Choose Plan", "account", null);
        public static readonly MetricsEvent CancelPlan = new MetricsEvent(32, nameof(CancelPlan), "Cancel Plan", "account", null);
        public static readonly MetricsEvent GotoMyDalradex = new MetricsEvent(33, nameof(GotoMyDalradex), "Goto My Dalradex", "account", null);
        public static readonly MetricsEvent RecoverArchiveFresh = new MetricsEvent(34, nameof(RecoverArchiveFresh), "Recover Archive Fresh", "account", null);
        public static readonly MetricsEvent RecoverArchiveRecover = new MetricsEvent(35, nameof(RecoverArchiveRecover), "Recover Archive Recover", "account", null);
        public static readonly MetricsEvent InviteUser = new MetricsEvent(36, nameof(InviteUser), "Invite User", "account", null);
        public static readonly MetricsEvent DeleteInvite = new MetricsEvent(37, nameof(DeleteInvite), "Delete Invite", "account", null);
        public static readonly MetricsEvent RemoveUser = new MetricsEvent(38, nameof(RemoveUser), "Remove User", "account", null);
        public static readonly MetricsEvent OnBoarding = new MetricsEvent(39, nameof(OnBoarding), "On Boarding", "onboarding", null);
        public static readonly MetricsEvent TermsConditionsLoadtime = new MetricsEvent(40, nameof(TermsConditionsLoadtime), "Terms Conditions Loadtime", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingTermsAndConditions = new MetricsEvent(41, nameof(OnBoardingTermsAndConditions), "On Boarding Terms And Conditions", "onboarding", OnBoarding);
        public static readonly MetricsEvent EnterEmailLoadtime = new MetricsEvent(42, nameof(EnterEmailLoadtime), "Enter Email Loadtime", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingEmail = new MetricsEvent(43, nameof(OnBoardingEmail), "On Boarding Email", "onboarding", OnBoarding);
        public static readonly MetricsEvent EnterEmailNicknameLoadtime = new MetricsEvent(44, nameof(EnterEmailNicknameLoadtime), "Enter Email Nickname Loadtime", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingEmailNickname = new MetricsEvent(45, nameof(OnBoardingEmailNickname), "On Boarding Email Nickname", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnboardingChoosePlanLoadtime = new MetricsEvent(46, nameof(OnboardingChoosePlanLoadtime), "Onboarding Choose Plan Loadtime", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingChoosePlan = new MetricsEvent(47, nameof(OnBoardingChoosePlan), "On Boarding Choose Plan", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingAddDeviceLoadTime = new MetricsEvent(48, nameof(OnBoardingAddDeviceLoadTime), "On Boarding Add Device Load Time", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingAddDevice = new MetricsEvent(49, nameof(OnBoardingAddDevice), "On Boarding Add Device", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingChooseDeviceNameLoadTime = new MetricsEvent(50, nameof(OnBoardingChooseDeviceNameLoadTime), "On Boarding Choose Device Name Load Time", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingChooseDeviceName = new MetricsEvent(51, nameof(OnBoardingChooseDeviceName), "On Boarding Choose Device Name", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingRestoreLoadTime = new MetricsEvent(52, nameof(OnBoardingRestoreLoadTime), "On Boarding Restore Load Time", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingRestore = new MetricsEvent(53, nameof(OnBoardingRestore), "On Boarding Restore", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingSetBackupFoldersLoadTime = new MetricsEvent(54, nameof(OnBoardingSetBackupFoldersLoadTime), "On Boarding Set Backup Folders Load Time", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingSetBackupFolders = new MetricsEvent(55, nameof(OnBoardingSetBackupFolders), "On Boarding Set Backup Folders", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingCustomizeBackupFoldersLoadTime = new MetricsEvent(56, nameof(OnBoardingCustomizeBackupFoldersLoadTime), "On Boarding Customize Backup Folders Load Time", "onboarding", OnBoarding);
        public static readonly MetricsEvent OnBoardingCustomizeBackupFolders = new MetricsEvent(57, nameof(OnBoardingCustomizeBackupFolders), "On Boarding Customize Backup Folders", "onboarding", OnBoarding);
        public static readonly MetricsEvent BackupSummary = new MetricsEvent(58, nameof(BackupSummary), "Backup Summary", "onboarding", OnBoarding);
        public static readonly MetricsEvent Backtrack = new MetricsEvent(59, nameof(Backtrack), "Backtrack", "backtrack", null);
        public static readonly MetricsEvent GettingStarted = new MetricsEvent(60, nameof(GettingStarted), "Getting Started", "backtrack", Backtrack);
        public static readonly MetricsEvent SelectDevice = new MetricsEvent(61, nameof(SelectDevice), "Select Device", "backtrack", Backtrack);
        public static readonly MetricsEvent SelectDate = new MetricsEvent(62, nameof(SelectDate), "Select Date", "backtrack", Backtrack);
        public static readonly MetricsEvent ConfirmDetails = new MetricsEvent(63, nameof(ConfirmDetails), "Confirm Details", "backtrack", Backtrack);
        public static readonly MetricsEvent BacktrackInProgress = new MetricsEvent(64, nameof(BacktrackInProgress), "Backtrack In Progress", "backtrack", Backtrack);
        public static readonly MetricsEvent BacktrackComplete = new MetricsEvent(65, nameof(BacktrackComplete), "Backtrack Complete", "backtrack", Backtrack);
        public static readonly MetricsEvent BacktrackFailed = new MetricsEvent(66, nameof(BacktrackFailed), "Backtrack Failed", "backtrack", Backtrack);
        public static readonly MetricsEvent Backup = new MetricsEvent(67, nameof(Backup), "Backup", "sync", null);
        public static readonly MetricsEvent Sync = new MetricsEvent(68, nameof(Sync), "Sync", "sync", null);
        public static readonly MetricsEvent SyncProgress = new MetricsEvent(69, nameof(SyncProgress), "Sync Progress", "sync", null);
        public static readonly MetricsEvent DirectoryListing = new MetricsEvent(70, nameof(DirectoryListing), "Directory Listing", "sync", null);
        public static readonly MetricsEvent FileHydration = new MetricsEvent(71, nameof(FileHydration), "File Hydration", "sync", null);
        public static readonly MetricsEvent DeleteTemporaryFiles = new MetricsEvent(72, nameof(DeleteTemporaryFiles), "Delete Temporary Files", "sync", null);
        public static readonly MetricsEvent Restore = new MetricsEvent(73, nameof(Restore), "Restore", "sync", null);
        public static readonly MetricsEvent DownloadAll = new MetricsEvent(74, nameof(DownloadAll), "Download All", "sync", null);
        public static readonly MetricsEvent DownloadAllConfirm = new MetricsEvent(75, nameof(DownloadAllConfirm), "Download All Confirm", "sync", DownloadAll);
        public static readonly MetricsEvent DownloadAllCancel = new MetricsEvent(76, nameof(DownloadAllCancel), "Download All Cancel", "sync", DownloadAll);
        public static readonly MetricsEvent DailyUploadLimitAlert = new MetricsEvent(77, nameof(DailyUploadLimitAlert), "Daily Upload Limit Alert", "sync", null);
        public static readonly MetricsEvent MonthlyUploadLimitAlert = new MetricsEvent(78, nameof(MonthlyUploadLimitAlert), "Monthly Upload Limit Alert", "sync", null);
        public static readonly MetricsEvent AutoUpdate = new MetricsEvent(79, nameof(AutoUpdate), "Auto Update", "update", null);
        public static readonly MetricsEvent CheckForUpdates = new MetricsEvent(80, nameof(CheckForUpdates), "Check For Updates", "update", null);
        public static readonly MetricsEvent OpenReleaseNotes = new MetricsEvent(81, nameof(OpenReleaseNotes), "Open Release Notes", "update", null);
        public static readonly MetricsEvent UpdateCardShown = new MetricsEvent(82, nameof(UpdateCardShown), "Update Card Shown", "update", null);
        public static readonly MetricsEvent UpdateCardVisible = new MetricsEvent(83, nameof(UpdateCardVisible), "Update Card Visible", "update", null);
        public static readonly MetricsEvent UpdateFailedShown = new MetricsEvent(84, nameof(UpdateFailedShown), "Update Failed Shown", "update", null);
        public static readonly MetricsEvent SilentUpdateFeature = new MetricsEvent(85, nameof(SilentUpdateFeature), "Silent Update Feature", "update", null);
        public static readonly MetricsEvent WindowOpen = new MetricsEvent(86, nameof(WindowOpen), "Window Open", "ui", null);
        public static readonly MetricsEvent WindowClose = new MetricsEvent(87, nameof(WindowClose), "Window Close", "ui", null);
        public static readonly MetricsEvent CloudToolbar = new MetricsEvent(88, nameof(CloudToolbar), "Cloud Toolbar", "ui", null);
        public static readonly MetricsEvent SysTrayContextMenu = new MetricsEvent(89, nameof(SysTrayContextMenu), "Sys Tray Context Menu", "ui", null);
        public static readonly MetricsEvent RecentTab = new MetricsEvent(90, nameof(RecentTab), "Recent Tab", "ui", null);
        public static readonly MetricsEvent CancelledCard = new MetricsEvent(91, nameof(CancelledCard), "Cancelled Card", "ui", null);
        public static readonly MetricsEvent RestoreCard = new MetricsEvent(92, nameof(RestoreCard), "Restore Card", "ui", null);
        public static readonly MetricsEvent ContactSupport = new MetricsEvent(93, nameof(ContactSupport), "Contact Support", "ui", null);
        public static readonly MetricsEvent UserFeedback = new MetricsEvent(94, nameof(UserFeedback), "User Feedback", "ui", null);
        public static readonly MetricsEvent PWALaunch = new MetricsEvent(95, nameof(PWALaunch), "PWA Launch", "ui", null);
        public static readonly MetricsEvent PWAWindow = new MetricsEvent(96, nameof(PWAWindow), "PWA Window", "ui", PWALaunch);
        public static readonly MetricsEvent Webview2Prompt = new MetricsEvent(97, nameof(Webview2Prompt), "Webview2 Prompt", "ui", null);

        private MetricsEvent(int id, string name, string displayName, string category, MetricsEvent parent)
            : base(id, name)
        {
            DisplayName = displayName;
            Category = category;
            Parent = parent ?? None ?? this;
        }

        public string DisplayName { get; }

        public string Category { get; set; }

        public MetricsEvent Parent { get; }
    }
}
