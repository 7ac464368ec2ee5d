namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Why syncing is parked.
    /// </summary>
    public sealed class SyncError
    {
        public static readonly SyncError None = new SyncError(nameof(None));
        public static readonly SyncError CloudFull = new SyncError(nameof(CloudFull));
        public static readonly SyncError DiskFull = new SyncError(nameof(DiskFull));
        public static readonly SyncError MaximumNodesInNode = new SyncError(nameof(MaximumNodesInNode));
        public static readonly SyncError SyncFolderNotFound = new SyncError(nameof(SyncFolderNotFound));
        public static readonly SyncError TrustFailure = new SyncError(nameof(TrustFailure));
        public static readonly SyncError UnrecoverableError = new SyncError(nameof(UnrecoverableError));

        public string Name { get; }

        public bool IsCloudFull => this == CloudFull;

        /// <summary>
        /// The tray notification that reports this error.
        /// </summary>
        public SysTrayToastNotification ToastNotification
        {
            get
            {
                if (this == None)
                {
                    return SysTrayToastNotification.None;
                }
                return IsCloudFull ? SysTrayToastNotification.CloudIsFull : SysTrayToastNotification.SyncError;
            }
        }

        private SyncError(string name)
        {
            Name = name;
        }

        public override string ToString() => Name;
    }
}
