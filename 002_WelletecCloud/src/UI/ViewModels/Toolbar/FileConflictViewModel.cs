/*
 * Shows a file conflict in the toolbar. The incoming notification is read as a property bag and
 * rebuilt into a FileConflict holding the original and conflicted file names, the folder path and
 * the repo name, which the view binds to. Open folder closes the toolbar and opens that path.
 * Dismissing calls Dismiss on the tray notifications rather than Remove.
 */
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class FileConflictViewModel : BaseNotificationViewModel
    {
        private readonly IPlatform _platform;
        private readonly ToolbarManager _toolbarManager;
        private FileConflict _fileConflictMessage;
        private readonly ISysTrayNotifications _sysTrayNotifications;

        public CommandItem OpenFolderCommand { get; private set; }

        public FileConflict FileConflictMessage
        {
            get { return _fileConflictMessage; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileConflictMessage, value);
            }
        }

        public FileConflictViewModel(IPlatform platform, ToolbarManager toolbarManager, ClientStatus clientStatus)
        {
            _toolbarManager = toolbarManager;
            _platform = platform;
            _sysTrayNotifications = clientStatus.SysTrayNotifications;
        }

        public override void OnNotification(SysTrayToastNotification fileConflictNotification)
        {
            base.OnNotification(fileConflictNotification);
            // Each property is read with string.Empty as its fallback, so a missing value becomes
            // an empty string rather than null.
            var fileConflict = (Notification)fileConflictNotification;

            var originalFileName = fileConflict.GetProperty<string>(nameof(FileConflict.FileName), string.Empty);
            var conflictedFileName = fileConflict.GetProperty<string>(nameof(FileConflict.ConflictedCopyFileName), string.Empty);
            var filePath = fileConflict.GetProperty<string>(nameof(FileConflict.FilePath), string.Empty);
            var repoName = fileConflict.GetProperty<string>(nameof(FileConflict.RepoName), string.Empty);

            FileConflictMessage = new FileConflict(originalFileName, conflictedFileName, filePath, repoName);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated FileConflictViewModel");

            base.OnActivated(disposables);

            // A new command is created on every activation, and it is not given the activation's
            // disposables.
            OpenFolderCommand = new CommandItem("OpenFolder", "OpenFolder", OnOpenFolder);
        }

        protected override void OnDismiss()
        {
            _sysTrayNotifications.Dismiss(Notification);
        }

        private void OnOpenFolder()
        {
            _toolbarManager.CloseToolbar();
            // If no conflict has been received yet, or the path is empty, no folder opens, though
            // the toolbar has already been closed.
            var path = FileConflictMessage?.FilePath;
            if (!string.IsNullOrEmpty(path))
            {
                _platform.OpenFolder(path);
            }
        }
    }
}
