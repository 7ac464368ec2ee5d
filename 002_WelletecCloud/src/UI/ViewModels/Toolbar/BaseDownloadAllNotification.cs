/*
 * Shared base for the download-all toolbar notifications. It holds the toolbar manager, app data
 * and platform, and exposes a View files command that closes the toolbar and opens the default
 * downloads folder. Dismissing removes the notification from the tray list and resets the
 * download-all state in app data. ResetDownloadStaus is the helper that subclasses use to mark the
 * download for retry, drop the notification and close the toolbar.
 */
using ReactiveUI;
using Serilog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class BaseDownloadAllNotification : BaseNotificationViewModel
    {
        public CommandItem ViewFilesCommand { get; private set; }

        public BaseDownloadAllNotification(
            SharedModel.ToolbarManager toolbarManager,
            AppDataContext appDataContext,
            IPlatform platform)
        {
            _toolbarManager = toolbarManager;
            _appDataContext = appDataContext;
            // The tray notification list is read once here and reused by both dismiss and reset.
            _sysTrayNotifications = _appDataContext.ClientStatus.SysTrayNotifications;
            _platform = platform;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
            // The localized View files text is passed as both the first and the second argument.
            ViewFilesCommand = new CommandItem(Strings.DownloadCompleteCommandViewfilesText, Strings.DownloadCompleteCommandViewfilesText, OnViewFiles);
        }

        public override void OnNotification(SysTrayToastNotification notification)
        {
            base.OnNotification(notification);
        }

        protected override void OnDismiss()
        {
            _sysTrayNotifications.Remove(Notification);
            _appDataContext.ResetDownloadAll();
        }

        protected void CloseToolbar()
        {
            _toolbarManager.CloseToolbar();
        }

        protected void ResetDownloadStaus()
        {
            // The status is set to DownloadRetry first, and only then is the notification removed
            // and the toolbar closed.
            _appDataContext.DownloadStatus = DownloadStatus.DownloadRetry;
            _sysTrayNotifications.Remove(Notification);
            _toolbarManager.CloseToolbar();
        }

        private void OnViewFiles()
        {
            CloseToolbar();
            var path = _appDataContext.ClientInfo.DefaultDownloadsPath;
            // When the path is null or empty, no folder opens, but the toolbar has already been
            // closed.
            if (!string.IsNullOrEmpty(path))
            {
                _platform.OpenFolder(path);
            }
        }

        private readonly SharedModel.ToolbarManager _toolbarManager;
        private readonly AppDataContext _appDataContext;
        private readonly ISysTrayNotifications _sysTrayNotifications;
        private readonly IPlatform _platform;
    }
}
