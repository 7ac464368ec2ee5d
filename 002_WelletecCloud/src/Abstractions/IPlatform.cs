using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions.Metrics;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The operating system as the program sees it: UI thread, shell, registry, scheduled tasks,
    /// system events and machine information.
    /// </summary>
    public interface IPlatform
    {
        void BeginOnUIThread(Action action);

        void OnUIThread(Action action);

        string GetAppGlobalID();

        SystemInfoReport GetSystemInfo();

        string GetRenderMode();

        int GetRenderingTier();

        string GetWebViewBrowserVersion();

        string GetWebViewAssemblyVersion();

        ulong GetFreeDiskSpace();

        FolderExclusions GetExclusions();

        bool IsValidFileName(string name);

        bool IsMainAppRunning();

        bool TryEnableLaunchAtLogon(bool enable, out bool isEnabled);

        void InitializeCleanupScheduler();

        void InitializeAPMPublishingScheduler();

        void RemoveDesktopShortcut();

        void RestartApp();

        Task UninstallAsync(IMetricsEventPublisher metricsEventPublisher);

        void OpenFolder(string path);

        void OpenFolderHighlightFile(string path);

        void CloseFolder(string folderName);

        void OpenWebPage(string url);

        void CopyToClipboard(string text);

        void RefreshExplorer();

        void RefreshShellFolderWindows(bool notifyAssociationChange = false);

        void RefreshFileSystemItemIcon(string path);

        void RestrictCreateItems(string path, bool restrict);

        void ForceExplorerMoveAsCopy(string path);

        void NotifyError(string title, string message);

        void ShowSystemNotificationForBacktrack(string header, string content, Action onClick);

        void ClearBacktrackSystemNotification();

        IObservable<SystemEvent> SubscribeSystemEvents();

        void UnsubscribeSystemEvents();
    }
}
