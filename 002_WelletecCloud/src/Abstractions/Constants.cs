namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Shared constant values: log markers, known error texts, device types, report triggers and the
    /// names of user actions reported to metrics.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Marker put in front of a log message so that the log sink reports it as a cloud error event.
        /// </summary>
        public const string IncludeFromCloudErrorMetricsEvent = "[CloudErrorEvent]";

        /// <summary>
        /// Marker put in front of a log message so that the log sink never reports it as a cloud error event.
        /// </summary>
        public const string ExclusionFromCloudErrorMetricsEvent = "[NoCloudErrorEvent]";

        /// <summary>
        /// Feature key of the build environment (production, staging, QA).
        /// </summary>
        public const string BuildEnvironmentKey = "BuildEnvironment";

        // Start-up report triggers.
        public const string MANUAL = "Manual";
        public const string BOOT = "Boot";

        /// <summary>
        /// Page where the latest installer can be downloaded; set from the application settings at start-up.
        /// </summary>
        public static string CLOUD_DOWNLOAD_URL { get; set; } = string.Empty;

        // Device (repository) types.
        public const string DEVICE_TYPE_VDRIVE = "VDRIVE";
        public const string DEVICE_TYPE_VDRIVE_DISPLAYTEXT = "V-Drive";

        // Known error types and messages.
        public const string ERROR_SERVICE_EXCEPTION = "ServiceException";
        public const string ERROR_PRECONDITION = "Precondition";
        public const string ERROR_INTERNAL_SERVER_ERROR = "InternalServerError";
        public const string ERROR_UNAUTHORIZED = "Unauthorized";
        public const string ERROR_ONE_OR_MORE_ERRORS_OCCURRED = "One or more errors occurred";
        public const string ERROR_COLLECTION_WAS_MODIFIED = "Collection was modified";
        public const string ERROR_UPLOAD_FILE_IN_USE = "UploadFileInUse";
        public const string ERROR_DELETE_FILE_IN_USE = "DeleteFileInUse";
        public const string ERROR_COULD_NOT_FIND_FILE_EXCEPTION = "FileNotFoundException";
        public const string ERROR_TASK_WAS_CANCELED = "TaskCanceledException";
        public const string ERROR_FAILED_TO_CREATE_SESSION = "Failed to create session";
        public const string EXCEPTION_IN_DOWNLOADHYDRATEREQUEST = "DownloadHydrateRequest";
        public const string DATABASE_FULL_SQLITEEXCEPTION = "database or disk is full";

        // User actions and screens reported to metrics.
        public const string ABOUT_CLOUD = "About Cloud";
        public const string BACKTRACK_SCREEN_FAILED = "Backtrack Screen Failed";
        public const string BACKTRACK_TOOLBAR_FAILED = "Backtrack Toolbar Failed";
        public const string CLOUD_ICON = "Cloud Icon";
        public const string CONTEXT_MENU_OPEN = "Context Menu Open";
        public const string DISMISS = "Dismiss";
        public const string DOWNLOAD_FILES = "Download Files";
        public const string FOLDER_SELECTION_ICON = "Folder Selection Icon";
        public const string HELP_SUPPORT = "Help & Support";
        public const string HOME_ICON = "Home Icon";
        public const string LARGE_SYNC = "Large Sync";
        public const string REGULAR_SYNC = "Regular Sync";
        public const string LOG_IN = "Log In";
        public const string LOG_OUT = "Log Out";
        public const string MENU = "Menu";
        public const string NOT_ENOUGH_SPACE = "Not Enough Space";
        public const string ONBOARD_FINISHED = "Onboard Finished";
        public const string ONBOARDING = "Onboarding";
        public const string OPEN_FILE = "Open File";
        public const string OPEN_FILE_BROWSER = "Open File Browser";
        public const string OPEN_IN_WEB = "Open In Web";
        public const string PAUSE_SYNCING = "Pause Syncing";
        public const string RESUME_SYNCING = "Resume Syncing";
        public const string QUIT = "Quit";
        public const string RETRY = "Retry";
        public const string SEE_PLANS = "See Plans";
        public const string SET_UP = "Set Up";
        public const string SETTINGS = "Settings";
        public const string SIGN_IN = "Sign In";
        public const string SIGN_OUT = "Sign Out";
        public const string SOMETHING_WENT_WRONG = "Something Went Wrong";
        public const string UNINSTALL = "Uninstall";
        public const string UPDATE = "Update";
        public const string UPDATE_FAILED = "Update Failed";
        public const string VIEW_FILES = "View Files";
    }
}
